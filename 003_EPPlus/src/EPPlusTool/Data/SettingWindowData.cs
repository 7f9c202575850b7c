/*
 * Holds the print settings chosen in a settings window and keeps them consistent with what the
 * selected printer's driver allows. One PicClr instance, _pic, carries the working driver state.
 * Each property setter pushes its value into _pic and then rebuilds the dependent choice lists, so
 * a printer change cascades through the feeder cache, paper sizes, borderless options, feeders,
 * media types, qualities and canvas geometry. Changes are reported through PropertyChanged and
 * through the SettingListChanged or SettingValueChanged delegates. Selecting a printer through
 * PrinterTypeValue, as LoadSettings and SetDefaultPrinter do, fills the feeder cache that later
 * steps index into. A background check compares the selections with the paper path entries the
 * printer reports and sets IsMismatchedPrintSettings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using epc;
using EPPlus.Util;
using EPPlusTool.Properties;
using EPPlusTool.Util;

using EPESCAPE_STRUCT_PAPERPATHINFO = EPPlus.Util.PrinterStatus.EPESCAPE_STRUCT_PAPERPATHINFO;
using LogUtil = EPPlus.Util.LogUtil;
using PrinterType = EPPlusTool.Data.PrintManager.PrinterType;

namespace EPPlusTool.Data
{
    internal class SettingWindowData : INotifyPropertyChanged
    {
        #region Sub Class

        /// <summary>
        /// Names which choice list was replaced when SettingListChanged is raised.
        /// </summary>
        public enum ListItemType
        {
            PrinterType,
            PaperFeeder,
            MediaCategory,
            MediaType,
            PrintQuality,
            Borderless,
        }

        /// <summary>
        /// Names which selected value changed, or which change was refused, when
        /// SettingValueChanged is raised.
        /// </summary>
        public enum ListValueType
        {
            PrinterType,
            PaperFeeder,
            MediaCategory,
            MediaType,
            PrintQuality,
            Borderless,
            Orientation,
        }

        /// <summary>
        /// One entry of the feeder choice list. Value is the source id the driver reports with
        /// margins 1 (bordered), and BorderlessValue is the one it reports with margins 0; both are
        /// copied from a cached PaperFeedersInfo.
        /// </summary>
        public class PaperFeeder
        {
            public string Name { get; set; }
            public bool IsDefault { get; set; }
            public int Value { get; set; }
            public int BorderlessValue { get; set; }
        }

        /// <summary>
        /// One paper size entry. Value is the driver page id, and MediaId is the code
        /// UpdateMediaCategories looks up in _categoryToMediaIdTable and then uses to filter and
        /// order the list.
        /// </summary>
        public class MediaCategory
        {
            public string Name { get; set; }
            public bool IsDefault { get; set; }
            public int Value { get; set; }
            public string MediaId { get; set; }
        }

        /// <summary>
        /// One media type entry. IsDefault marks the preferred type chosen by UpdateMediaType,
        /// which need not be the current MediaTypeValue.
        /// </summary>
        public class MediaType
        {
            public string Name { get; set; }
            public bool IsFineQualitySupported { get; set; }
            public bool IsDefault { get; set; }
            public int Value { get; set; }
        }

        /// <summary>
        /// One print quality entry built by UpdatePrintQuality from the qualities _pic reports as
        /// enabled. IsDefault marks the current PrintQualityValue, or the first entry when that
        /// value is not offered.
        /// </summary>
        public class PrintQuality
        {
            public string Name { get; set; }
            public bool IsStandard { get; set; }
            public bool IsFine { get; set; }
            public bool IsDefault { get; set; }
            public int Value { get; set; }
        }

        /// <summary>
        /// One borderless choice. Value true leads to margins 0 being sent to the driver, and false
        /// leads to margins 1, as IsBorderless applies it.
        /// </summary>
        public class Borderless
        {
            public string Name { get; set; }
            public bool IsDefault { get; set; }
            public bool Value { get; set; }
        }

        public class Orientation
        {
            #region Type Enum

            public enum Types
            {
                Portrait, // 縦	
                Landscape,// 横	
            }

            #endregion

            #region  Property

            public string Name { get; set; }
            public bool Value { get; set; }

            #endregion
        }

        /// <summary>
        /// Cached capabilities of one paper source, filled by GetPaperFeedersInfo. AllPageIds lists
        /// every page id of the source, and the two enable arrays list the page ids allowed with
        /// margins 0 and with margins 1. Value and BorderlessValue are the source ids the driver
        /// reports back after margins 1 or another margin is set. These can differ from the source
        /// id the entry is keyed by.
        /// </summary>
        private class PaperFeedersInfo
        {
            public int[] AllPageIds;
            public int[] enableNoMarginsPageIds;
            public int[] enableMarginsPageIds;
            public string Name;
            public int Value;
            public bool IsDefault;
            public int BorderlessValue;
        }

        #endregion

        /// <summary>
        /// UpdateMediaType removes these ids and those in MEDIATYPE_IDCARDS from the enabled media
        /// types, so it does not offer them as choices.
        /// </summary>
        private static readonly int[] MEDIATYPE_DISKLABELS = new int[]{
            283, // ディスクレーベル(普通紙)
            335, // ディスクレーベル(高品位専用)
            385, // ワイドディスク(普通紙)
            386  // ワイド高品位
        };
        private static readonly int[] MEDIATYPE_IDCARDS = new int[]{
            451, // 名刺カード
            452  // 名刺光沢
        };
        private const int PAPERFEEDER_DISKLABEL = 4; // ディスクレーベル
        private const int PAPERFEEDER_AUTO = 7;      // 自動給紙
        /// <summary>
        /// Source ids that IsExecPaperMismatchCheck treats as automatic feeders. When the current
        /// feeder is one of these and the printer does not report it directly, the check looks at
        /// the page ids of the reported paths instead.
        /// </summary>
        private static readonly int[] _autoFeederIds = new int[]{
            PAPERFEEDER_AUTO, 
            293 // 自動給紙(ASF)
        };
        private const int MEDIACATEGORY_A4 = 9; // A4
        private const int MEDIACATEGORY_HAGAKI = 263; // はがき
        private const int MEDIACATEGORY_HAGAKI_BUSINESS = 43; // はがき・往復
        private const int MEDIACATEGORY_A6 = 260; // A6 
        private const int MEDIACATEGORY_A6_2 = 70; // A6 
        private const int MEDIATYPE_PHOTOPAPER = 325; // フォト光沢紙
        private const int MEDIATYPE_DISKLABEL = 283; // ディスクレーベル(普通紙)
        private const int MEDIATYPE_DISKLABEL_HIGHQUALITY = 335; // ディスクレーベル(高品位専用)
        private const int MEDIATYPE_DISKLABEL_PHOTO_BLACK = 385; // ワイドディスク(普通紙)
        private const int MEDIATYPE_DISKLABEL_HIGHQUALITY_PHOTO_BLACK = 386; // ワイド高品位
        private const int MEDIATYPE_PLASTIC_IDCARD_BORDER = 451; // 名刺カード
        private const int MEDIATYPE_PLASTIC_IDCARD_BORDERLESS = 452; // 名刺光沢
        private const int PRINT_QUALITY_NORMAL = 1; // 標準
        /// <summary>
        /// Maps driver page ids to media id codes, and UpdateMediaCategories drops any page id
        /// missing here. Two pairs of ids share a code (70 and 260, 263 and 43). Only the one the
        /// driver lists first survives the reordering step in UpdateMediaCategories.
        /// </summary>
        public static readonly Dictionary<int, string> _categoryToMediaIdTable = new Dictionary<int, string>
        {
            {9, "A4"},
            {1, "LT"},
            {5, "LG"},
            {11, "A5"},
            {70, "A6"},
            {260, "A6"},
            {13, "B5"},
            {7, "HL"},
            {285, "KG"},
            {268, "6G"},
            {281, "LB"},
            {263, "HG"},
            {43, "HG"},
            {264, "OH"},
            {284, "2L"},
            {297, "CA"},
            {298, "MS"},
            {306, "HV"},
            {325, "5A"},
            {8, "A3"},
            {305, "4G"},
            {258, "3A"},
            {348, "S2"},
            {347, "S1"},
        };

        /// <summary>
        /// Reverse of _categoryToMediaIdTable. For the two shared codes it gives 260 and 263.
        /// </summary>
        private static readonly Dictionary<string, int> _mediaIdToCategoryTable = new Dictionary<string, int>
        {
            {"A4", 9},
            {"LT", 1},
            {"LG", 5},
            {"A5", 11},
            {"A6", 260},
            {"B5", 13},
            {"HL", 7},
            {"KG", 285},
            {"6G", 268},
            {"LB", 281},
            {"HG", 263},
            {"OH", 264},
            {"2L", 284},
            {"CA", 297},
            {"MS", 298},
            {"HV", 306},
            {"5A", 325},
            {"A3", 8},
            {"4G", 305},
            {"3A", 258},
            {"S2", 348},
            {"S1", 347},
        };

        /// <summary>
        /// Default list of media id codes that LoadSettings and SetDefaultPrinter pass on as
        /// EnableMediaCategories. Its order becomes the order of MediaCategories, and sizes whose
        /// code is absent here are not listed.
        /// </summary>
        private static readonly string[] _supportPaperSize = new string[]
        {
            "LB" , 
            "2L" , 
            "HG" , 
            "KG" , 
            "A5" , 
            "A4" , 
            "A3" , 
            "6G" , 
            "HV" , 
            "5A" , 
            "CA" , 
            "MS" , 
            "3A" , 
            "4G" , 
            "LT" , 
            "LG" , 
            "S1" , 
            "S2"
        };

        public enum PrinterStatusType
        {
            CommunicationError = -1, // 通信エラー
            Match = 0, // プリンター内部ミディア設定と印刷設定が一致した場合
            MisMatch = 1, // プリンター内部ミディア設定と印刷設定が不一致
        }

        internal class ListItemChangedEventArgs : EventArgs
        {
            public ListItemChangedEventArgs(ListItemType type)
            {
                _type = type;
            }

            private readonly ListItemType _type;

            public ListItemType Type
            {
                get { return this._type; }
            }
        }

        internal class ListValueChangedEventArgs : EventArgs
        {
            public ListValueChangedEventArgs(ListValueType type)
            {
                _type = type;
            }

            private readonly ListValueType _type;

            public ListValueType Type
            {
                get { return _type; }
            }
        }

        /// <summary>
        /// Carries a check result and, for MisMatch only, a text made of the non-empty descriptions
        /// in the media dictionary, one per line in dictionary order. For any other result
        /// SelectedMedias stays empty.
        /// </summary>
        internal class ShowMismatchedCheckStatusEventArgs : EventArgs
        {
            public ShowMismatchedCheckStatusEventArgs(PrinterStatusType mismatchedCheckStatus, Dictionary<int, string> selectedMediaList)
            {
                _mismatchedCheckStatus = mismatchedCheckStatus;
                _selectedMedias = "";
                // selectedMediaList is read only for MisMatch and must not be null in that case.
                // Match and CommunicationError ignore it.
                if (_mismatchedCheckStatus == PrinterStatusType.MisMatch)
                {
                    foreach (var item in selectedMediaList)
                    {
                        if (!string.IsNullOrEmpty(item.Value))
                            _selectedMedias += item.Value + Environment.NewLine;
                    }
                }
            }
            private readonly PrinterStatusType _mismatchedCheckStatus;
            private readonly string _selectedMedias;

            public PrinterStatusType MismatchedCheckStatus
            {
                get { return this._mismatchedCheckStatus; }
            }
            public string SelectedMedias
            {
                get { return _selectedMedias; }
            }
        }

        /// Handlers
        internal delegate void SettingListChangedEventHandler(object sender, ListItemChangedEventArgs e);

        internal delegate void SettingValueChangedEventHandler(object sender, ListValueChangedEventArgs e);

        internal delegate void ShowMismatchedCheckStatusEventHandler(object sender, ShowMismatchedCheckStatusEventArgs e);

        #region Events
        /// SettingListChanged
        internal SettingListChangedEventHandler SettingListChanged;

        /// SettingValueChanged
        internal SettingValueChangedEventHandler SettingValueChanged;

        /// ShowMismatchedCheckStatus
        internal ShowMismatchedCheckStatusEventHandler ShowMismatchedCheckStatus;

        /// On Setting List Changed
        private void OnListItemChanged(ListItemType type)
        {
            // Raised after a choice list is replaced as a whole. Nothing happens while no handler
            // is attached to the delegate field.
            if (SettingListChanged != null)
            {
                SettingListChanged(this, new ListItemChangedEventArgs(type));
            }
        }

        private void OnListValueChanged(ListValueType type)
        {
            // Also raised when a setter refuses a change because the driver is unavailable. In
            // that case the stored value is still the old one, so handlers should read the
            // property back rather than assume the new value.
            if (SettingValueChanged != null)
            {
                SettingValueChanged(this, new ListValueChangedEventArgs(type));
            }
        }

        private void OnShowMismatchedCheckStatus(PrinterStatusType mismatchedCheckStatus, Dictionary<int, string> selectedMedialist)
        {
            // The event args turn the media dictionary into text only when the status is MisMatch.
            if (ShowMismatchedCheckStatus != null)
            {
                ShowMismatchedCheckStatus(this, new ShowMismatchedCheckStatusEventArgs(mismatchedCheckStatus, selectedMedialist));
            }
        }
        #endregion

        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Printer_Info?

        /// <summary>
        /// When set, the next PrinterTypeValue assignment runs its full refresh even if the name is
        /// unchanged. SetDefaultPrinter sets it, and the end of that refresh clears it.
        /// </summary>
        private bool _printerTypeUpdateFlag = false;

        private ObservableCollection<PrinterType> _printerTypes = new ObservableCollection<PrinterType>();

        /// <summary>
        /// Assigning a different collection raises both PropertyChanged and SettingListChanged.
        /// CopyPrinterList writes the field directly and raises neither.
        /// </summary>
        public ObservableCollection<PrinterType> PrinterTypes
        {
            get
            {
                return _printerTypes;
            }

            set
            {
                if (_printerTypes != value)
                {
                    _printerTypes = value;
                    NotifyPropertyChanged("PrinterTypes");
                    OnListItemChanged(ListItemType.PrinterType);
                }
            }
        }

        private string _printerTypeValue;

        public string PrinterTypeValue
        {
            get
            {
                return this._printerTypeValue;
            }
            set
            {
                // The whole cascade runs when the name changes or when _printerTypeUpdateFlag
                // forces it. Order matters. First _pic is pointed at the printer, then the feeder
                // cache is rebuilt through a separate PicClr, then paper sizes are rebuilt from
                // EnableMediaCategories and CurrentBorderType. Only after that does
                // OnMediaCategoryUpdated refresh borderless, feeder, media type, quality and
                // canvas.
                if ((this._printerTypeValue != value)
                    || _printerTypeUpdateFlag)
                {
                    _logUtil.I("S");

                    this._printerTypeValue = value;
                    _logUtil.I("_printerTypeValue=" + _printerTypeValue);
                    NotifyPropertyChanged("PrinterTypeValue");
                    NotifyPropertyChanged("SelectedPrinterDirverName");
                    NotifyPropertyChanged("IsPrintable");

                    // If the name cannot be specified, or the printer reports a printer year of
                    // zero or less, the next step leaves the feeder cache empty.
                    this.PrinterSpecifies(value);
                    this.GetPaperFeedersInfo(this._printerTypeValue, this.PaperFeederValue);

                    // Returns null and changes nothing when EnableMediaCategories is null.
                    // Otherwise it also resets the feeder to the automatic source and may move
                    // MediaCategoryValue, each through its own setter.
                    UpdateMediaCategories(EnableMediaCategories, CurrentBorderType);
                    this.OnMediaCategoryUpdated();
                    this.OnListValueChanged(ListValueType.PrinterType);

                    // This name is recorded only after OnMediaCategoryUpdated has run. So during
                    // this refresh UpdateCanvasSize still sees the old name and specifies the
                    // printer in _pic a second time.
                    this._currentPrinterTypeValue = _printerTypeValue;   // PrinterTypeValueをExecしてきた、最後の値
                    _printerTypeUpdateFlag = false;

                    _logUtil.I("E");
                }
            }
        }

        #endregion

        #region PaperFeeder

        protected int _paperFeederValue;

        public int PaperFeederValue
        {
            get
            {
                return this._paperFeederValue;
            }
            set
            {
                if (this._paperFeederValue != value)
                {
                    _logUtil.I("S");
                    // All value setters in this class share this guard. If the print queue for
                    // PrinterTypeValue cannot be opened, the new value is not stored, yet
                    // SettingValueChanged is still raised with the old value in place.
                    if (!this.IsDriverEnabled())
                    {
                        this.OnListValueChanged(ListValueType.PaperFeeder);
                        return;
                    }
                    this._paperFeederValue = value;
                    _logUtil.I("_paperFeederValue=" + _paperFeederValue);
                    // The source id goes into _pic before margins and media types are refreshed,
                    // because UpdateMediaType reads the enabled media ids from _pic's current
                    // state.
                    this._pic.SetSourceId(value);
                    NotifyPropertyChanged("PaperFeederValue");
                    // Reapplies the borderless choice to the newly selected source: margins 0 for
                    // borderless, 1 for bordered. This convention holds throughout the class.
                    this._pic.SetMargins(IsBorderless ? 0 : 1);
                    this.UpdateMediaType();
                    NotifyPropertyChanged("IsPrintable");
                    this.OnListValueChanged(ListValueType.PaperFeeder);
                    _logUtil.I("E");
                }
            }
        }

        private ObservableCollection<PaperFeeder> _paperFeeders = new ObservableCollection<PaperFeeder>();

        /// <summary>
        /// Replaced as a whole by UpdatePaperFeeder. Assigning the same collection instance raises
        /// nothing, because of the reference check.
        /// </summary>
        public ObservableCollection<PaperFeeder> PaperFeeders
        {
            get
            {
                return this._paperFeeders;
            }
            set
            {
                if (this._paperFeeders != value)
                {
                    this._paperFeeders = value;
                    NotifyPropertyChanged("PaperFeeders");
                    this.OnListItemChanged(ListItemType.PaperFeeder);
                }
            }
        }
        #endregion

        #region MediaCategory:

        /// <summary>
        /// -1 until set. 0 means both bordered and borderless layouts are allowed, 1 bordered only,
        /// 2 borderless only. UpdateBorderlesses probes the driver for -1 and 0 but takes 1 and 2
        /// as fixed, and UpdateMediaCategories uses the value to choose which page id list to
        /// offer.
        /// </summary>
        private int _currentBorderType = -1;

        public int CurrentBorderType
        {
            get
            {
                return this._currentBorderType;
            }
            set
            {
                this._currentBorderType = value;
            }
        }

        /// <summary>
        /// Media id codes that restrict and order the paper size list. While null,
        /// UpdateMediaCategories returns without doing anything.
        /// </summary>
        private string[] _enableMediaCategories = null;

        public string[] EnableMediaCategories
        {
            get
            {
                return _enableMediaCategories;
            }
            set
            {
                _enableMediaCategories = value;
            }
        }

        protected int _mediaCategoryValue;
        public int MediaCategoryValue
        {
            get
            {
                return this._mediaCategoryValue;
            }
            set
            {
                if (this._mediaCategoryValue != value)
                {
                    _logUtil.I("S");
                    if (!IsDriverEnabled())
                    {
                        this.OnListValueChanged(ListValueType.MediaCategory);
                        return;
                    }

                    this._mediaCategoryValue = value;
                    _logUtil.I("_mediaCategoryValue=" + _mediaCategoryValue);
                    NotifyPropertyChanged("MediaCategoryValue");
                    NotifyPropertyChanged("MediaCategoryName");
                    NotifyPropertyChanged("IsPrintable");

                    // Pushes the page id into _pic, then refreshes borderless options, feeder,
                    // media type, quality and canvas for the new size.
                    this.OnMediaCategoryUpdated();

                    // Searches the current list for the new value to update MediaId. If the value
                    // is not listed, MediaId keeps its previous code.
                    foreach (var item in _mediaCategories)
                    {
                        if (null != item && item.Value == value)
                        {
                            MediaId = item.MediaId;
                            break;
                        }
                    }
                    _logUtil.I("E");
                }
            }
        }

        public string MediaCategoryName
        {
            get
            {
                // Reading this name can have side effects. For the paired size ids, the conversion
                // first normalizes PaperFeederValue through its setter and then reads the feeder
                // cache. Example: with 263 stored and a current feeder that lists 43, the name of
                // entry 43 is returned.
                var converted = ConvertMediaCategoryValue(_mediaCategoryValue);

                var mediaCategory = _mediaCategories.FirstOrDefault(x => x.Value == converted);
                // Null when the converted id is not in MediaCategories.
                if (null == mediaCategory)
                    return null;
                return mediaCategory.Name;
            }
        }

        protected int _mediaTypeValue;

        public int MediaTypeValue
        {
            get
            {
                return this._mediaTypeValue;
            }
            set
            {
                if (this._mediaTypeValue != value)
                {
                    _logUtil.I("S");
                    if (!IsDriverEnabled())
                    {
                        this.OnListValueChanged(ListValueType.MediaType);
                        return;
                    }
                    this._mediaTypeValue = value;
                    _logUtil.I("_mediaTypeValue=" + _mediaTypeValue);
                    NotifyPropertyChanged("MediaTypeValue");
                    // Quality is refreshed after SetMediaId, so the quality list is read from _pic
                    // with the new media type already set.
                    this._pic.SetMediaId(value);
                    this.UpdatePrintQuality();
                    this.OnListValueChanged(ListValueType.MediaType);
                    _logUtil.I("E");
                }
            }
        }

        protected int _printQualityValue;

        public int PrintQualityValue
        {
            get
            {
                return this._printQualityValue;
            }
            set
            {
                if (this._printQualityValue != value)
                {
                    _logUtil.I("S");
                    if (!IsDriverEnabled())
                    {
                        this.OnListValueChanged(ListValueType.PrintQuality);
                        return;
                    }
                    this._printQualityValue = value;
                    _logUtil.I("_printQualityValue=" + _printQualityValue);
                    NotifyPropertyChanged("PrintQualityValue");
                    // Unlike the other setters, this one refreshes no list; it only updates _pic.
                    this._pic.SetQualityId(value);
                    this.OnListValueChanged(ListValueType.PrintQuality);
                    _logUtil.I("E");
                }
            }
        }

        #endregion

        #region Borderless:

        /// <summary>
        /// Starts true, so a new instance assumes the borderless layout until UpdateBorderlesses or
        /// this setter changes it.
        /// </summary>
        protected bool _isBorderless = true;

        public bool IsBorderless
        {
            get
            {
                return this._isBorderless;
            }
            set
            {
                if (this._isBorderless != value)
                {
                    _logUtil.I("S");
                    if (!IsDriverEnabled())
                    {
                        this.OnListValueChanged(ListValueType.Borderless);
                        return;
                    }
                    this._isBorderless = value;
                    _logUtil.I("_isBorderless="+this._isBorderless.ToString());
                    NotifyPropertyChanged("IsBorderless");
                    // Margins are set before the lists are rebuilt, so feeder filtering, media
                    // types and qualities are read from _pic in the new layout.
                    this._pic.SetMargins(this._isBorderless ? 0 : 1);

                    this.UpdatePaperFeeder();
                    this.UpdateMediaType();
                    this.UpdatePrintQuality();

                    this.OnListValueChanged(ListValueType.Borderless);
                    _logUtil.I("E");
                }
            }
        }

        private ObservableCollection<Borderless> _borderlesses = new ObservableCollection<Borderless>();
        /// <summary>
        /// This setter has no equality check, so every assignment raises both PropertyChanged and
        /// SettingListChanged.
        /// </summary>
        public ObservableCollection<Borderless> Borderlesses
        {
            get
            {
                return this._borderlesses;
            }
            set
            {
                _borderlesses = value;
                NotifyPropertyChanged("Borderlesses");
                this.OnListItemChanged(ListItemType.Borderless);
            }
        }

        private ObservableCollection<Orientation> _orientations = new ObservableCollection<Orientation>();
        /// <summary>
        /// Raises only PropertyChanged; no SettingListChanged is raised for orientations.
        /// </summary>
        public ObservableCollection<Orientation> Orientations
        {
            get
            {
                return this._orientations;
            }
            set
            {
                _orientations = value;
                NotifyPropertyChanged("Orientations");
            }
        }

        #endregion

        #region MediaCategory:

        private ObservableCollection<MediaCategory> _mediaCategories = new ObservableCollection<MediaCategory>();

        public ObservableCollection<MediaCategory> MediaCategories
        {
            get
            {
                return this._mediaCategories;
            }
            set
            {
                if (this._mediaCategories != value)
                {
                    this._mediaCategories = value;
                    NotifyPropertyChanged("MediaCategories");
                    this.OnListItemChanged(ListItemType.MediaCategory);
                }
            }
        }
        #endregion

        #region MediaType:
        private ObservableCollection<MediaType> _mediaTypes = new ObservableCollection<MediaType>();

        /// <summary>
        /// UpdateMediaType always builds a new collection, so every refresh passes the reference
        /// check and raises both notifications.
        /// </summary>
        public ObservableCollection<MediaType> MediaTypes
        {
            get
            {
                return this._mediaTypes;
            }
            set
            {
                if (this._mediaTypes != value)
                {
                    this._mediaTypes = value;
                    NotifyPropertyChanged("MediaTypes");
                    this.OnListItemChanged(ListItemType.MediaType);
                }
            }
        }
        #endregion

        #region PrintQuality:

        private ObservableCollection<PrintQuality> _printQualities = new ObservableCollection<PrintQuality>();

        public ObservableCollection<PrintQuality> PrintQualities
        {
            get
            {
                return this._printQualities;
            }
            set
            {
                if (this._printQualities != value)
                {
                    this._printQualities = value;
                    NotifyPropertyChanged("PrintQualities");
                    this.OnListItemChanged(ListItemType.PrintQuality);
                }
            }
        }
        #endregion

        #region MismatchedCheck
        private bool _isMismatchedPrintSettings;
        /// <summary>
        /// Notifies on every assignment, including an unchanged value. CheckPrinterSettingsASync
        /// assigns it after each check it completes.
        /// </summary>
        public bool IsMismatchedPrintSettings
        {
            get
            {
                return this._isMismatchedPrintSettings;
            }
            set
            {
                this._isMismatchedPrintSettings = value;
                NotifyPropertyChanged("IsMismatchedPrintSettings");
            }
        }
        #endregion

        #region MediaId
        protected string _mediaId;

        /// <summary>
        /// Only stores the code and logs; no notification is raised. MediaCategoryValue keeps it in
        /// step with the selected paper size.
        /// </summary>
        public string MediaId
        {
            get
            {
                return this._mediaId;
            }
            set
            {
                if (this._mediaId != value)
                {
                    _logUtil.I("S");
                    this._mediaId = value;
                    _logUtil.I("E");
                }
            }
        }

        #endregion

        #region Canvas_Properties

        private Rect _baseRect;
        /// <summary>
        /// Whole paper area in the scaled units computed by UpdateCanvasSize, always at origin 0,0.
        /// UpdateCanvasSize changes it through the field.
        /// </summary>
        public Rect BaseRect
        {
            get
            {
                return this._baseRect;
            }
            private set
            {
                this._baseRect = value;
            }
        }
        /// 行列計算用 
        /// </summary>
        public double BaseRectWidth
        {
            // For a rect set by UpdateCanvasSize this equals its Width. Before the first update it
            // is 0, since the default Rect has all zero fields.
            get { return this._baseRect.Right - this._baseRect.Left; }
        }
        /// 行列計算用 
        /// </summary>
        public double BaseRectHeight
        {
            get { return this._baseRect.Bottom - this._baseRect.Top; }
        }

        private Rect _clipRect;
        /// <summary>
        /// Printable area inside the paper, in the same scaled units as BaseRect. It is moved by
        /// the physical offsets and shrunk by twice those offsets.
        /// </summary>
        public Rect ClipRect
        {
            get
            {
                return this._clipRect;
            }
            private set
            {
                this._clipRect = value;
            }
        }
        /// 行列計算用 
        /// </summary>
        public double ClipRectWidth
        {
            get { return this._clipRect.Right - this._clipRect.Left; }
        }
        /// 行列計算用 
        /// </summary>
        public double ClipRectHeight
        {
            get { return this._clipRect.Bottom - this._clipRect.Top; }
        }

        private double _paperWidth;

        /// <summary>
        /// Scaled width of the printing size (xyPaperSize), not of the real paper size that
        /// BaseRect uses. UpdateCanvasSize sets it.
        /// </summary>
        public double PaperWidth
        {
            get
            {
                return this._paperWidth;
            }
            set
            {
                this._paperWidth = value;
            }
        }

        private double _paperHeight;

        public double PaperHeight
        {
            get
            {
                return this._paperHeight;
            }
            set
            {
                this._paperHeight = value;
            }
        }
        #endregion

        #region TaskProperties

        // タスク判別用
        private string _currentPrinterTypeValue;

        /// <summary>
        /// Set when a check is requested while another one is running; CheckPrinterSettings keeps
        /// looping while it finds the flag set. It is read and written only under
        /// _syncCheckRequired.
        /// </summary>
        private bool _isCheckRequired = false;

        /// <summary>
        /// Static, so at most one printer settings check runs at a time across all instances of
        /// this class.
        /// </summary>
        private static object _syncobj = new object();

        /// <summary>
        /// Static lock that guards every read and write of _isCheckRequired, in every instance.
        /// </summary>
        private static object _syncCheckRequired = new object();

        #endregion

        /// <summary>
        /// The working driver state of this instance. Setters write into it and the list updates
        /// read enabled ids back from it, so the order of Set calls before each Get matters.
        /// GetPaperFeedersInfo and the static helpers probe through their own temporary PicClr and
        /// change no setting on this one.
        /// </summary>
        private readonly PicClr _pic = new PicClr();
        private readonly LogUtil _logUtil = LogUtil.GetInstance();

        /// <summary>
        /// 給送力種類の保持。
        /// </summary>
        private Dictionary<int, PaperFeedersInfo> _paperFeedersInfo = new Dictionary<int, PaperFeedersInfo>();

        /// <summary>
        /// Rebuilds the feeder cache for printerName with a separate PicClr. The cache is cleared
        /// first and stays empty when the printer cannot be specified or reports a printer year of
        /// zero or less. For each source it records all page ids and the page ids allowed with
        /// margins 0 and with margins 1. It then reads the source id back under each enabled margin
        /// to fill Value and BorderlessValue.
        /// </summary>
        private void GetPaperFeedersInfo(string printerName, int defaultId)
        {
            _logUtil.I("S");
            _paperFeedersInfo.Clear();
            using (var pic = new PicClr())
            {
                if (pic.PrinterSpecifies(printerName) == 0 && pic.GetPrinterType().lPrinterYear > 0)
                {
                    var srcIds = pic.GetSourceIds();
                    // A defaultId the printer does not offer is replaced by the source id _pic
                    // currently holds, and IsDefault is computed against that id.
                    if (!srcIds.Contains(defaultId))
                    {
                        defaultId = _pic.GetSourceId();
                    }

                    foreach (var srcId in srcIds)
                    {
                        // create info:
                        var paperFeedersInfo = new PaperFeedersInfo();

                        pic.SetSourceId(srcId);
                        paperFeedersInfo.AllPageIds = pic.GetAllPageIds();
                        // The margins and the enabled margins are read before the probing below
                        // changes margins, so the condition further down sees the source's own
                        // setting.
                        var currentMargins = pic.GetMargins();
                        var currentEnableMargins = pic.GetEnableMargins();
                        pic.SetMargins(0);
                        paperFeedersInfo.enableNoMarginsPageIds = pic.GetEnablePageIds();
                        pic.SetMargins(1);
                        paperFeedersInfo.enableMarginsPageIds = pic.GetEnablePageIds();

                        // Only sources whose margins were 1 before probing, or that allow a single
                        // margin value, are cached. Other sources are left out of the feeder list
                        // and of every cache lookup.
                        if (currentMargins == 1 || currentEnableMargins.Count() == 1)
                        {
                            // Each allowed margin is set and the source id read back. Margin 1
                            // fills Value and Name, and any other margin fills BorderlessValue.
                            // For a source allowing only margin 0, Value stays 0 and Name falls
                            // back to the source's own name.
                            foreach (var margin in currentEnableMargins)
                            {
                                pic.SetMargins(margin);
                                if (margin == 1)
                                {
                                    paperFeedersInfo.Value = pic.GetSourceId();
                                    paperFeedersInfo.Name = pic.GetSourceName(paperFeedersInfo.Value);
                                }
                                else
                                {
                                    paperFeedersInfo.BorderlessValue = pic.GetSourceId();
                                }
                            }
                            if (null == paperFeedersInfo.Name)
                            {
                                paperFeedersInfo.Name = pic.GetSourceName(srcId);
                            }
                            // Each entry is tested on its own: it is default when the chosen id
                            // equals either its Value or its BorderlessValue.
                            paperFeedersInfo.IsDefault = (defaultId == paperFeedersInfo.Value || defaultId == paperFeedersInfo.BorderlessValue);

                            this._paperFeedersInfo.Add(srcId, paperFeedersInfo);
                            _logUtil.I("PaperFeeder=" + srcId +", Name=" + paperFeedersInfo.Name);
                        }
                    }
                }
            }

            _logUtil.I("E");
        }

        public string SelectedPrinterDirverName
        {
            get
            {
                string driverName;
                if (null != this._printerTypes)
                {
                    // Looks the printer up by name. Null when no printer is selected or the name
                    // is not in PrinterTypes.
                    var selected = this._printerTypes.FirstOrDefault(o => o.Name == this._printerTypeValue);
                    driverName = null == selected ? null : selected.DriverName;
                }
                else
                    driverName = null;

                return driverName;
            }
        }

        public bool IsPrintable
        {
            // Only checks that a name is selected. Driver availability is tested separately by
            // IsPrintDriverEnabled.
            get { return !string.IsNullOrEmpty(this._printerTypeValue); }
        }

        #region Functions

        ///<summary>
        ///L-C0006-057 No.1,6 Start
        ///</summary>
        ///<summary>
        ///EPSONのプリンタードライバ名を返却する.
        ///</summary>
        ///<returns>EPSONのプリンタードライバ名。な場合Nullを返却する.</returns>
        public static string GetMivolixPrinterName()
        {
            // Walks the local print queues and returns the driver name of the first queue whose
            // printer IsSimpleDriver rejects. Queues that throw on lookup are skipped. Null comes
            // back when there are no queues or none qualifies.
            var logUtil = LogUtil.GetInstance();
            logUtil.I("S");
            using (var server = new LocalPrintServer())
            {
                //-------------------------------
                // Get printers list
                //-------------------------------

                var printerNames = server.GetPrintQueues().Select(queue => queue.FullName);
                // Returns before the closing log entry when the server lists no queues.
                if (!printerNames.Any())
                {
                    return null;
                }

                //-------------------------------
                // Get MIVOLIX Printer
                //-------------------------------
                foreach (var printerName in printerNames)
                {
                    PrintQueue queue = null;
                    try
                    {
                        queue = server.GetPrintQueue(printerName);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    var driverName = null != queue ? queue.QueueDriver.Name : null;
                    if (!IsSimpleDriver(queue.Name))
                    {
                        return queue.QueueDriver.Name;
                    }
                }
            }
            logUtil.I("E");
            return null;
        }

        private IEnumerable<PaperFeeder> GetPaperFeeders(int defaultId)
        {
            // Yields the feeder choices that fit the current borderless setting and paper size. It
            // is an iterator, so nothing runs until it is enumerated, and each enumeration repeats
            // the filtering and creates new PaperFeeder objects. A defaultId that is not a cache
            // key is replaced by the first cached entry's Value, or by _pic's source id when the
            // cache is empty.
            _logUtil.I("S");
            if (!_paperFeedersInfo.ContainsKey(defaultId))
            {
                if (0 < _paperFeedersInfo.Count)
                {
                    _logUtil.I("(_paperFeedersInfo.Count > 0)");
                    // arbitrary(任意)
                    var firstInfo = _paperFeedersInfo.First().Value;
                    defaultId = firstInfo.Value;
                    _logUtil.I("defaultId = " + defaultId);
                }
                else
                {
                    defaultId = this._pic.GetSourceId();
                    _logUtil.I("defaultId = " + defaultId);
                }
            }

            var updated = false;

            var borderless = IsBorderless;
            for (var index = 0; index < 2; index++)
            {
                foreach (var kv in _paperFeedersInfo)
                {
                    var srcDic = kv.Key;
                    var paperFeedersInfo = kv.Value;

                    var pageIds = borderless
                        ? paperFeedersInfo.enableNoMarginsPageIds
                        : paperFeedersInfo.enableMarginsPageIds;

                    // 現在のBorderlessフラグの状態に該当する給紙トレイのみ候補に追加する
                    // (早期リターンするために各種条件式を反転。
                    // 本質的には発行しているtaskを最新の一回だけにすればこの制御はいらなくなる)
                    var mediaCategoryValue = this.ConvertMediaCategoryValue(this.MediaCategoryValue);
                    // A feeder is skipped when exactly one of defaultId and its key is
                    // PAPERFEEDER_DISKLABEL, or when its page ids for this pass lack the converted
                    // paper size. With defaultId 4, only the feeder keyed 4 can pass. With
                    // defaultId 7, key 4 is skipped and key 7 passes if it lists the size.
                    if ((defaultId != PAPERFEEDER_DISKLABEL || srcDic != PAPERFEEDER_DISKLABEL)
                        && (defaultId == PAPERFEEDER_DISKLABEL || srcDic == PAPERFEEDER_DISKLABEL)
                        || !pageIds.Contains(mediaCategoryValue))
                        continue;
                    
                    var paperFeeder = new PaperFeeder
                    {
                        Name = paperFeedersInfo.Name,
                        Value = paperFeedersInfo.Value,
                        IsDefault = paperFeedersInfo.IsDefault,
                        BorderlessValue = paperFeedersInfo.BorderlessValue
                    };

                    _logUtil.I("PaperFeeder=" + paperFeeder.Value + ", Name=" + paperFeeder.Name);
                    updated = true;
                    yield return paperFeeder;
                }

                // 一度も追加していない場合は、borderlessフラグを逆にして候補収集を
                // 最大２回行う。 borderless, borderであるべきだが、borderless,borderless
                // になっている状態のデータが過去出回っている模様。経験則で２回目にマッチし
                // やすいため、その対応処置的。
                if (updated)
                    break;
                borderless = !borderless;
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// True when PicClr cannot specify the printer or the printer reports a printer year of
        /// zero or less. The feeder cache and the printer searches treat only a false result as a
        /// full printer.
        /// </summary>
        public static bool IsSimpleDriver(string printerName)
        {
            using (var pic = new PicClr())
            {
                if (pic.PrinterSpecifies(printerName) == 0)
                {
                    return pic.GetPrinterType().lPrinterYear <= 0;
                }
                return true;
            }
        }
        ///<summary>
        ///L-C0006-057 No.1,6 End
        ///</summary>

        /// <summary>
        /// 指定プリンターの設定値を更新する。
        /// 指定不正の場合は errort   を返却する。
        /// 呼出し元で、Printerが存在するのを確認してから呼出すこと。
        /// </summary>
        /// <param name="printerName">プリンター名</param>
        private bool PrinterSpecifies(string printerName)
        {
            _logUtil.I("S");
            // Points _pic at the printer and returns true only when that succeeds and the printer
            // year is positive. The success path returns before the closing log entry.
            if (this._pic.PrinterSpecifies(printerName) == 0)
            {
                return this._pic.GetPrinterType().lPrinterYear > 0;
            }
            _logUtil.I("E");
            return false;
        }

        /// <summary>
        /// プリンター設定の変更に合わせて、PaperFeederを更新する。
        /// </summary>
        private void UpdatePaperFeeder()
        {
            // The feeder is normalized first, through its setter, so GetPaperFeeders starts from a
            // cached key. PaperFeeders is then replaced, and if the current value is not among the
            // new entries' Value ids, the first entry is selected. When no feeder fits at all, the
            // list and the value stay as they were.
            _logUtil.I("S");

            // 変更前の足りていない情報から正規化
            this.PaperFeederValue = this.ConvertPaperFeederValue(this.PaperFeederValue);

            //----------------
            // PaperFeederList
            //----------------
            var paperFeeders = GetPaperFeeders(this.PaperFeederValue);
            if (paperFeeders.Count() > 0)
            {
                if (paperFeeders.FirstOrDefault(o => o.IsDefault) == null)
                {
                    paperFeeders.First().IsDefault = true;
                }
                this.PaperFeeders = new ObservableCollection<PaperFeeder>(paperFeeders);
                // 一致する項目がない時、デフォルトを指定するように変更
                if (this._paperFeeders.FirstOrDefault(o => o.Value == this.PaperFeederValue) == null)
                {
                    this.PaperFeederValue = this._paperFeeders.First().Value;
                }
            }

            _logUtil.I("E");
        }


   

        /// <summary>
        /// プリンターの対応する印刷可能サイズにMediaCategory を更新する。
        /// 【注】UpdateSupportedPaperSizeIds のため、タスクから呼び出さないこと！！。
        /// </summary>
        /// <param name="mediaIds"></param>
        public ObservableCollection<MediaCategory> UpdateMediaCategories(string[] mediaIds, int borderType)
        {
            // Rebuilds the paper size list for the automatic feeder, restricted to and ordered by
            // mediaIds. borderType picks the cached page id list: 0 every page id, 1 those allowed
            // with margins 1, 2 those allowed with margins 0. It must be one of these three, and
            // the feeder cache must already be filled. The new list is returned and also assigned
            // to MediaCategories.
            _logUtil.I("S");

            if (null == mediaIds)
            {
                _logUtil.I("(mediaIds == null) 【 return 】");
                return null;
            }

            // The automatic source is normalized against the cache, so a printer without source
            // PAPERFEEDER_AUTO uses its first cached source instead.
            var pfValue = PAPERFEEDER_AUTO;    // 自動給紙
            // 足りていない取得情報から正規化したものにしておく
            pfValue = ConvertPaperFeederValue(pfValue);

            // 変更前の足りていない情報から正規化
            MediaCategoryValue = ConvertMediaCategoryValue(MediaCategoryValue);

            // Assigning through the setter also sends the source to _pic and refreshes media
            // types. The indexer below requires pfValue to be a cache key.
            PaperFeederValue = pfValue;
            var paperFeedersInfo = this._paperFeedersInfo[pfValue];

            int[] enableMediaCategoryIds = null;
            switch (borderType)
            {
                case 0:
                    enableMediaCategoryIds = paperFeedersInfo.AllPageIds;
                    break;
                case 1:
                    enableMediaCategoryIds = paperFeedersInfo.enableMarginsPageIds;
                    break;
                case 2:
                    enableMediaCategoryIds = paperFeedersInfo.enableNoMarginsPageIds;
                    break;
            }

            // 現在選択中のMediaCategoryが含まれない場合には現行の値をMediaCategoryに設定
            if (!enableMediaCategoryIds.Contains(MediaCategoryValue))
            {
                // A size that this source does not allow is replaced by the page id _pic currently
                // holds. This goes through the setter, so the refresh cascade runs for it.
                MediaCategoryValue = this._pic.GetPageId();
            }

            // MediaCategory
            var tempMediaCategory = new ObservableCollection<MediaCategory>(
                enableMediaCategoryIds.Select(id => new { id, name = this._pic.GetPageName(id) })
                    .Select(
                        c =>
                            new MediaCategory
                            {
                                Name = @c.name,
                                Value = @c.id,
                                IsDefault =
                                    (@c.id == MediaCategoryValue)
                            }));
            // Iterates a reversed copy, so removing items from tempMediaCategory inside the loop
            // does not disturb the enumeration. Sizes with no code in _categoryToMediaIdTable are
            // dropped.
            foreach (var mediaCategory in tempMediaCategory.Reverse())
            {
                if (_categoryToMediaIdTable.ContainsKey(mediaCategory.Value))
                {
                    mediaCategory.MediaId = _categoryToMediaIdTable[mediaCategory.Value];
                }
                else
                {
                    tempMediaCategory.Remove(mediaCategory);
                }
            }

            // Drops sizes whose code is not in mediaIds. The table lookup cannot fail here, since
            // the first pass kept only mapped ids.
            foreach (var mediaCategory in tempMediaCategory.Reverse())
            {
                if (Array.IndexOf(mediaIds, _categoryToMediaIdTable[mediaCategory.Value]) < 0)
                {
                    tempMediaCategory.Remove(mediaCategory);
                }
            }

            var byMediaId = new ObservableCollection<MediaCategory>();
            // Reorders by mediaIds, taking for each code the first remaining size with that code.
            // A code with no size makes First throw, which is logged and skipped. Example: when
            // mediaIds holds the code shared by 43 and 263 and the driver offers both, only
            // whichever of the two came first is kept.
            foreach (var mediaId in mediaIds)
            {
                try
                {
                    byMediaId.Add(tempMediaCategory.First(o => o.MediaId == mediaId));
                }
                catch (Exception ex)
                {
                    _logUtil.I(ex.ToString());

                    continue;
                }
            }
            tempMediaCategory = null;

            // Makes sure one entry is default whenever the list is not empty, falling back to the
            // first entry.
            if (byMediaId.Count > 0)
            {
                if (byMediaId.FirstOrDefault(o => o.IsDefault) == null)
                {
                    byMediaId.First().IsDefault = true;
                }
            }

            this.CurrentBorderType = borderType;
            // Keeps a copy of mediaIds, so later edits to the caller's array do not change
            // EnableMediaCategories.
            this._enableMediaCategories = new string[mediaIds.Length];
            Array.Copy(mediaIds, this._enableMediaCategories, mediaIds.Length);
            this.MediaCategories = byMediaId;

            _logUtil.I("E");

            return byMediaId;
        }


        private void OnMediaCategoryUpdated()
        {
            // 用紙サイズ変更に伴い変更する項目
            this._pic.SetPageId(this._mediaCategoryValue);
            // The page id is already set in _pic. The steps that follow run in a fixed order
            // because each later step reads _pic state that the earlier ones set: margins, then
            // source, then media, then quality, and finally the canvas is measured from all of
            // them.
            this.UpdateBorderlesses();
            this.UpdatePaperFeeder();
            this.UpdateMediaType();
            this.UpdatePrintQuality();
            this.UpdateCanvasSize();

            this.OnListValueChanged(ListValueType.MediaCategory);
        }

        /// <summary>
        /// MediaCategoryValueが独自取得している特殊な値の時、印刷時と同様に包括命令の
        /// 値に正規化する。
        /// </summary>
        /// <param name="mediaCategoryValue"></param>
        /// <returns></returns>
        private int ConvertMediaCategoryValue(int mediaCategoryValue)
        {

            // For the paired size ids (MEDIACATEGORY_HAGAKI with MEDIACATEGORY_HAGAKI_BUSINESS,
            // MEDIACATEGORY_A6 with MEDIACATEGORY_A6_2), returns the partner id when the current
            // feeder lists it. Any other id comes back unchanged. Example: 263 with a feeder whose
            // AllPageIds holds 43 becomes 43; if 43 is absent, 263 is kept.
            _logUtil.I("S");

            int result = mediaCategoryValue;

            switch (result)
            {
                // はがき
                case MEDIACATEGORY_HAGAKI_BUSINESS:
                case MEDIACATEGORY_HAGAKI:
                    // PaperFeederValue is normalized through its setter before the cache is
                    // indexed, so calling this conversion can change the feeder and run its
                    // refresh. The cache must not be empty here.
                    this.PaperFeederValue = this.ConvertPaperFeederValue(this.PaperFeederValue);
                    var info = this._paperFeedersInfo[this.PaperFeederValue];
                    var value = (result == MEDIACATEGORY_HAGAKI ? MEDIACATEGORY_HAGAKI_BUSINESS : MEDIACATEGORY_HAGAKI);
                    if (info.AllPageIds.Contains(value))
                    {
                        result = value;
                        _logUtil.I("mediaCategoryValue = " + mediaCategoryValue + " -> " + result);
                    }
                    break;
                case MEDIACATEGORY_A6_2:
                case MEDIACATEGORY_A6:
                    this.PaperFeederValue = this.ConvertPaperFeederValue(this.PaperFeederValue);
                    var A6Info = this._paperFeedersInfo[this.PaperFeederValue];
                    var A6Value = (result == MEDIACATEGORY_A6 ? MEDIACATEGORY_A6_2 : MEDIACATEGORY_A6);
                    if (A6Info.AllPageIds.Contains(A6Value))
                    {
                        result = A6Value;
                        _logUtil.I("mediaCategoryValue = " + mediaCategoryValue + " -> " + result);
                    }
                    break;
            }

            _logUtil.I("E");

            return result;
        }

        /// <summary>
        /// paperFeederValueが独自取得している特殊な値の時、印刷時と同様に包括命令の
        /// 値に正規化する。
        /// </summary>
        /// <param name="paperFeederValue"></param>
        /// <returns></returns>
        private int ConvertPaperFeederValue(int paperFeederValue)
        {
            // Returns the value unchanged when it is a cache key or when the cache is empty.
            // Otherwise it returns PAPERFEEDER_AUTO if that is cached, or else the first key the
            // dictionary enumerates. Example: keys 7 and 4 with input 293 give 7.
            _logUtil.I("S");

            int result = paperFeederValue;
            if (!this._paperFeedersInfo.ContainsKey(paperFeederValue)
                && this._paperFeedersInfo.Count() > 0)
            {
                if (this._paperFeedersInfo.ContainsKey(PAPERFEEDER_AUTO))
                {
                    result = PAPERFEEDER_AUTO;
                }
                else
                {
                    result = this._paperFeedersInfo.First().Key;
                }

                _logUtil.I("paperFeederValue = " + paperFeederValue + " -> " + result);
            }

            _logUtil.I("E");

            return result;
        }

       

        /// <summary>
        /// プリンター設定の変更に合わせて、MediaTypeを更新する。
        /// </summary>
        private void UpdateMediaType()
        {
            // Builds the media type list from the enabled ids _pic reports in its current state,
            // minus the disk label and ID card ids. The preferred type is MEDIATYPE_PHOTOPAPER
            // when it is available, else the first remaining id, else _pic's current media id.
            _logUtil.I("S");

            var enableMediaTypesIds = this._pic.GetEnableMediaIds();
            var mediaTypeValue = this.MediaTypeValue;
            IEnumerable<int> tempMediaTypeIds = enableMediaTypesIds;

            tempMediaTypeIds = tempMediaTypeIds.Except(MEDIATYPE_DISKLABELS);
            tempMediaTypeIds = tempMediaTypeIds.Except(MEDIATYPE_IDCARDS);

            if (tempMediaTypeIds.Contains(MEDIATYPE_PHOTOPAPER))
            {
                mediaTypeValue = MEDIATYPE_PHOTOPAPER;
            }
            else
            {
                mediaTypeValue = tempMediaTypeIds.Count() > 0
                    ? tempMediaTypeIds.First()
                    : this._pic.GetMediaId();
            }

            // MediaTypeValue moves to the preferred type only when its current value is not
            // offered. A still-valid choice is kept, even though IsDefault marks the preferred
            // type.
            if (!tempMediaTypeIds.Contains(this.MediaTypeValue))
            {
                this.MediaTypeValue = mediaTypeValue;
            }

            var tempMediaTypes = tempMediaTypeIds
                .Select(id => new { id, name = this._pic.GetMediaName(id) })
                .Select(
                    c =>
                        new MediaType
                        {
                            Name = @c.name,
                            Value = @c.id,
                            IsDefault = (@c.id == mediaTypeValue)
                        });
            this.MediaTypes = new ObservableCollection<MediaType>(tempMediaTypes);

            _logUtil.I("E");
        }

        /// <summary>
        /// プリンター設定の変更に合わせて、PrintQualityを更新する。
        /// </summary>  
        private void UpdatePrintQuality()
        {
            _logUtil.I("S");
            // IsDefault marks the current quality, so the default entry follows the selected value
            // rather than a fixed id.
            var tempMedias = new ObservableCollection<PrintQuality>(
                this._pic.GetEnableQualityIds().Select(id => new { id, name = this._pic.GetQualityName(id) })
                    .Select(
                        c =>
                            new PrintQuality
                            {
                                Name = @c.name,
                                Value = @c.id,
                                IsDefault = (@c.id == this.PrintQualityValue)
                            }));
            if (tempMedias.Count() > 0)
            {
                if (tempMedias.FirstOrDefault(o => o.IsDefault) == null)
                {
                    tempMedias.First().IsDefault = true;
                }

                // When the current quality is not offered, the value falls back to
                // PRINT_QUALITY_NORMAL through the setter. With an empty list both checks are
                // skipped and the value is kept.
                if (tempMedias.FirstOrDefault(o => o.Value == this.PrintQualityValue) == null)
                {
                    this.PrintQualityValue = PRINT_QUALITY_NORMAL;
                }
            }

            this.PrintQualities = tempMedias;

            _logUtil.I("E");
        }


        /// <summary>
        /// プリンター設定の変更に合わせて、Borderlessを更新する。
        /// </summary>
        /// <param name="isBorderlesses">取得できない場合にボーダレス対応状況を無視して強制設定する場合に使用</param>
        public void UpdateBorderlesses(bool? isBorderlesses = null)
        {
            // Rebuilds the borderless choices from the border type. For -1 and 0 it asks
            // GetBorderlessSupport; for 1 and 2 it uses the stored type as is. Type 0 offers both
            // choices and reapplies the current one to _pic. Types 1 and 2 force IsBorderless
            // through its setter, which can cascade into feeder, media type and quality refreshes.
            // Any other stored value leaves the list empty.
            _logUtil.I("S");

            int borderType = 0;
            if (this._currentBorderType == -1 ||
               this._currentBorderType == 0)
            {
                borderType = GetBorderlessSupport();
            }
            else
            {
                borderType = this._currentBorderType;
            }

            var tempMedias = new ObservableCollection<Borderless>();
            switch (borderType)
            {
                case 0:
                    tempMedias.Add(new Borderless { Name = Resources.IDS_PRINT_LAYOUT_BORDERLESS, Value = true, IsDefault = true });
                    tempMedias.Add(new Borderless { Name = Resources.IDS_PRINT_LAYOUT_BORDER, Value = false });
                    this._pic.SetMargins(this.IsBorderless ? 0 : 1);
                    break;
                case 1:
                    tempMedias.Add(new Borderless { Name = Resources.IDS_PRINT_LAYOUT_BORDER, Value = false, IsDefault = true });
                    this.IsBorderless = false;
                    this._pic.SetMargins(1);
                    break;
                case 2:
                    tempMedias.Add(new Borderless { Name = Resources.IDS_PRINT_LAYOUT_BORDERLESS, Value = true, IsDefault = true });
                    this.IsBorderless = true;
                    this._pic.SetMargins(0);
                    break;
            }
            this.Borderlesses = tempMedias;

            _logUtil.I("E");
        }

        /// <summary>
        /// プリンタの対応する印刷サイブにボーダレス印刷もボーダー印刷も含むかを
        /// GetPaperPathInfosを使用せずに取得する。
        /// </summary>
        /// <returns>0:ボーダーもボーダレスも対応 1:ボーダー印刷のみ対応 2:ボーダレス印刷のみ対応</returns>
        private int GetBorderlessSupport()
        {
            // Probes the automatic source in _pic and restores the previous source id afterwards.
            // Margins may be left as the probe set them, so callers reapply margins. Result: 0 for
            // both layouts, 1 for bordered only, 2 for borderless only.
            _logUtil.I("S");

            bool isBorderlessSupport = true; // ボーダレス
            bool isBorderSupport = true;  // ボーダー
            var currentId = this._pic.GetSourceId();
            var currentMargins = this._pic.GetMargins();
            _logUtil.I("currentMargins = " + string.Join(",", currentMargins));
            this._pic.SetSourceId(PAPERFEEDER_AUTO);
            var currentEnableMargins = this._pic.GetEnableMargins();

            // If the source allows only margins 0, or allows no margins at all (All is true for an
            // empty sequence), borderless is taken as the only layout.
            if (currentEnableMargins.All(id => id == 0))
            {
                // ボーダー未対応
                isBorderlessSupport = true;
                isBorderSupport = false;
            }
            else if (currentEnableMargins.All(id => id == 1))
            {
                // ボーダレス未対応
                isBorderlessSupport = false;
                isBorderSupport = true;
            }
            else
            {
                // When both margins are allowed, support is decided per paper size: the converted
                // current size is looked up in the page ids enabled under margins 0, then under
                // margins 1.
                this._pic.SetMargins(0);
                var idsBorderless = this._pic.GetEnablePageIds();
                _logUtil.I("ids1 = " + string.Join(",", idsBorderless));

                var mediaCategoryValue =
                    this.ConvertMediaCategoryValue(this.MediaCategoryValue);
                isBorderlessSupport = idsBorderless.Contains(mediaCategoryValue);
                this._pic.SetMargins(1);
                var idsBorder = this._pic.GetEnablePageIds();
                _logUtil.I("ids2 = " + string.Join(",", idsBorder));
                isBorderSupport = idsBorder.Contains(mediaCategoryValue);
                _logUtil.I("isBorderSupport = " + isBorderSupport);
            }

            this._pic.SetSourceId(currentId);

            // Maps the two flags: both true gives 0, only borderless gives 2, only bordered gives
            // 1, and neither also gives 1. Example: a size missing from the margins-0 list but
            // present in the margins-1 list gives false and true, so 1.
            int result = (isBorderlessSupport ? 0 : 1);

            if (!isBorderlessSupport || !isBorderSupport)
            {
                result = isBorderlessSupport == true ? 2 : 1;
            }

            _logUtil.I("E");
            return result;
        }

        /// <summary>
        /// プリンタードライバーが利用可能かどうかをバリデートする
        /// </summary>
        /// <returns></returns>
        public bool IsPrintDriverEnabled(string printerType = null)
        {
            // Tries to open the queue on the local print server, and any exception counts as
            // unavailable. A null or empty argument tests PrinterTypeValue instead. Failure
            // returns before the closing log entry.
            _logUtil.I("S");
            using (var printServer = new PrintServer())
            {
                try
                {
                    printServer.GetPrintQueue(string.IsNullOrEmpty(printerType) ? this.PrinterTypeValue : printerType);
                }
                catch (Exception e)
                {
                    _logUtil.I(e.ToString() + "【 return 】");
                    return false;
                }
            }
            _logUtil.I("E");

            return true;
        }

        private bool IsDriverEnabled()
        {
            _logUtil.I("S");

            if (!IsPrintDriverEnabled(null))
            {
                return false;
            }

            _logUtil.I("E");

            return true;
        }

        private bool CheckPrinterTypes()
        {
            // Selects the first local queue that IsSimpleDriver rejects, through the
            // PrinterTypeValue setter so the full refresh runs. Returns false when there are no
            // queues or none qualifies.
            _logUtil.I("S");

            using (var server = new LocalPrintServer())
            {
                var allPrinterNames = server.GetPrintQueues().Select(queue => queue.FullName);
                _logUtil.I("CheckPrinterTypes() = " + string.Join(",", allPrinterNames));
                if (!allPrinterNames.Any())
                {
                    return false;
                }

                foreach (var printerName in allPrinterNames)
                {
                    if (!IsSimpleDriver(printerName))
                    {
                        this.PrinterTypeValue = printerName;
                        _logUtil.I("this.PrinterTypeValue = " + printerName + " 【 return 】");
                        return true;
                    }
                }
            }

            _logUtil.I("E");

            return false;
        }

        private bool IsCheckRequired(bool isReset)
        {
            // Reads the request flag and, when isReset is true, clears it in the same locked step,
            // so no request can be set between the read and the clear.
            _logUtil.I("S");
            bool isCheckRequired = false;
            lock (_syncCheckRequired)
            {
                isCheckRequired = this._isCheckRequired;
                if (isReset)
                {
                    this._isCheckRequired = false;
                }
                _logUtil.I("isCheckRequired = " + this._isCheckRequired);
            }

            _logUtil.I("E");

            return isCheckRequired;
        }

        private void SetCheckRequired(bool isCheckRequired)
        {
            _logUtil.I("S");
            lock (_syncCheckRequired)
            {
                if (this._isCheckRequired != isCheckRequired)
                {
                    this._isCheckRequired = isCheckRequired;
                }
                _logUtil.I("isCheckRequired = " + this._isCheckRequired);
            }

            _logUtil.I("E");
        }


        /// <summary>
        ///  Is it execute PaperMismatch check?
        /// </summary>
        public Task CheckPrinterSettingsASync()
        {
            // Runs one mismatch check through TaskUtil.Run. TryEnter with a zero timeout never
            // waits. If another check holds _syncobj, this call only sets the request flag so the
            // running check loops once more, and it does no check of its own. Exceptions are
            // logged and not rethrown.
            return TaskUtil.Run(() =>
            {
                var isLock = false;
                try
                {
                    Monitor.TryEnter(_syncobj, 0, ref isLock);
                    if (isLock)
                    {
                        _logUtil.I("CheckPrinterSettingsASync.S");
                        var state = this.CheckPrinterSettings();

                        // With no media list passed, a missing printer yields Match, so here the
                        // flag turns true only for MisMatch.
                        this.IsMismatchedPrintSettings = (state != PrinterStatusType.Match);
                        _logUtil.I("CheckPrinterSettingsASync.E");
                    }
                    else
                    {
                        this.SetCheckRequired(true);
                        _logUtil.I("CheckPrinterSettingsASync.already chacking");
                    }
                }
                catch (Exception ex)
                {
                    _logUtil.I(ex.ToString());
                    return;
                }
                finally
                {
                    if (isLock)
                    {
                        Monitor.Exit(_syncobj);
                    }
                }
            });
        }

        private PrinterStatusType CheckPrinterSettings(Dictionary<int, string> selectedMediaList = null)
        {
            // Repeats the check while a new request arrived during the pass. Each pass asks the
            // printer for its paper path entries. When IsExecPaperMismatchCheck agrees, it starts
            // from MisMatch and looks for one entry matching the current selection. A
            // PrinterNotFoundException ends the loop with CommunicationError if a media list was
            // given, and Match otherwise. Other exceptions are logged, and the status reached so
            // far is returned.
            _logUtil.I("CheckPrinterSettings.S");
            this.SetCheckRequired(false);
            var mismatchedCheckStatus = PrinterStatusType.Match;
            try
            {
                do
                {
                    List<EPESCAPE_STRUCT_PAPERPATHINFO> settings = null;

                    // どちらの値も、number > 0のタイミングでエラー以外で返却されない。
                    // たまに、プリンターフォルダの選択からexec -> PubStatus.EPS_ERR_PRINTER_NOTFOUNDが
                    // 返却される。
                    try
                    {
                        settings = PrinterStatus.GetPaperPathInfos(this.PrinterTypeValue).ToList<EPESCAPE_STRUCT_PAPERPATHINFO>();
                    }
                    catch (PrinterNotFoundException)
                    {
                        // 選択しようとしているプリンターを１回目に選択:設定総読込の後にExec
                        //   この時点では、Fileから取得した情報で満たされている
                        // 選択しようとしているプリンターを2回目を選択: プリンターフォルダへいき、ジャストインタイムモードをoffにする。
                        // 2回目の選択(OK):
                        //   プリンター総読込
                        //   この時点では反映されていない。
                        //   exec->ジャストインタイムモードOff
                        //       ->想定どおりNotFound。
                        mismatchedCheckStatus = selectedMediaList != null ?
                          PrinterStatusType.CommunicationError
                          : PrinterStatusType.Match;
                        break;
                    }

                    // The flag is cleared again after the query, so requests made while the query
                    // ran do not cause another pass.
                    this.SetCheckRequired(false);

                    if (settings != null
                        && settings.Count() > 0
                        && this.IsExecPaperMismatchCheck(settings))
                    {
                        mismatchedCheckStatus = PrinterStatusType.MisMatch;
                        foreach (var setting in settings)
                        {
                            // For auto paper feeder
                            if (ContainsPaperFeederValue(settings))
                            {
                                if ((this.PaperFeederValue != setting.wPaperPathID)
                                    || (this.MediaCategoryValue != setting.wPaperSizeID)
                                    || (this.MediaTypeValue != setting.wPaperTypeID))
                                {
                                    // no-match case:
                                }
                                else
                                {
                                    mismatchedCheckStatus = PrinterStatusType.Match;
                                    break;
                                }
                            }
                            else
                            // For non auto paper feeder
                            {
                                if ((this.MediaCategoryValue == setting.wPaperSizeID)
                                    && (this.MediaTypeValue == setting.wPaperTypeID))
                                    // match:
                                {
                                    mismatchedCheckStatus = PrinterStatusType.Match;
                                    break;
                                }
                            }

                            // Descriptions are written only for paths already keyed in
                            // selectedMediaList, and only for the entries examined before a match
                            // ends the loop.
                            if (selectedMediaList != null)
                            {
                                var paperInfo = _pic.GetSourceName(setting.wPaperPathID) + ": "
                                    + _pic.GetPageName(setting.wPaperSizeID) + ", "
                                    + _pic.GetMediaName(setting.wPaperTypeID);
                                if (selectedMediaList.ContainsKey(setting.wPaperPathID))
                                {
                                    selectedMediaList[setting.wPaperPathID] = paperInfo;
                                }
                            }
                        }

                    }
                    settings.Clear();
                    settings = null;

                } while (this.IsCheckRequired(true));
            }
            catch (Exception ex)
            {
                _logUtil.I(ex.ToString());
            }
            finally
            {
                _logUtil.I("mismatchedCheckStatus = " + mismatchedCheckStatus);
            }

            _logUtil.I("CheckPrinterSettings.E");

            return mismatchedCheckStatus;
        }

        private bool ContainsPaperFeederValue(IEnumerable<EPESCAPE_STRUCT_PAPERPATHINFO> settings)
        {
            // True when the current feeder id, cast to the ushort type of wPaperPathID, is among
            // the reported paths.
            return settings.Select(setting => setting.wPaperPathID).Contains((ushort) this.PaperFeederValue);
        }

        /// <summary>
        /// パレットパス、メディアカテゴリ - ページ、メディアタイプをキーに検査を続行するかチェック。
        /// パレットパスの自動給紙と比較する場合は、
        /// 全ての paperFeedersInfo の AllPageID をチェックしてもいいが
        /// ターゲットが M-1061、とりあえず例外条件を求められた大切さだけ担保しておく
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        private bool IsExecPaperMismatchCheck(List<EPESCAPE_STRUCT_PAPERPATHINFO> settings)
        {
            // 自動給紙以外の場合はそのまま比較してよいというルール
            if (ContainsPaperFeederValue(settings))
            {
                return true;
            }

            // パレットが「自動給紙」で自動給紙に存在しない場合は通常以上の処理は必要ないと判断されるというルール
            if (!_autoFeederIds.Contains(this.PaperFeederValue))
            {
                return false;
            }

            // For an automatic feeder that is not among the paths, the check goes ahead only if
            // some reported path found in the cache allows the current size under either margin.
            // Example: with feeder PAPERFEEDER_AUTO, paths 1 and 2, path 2 cached with size 50
            // under margins 1, and current size 50, the result is true. Uncached paths add
            // nothing.
            var allPageIdsForAutoFeeder = new List<int>();
            foreach (var setting in settings)
            {
                if (this._paperFeedersInfo.ContainsKey(setting.wPaperPathID))
                {
                    var paperFeedersInfo = this._paperFeedersInfo[setting.wPaperPathID];
                    allPageIdsForAutoFeeder.AddRange(paperFeedersInfo.enableMarginsPageIds);
                    allPageIdsForAutoFeeder.AddRange(paperFeedersInfo.enableNoMarginsPageIds);
                }
            }

            if (allPageIdsForAutoFeeder.Contains(this.MediaCategoryValue))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 現在の印刷設定から用紙サイズと印刷可能領域を更新する。
        /// </summary>
        public void UpdateCanvasSize()
        {
            // Recomputes the paper and printable rectangles from _pic's printing info. All five
            // settings are pushed into _pic with margins 1 before reading, so the geometry is
            // always that of the bordered layout. The borderless choice is restored afterwards.
            _logUtil.I("S");

            // The printer is specified again only when its name differs from the one the last full
            // printer refresh recorded.
            if (_currentPrinterTypeValue != this.PrinterTypeValue)
            {
                this._pic.PrinterSpecifies(this.PrinterTypeValue);
            }

            var isSimple = this._pic.GetPrinterType().lPrinterYear <= 0;

            this._pic.SetSourceId(this.PaperFeederValue);
            this._pic.SetMargins(1);
            this._pic.SetPageId(this.MediaCategoryValue);
            this._pic.SetMediaId(this.MediaTypeValue);
            this._pic.SetQualityId(this.PrintQualityValue);

            var printInfo = this._pic.GetPrintingInfo();
            Size sizePaper = printInfo.xyRealPaperSize;
            Size sizePrint = printInfo.xyPaperSize;
            Size dpi = printInfo.xyRealResolution;
            // Reported sizes are scaled by 360 divided by the reported resolution on each axis.
            // Example: at 720 the factor is 0.5, so a print width of 2880 becomes 1440. With
            // PhysicalOffsetX 36, the clip X is 18 and the clip width is 1440 - 2 × 18 = 1404.
            double rateX = 360 / dpi.Width;
            double rateY = 360 / dpi.Height;

            _logUtil.I(string.Format(System.Globalization.CultureInfo.InvariantCulture, "info = {0},  paperSize ={1}, printSize = {2}, dpi.Height = {3}, dpi.Width = {4} rateX = {5}, rateY = {6}",
                printInfo, sizePaper, sizePrint, dpi.Height, dpi.Width, rateX, rateY));

            // ベースサイズ
            this._baseRect.X = 0;
            this._baseRect.Y = 0;
            this._baseRect.Width = sizePaper.Width * rateX;
            this._baseRect.Height = sizePaper.Height * rateY;


            // クリップサイズ
            this._clipRect.X = printInfo.PhysicalOffsetX * rateX;
            this._clipRect.Y = printInfo.PhysicalOffsetY * rateY;
            // The same offset is taken off both sides of the printing size, so the clip is centred
            // on it.
            this._clipRect.Width = sizePrint.Width * rateX - this._clipRect.X * 2;
            this._clipRect.Height = sizePrint.Height * rateY - this._clipRect.Y * 2;

            this.PaperWidth = sizePrint.Width * rateX;
            this.PaperHeight = sizePrint.Height * rateY;


            _logUtil.I(string.Format(System.Globalization.CultureInfo.InvariantCulture, "_baseRect.Width = {0},  _baseRect.Height ={1}, _clipRect.X = {2}, _clipRect.Y = {3}, _clipRect.Width = {4} _clipRect.Height = {5}, this.PaperWidth = {6},this.PaperHeight = {7} ",
                this._baseRect.Width, this._baseRect.Height, this._clipRect.X, this._clipRect.Y, this._clipRect.Width, this._clipRect.Height,
                this.PaperWidth, this.PaperHeight));


            this._pic.SetMargins(this._isBorderless ? 0 : 1);

            _logUtil.I("E");
        }

        #endregion

        /// <summary>
        /// 保存設定情報を取得
        /// </summary>
        /// <returns></returns>
        public virtual string GetSavedPrinterName()
        {
            // The base returns an empty string. LoadSettings then falls back to the first printer,
            // and CheckCurrentPrinter without checkOnlyExist reports false unless a subclass
            // overrides this.
            return "";
        }

        /// <summary>
        /// 保存設定情報に保存
        /// </summary>
        /// <param name="printerName"></param>
        public virtual void SetSavedPrinterName(string printerName)
        {
        }

        /// <summary>
        /// 設定内容取得
        /// </summary>
        public virtual void LoadSettings()
        {
            // Copies the printer list without notifications and resets the size codes and border
            // type. It then selects the saved printer, or the first listed one, through
            // PrinterTypeValue so the full refresh runs. Nothing changes when the shared list is
            // null or empty.
            if (CopyPrinterList())
            {
                EnableMediaCategories = _supportPaperSize;
                CurrentBorderType = 0;
                var selectedPrinterName = this.PrinterTypes.FirstOrDefault(o => o.Name == GetSavedPrinterName())?.Name ?? this.PrinterTypes.First()?.Name;

                    this.PrinterTypeValue = selectedPrinterName;
            }
        }

        /// <summary>
        /// 設定内容保存
        /// </summary>
        public virtual void SaveSettings()
        {
        }

        /// <summary>
        /// PrinterList保存
        /// </summary>
        /// <returns></returns>
        public bool CopyPrinterList()
        {
            // Copies the shared PrintManager list into a new collection, so later adds or removes
            // on either collection do not affect the other. The field is written directly, so no
            // PropertyChanged or SettingListChanged is raised.
            var tempMedias = PrintManager.GetInstance().PrinterTypes;
            if (tempMedias == null || tempMedias.Count == 0)
            {
                return false;
            }

            var tempMedias2 = new ObservableCollection<PrinterType>(tempMedias);
            this._printerTypes = tempMedias2;

            return true;
        }

        public virtual bool CheckCurrentPrinter( bool checkOnlyExist = false )
        {
            // With checkOnlyExist, only asks whether the saved printer is installed. Otherwise it
            // needs a non-empty saved name that PrintManager reports as available.
            _logUtil.I("S");

            var savedPrinterName = this.GetSavedPrinterName();
            var pm = PrintManager.GetInstance();
            if (checkOnlyExist)
            {
                return pm.IsInstalledPrinter(savedPrinterName);
            }
            else
            {
                if (!string.IsNullOrEmpty(savedPrinterName) && pm.IsAvailablePrinter(savedPrinterName))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// デフォルトプリンタとして指定したプリンタを設定
        /// </summary>
        /// <param name="printerName"></param>
        public bool SetDefaultPrinter(string printerName)
        {
            // Sets the force flag first, so the assignment below refreshes even when printerName
            // is already selected. When the saved printer is still valid, nothing is assigned and
            // false is returned. The flag then stays set, so the next PrinterTypeValue assignment
            // runs the full refresh even for an unchanged name.
            this._printerTypeUpdateFlag = true;
    
            // 保存されているプリンタ名が有効なら更新を行わない
            if (!this.CheckCurrentPrinter())
            {
                EnableMediaCategories = _supportPaperSize;
                CurrentBorderType = 0;
                this.PrinterTypeValue = printerName;
                return true;
            }

            
            return false;
        }

    }
}
