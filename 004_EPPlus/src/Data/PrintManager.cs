/*
 * Holds the print settings the UI binds to (printer, paper source, paper size, media type,
 * quality, border mode, two-sided mode and page range) and keeps them within what the printer
 * driver allows. Each selected value is pushed into the long-lived PicClr instance _pic. A change
 * cascades: a new printer reprobes the source and duplex tables, and a new size runs
 * OnMediaCategoryUpdated, which rebuilds the border, source, media, quality, two-sided and page
 * lists in that order. Each rebuild may reset its own value. The capability tables
 * _paperFeedersInfo and _duplexInfo are probed once per printer and then filter the lists without
 * further driver calls. The ForBinding properties defer writes through the dispatcher, and a
 * printer check compares the selection with the paper the printer reports as loaded.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using epc;
using System.Printing;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Xps;
using System.Windows.Documents;
using System.Windows.Xps.Serialization;
using EPPlus.Util;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using EPPlus.UI;
using System.Linq;
using System.Threading.Tasks;
using MessageBoxUtil = EPPlus.Util.MessageBoxUtil;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.ExceptionServices;

namespace EPPlus.Data
{
    public partial class PrintManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Says which option list was replaced when SettingListChanged fires. PrintPage exists here
        /// but has no counterpart in ListValueType.
        /// </summary>
        public enum ListItemType
        {
            PrinterType = 0,
            PaperFeeder,
            MediaCategory,
            MediaType,
            PrintQuality,
            Borderless,
            TwoSidePrint,
            PrintPage
        };
        /// <summary>
        /// Event data for SettingListChanged. It carries only the kind of list that changed, so
        /// handlers must read the new collection from the manager itself.
        /// </summary>
        internal class ListItemChangedEventArgs : EventArgs
        {
            private readonly ListItemType _type;

            public ListItemChangedEventArgs(ListItemType type)
            {
                _type = type;
            }

            public ListItemType Type
            {
                get { return _type; }
            }
        }

        /// <summary>
        /// Says which selected value SettingValueChanged reports. The setters also raise it when
        /// they refuse a change because the queue is unavailable, so a handler can pull the
        /// unchanged value back into the UI.
        /// </summary>
        public enum ListValueType
        {
            PrinterType = 0,
            PaperFeeder,
            MediaCategory,
            MediaType,
            PrintQuality,
            Borderless,
            TwoSidePrint
        };
        internal class ListValueChangedEventArgs : EventArgs
        {
            private readonly ListValueType _type;

            public ListValueChangedEventArgs(ListValueType type)
            {
                _type = type;
            }

            public ListValueType Type
            {
                get { return _type; }
            }
        }

        /// <summary>
        /// Result of comparing the selection with the paper the printer reports. CommunicationError
        /// (-1) comes only from the synchronous check when the printer cannot be reached; Match is
        /// 0; MisMatch (1) means no reported paper path fits the selection.
        /// </summary>
        public enum PrinterStatusType
        {
            CommunicationError = -1,
            Match = 0,
            MisMatch = 1
        };
        /// <summary>
        /// Event data for the synchronous check's result. For MisMatch the constructor flattens the
        /// per-source descriptions into one string; for any other status SelectedMedias stays
        /// empty.
        /// </summary>
        internal class ShowMismatchedCheckStatusEventArgs : EventArgs
        {
            private readonly PrinterStatusType _mismatchedCheckStatus;
            private readonly string _selectedMedias;
            public ShowMismatchedCheckStatusEventArgs(PrinterStatusType mismatchedCheckStatus,
                Dictionary<int, string> selectedMediaList)
            {
                _mismatchedCheckStatus = mismatchedCheckStatus;
                _selectedMedias = "";
                if (_mismatchedCheckStatus == PrinterStatusType.MisMatch)
                {
                    foreach (KeyValuePair<int, string> selectedMedia in selectedMediaList)
                    {
                        // Sources the printer did not describe keep an empty value and are
                        // skipped. For example, {7: "", 4: "Tray: A4, Plain"} gives "Tray: A4,
                        // Plain" followed by one newline.
                        if (!string.IsNullOrEmpty(selectedMedia.Value))
                        {
                            _selectedMedias += selectedMedia.Value + Environment.NewLine;
                        }
                    }
                }
            }

            public PrinterStatusType MismatchedCheckStatus
            {
                get { return _mismatchedCheckStatus; }
            }
            public string SelectedMedias
            {
                get { return _selectedMedias; }
            }
        }

        /// <summary>
        /// These are plain delegate fields rather than events, so any code in the assembly can
        /// invoke or replace them. Every raise site in this class checks for null first.
        /// </summary>
        internal delegate void SettingListChangedEventHandler(object sender, ListItemChangedEventArgs e);
        internal SettingListChangedEventHandler SettingListChanged;

        internal delegate void SettingValueChangedEventHandler(object sender, ListValueChangedEventArgs e);
        internal SettingValueChangedEventHandler SettingValueChanged;

        internal delegate void ShowMismatchedCheckStatusEventHandler(object sender, ShowMismatchedCheckStatusEventArgs e);
        internal ShowMismatchedCheckStatusEventHandler ShowMismatchedCheckStatus;

        /// <summary>
        /// Shared instance, created on the first GetInstance call. The public constructors can
        /// still create independent instances, such as the copy made by PrintManager(PrintManager).
        /// </summary>
        private static PrintManager _instance = null;

        public static PrintManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new PrintManager();
            }
            return _instance;
        }

        /// <summary>
        /// Raise helpers for the three delegates. Most property setters below invoke the delegates
        /// inline instead.
        /// </summary>
        private void OnListItemChanged(ListItemType type)
        {
            if (SettingListChanged != null)
                SettingListChanged(this, new ListItemChangedEventArgs(type));
        }

        private void OnListValueChanged(ListValueType type)
        {
            if (SettingValueChanged != null)
                SettingValueChanged(this, new ListValueChangedEventArgs(type));
        }

        private void OnShowMismatchedCheckStatus(PrinterStatusType mismatchedCheckStatus, Dictionary<int, string> selectedMedialist)
        {
            if (ShowMismatchedCheckStatus != null)
                ShowMismatchedCheckStatus(this, new ShowMismatchedCheckStatusEventArgs(mismatchedCheckStatus, selectedMedialist));
        }

        //-------------------------------------------
        #region Classes

        public class PrinterType
        {
            /// <summary>
            /// Name is the queue's full name, used as PrinterTypeValue. DriverName is that queue's
            /// driver name, or empty when InitPrinterTypes could not open the queue.
            /// </summary>
            public string Name { get; set; }
            public string DriverName { get; set; }
        }

        /// <summary>
        /// A paper source offered to the UI. Value is the source id the driver reports with
        /// margins, and BorderlessValue the id it reports with margins 0. PreparePrint switches to
        /// BorderlessValue for borderless jobs.
        /// </summary>
        public class PaperFeeder
        {
            public string Name { get; set; }
            public bool IsDefault { get; set; }
            public int Value { get; set; }
            public int BorderlessValue { get; set; }
        }

        /// <summary>
        /// A paper size entry. Value is the driver page id. MediaId is its code from
        /// _categoryToMediaIdTable, or the template's special media code in disc label, jacket and
        /// ID card modes.
        /// </summary>
        public class MediaCategory
        {
            public string Name { get; set; }
            public bool IsDefault { get; set; }
            public int Value { get; set; }
            public string MediaId { get; set; }
        }

        /// <summary>
        /// A media type entry, built by UpdateMediaType from the media ids the driver enables for
        /// the current settings.
        /// </summary>
        public class MediaType
        {
            public string Name { get; set; }
            public bool IsFineQualitySupported { get; set; }
            public bool IsDefault { get; set; }
            public int Value { get; set; }
        }

        /// <summary>
        /// A quality entry, built by UpdatePrintQuality from _pic's enabled quality ids.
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
        /// Value true means borderless. UpdateBorderlesses lists one or both options depending on
        /// what the size and template allow.
        /// </summary>
        public class Borderless
        {
            public string Name { get; set; }
            public bool IsDefault { get; set; }
            public bool Value { get; set; }
        }

        public class CutoffLine
        {
            public string Name { get; set; }
            public bool IsDefault { get; set; }
            public bool Value { get; set; }
        }

        public class TwoSidePrint
        {
            public string Name { get; set; }
            public bool IsDefault { get; set; }
            public TwoSidePrintType Value { get; set; }
        }

        /// <summary>
        /// Value 0 means all pages and 1 means the current page, matching the order of Types.
        /// </summary>
        public class PrintPage
        {
            public string Name { get; set; }
            public int Value { get; set; }

            public enum Types
            {
                AllPage,
                CurrentPage
            }
        }

        /// <summary>
        /// Capabilities of one paper source, probed once per printer by GetPaperFeedersInfo. The
        /// three page id lists (all sizes, sizes allowed with margin 0, sizes allowed with margin
        /// 1) let later filtering run without asking the driver again. AllDiscMedias is filled only
        /// for the disc-label source.
        /// </summary>
        private class PaperFeedersInfo
        {
            public int[] AllPageIds;
            public int[] enableNoMarginsPageIds;
            public int[] enableMarginsPageIds;
            public int[] AllDiscMedias;
            public string Name;
            public int Value;
            public bool IsDefault;
            public int BorderlessValue;
        }

        /// <summary>
        /// Capabilities of one duplex mode, probed by GetDuplexInfo. It holds one exclusive entry
        /// per margin setting (0 or 1) the driver accepted in that mode, each with the page sizes
        /// and media types still allowed.
        /// </summary>
        private class DuplexInfo
        {
            public string Name;
            public bool IsDefault;
            public int Value;
            public List<DuplexExclusiveInfo> ExclusiveInfoList;
        }

        private class DuplexExclusiveInfo
        {
            public int marginValue;
            public int[] enablePaperSizeIds;
            public int[] enableMediaTypes;
        }

        #endregion

        /// <summary>
        /// Flags tested by IsModelDependedTarget.
        /// </summary>
        public  enum ModelDependedFlag
        {
            A5_10mmMargine = 0x01
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #region SettingList

        /// <summary>
        /// The list setters down to PrintQualities compare by reference. Assigning the same
        /// collection object raises nothing; a new collection raises PropertyChanged and then
        /// SettingListChanged.
        /// </summary>
        public ObservableCollection<PrinterType> PrinterTypes
        {
            get { return _printerTypes; }
            set
            {
                if (!ReferenceEquals(_printerTypes, value))
                {
                    _printerTypes = value;
                    NotifyPropertyChanged("PrinterTypes");
                    if (SettingListChanged != null)
                        SettingListChanged(this, new ListItemChangedEventArgs(ListItemType.PrinterType));
                }
            }
        }

        public ObservableCollection<PaperFeeder> PaperFeeders
        {
            get { return _paperFeeders; }
            set
            {
                if (!ReferenceEquals(_paperFeeders, value))
                {
                    _paperFeeders = value;
                    NotifyPropertyChanged("PaperFeeders");
                    if (SettingListChanged != null)
                        SettingListChanged(this, new ListItemChangedEventArgs(ListItemType.PaperFeeder));
                }
            }
        }

        public ObservableCollection<MediaCategory> MediaCategories
        {
            get{return _mediaCategories;}
            set
            {
                if (!ReferenceEquals(_mediaCategories, value))
                {
                    _mediaCategories = value;
                    NotifyPropertyChanged("MediaCategories");
                    if (SettingListChanged != null)
                        SettingListChanged(this, new ListItemChangedEventArgs(ListItemType.MediaCategory));
                }
            }
        }

        public ObservableCollection<MediaType> MediaTypes
        {
            get { return _mediaTypes; }
            set
            {
                if (!ReferenceEquals(_mediaTypes, value))
                {
                    _mediaTypes = value;
                    NotifyPropertyChanged("MediaTypes");
                    if (SettingListChanged != null)
                        SettingListChanged(this, new ListItemChangedEventArgs(ListItemType.MediaType));
                }
            }
        }

        public ObservableCollection<PrintQuality> PrintQualities
        {
            get { return _printQualities; }
            set
            {
                if (!ReferenceEquals(_printQualities, value))
                {
                    _printQualities = value;
                    NotifyPropertyChanged("PrintQualities");
                    if (SettingListChanged != null)
                        SettingListChanged(this, new ListItemChangedEventArgs(ListItemType.PrintQuality));
                }
            }
        }

        /// <summary>
        /// From here on the list setters raise their notifications even when the same collection
        /// object is assigned again.
        /// </summary>
        public ObservableCollection<Borderless> Borderlesses
        {
            get { return _borderlesses; }
            set
            {
                _borderlesses = value;
                NotifyPropertyChanged("Borderlesses");
                if (SettingListChanged != null)
                    SettingListChanged(this, new ListItemChangedEventArgs(ListItemType.Borderless));
            }
        }

        /// <summary>
        /// Raises only PropertyChanged, because ListItemType has no member for cut-off lines.
        /// </summary>
        public ObservableCollection<CutoffLine> CutoffLines
        {
            get { return _cutoffLines; }
            set
            {
                _cutoffLines = value;
                NotifyPropertyChanged("CutoffLines");
            }
        }

        public ObservableCollection<TwoSidePrint> TwoSidePrints
        {
            get { return _twoSidePrints; }
            set
            {
                _twoSidePrints = value;
                NotifyPropertyChanged("TwoSidePrints");
                if (SettingListChanged != null)
                    SettingListChanged(this, new ListItemChangedEventArgs(ListItemType.TwoSidePrint));
            }
        }

        public ObservableCollection<PrintPage> PrintPages
        {
            get { return _printPages; }
            set
            {
                _printPages = value;
                NotifyPropertyChanged("PrintPages");
                if (SettingListChanged != null)
                    SettingListChanged(this, new ListItemChangedEventArgs(ListItemType.PrintPage));
            }
        }
        #endregion
        //-----------------------------------
        #region SelectedSetting

        public string PrinterTypeValueForBind
        {
            // Mirror of PrinterTypeValue. The setter updates it last, after all dependent lists
            // are rebuilt, so a binding to it sees the change only once the cascade is done.
            get
            {
                return _printerTypeValueForBind;
            }
            set
            {
                _printerTypeValueForBind = value;
                NotifyPropertyChanged("PrinterTypeValueForBind");
            }
        }

        /// <summary>
        /// Selecting a printer re-specifies _pic, reprobes the source table (keeping the current
        /// source as default if offered) and the duplex table (keeping the current duplex mode). It
        /// then rebuilds the size list from the last template codes and border type and runs the
        /// full size cascade. The order matters: GetEnabledMediaCategories indexes
        /// _paperFeedersInfo, so the sources must be probed first. It does nothing while
        /// EnableMediaCategories is still null.
        /// </summary>
        public string PrinterTypeValue
        {
            get { return _printerTypeValue; }
            set
            {
                if (_printerTypeValue != value)
                {
                    _logUtil.I("S");
                    _printerTypeValue = value;
                    _logUtil.I("_printerTypeValue=" + _printerTypeValue);
                    NotifyPropertyChanged("PrinterTypeValue");
                    NotifyPropertyChanged("SelectedPrinterDirverName");
                    NotifyPropertyChanged("IsPrintable");
                    PrinterSpecifies(value);
                    // Records which printer _pic was last pointed at. UpdateCanvasSize
                    // re-specifies _pic only when PrinterTypeValue differs from it.
                    _currentPrinterTypeValue = _printerTypeValue;
                    GetPaperFeedersInfo(_printerTypeValue, PaperFeederValue);
                    GetDuplexInfo(_printerTypeValue, GetDuplexValue(TwoSidePrintValue));
                    GetEnabledMediaCategories(EnableMediaCategories, CurrentBorderType);
                    OnMediaCategoryUpdated();
                    if (SettingValueChanged != null)
                        SettingValueChanged(this, new ListValueChangedEventArgs(ListValueType.PrinterType));

                    PrinterTypeValueForBind = value;
                    _logUtil.I("E");
                }
            }
        }

        /// <summary>
        /// Binding entry point. The write is queued on the current thread's dispatcher instead of
        /// run inline, so the whole cascade, which can change other bound values or show an alert,
        /// runs after the binding update has finished. The getter returns the real value, so an
        /// unchanged value queues nothing.
        /// </summary>
        public string PrinterTypeValueForBinding
        {
            get { return PrinterTypeValue; }
            set
            {
                if (PrinterTypeValue != value)
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        PrinterTypeValue = value;
                    }));
            }
        }

        /// <summary>
        /// Stores the source id, pushes it to _pic, reapplies the current margin mode and then
        /// refreshes media types, two-sided modes and page choices, which depend on the source. If
        /// IsDriverEnabled fails (it shows an alert), the old value is kept and SettingValueChanged
        /// still fires so the UI can show the old value again.
        /// </summary>
        public int PaperFeederValue
        {
            get { return _paperFeederValue; }
            set
            {
                if (_paperFeederValue != value)
                {
                    _logUtil.I("S");
                    if (!IsDriverEnabled())
                    {
                        if (SettingValueChanged != null)
                            SettingValueChanged(this, new ListValueChangedEventArgs(ListValueType.PaperFeeder));
                        return;
                    }

                    _paperFeederValue = value;
                    _logUtil.I("_paperFeederValue=" + _paperFeederValue);
                    _pic.SetSourceId(value);
                    NotifyPropertyChanged("PaperFeederValue");
                    NotifyPropertyChanged("PaperFeederName");

                    // ID card mode is not excluded here, unlike the IsBorderless setter.
                    // PreparePrint forces margins for ID card jobs later.
                    _pic.SetMargins(_isBorderless ? 0 : 1);
                    UpdateMediaType();
                    UpdateTwoSidePrint();
                    UpdatePrintPage();
                    NotifyPropertyChanged("IsPrintable");

                    if (SettingValueChanged != null)
                        SettingValueChanged(this, new ListValueChangedEventArgs(ListValueType.PaperFeeder));
                    _logUtil.I("E");
                }
            }
        }
        /// <summary>
        /// Deferred in the same way as PrinterTypeValueForBinding.
        /// </summary>
        public int PaperFeederValueForBinding
        {
            get { return PaperFeederValue; }
            set
            {
                if (PaperFeederValue != value)
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        PaperFeederValue = value;
                    }));
            }
        }

        /// <summary>
        /// Looks the name up in the current PaperFeeders list. It is null when the value is not
        /// listed, for example a source offered only for another size.
        /// </summary>
        public string PaperFeederName
        {
            get
            {
                var paperFeeder = PaperFeeders.FirstOrDefault(o => o.Value == PaperFeederValue);
                return paperFeeder == null ? null : paperFeeder.Name;
            }
        }
        /// <summary>
        /// Layout restriction set from the template. -1 or 0 allow both layouts, 1 allows only
        /// bordered and 2 only borderless, as the switches in GetEnabledMediaCategories and
        /// UpdateBorderlesses read it.
        /// </summary>
        public int CurrentBorderType
        {
            get { return _currentBorderType; }
            set
            {
                _currentBorderType = value;
            }
        }

        /// <summary>
        /// Copy of the size codes last given to GetEnabledMediaCategories or
        /// UpdateEnableMediaCategories. PrinterTypeValue passes it back in to rebuild the size list
        /// for a new printer.
        /// </summary>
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

        /// <summary>
        /// Like PrinterTypeValueForBind, set only at the end of the MediaCategoryValue cascade.
        /// </summary>
        public int MediaCategoryValueForBind
        {
            get
            {
                return _mediaCategoryValueForBind;
            }
            set
            {
                _mediaCategoryValueForBind = value;
                NotifyPropertyChanged("MediaCategoryValueForBind");
            }
        }

        /// <summary>
        /// A size change runs OnMediaCategoryUpdated, which pushes the page id and rebuilds every
        /// dependent list, and then takes MediaId from the list entry with the same Value. If no
        /// entry matches, MediaId keeps its previous code.
        /// </summary>
        public int MediaCategoryValue
        {
            get { return _mediaCategoryValue; }
            set
            {
                if (_mediaCategoryValue != value)
                {
                    _logUtil.I("S");
                    if (!IsDriverEnabled())
                    {
                        if (SettingValueChanged != null)
                            SettingValueChanged(this, new ListValueChangedEventArgs(ListValueType.MediaCategory));
                        return;
                    }

                    _mediaCategoryValue = value;
                    _logUtil.I("_mediaCategoryValue=" + _mediaCategoryValue);
                    NotifyPropertyChanged("MediaCategoryValue");
                    NotifyPropertyChanged("MediaCategoryName");
                    NotifyPropertyChanged("IsPrintable");
                    OnMediaCategoryUpdated();
                    foreach (var mediaCategory in MediaCategories)
                    {
                        if (mediaCategory != null && mediaCategory.Value == value)
                        {
                            MediaId = mediaCategory.MediaId;
                            break;
                        }
                    }
                    MediaCategoryValueForBind = value;
                    _logUtil.I("E");
                }
            }
        }
        /// <summary>
        /// Deferred in the same way as PrinterTypeValueForBinding.
        /// </summary>
        public int MediaCategoryValueForBinding
        {
            get { return MediaCategoryValue; }
            set
            {
                if (MediaCategoryValue != value)
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        MediaCategoryValue = value;
                    }));
            }
        }
        public string MediaCategoryName
        {
            get
            {
                // The stored id is converted first because HAGAKI/HAGAKI_BUSINESS and A6/A6_2 are
                // pairs of ids for one size, and only one of each pair may be listed for the
                // current source. For those ids the conversion also normalizes PaperFeederValue,
                // so reading this name can change the source. IsPrintable requires a non-null
                // result.
                int mediaCategoryValue = ConvertMediaCategoryValue(_mediaCategoryValue);
                var mediaCategory = _mediaCategories.FirstOrDefault(x => x.Value == mediaCategoryValue);

                return (mediaCategory == null) ? null : mediaCategory.Name;
            }
        }

        /// <summary>
        /// Pushes the media id to _pic and then refreshes quality, two-sided modes and page
        /// choices, because the driver's allowed qualities and duplex modes depend on the media.
        /// </summary>
        public int MediaTypeValue
        {
            get { return _mediaTypeValue; }
            set
            {
                if (_mediaTypeValue != value)
                {
                    _logUtil.I("S");
                    if (!IsDriverEnabled())
                    {
                        if (SettingValueChanged != null)
                            SettingValueChanged(this, new ListValueChangedEventArgs(ListValueType.MediaType));
                        return;
                    }
                    _mediaTypeValue = value;
                    _logUtil.I("_mediaTypeValue=" + _mediaTypeValue);
                    NotifyPropertyChanged("MediaTypeValue");
                    NotifyPropertyChanged("MediaTypeName");
                    _pic.SetMediaId(value);
                    UpdatePrintQuality();
                    UpdateTwoSidePrint();
                    UpdatePrintPage();
                    if (SettingValueChanged != null)
                        SettingValueChanged(this, new ListValueChangedEventArgs(ListValueType.MediaType));
                    _logUtil.I("E");
                }
            }
        }
        public int MediaTypeValueForBinding
        {
            get { return MediaTypeValue; }
            set
            {
                if (MediaTypeValue != value)
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        MediaTypeValue = value;
                        // Runs only on this binding path, so a user's choice of duplex photo gloss
                        // media shows the information box, while programmatic assignments through
                        // MediaTypeValue do not.
                        displayMessageChangeMediaType();
                    }));
            }
        }

        public string MediaTypeName
        {
            get
            {
                var mediaType = MediaTypes.FirstOrDefault(o => o.Value == MediaTypeValue);
                return mediaType == null ? null : mediaType.Name;
            }
        }

        public bool SelectsNormalPaperMediaType => MediaTypeValue == MEDIATYPE_NORMALPAPER;

        /// <summary>
        /// Only pushes the quality id to _pic. No other list depends on quality.
        /// </summary>
        public int PrintQualityValue
        {
            get { return _printQualityValue; }
            set
            {
                if (_printQualityValue != value)
                {
                    _logUtil.I("S");
                    if (!IsDriverEnabled())
                    {
                        if (SettingValueChanged != null)
                            SettingValueChanged(this, new ListValueChangedEventArgs(ListValueType.PrintQuality));
                        return;
                    }

                    _printQualityValue = value;
                    _logUtil.I("_printQualityValue=" + _printQualityValue);
                    NotifyPropertyChanged("PrintQualityValue");
                    NotifyPropertyChanged("PrintQualityName");
                    _pic.SetQualityId(value);
                    if (SettingValueChanged != null)
                        SettingValueChanged(this, new ListValueChangedEventArgs(ListValueType.PrintQuality));
                    _logUtil.I("E");
                }
            }
            
        }
        /// <summary>
        /// Deferred in the same way as PrinterTypeValueForBinding.
        /// </summary>
        public int PrintQualityValueForBinding
        {
            get { return PrintQualityValue; }
            set
            {
                if (PrintQualityValue != value)
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        PrintQualityValue = value;
                    }));
            }
        }

        public string PrintQualityName
        {
            get
            {
                var printQuality = PrintQualities.FirstOrDefault(o => o.Value == PrintQualityValue);
                return printQuality == null ? null : printQuality.Name;
            }
        }

        /// <summary>
        /// Flipping the layout reapplies the margins to _pic and then rebuilds every list that
        /// depends on margins, starting with the sources, because each source allows a different
        /// set of sizes without margins. Assignments that do not change the value do nothing.
        /// </summary>
        public bool IsBorderless
        {
            get
            {
                return _isBorderless;
            }
            set
            {
                if (_isBorderless != value)
                {
                    _logUtil.I("S");
                    if (!IsDriverEnabled())
                    {
                        if (SettingValueChanged != null)
                            SettingValueChanged(this, new ListValueChangedEventArgs(ListValueType.Borderless));
                        return;
                    }

                    _isBorderless = value;
                    _logUtil.I("_isBorderless=" + _isBorderless);
                    NotifyPropertyChanged("IsBorderless");
                    // In ID card mode _pic's margins are left alone. UpdateBorderlesses and
                    // PreparePrint set margin 1 for ID cards.
                    if (!IsIDCardFunction)
                    {
                        _pic.SetMargins(_isBorderless ? 0 : 1);
                    }
                    UpdatePaperFeeder();
                    UpdateMediaType();
                    UpdatePrintQuality();
                    UpdateTwoSidePrint();
                    UpdatePrintPage();
                    if (SettingValueChanged != null)
                        SettingValueChanged(this, new ListValueChangedEventArgs(ListValueType.Borderless));
                    _logUtil.I("E");
                }
            }
        }

        /// <summary>
        /// Deferred in the same way as PrinterTypeValueForBinding.
        /// </summary>
        public bool IsBorderlessForBinding
        {
            get { return IsBorderless; }
            set
            {
                if (IsBorderless != value)
                {
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        IsBorderless = value;
                    }));
                }
            }
        }

        /// <summary>
        /// Only read by MakePrintingCanvas when drawing jacket pages. Nothing is sent to the
        /// driver, and the driver check used by the other setters is skipped.
        /// </summary>
        public bool IsCutoffLine
        {
            get { return _isCutoffLine; }
            set
            {
                if (_isCutoffLine != value)
                {
                    _logUtil.I("S");
                    _isCutoffLine = value;
                    _logUtil.I("_isCutoffLine=" + _isCutoffLine);
                    NotifyPropertyChanged("IsCutoffLine");
                    _logUtil.I("E");
                }
            }
        }

        /// <summary>
        /// Pushes the duplex and binding ids to _pic and rebuilds the page choices, because the
        /// current-page choice is offered only while two-sided printing is off.
        /// </summary>
        public TwoSidePrintType TwoSidePrintValue
        {
            get { return _twoSidePrintValue; }
            set
            {
                if (_twoSidePrintValue != value)
                {
                    _logUtil.I("S");
                    if (!IsDriverEnabled())
                    {
                        if (SettingValueChanged != null)
                            SettingValueChanged(this, new ListValueChangedEventArgs(ListValueType.TwoSidePrint));
                        return;
                    }

                    _twoSidePrintValue = value;
                    _logUtil.I("_twoSidePrintValue=" + _twoSidePrintValue);
                    NotifyPropertyChanged("TwoSidePrintValue");
                    SetTwoSideValueToPIC(value);
                    UpdatePrintPage();
                    if (SettingValueChanged != null)
                        SettingValueChanged(this, new ListValueChangedEventArgs(ListValueType.TwoSidePrint));
                    _logUtil.I("E");
                }
            }
        }
        public TwoSidePrintType TwoSidePrintValueForBinding
        {
            get { return TwoSidePrintValue; }
            set
            {
                if (TwoSidePrintValue != value)
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        TwoSidePrintValue = value;
                    }));
            }
        }

        /// <summary>
        /// The binding position is sent only for two-sided modes. With OFF, _pic keeps whatever
        /// position it had.
        /// </summary>
        private void SetTwoSideValueToPIC(TwoSidePrintType value)
        {
            _pic.SetDuplexId(GetDuplexValue(value));
            if (value != TwoSidePrintType.OFF)
            {
                _pic.SetBindingPositionId(GetBindingPositionValue(value));
            }
        }
        /// <summary>
        /// Starts at 1, so OFF equals DUPLEX_OFF numerically. The other members are converted to
        /// the driver's duplex id and binding side by GetDuplexValue and GetBindingPositionValue.
        /// </summary>
        public enum TwoSidePrintType
        {
            OFF = 1,
            AUTO_LONG_SIDE_BIND,
            AUTO_SHORT_SIDE_BIND,
            MANUAL_LONG_SIDE_BIND,
            MANUAL_SHORT_SIDE_BIND
        };
        /// <summary>
        /// Reduces the four two-sided choices to the driver's duplex id. Both AUTO variants give
        /// DUPLEX_AUTO (2), both MANUAL variants give DUPLEX_MANUAL (3), and OFF or any other value
        /// gives DUPLEX_OFF (1).
        /// </summary>
        private int GetDuplexValue(TwoSidePrintType value)
        {
            int result = DUPLEX_OFF;
            switch (value)
            {
                case TwoSidePrintType.AUTO_LONG_SIDE_BIND:
                case TwoSidePrintType.AUTO_SHORT_SIDE_BIND:
                    result = DUPLEX_AUTO;
                    break;
                case TwoSidePrintType.MANUAL_LONG_SIDE_BIND:
                case TwoSidePrintType.MANUAL_SHORT_SIDE_BIND:
                    result = DUPLEX_MANUAL;
                    break;
                case TwoSidePrintType.OFF:
                default:
                    result = DUPLEX_OFF;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Long-side binding maps to BINDING_POSITION_LEFT and short-side binding to
        /// BINDING_POSITION_TOP. RIGHT and BOTTOM are never produced here.
        /// </summary>
        private int GetBindingPositionValue(TwoSidePrintType value)
        {
            int result = BINDING_POSITION_LEFT;
            switch (value)
            {
                case TwoSidePrintType.AUTO_LONG_SIDE_BIND:
                case TwoSidePrintType.MANUAL_LONG_SIDE_BIND:
                    result = BINDING_POSITION_LEFT;
                    break;
                case TwoSidePrintType.AUTO_SHORT_SIDE_BIND:
                case TwoSidePrintType.MANUAL_SHORT_SIDE_BIND:
                    result = BINDING_POSITION_TOP;
                    break;
                case TwoSidePrintType.OFF:
                default:
                    result = BINDING_POSITION_LEFT;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Plain value with no driver side effect. SetDefaultPrintPageValue keeps it among the
        /// values offered in PrintPages.
        /// </summary>
        public int PrintPageValue
        {
            get
            {
                return _printPageValue;
            }
            set
            {
                if (_printPageValue != value)
                {
                    _logUtil.I("S");
                    _printPageValue = value;
                    _logUtil.I("_printPageValue=" + _printPageValue);
                    NotifyPropertyChanged("PrintPageValue");
                    _logUtil.I("E");
                }
            }
        }

        /// <summary>
        /// Written by both printer checks. Any non-zero status counts, so CommunicationError sets
        /// it as well as MisMatch.
        /// </summary>
        public bool IsMismatchedPrintSettings
        {
            get { return _isMismatchedPrintSettings; }
            set
            {
                _isMismatchedPrintSettings = value;
                NotifyPropertyChanged("IsMismatchedPrintSettings");
            }
        }

        /// <summary>
        /// Size or function code of the current template, such as "A4" or MEDIAID_DISKLABEL.
        /// IsDiskLabel, IsDiskJacket1P and IsPaperSN_IC compare against it. The setter logs but
        /// raises no notification.
        /// </summary>
        public string MediaId
        {
            get { return _mediaId; }
            set
            {
                if (_mediaId != value)
                {
                    _logUtil.I("S");
                    _mediaId = value;
                    _logUtil.I("E");
                }
            }
        }

        private bool IsDiskLabel
        {
            get { return _mediaId == MEDIAID_DISKLABEL; }
        }

        private bool IsDiskJacket1P
        {
            get { return _mediaId == MEDIAID_JACKET; }
        }

        /// <summary>
        /// Asks the current project's template manager on every read, and gives false while no
        /// template is loaded. IsIDCardFunction works the same way.
        /// </summary>
        private bool IsDiskLabelFunction
        {
            get
            {
                var templateDataManager = ProjectManager.GetInstance().TemplateDataManager;
                if (templateDataManager == null)
                    return false;
                return templateDataManager.IsDiskLabelFunction();
            }
        }

        private bool IsIDCardFunction
        {
            get
            {
                var templateDataManager = ProjectManager.GetInstance().TemplateDataManager;
                if (templateDataManager == null)
                    return false;
                return templateDataManager.IsIDCardFunction();
            }
        }

        /// <summary>
        /// True for disc label and ID card templates, both printed through PAPERFEEDER_DISKLABEL.
        /// </summary>
        private bool IsDiscTrayPrintFunction
        {
            get { return IsDiskLabelFunction || IsIDCardFunction; }
        }

        public bool IsDiskJacket
        {
            get { return IsDiskJacket1P; }
        }

        private bool IsPaperSN_IC
        {
            get { return _mediaId == MEDIAID_IDCARD; }
        }

        /// <summary>
        /// Full paper rectangle in 360-per-inch canvas units, set by UpdateCanvasSize. ClipRect is
        /// the printable area inside it.
        /// </summary>
        public Rect BaseRect
        {
            get { return _baseRect; }
            private set { _baseRect = value; }
        }

        public double BaseRectWidth
        {
            get { return _baseRect.Right - _baseRect.Left; }
        }

        public double BaseRectHeight
        {
            get { return _baseRect.Bottom - _baseRect.Top; }
        }

        public Rect ClipRect
        {
            get { return _clipRect; }
            private set { _clipRect = value; }
        }

        public double ClipRectWidth
        {
            get { return _clipRect.Right - _clipRect.Left; }
        }

        public double ClipRectHeight
        {
            get { return _clipRect.Bottom - _clipRect.Top; }
        }

        /// <summary>
        /// Printable width in canvas units. It has a public setter, but UpdateCanvasSize overwrites
        /// it, and PaperHeight, on every size cascade.
        /// </summary>
        public double PaperWidth
        {
            get { return _paperWidth; }
            set { _paperWidth = value; }
        }

        public double PaperHeight
        {
            get { return _paperHeight; }
            set { _paperHeight = value; }
        }

        /// <summary>
        /// Number of copies; PerformPrint sends it as the ticket's CopyCount. IsPrintable requires
        /// it to lie between MinPages and MaxPages, which start at 1 and 99.
        /// </summary>
        public int Pages
        {
            get { return _pages; }
            set
            {
                _pages = value;
                NotifyPropertyChanged("Pages");
                NotifyPropertyChanged("IsPrintable");
            }
        }

        public int MinPages
        {
            get { return _minPages; }
            private set
            {
                _minPages = value;
                NotifyPropertyChanged("MinPages");
                NotifyPropertyChanged("IsPrintable");
            }
        }

        public int MaxPages
        {
            get { return _maxPages; }
            private set
            {
                _maxPages = value;
                NotifyPropertyChanged("MaxPages");
                NotifyPropertyChanged("IsPrintable");
            }
        }

        public string JobName
        {
            get { return _jobName; }
            set
            {
                _jobName = value;
                NotifyPropertyChanged("JobName");
            }
        }

        /// <summary>
        /// Driver name of the listed queue whose name equals the selected printer. It is null when
        /// no printer is selected or the name is not in PrinterTypes.
        /// </summary>
        public string SelectedPrinterDirverName
        {
            get
            {
                if (_printerTypes == null)
                    return null;
                var printerType = _printerTypes.FirstOrDefault(o => o.Name == _printerTypeValue);
                return printerType == null ? null : printerType.DriverName;
            }
        }

        /// <summary>
        /// Removes the fixed prefix in the pattern, matched case-insensitively at the start of the
        /// driver name together with the space after it. A name without that prefix is returned
        /// unchanged.
        /// </summary>
        public string SelectedPrinterDeviceID()
        {
            return Regex.Replace(SelectedPrinterDirverName, "^EPSON ", "", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Printable only with a printer selected, a copy count within range, a size that resolves
        /// to a listed name and a non-zero source. Evaluating MediaCategoryName can normalize
        /// PaperFeederValue as a side effect.
        /// </summary>
        public bool IsPrintable
        {
            get
            {
                return !string.IsNullOrEmpty(_printerTypeValue)
                    && _pages >= _minPages
                    && _pages <= _maxPages
                    && !string.IsNullOrEmpty(MediaCategoryName)
                    && _paperFeederValue != 0;
            }
        }

        /// <summary>
        /// PerformPrint checks it on each writing progress event; setting it true then cancels the
        /// running write.
        /// </summary>
        public bool IsCanceled
        {
            get { return _isCanceled; }
            set
            {
                _isCanceled = value;
                NotifyPropertyChanged("IsCanceled");
            }
        }

        public bool IsCancelable
        {
            get { return _isCancelable; }
            set
            {
                _isCancelable = value;
                NotifyPropertyChanged("IsCancelable");
            }
        }

        #endregion

        /// <summary>
        /// Canvas coordinates use 360 units per inch, so ChangePixelToMillimeter(360) returns 25.4.
        /// </summary>
        public const int PRINT_DPI = 360;
        public const double ONEINCH = 25.4;
        /// <summary>
        /// Source, page, media, quality, duplex and binding constants are the driver's own ids.
        /// They are compared directly with what PicClr and the printer status return.
        /// </summary>
        private const int PAPERFEEDER_DISKLABEL = 4;
        public const int PAPERFEEDER_AUTO = 7;
        public const int MEDIACATEGORY_A4 = 9;
        private const int MEDIACATEGORY_LETTER = 1;

        private const int MEDIACATEGORY_HAGAKI = 263;
        private const int MEDIACATEGORY_HAGAKI_BUSINESS = 43;
        private const int MEDIACATEGORY_A6 = 260;
        private const int MEDIACATEGORY_A6_2 = 70;
        public const int MEDIATYPE_NORMALPAPER = 1;
        private const int MEDIATYPE_PHOTOPAPER = 325;
        public const int MEDIATYPE_HAGAKI_SENDEE = 340;

        public const int PRINT_QUALITY_NORMAL = 1;

        public const int DUPLEX_OFF = 1;
        public const int DUPLEX_AUTO = 2;
        public const int DUPLEX_MANUAL = 3;
        public const int BINDING_POSITION_LEFT = 1;
        public const int BINDING_POSITION_RIGHT = 2;
        public const int BINDING_POSITION_TOP = 3;
        public const int BINDING_POSITION_BOTTOM = 4;
        private const int MEDIATYPE_DISKLABEL = 283;
        private const int MEDIATYPE_DISKLABEL_HIGHQUALITY = 335;
        private const int MEDIATYPE_DISKLABEL_PHOTO_BLACK = 385;
        private const int MEDIATYPE_DISKLABEL_HIGHQUALITY_PHOTO_BLACK = 386;
        private const int MEDIATYPE_PLASTIC_IDCARD_BORDER = 451;
        private const int MEDIATYPE_PLASTIC_IDCARD_BORDERLESS = 452;

        /// <summary>
        /// Codes used by templates and in the lookup tables below. DL, JK and IC select the disc
        /// label, jacket and ID card modes through MediaId.
        /// </summary>
        public const string MEDIAID_POSTCARD = "HG";
        public const string MEDIAID_DOUBLE_POSTCARD = "OH";
        public const string MEDIAID_A5_24HOLE = "5A";
        public const string MEDIAID_DISKLABEL = "DL";
        public const string MEDIAID_JACKET = "JK";
        public const string MEDIAID_IDCARD = "IC";
        public const string MEDIAID_LB = "LB";
        public const string MEDIAID_KG = "KG";

        private static readonly StringCollection _supportedDriverNames = new StringCollection
        {
            "EPSON PX-S5010 Series",
            "EPSON EP-881A Series",
            "EPSON EP-811A Series",
            "EPSON EP-711A Series",
            "EPSON PF-71 Series",
            "EPSON PX-S05 Series",
            "EPSON EP-879A Series",
            "EPSON EP-808A Series",
            "EPSON EP-710A Series",
            "EPSON EP-810A Series",
            "EPSON EP-880A Series",
            "EPSON EP-50V Series",
            "EPSON XP-15000 Series",
            "EPSON EW-M670FT Series",
            "EPSON ET-4750 Series",
            "EPSON L6190 Series",
            "EPSON EW-M571T Series",
            "EPSON ET-2750 Series",
            "EPSON EW-M970A3T Series",
            "EPSON ET-7750 Series",
            "EPSON EP-30VA Series",
            "EPSON EP-709A Series",
            "EPSON EP-979A3 Series",
            "EPSON PX-049A Series",
            "EPSON EW-M770T Series",
            "EPSON EP-M570T Series",
            "EPSON EP-10VA Series",
            "EPSON EP-306 Series"
        };
        /// <summary>
        /// Display names that replace the driver's A4 page name for the disc label and ID card size
        /// entries, through _mediaIdToMediaNameTable.
        /// </summary>
        private static readonly string MEDIAID_DISKLABEL_NAME = Properties.Resources.IDS_MEDIAID_DISKLABEL;
        private static readonly string MEDIAID_IDCARD_NAME = Properties.Resources.IDS_MEDIAID_CARD;
        /// <summary>
        /// Media groups used by UpdateMediaType to filter media: only disc media for disc labels,
        /// only the card type matching the margin mode for ID cards, and none of these for other
        /// paper.
        /// </summary>
        private static readonly int[] MEDIATYPE_DISKLABELS = { MEDIATYPE_DISKLABEL,
                                                     MEDIATYPE_DISKLABEL_HIGHQUALITY,
                                                     MEDIATYPE_DISKLABEL_PHOTO_BLACK,
                                                     MEDIATYPE_DISKLABEL_HIGHQUALITY_PHOTO_BLACK};
        private static readonly int[] MEDIATYPE_IDCARDS_BORDER = { MEDIATYPE_PLASTIC_IDCARD_BORDER };
        private static readonly int[] MEDIATYPE_IDCARDS_BORDERLESS = { MEDIATYPE_PLASTIC_IDCARD_BORDERLESS };
        public const int MEDIATYPE_DUPLEX_PHOTO_GLOSS = 449;
        public const int MEDIATYPE_DUPLEX_PHOTO_SEMIGLOSS = 450;
        private static readonly int[] MEDIATYPE_DUPLEX_PHOTO = { MEDIATYPE_DUPLEX_PHOTO_GLOSS,
                                                     MEDIATYPE_DUPLEX_PHOTO_SEMIGLOSS};

        /// <summary>
        /// Sources treated as automatic selection by IsExecPaperMismatchCheck. With one of these
        /// selected, a check still runs when the printer reports no path with that id.
        /// </summary>
        private static readonly int[] _autoFeederIds = { PAPERFEEDER_AUTO,
                                                      293
                                                    };
        /// <summary>
        /// Maps a driver page id to its size code. Several ids share a code (both HAGAKI ids give
        /// "HG", and both A6 ids give "A6"). GetEnabledMediaCategories drops any page size missing
        /// from this table.
        /// </summary>
        private static readonly Dictionary<int, string> _categoryToMediaIdTable = new Dictionary<int, string>()
        {
            {MEDIACATEGORY_A4, "A4"},
            {MEDIACATEGORY_LETTER, "LT"},
            {5, "LG"},
            {11, "A5"},
            {MEDIACATEGORY_A6_2, "A6"},
            {260, "A6"},
            {13, "B5"},
            {7, "HL"},
            {285, "KG"},
            {268, "6G"},
            {281, "LB"},
            {MEDIACATEGORY_HAGAKI, "HG"},
            {MEDIACATEGORY_HAGAKI_BUSINESS, "HG"},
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
            { 257, "A2"} //OT-22に対応するため
        };
        /// <summary>
        /// Reverse lookup used by InitPrinterSettings, IsSupportedPaperSize and
        /// IsSupportedPhotoBook. Where two ids share a code only one is kept, and
        /// ConvertMediaCategoryValue swaps to the other when the source lacks it. The table is
        /// static, so the constructor's write of the jacket entry applies to all instances.
        /// </summary>
        private static readonly Dictionary<string, int> _mediaIdToCategoryTable = new Dictionary<string, int>()
        {
            {"A4", MEDIACATEGORY_A4},
            {"LT", MEDIACATEGORY_LETTER},
            {"LG", 5},
            {"A5", 11},
            {"A6", MEDIACATEGORY_A6},
            {"B5", 13},
            {"HL", 7},
            {"KG", 285},
            {"6G", 268},
            {"LB", 281},
            {"HG", MEDIACATEGORY_HAGAKI},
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
            {MEDIAID_DISKLABEL, MEDIACATEGORY_A4},
            {MEDIAID_JACKET, MEDIACATEGORY_A4},
            {MEDIAID_IDCARD, MEDIACATEGORY_A4},
            { "A2", 257 } //OT-22に対応するため
        };

        public static readonly string[] _printWarningSizeTable = { "A3", "3A", "A2" };

        private static readonly Dictionary<string, string> _mediaIdToMediaNameTable = new Dictionary<string, string>()
        {
            {MEDIAID_DISKLABEL, MEDIAID_DISKLABEL_NAME},
            {MEDIAID_IDCARD, MEDIAID_IDCARD_NAME},
        };

        /// <summary>
        /// Template media keywords mapped to candidate media ids. UpdateDefaultMediaType tries them
        /// in order, and the first id present in MediaTypes wins.
        /// </summary>
        private static readonly Dictionary<string, int[]> _mediaTypeIdToValueTable = new Dictionary<string, int[]>()
        {
            {"photo", new []{MEDIATYPE_PHOTOPAPER}},
            {"address", new []{MEDIATYPE_HAGAKI_SENDEE}},
            {"duplexphoto", MEDIATYPE_DUPLEX_PHOTO},
        };

        /// <summary>
        /// DiscModeMessage is refreshed by GetDiscModePICMessage whenever InitPrinterSettings
        /// selects the disc source.
        /// </summary>
        public DriverMessage DriverMessage { get; set; } = new DriverMessage();

        /// <summary>
        /// Both locks are static. _syncobj serializes printer checks across all instances, and
        /// _syncCheckRequired guards _isCheckRequired.
        /// </summary>
        private static object _syncobj = new object();
        private static object _syncCheckRequired = new object();
        private string _printerTypeValueForBind;
        private string _printerTypeValue;
        private int _paperFeederValue;
        private string[] _enableMediaCategories;
        private int _mediaCategoryValueForBind;
        private int _mediaCategoryValue;
        private int _mediaTypeValue;
        private int _printQualityValue;
        private bool _isCutoffLine;
        private TwoSidePrintType _twoSidePrintValue;
        private int _printPageValue;
        private bool _isMismatchedPrintSettings;
        private string _mediaId;
        private Rect _baseRect;
        private Rect _clipRect;
        private double _paperWidth;
        private double _paperHeight;
        private bool _isCanceled;
        private string _currentPrinterTypeValue;
        /// <summary>
        /// Set when a background check finds another check running. CheckPrinterSettings repeats
        /// while it is set, so the later request is still served.
        /// </summary>
        private bool _isCheckRequired;
        private ObservableCollection<PrinterType> _printerTypes = new ObservableCollection<PrinterType>();
        private ObservableCollection<PaperFeeder> _paperFeeders = new ObservableCollection<PaperFeeder>();
        private ObservableCollection<MediaCategory> _mediaCategories = new ObservableCollection<MediaCategory>();
        private ObservableCollection<MediaType> _mediaTypes = new ObservableCollection<MediaType>();
        private ObservableCollection<PrintQuality> _printQualities = new ObservableCollection<PrintQuality>();
        private ObservableCollection<Borderless> _borderlesses = new ObservableCollection<Borderless>();
        private ObservableCollection<CutoffLine> _cutoffLines = new ObservableCollection<CutoffLine>();
        private ObservableCollection<TwoSidePrint> _twoSidePrints = new ObservableCollection<TwoSidePrint>();
        private ObservableCollection<PrintPage> _printPages = new ObservableCollection<PrintPage>();
        /// <summary>
        /// -1 means the template sets no border restriction. _isBorderless starts true, so
        /// borderless is the initial layout.
        /// </summary>
        private int _currentBorderType = -1;
        private bool _isBorderless = true;
        private int _pages = 1;
        private int _minPages = 1;
        private int _maxPages = 99;

        private string _jobName = Properties.Resources.IDS_APP_TITLE;
        private bool _isCancelable = true;
        /// <summary>
        /// Holds the current selection for the driver. GetPaperFeedersInfo, GetDuplexInfo and the
        /// static probes use their own temporary PicClr instances so they do not disturb it;
        /// GetBorderlessSupport and ChangePrinterType work on it directly. Dispose releases it.
        /// </summary>
        private PicClr _pic = new PicClr();
        EPPlus.Util.LogUtil _logUtil = EPPlus.Util.LogUtil.GetInstance();
        /// <summary>
        /// _paperFeedersInfo is keyed by probed source id and _duplexInfo by duplex id. Both are
        /// cleared and refilled when the printer changes.
        /// </summary>
        private Dictionary<int, PaperFeedersInfo> _paperFeedersInfo = new Dictionary<int, PaperFeedersInfo>();
        private Dictionary<int, DuplexInfo> _duplexInfo = new Dictionary<int, DuplexInfo>();

        /// <summary>
        /// When the selected driver is in HokusaiDriverNames, UpdateMediaType keeps only the ids in
        /// this list. The list is used only in Intersect, so repeated entries have no effect.
        /// </summary>
        private static readonly List<int> HokusaiVisibleIds = new List<int>
                                        {
            272, // PAPER SIZE_SIGN_280x280
			275, //"PAPER SIZE_GOTHIC_SIGN_325x480",
			284, // PAPER SIZE_2L
			396, // PAPER SIZE_KG 
			411, // PAPER SIZE_BUSINESS SQUARE
			314, // PAPER SIZE_B4
			350, // PAPER SIZE_9"×13"
			276, // PAPER SIZE_A2_T"
			435, // PAPER SIZE_COMMERCIAL 12_305×457"
			433, // PAPER SIZE_SHIKIROKU_305×560"
			274, // PAPER SIZE_SUPERB_SIGN_450×641"
			260, // PAPER SIZE_A6
			405, // PAPER SIZE_JIS B3 315×430"
			407, // PAPER SIZE_B3 SQUARE 320×320"
			 1, // MEDIA TYPE_NORMAL PAPER
			373, // MEDIA TYPE_HIGH QUALITY NORMAL PAPER
			283, // MEDIA TYPE_DISKLABEL_INKJET
			335, // MEDIA TYPE_HIGH QUALITY DISKLABEL_INKJET
			325, // MEDIA TYPE_PHOTO_GLOSS_PAPER
			329, // MEDIA TYPE_PHOTO_SEMI_GLOSS PAPER
			396, // PAPER SIZE_KG
			352, // MEDIA TYPE_A3 GLOSSY
			411, // PAPER SIZE_BUSINESS SQUARE
			314, // PAPER SIZE_B4
			350, // PAPER SIZE_9"×13"
			328, // MEDIA TYPE_HIGH QUALITY GLOSSY
			435, // PAPER SIZE_COMMERCIAL 12_305×457"
			433, // PAPER SIZE_SHIKIROKU_305×560"
			327, // MEDIA TYPE_MAT
			318, // MEDIA TYPE_A4 GLOSSY
			405, // PAPER SIZE_JIS B3 315×430"
			407, // PAPER SIZE_B3 SQUARE 320×320"
			407, // PAPER SIZE_B3 SQUARE 320×320"
			373, // MEDIA TYPE_HIGH QUALITY NORMAL PAPER
			319, // MEDIA TYPE_A3+ (13XX19.2)
			320, // MEDIA TYPE_SUPER_A3
			340, // MEDIA TYPE_HAGAKI SENDEE
			283, // MEDIA TYPE_DISKLABEL_INKJET
			335, // MEDIA TYPE_HIGH QUALITY DISKLABEL_INKJET
			395  // MEDIA TYPE_THIN_COATED_PAPER
                                        };

        private static readonly List<string> HokusaiDriverNames = new List<string>
                                        {
            "EPSON SC-PX1VL","EPSON SC-PX1V","EPSON SC-P700 Series", "EPSON SC-P900 Series"
                                        };
        /// <summary>
        /// Default construction also selects a printer.
        /// </summary>
        public PrintManager() : this(true)
        {
        }

        /// <summary>
        /// Builds the printer list and sets the defaults: auto source, A4 page, normal paper and
        /// code "A4". With checkPrinter it selects the printer saved in settings, or else the first
        /// listed printer the driver accepts with a positive lPrinterYear. Selecting runs the full
        /// PrinterTypeValue cascade before the cut-off line options and the "A4" MediaId are set.
        /// </summary>
        public PrintManager(bool checkPrinter)
        {
            _logUtil.I("S");
            InitPrinterTypes();
            _paperFeederValue = PAPERFEEDER_AUTO;
            _mediaCategoryValue = MEDIACATEGORY_A4;
            _mediaTypeValue = MEDIATYPE_NORMALPAPER;

            // Jacket pages use letter or A4 depending on the current region, so the jacket entry
            // is set at run time rather than in the initializer.
            _mediaIdToCategoryTable[MEDIAID_JACKET] = JacketMediaCategory;

            if (checkPrinter)
            {
                bool foundSettingPrinter = CheckPrinterTypes();
                if (!foundSettingPrinter)
                {
                    foreach (PrinterType printerType in _printerTypes)
                    {
                        if (PrinterSpecifies(printerType.Name))
                        {
                            // Assigning the property, not the field, runs the full capability
                            // probe and list rebuild for this printer.
                            PrinterTypeValue = printerType.Name;
                            break;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(PrinterTypeValue))
                {
                    _currentPrinterTypeValue = PrinterTypeValue;
                }
            }

            // The cut-off line choices are fixed: off, which is the default, and on.
            _cutoffLines.Add(new CutoffLine
            {
                Name = Properties.Resources.IDS_PRINT_CUTOFFLINE_OFF,
                Value = false,
                IsDefault = true
            });
            _cutoffLines.Add(new CutoffLine
            {
                Name = Properties.Resources.IDS_PRINT_CUTOFFLINE_ON,
                Value = true
            });

            _mediaId = "A4";

            _isMismatchedPrintSettings = false;
            _logUtil.I("E");
        }

        /// <summary>
        /// Copies only the printer list and the selected printer. Selecting the printer rebuilds
        /// the lists from the driver, so the other choices of src are not copied.
        /// </summary>
        public PrintManager(PrintManager src) : this(false)
        {
            if (src == null)
                throw new ArgumentException("PrintManager of copy source is null.");

            PrinterTypes = new ObservableCollection<PrinterType>(src.PrinterTypes.ToList());
            PrinterTypeValue = src.PrinterTypeValue;
        }

        /// <summary>
        /// Releases _pic. The finalizer does not call it.
        /// </summary>
        public void Dispose()
        {
            _pic.Dispose();
        }

        /// <summary>
        /// Probes every source of printerName on a temporary PicClr and records, per source, all
        /// page ids, the ids allowed with margins 0 and 1, its display name, and its ids in both
        /// margin modes. Only sources whose current margin is 1, or which offer a single margin
        /// mode, are recorded. When the driver does not list defaultId, its current source becomes
        /// the default. Nothing is recorded for a printer the driver rejects or whose lPrinterYear
        /// is not positive.
        /// </summary>
        private void GetPaperFeedersInfo(string printerName, int defaultId)
        {
            _logUtil.I("S");
            _paperFeedersInfo.Clear();

            using (PicClr pic = new PicClr())
            {
                if (pic.PrinterSpecifies(printerName) == 0 && pic.GetPrinterType().lPrinterYear > 0)
                {
                    int[] paperIds = pic.GetSourceIds();
                    if (!paperIds.Contains(defaultId))
                    {
                        defaultId = pic.GetSourceId();
                    }

                    foreach (int paperId in paperIds)
                    {
                        PaperFeedersInfo paperFeederInfo = new PaperFeedersInfo();

                        pic.SetSourceId(paperId);
                        paperFeederInfo.AllPageIds = pic.GetAllPageIds();

                        if (paperId == PAPERFEEDER_DISKLABEL)
                            paperFeederInfo.AllDiscMedias = pic.GetEnableMediaIds();

                        int margin = pic.GetMargins();
                        int[] margins = pic.GetEnableMargins();

                        // The list of sizes allowed without margins is probed only when margin 0
                        // is offered. Otherwise it is empty, so borderless filtering finds no size
                        // on this source.
                        if (margins.Contains(0))
                        {
                            pic.SetMargins(0);
                            paperFeederInfo.enableNoMarginsPageIds = pic.GetEnablePageIds();
                        }
                        else
                        {
                            paperFeederInfo.enableNoMarginsPageIds = new int[0];
                        }
                        pic.SetMargins(1);
                        paperFeederInfo.enableMarginsPageIds = pic.GetEnablePageIds();


                        // The source id is read again after each margin change, which gives Value
                        // for margin 1 and BorderlessValue for margin 0. A source that offers only
                        // margin 0 keeps Value at 0 and takes its name from paperId.
                        if (margin == 1 || margins.Count() == 1)
                        {
                            foreach (int marginValue in margins)
                            {
                                pic.SetMargins(marginValue);
                                if (marginValue == 1)
                                {
                                    paperFeederInfo.Value = pic.GetSourceId();
                                    paperFeederInfo.Name = pic.GetSourceName(paperFeederInfo.Value);
                                }
                                else
                                {
                                    paperFeederInfo.BorderlessValue = pic.GetSourceId();
                                }
                            }
                            if (paperFeederInfo.Name == null)
                            {
                                paperFeederInfo.Name = pic.GetSourceName(paperId);
                            }
                            // The entry is the default when defaultId equals either of its ids.
                            // The dictionary key is the probed paperId, which can differ from
                            // Value.
                            paperFeederInfo.IsDefault = ((defaultId == paperFeederInfo.Value) || (defaultId == paperFeederInfo.BorderlessValue));
                            _paperFeedersInfo.Add(paperId, paperFeederInfo);
                            _logUtil.I("PaperFeeder=" + paperId + ", Name=" + paperFeederInfo.Name);
                        }
                    }
                }
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// Records, for each duplex mode the printer offers, which page sizes and media types stay
        /// allowed with margins 0 and with margins 1. Each combination is probed on a temporary
        /// PicClr by setting the margins, then the duplex id, then pushing to the driver.
        /// Combinations the driver does not enable are left out of ExclusiveInfoList. The finally
        /// block disposes the temporary PicClr on every path.
        /// </summary>
        private void GetDuplexInfo(string printerName, int defaultId)
        {
            _logUtil.I("S");
            _duplexInfo.Clear();

            var pic = new PicClr();
            try
            {
                // Each helper first checks the driver's enabled list and returns false instead of
                // setting an unsupported value. CreateDuplexExclusiveInfo then returns null.
                bool SetDuplexToPic(int value)
                {
                    if (!pic.GetEnableDuplexIds().Contains(value))
                        return false;

                    pic.SetDuplexId(value);
                    pic.SetToDriver();
                    return true;
                }

                bool SetMarginsToPIC(int value)
                {
                    if (!pic.GetEnableMargins().Contains(value))
                        return false;

                    pic.SetMargins(value);
                    return true;
                }

                DuplexExclusiveInfo CreateDuplexExclusiveInfo(int duplexId, int marginId)
                {
                    if (!SetMarginsToPIC(marginId))
                        return null;

                    if (!SetDuplexToPic(duplexId))
                        return null;

                    return new DuplexExclusiveInfo
                    {
                        marginValue = marginId,
                        enablePaperSizeIds = pic.GetEnablePageIds(),
                        enableMediaTypes = pic.GetEnableMediaIds()
                    };
                }

                // The early returns leave _duplexInfo empty. UpdateTwoSidePrint then returns
                // before replacing TwoSidePrints.
                if (pic.PrinterSpecifies(printerName) != 0)
                {
                    return;
                }
                if (pic.GetPrinterType().lPrinterYear <= 0)
                {
                    return;
                }

                var duplexIds = pic.GetAllDuplexIds();
                if (!duplexIds.Any())
                {
                    return;
                }

                // A default the printer does not offer is replaced by the driver's current duplex
                // id, so exactly that entry gets IsDefault.
                if (!duplexIds.Contains(defaultId))
                {
                    defaultId = pic.GetDuplexId();
                }

                foreach (int duplexId in duplexIds)
                {
                    var duplexInfo = new DuplexInfo
                    {
                        Value = duplexId,
                        ExclusiveInfoList = new List<DuplexExclusiveInfo>()
                    };

                    var exclusiveInfo = CreateDuplexExclusiveInfo(duplexId, 0);
                    if (exclusiveInfo != null)
                        duplexInfo.ExclusiveInfoList.Add(exclusiveInfo);

                    exclusiveInfo = CreateDuplexExclusiveInfo(duplexId, 1);
                    if (exclusiveInfo != null)
                        duplexInfo.ExclusiveInfoList.Add(exclusiveInfo);

                    duplexInfo.IsDefault = defaultId == duplexInfo.Value;
                    _duplexInfo.Add(duplexId, duplexInfo);
                }
            }
            finally
            {
                pic?.Dispose();
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Lists the local queues whose driver name contains the fixed text in the Where filter,
        /// ignoring case, and returns their full names. The result is a deferred LINQ query, so
        /// each enumeration (the log line here, and Any or foreach in callers) runs it again.
        /// </summary>
        private static IEnumerable<string> GetEpsonPrinterNames()
        {
            var logUtil = EPPlus.Util.LogUtil.GetInstance();
            logUtil.I("S");

            using (var ps = new LocalPrintServer())
            {
                var printersList = ps.GetPrintQueues()
                    .Where(queue => queue.QueueDriver.Name.IndexOf("EPSON", StringComparison.OrdinalIgnoreCase) >= 0)
                    .Select(queue => queue.FullName);
                logUtil.I("result = " + string.Join(",", printersList) + "【 return 】");
                return printersList;
            }
        }

        /// <summary>
        /// Iterator listing the sources that offer the current size in the current margin mode:
        /// only the disc-label source when defaultId is that source, otherwise only the others. If
        /// no source matches, it tries once more with the opposite margin mode. The body runs again
        /// on each enumeration. For example, with borderless on and a size no source allows without
        /// margins, the first pass yields nothing and the second lists sources from their bordered
        /// lists.
        /// </summary>
        private IEnumerable<PaperFeeder> GetPaperFeeders(int defaultId)
        {
            _logUtil.I("S");

            // A defaultId that is not a probed source is replaced by the first probed entry's
            // Value, or by _pic's current source when nothing is probed. defaultId only decides
            // between the disc-label source and the others.
            if (!_paperFeedersInfo.ContainsKey(defaultId))
            {
                //PaperFeederValue(初期値:Auto)がデフォルト機能の給紙でない場合
                if (_paperFeedersInfo.Count > 0)
                {
                    //現在の動作 先頭に表示されているもの
                    _logUtil.I("(_paperFeedersInfo.Count > 0)");
                    var kvp = _paperFeedersInfo.First();
                    var paperFeederInfo = kvp.Value;
                    defaultId = paperFeederInfo.Value;
                    _logUtil.I("defaultId = " + defaultId);
                }
                else
                {
                    defaultId = _pic.GetSourceId();
                    _logUtil.I("defaultId = " + defaultId);
                }
            }

            bool isFind = false;
            bool isBorderless = _isBorderless;
            // At most two passes: the current margin mode, then the other one if the first found
            // nothing.
            for (int i = 0; i < 2; i++)
            {
                foreach (var paperFeederInfo in _paperFeedersInfo)
                {
                    int paperId = paperFeederInfo.Key;
                    var paperInfo = paperFeederInfo.Value;
                    var enablePageIds = isBorderless ? paperInfo.enableNoMarginsPageIds : paperInfo.enableMarginsPageIds;
                    var mediaCategoryValue = ConvertMediaCategoryValue(MediaCategoryValue);

                    if ((defaultId == PAPERFEEDER_DISKLABEL && paperId == PAPERFEEDER_DISKLABEL)
                        || (defaultId != PAPERFEEDER_DISKLABEL && paperId != PAPERFEEDER_DISKLABEL))
                    {
                        if (enablePageIds.Contains(mediaCategoryValue))
                        {
                            var paperFeeder = new PaperFeeder
                            {
                                Name = paperInfo.Name,
                                Value = paperInfo.Value,
                                IsDefault = paperInfo.IsDefault,
                                BorderlessValue = paperInfo.BorderlessValue
                            };
                            _logUtil.I("PaperFeeder=" + paperFeeder.Value + ", Name=" + paperFeeder.Name);

                            isFind = true;
                            yield return paperFeeder;
                        }
                    }
                }
                if (isFind)
                    break;

                isBorderless = !isBorderless;
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Returns true as soon as PicClr accepts one matching queue. Otherwise it sets the ref
        /// flag when a printer name is saved in settings (it never clears the flag) and returns
        /// false.
        /// </summary>
        public static bool IsInstalledPrinterDriver(ref bool IsPrinterTypeSelected)
        {
            var logUtil = EPPlus.Util.LogUtil.GetInstance();
            logUtil.I("S");

            foreach (var printerName in GetEpsonPrinterNames())
            {
                if (IsPicSupportedDriver(printerName))
                    return true;
            }

            if ((string)Properties.Settings.Default["PrinterType"] != "")
            {
                IsPrinterTypeSelected = true;
            }

            logUtil.I("E");

            return false;
        }

        /// <summary>
        /// True only when at least one matching queue exists and IsSimpleDriver holds for every one
        /// of them.
        /// </summary>
        public static bool AllSimpleDriver()
        {
            var printerNames = GetEpsonPrinterNames();

            if (!printerNames.Any())
                return false;

            return printerNames.All(printerName => IsSimpleDriver(printerName));
        }

        /// <summary>
        /// A driver counts as simple when PicClr accepts it but reports an lPrinterYear of 0 or
        /// less. A driver PicClr rejects is not simple.
        /// </summary>
        public static bool IsSimpleDriver(string printerName)
        {
            using (var pic = new PicClr())
            {
                if (pic.PrinterSpecifies(printerName) != 0)
                    return false;

                return pic.GetPrinterType().lPrinterYear <= 0;
            }
        }

        public static bool IsPicSupportedDriver(string printerName)
        {
            using (var pic = new PicClr())
            {
                return pic.PrinterSpecifies(printerName) == 0;
            }
        }

        /// <summary>
        /// Points _pic at printerName. Returns true only when the driver accepts it and
        /// lPrinterYear is positive; _pic stays pointed at printerName even when false is returned.
        /// </summary>
        private bool PrinterSpecifies(string printerName)
        {
            _logUtil.I("S");
            if (_pic.PrinterSpecifies(printerName) == 0)
            {
                return _pic.GetPrinterType().lPrinterYear > 0;
            }
            _logUtil.I("E");
            return false;
        }

        /// <summary>
        /// Normalizes the source to a probed one, then lists the sources that offer the current
        /// size. If the current source is not among them, the first listed source is assigned,
        /// which runs the PaperFeederValue cascade again. When no source offers the size, the old
        /// list and value stay.
        /// </summary>
        private void UpdatePaperFeeder()
        {
            _logUtil.I("S");

            PaperFeederValue = ConvertPaperFeederValue(PaperFeederValue);
            var paperFeeders = GetPaperFeeders(PaperFeederValue);

            if (paperFeeders.Count() > 0)
            {
                if (paperFeeders.FirstOrDefault(o => o.IsDefault) == null)
                {
                    paperFeeders.First().IsDefault = true;
                }
                PaperFeeders = new ObservableCollection<PaperFeeder>(paperFeeders);
                if (PaperFeeders.FirstOrDefault(o => o.Value == PaperFeederValue) == null)
                {
                    PaperFeederValue = PaperFeeders.First().Value;
                }
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// Builds the size list for a template from its allowed size codes. It chooses the
        /// disc-label source for disc-tray templates or auto otherwise, normalizes the size and
        /// source, sets MediaId, takes that source's page ids for borderType, keeps ids known to
        /// _categoryToMediaIdTable and allowed by the codes, and orders the result as mediaIds. It
        /// selects a source and indexes _paperFeedersInfo, so GetPaperFeedersInfo must have run for
        /// the current printer.
        /// </summary>
        public ObservableCollection<MediaCategory> GetEnabledMediaCategories(string[] mediaIds, int borderType)
        {
            _logUtil.I("S");

            if (mediaIds == null)
            {
                _logUtil.I("(mediaIds == null) 【 return 】");
                return null;
            }

            // A disc-tray template needs the disc-label source. Without it the method returns null
            // and changes nothing.
            int sourceId = IsDiscTrayPrintFunction ? PAPERFEEDER_DISKLABEL : PAPERFEEDER_AUTO;

            if (IsDiscTrayPrintFunction && !_paperFeedersInfo.ContainsKey(sourceId))
            {
                _logUtil.I("(isDiskLabel && _paperFeedersInfo.ContainsKey(sourceId) == false) 【 return 】");
                return null;
            }

            sourceId = ConvertPaperFeederValue(sourceId);
            MediaCategoryValue = ConvertMediaCategoryValue(MediaCategoryValue);
            MediaId = "";
            if (mediaIds != null)
            {
                // When the codes include DL, JK or IC, MediaId becomes the first code in the
                // array, which is the special code only if it comes first; otherwise MediaId is
                // empty. This decides IsDiskLabel, IsDiskJacket and IsPaperSN_IC for the filtering
                // below.
                MediaId = ((0 <= Array.IndexOf(mediaIds, MEDIAID_DISKLABEL))
                    || (0 <= Array.IndexOf(mediaIds, MEDIAID_JACKET))
                    || (0 <= Array.IndexOf(mediaIds, MEDIAID_IDCARD)))
                    ? mediaIds.First()
                    : "";
            }
            // A test print keeps the normal auto source even for a disc-tray template.
            if (IsDiscTrayPrintFunction && !IsTestPrinting)
                PaperFeederValue = PAPERFEEDER_DISKLABEL;
            else
                PaperFeederValue = ConvertPaperFeederValue(PAPERFEEDER_AUTO);
            // The indexer requires sourceId to be a probed source. ConvertPaperFeederValue above
            // maps it to one whenever any source was probed.
            PaperFeedersInfo paperFeederInfo = _paperFeedersInfo[sourceId];
            int[] enableMarginsPageIds = null;
            switch (borderType)
            {
                case -1:
                case 0:
                    enableMarginsPageIds = paperFeederInfo.AllPageIds;
                    break;
                case 1:
                    enableMarginsPageIds = paperFeederInfo.enableMarginsPageIds;
                    break;
                case 2:
                    enableMarginsPageIds = paperFeederInfo.enableNoMarginsPageIds;
                    break;
            }
            // A size the source does not allow under this border type is replaced by _pic's
            // current page id.
            if (!enableMarginsPageIds.Contains(MediaCategoryValue))
            {
                MediaCategoryValue = _pic.GetPageId();
            }
            var mediaCategoriesInfo = enableMarginsPageIds.Select(id => new { id, name = _pic.GetPageName(id) });

            var mediacategories = new ObservableCollection<MediaCategory>(mediaCategoriesInfo.Select(
                    b => new MediaCategory
                    {
                        Name = b.name,
                        Value = b.id,
                        IsDefault = (b.id == MediaCategoryValue)
                    }));

            // Reverse() here is LINQ's, which buffers the items first. The loop walks that copy,
            // so it can remove entries from the collection itself.
            foreach (var mediacategory in mediacategories.Reverse())
            {
                if (_categoryToMediaIdTable.ContainsKey(mediacategory.Value))
                {
                    // In the special modes every entry carries MediaId, so the lookup by code
                    // further down finds the single entry the next pass keeps.
                    if (IsDiskLabel || IsDiskJacket || IsPaperSN_IC)
                    {
                        mediacategory.MediaId = MediaId;
                    }
                    else
                    {
                        mediacategory.MediaId = _categoryToMediaIdTable[mediacategory.Value];
                    }
                }
                else
                {
                    mediacategories.Remove(mediacategory);
                }
            }

            // Second pass. The special modes keep only their page (A4 for disc labels and ID
            // cards, JacketMediaCategory for jackets); otherwise a size stays only if its code
            // appears in mediaIds.
            foreach (var mediacategory in mediacategories.Reverse())
            {
                if ((IsDiskLabel && mediacategory.Value != MEDIACATEGORY_A4)
                    || (IsDiskJacket && mediacategory.Value != JacketMediaCategory)
                    || (IsPaperSN_IC && mediacategory.Value != MEDIACATEGORY_A4)
                    || (!IsDiskLabel && !IsDiskJacket && !IsPaperSN_IC && (Array.IndexOf(mediaIds, _categoryToMediaIdTable[mediacategory.Value]) < 0)))
                {
                    mediacategories.Remove(mediacategory);
                }
            }

            ObservableCollection<MediaCategory> mCategories = null;

            mCategories = new ObservableCollection<MediaCategory>();
            // Output follows mediaIds order, one entry per code. First throws for a code with no
            // entry, and that exception is only logged. For example, {"A4","LT"} on a source
            // without letter gives just the A4 entry. When two ids share a code, the first in
            // driver order is used.
            foreach (string mediaId in mediaIds)
            {
                try
                {
                    mCategories.Add(mediacategories.First(o => (o.MediaId == mediaId)));
                }
                catch (Exception e)
                {
                    _logUtil.I(e.ToString());
                }
            }
            mediacategories = null;

            if (mCategories.Count > 0)
            {
                if (mCategories.FirstOrDefault(o => o.IsDefault) == null)
                {
                    mCategories.First().IsDefault = true;
                }
            }

            if (mCategories != null)
            {
                // In disc label and ID card modes the A4 entry is renamed to the special display
                // name from _mediaIdToMediaNameTable.
                if (IsDiskLabel || IsPaperSN_IC)
                {
                    if (_mediaIdToMediaNameTable.ContainsKey(_mediaId))
                        mCategories.First(x => x.Value == MEDIACATEGORY_A4).Name = _mediaIdToMediaNameTable[_mediaId];
                }
                
            }

            // The border type and a copy of the codes are stored for later rebuilds by
            // PrinterTypeValue and UpdateEnableMediaCategories.
            CurrentBorderType = borderType;
            _enableMediaCategories = new string[mediaIds.Length];
            Array.Copy(mediaIds, _enableMediaCategories, mediaIds.Length);
            // MediaCategories is replaced and raises SettingListChanged, but MediaCategoryValue is
            // not chosen again from the new list here.
            MediaCategories = mCategories;
            NotifyPropertyChanged("IsPrintable");
            _logUtil.I("E");
            return mCategories;
        }

        /// <summary>
        /// Filters the sizes like GetEnabledMediaCategories, but for a new set of codes under the
        /// stored CurrentBorderType. It leaves MediaCategoryValue, PaperFeederValue and
        /// CurrentBorderType unchanged and raises no IsPrintable notification.
        /// </summary>
        public void UpdateEnableMediaCategories(string[] mediaIds)
        {
            _logUtil.I("S");

            if (mediaIds == null)
            {
                _logUtil.I("(mediaIds == null) 【 return 】");
                return;
            }
            int sourceId = IsDiscTrayPrintFunction ? PAPERFEEDER_DISKLABEL : PAPERFEEDER_AUTO;
            if (IsDiscTrayPrintFunction && !_paperFeedersInfo.ContainsKey(sourceId))
            {
                _logUtil.I("(isDiskLabel && _paperFeedersInfo.ContainsKey(sourceId) == false) 【 return 】");
                return;
            }

            sourceId = ConvertPaperFeederValue(sourceId);

            MediaId = "";
            if (mediaIds != null)
            {
                MediaId = ((0 <= Array.IndexOf(mediaIds, MEDIAID_DISKLABEL))
                    || (0 <= Array.IndexOf(mediaIds, MEDIAID_JACKET))
                    || (0 <= Array.IndexOf(mediaIds, MEDIAID_IDCARD)))
                    ? mediaIds.First()
                    : "";
            }
            
            PaperFeedersInfo paperFeederInfo = _paperFeedersInfo[sourceId];
            int[] enableMarginsPageIds = null;
            switch (CurrentBorderType)
            {
                case -1:
                case 0:
                    enableMarginsPageIds = paperFeederInfo.AllPageIds;
                    break;
                case 1:
                    enableMarginsPageIds = paperFeederInfo.enableMarginsPageIds;
                    break;
                case 2:
                    enableMarginsPageIds = paperFeederInfo.enableNoMarginsPageIds;
                    break;
            }

            var mediaCategoriesInfo = enableMarginsPageIds.Select(id => new { id, name = _pic.GetPageName(id) });
            var mediacategories = new ObservableCollection<MediaCategory>(mediaCategoriesInfo.Select(
               b => new MediaCategory
               {
                   Name = b.name,
                   Value = b.id,
                   IsDefault = (b.id == MediaCategoryValue)
               }));

            foreach (var mediacategory in mediacategories.Reverse())
            {
                if (_categoryToMediaIdTable.ContainsKey(mediacategory.Value))
                {
                    if (IsDiskLabel || IsDiskJacket || IsPaperSN_IC)
                    {
                        mediacategory.MediaId = MediaId;
                    }
                    else
                    {
                        mediacategory.MediaId = _categoryToMediaIdTable[mediacategory.Value];
                    }
                }
                else
                {
                    mediacategories.Remove(mediacategory);
                }
            }

            foreach (var mediacategory in mediacategories.Reverse())
            {
                if ((IsDiskLabel && mediacategory.Value != MEDIACATEGORY_A4)
                    || (IsDiskJacket && mediacategory.Value != JacketMediaCategory)
                    || (IsPaperSN_IC && mediacategory.Value != MEDIACATEGORY_A4)
                    || (!IsDiskLabel && !IsDiskJacket && !IsPaperSN_IC && (Array.IndexOf(mediaIds, _categoryToMediaIdTable[mediacategory.Value]) < 0)))
                {
                    mediacategories.Remove(mediacategory);
                }
            }

            ObservableCollection<MediaCategory> mCategories = null;

            mCategories = new ObservableCollection<MediaCategory>();
            foreach (string mediaId in mediaIds)
            {
                try
                {
                    mCategories.Add(mediacategories.First(o => (o.MediaId == mediaId)));
                }
                catch (Exception e)
                {
                    _logUtil.I(e.ToString());
                }
            }
            mediacategories = null;

            if (mCategories.Count > 0)
            {
                if (mCategories.FirstOrDefault(o => o.IsDefault) == null)
                {
                    mCategories.First().IsDefault = true;
                }
            }

            if (mCategories != null)
            {
                if (IsDiskLabel || IsPaperSN_IC)
                {
                    if (_mediaIdToMediaNameTable.ContainsKey(_mediaId))
                        mCategories.First(x => x.Value == MEDIACATEGORY_A4).Name = _mediaIdToMediaNameTable[_mediaId];
                }

            }
            _enableMediaCategories = new string[mediaIds.Length];
            Array.Copy(mediaIds, _enableMediaCategories, mediaIds.Length);
            MediaCategories = mCategories;
        }
        
        /// <summary>
        /// Changes the border restriction and rebuilds only the border options. The size list is
        /// not filtered again.
        /// </summary>
        public void UpdateBorderType(int borderType)
        {
            CurrentBorderType = borderType;
            UpdateBorderlesses();
        }

        /// <summary>
        /// HAGAKI/HAGAKI_BUSINESS and A6/A6_2 are handled as one size under two ids. The value is
        /// swapped to the other id of its pair whenever the current source lists that id. For
        /// example, MEDIACATEGORY_HAGAKI becomes MEDIACATEGORY_HAGAKI_BUSINESS if the source's
        /// AllPageIds contains it. Other ids are returned unchanged.
        /// </summary>
        private int ConvertMediaCategoryValue(int mediaCategoryValue)
        {
            _logUtil.I("S");
            int result = mediaCategoryValue;
            switch (result)
            {
                case MEDIACATEGORY_HAGAKI:
                case MEDIACATEGORY_HAGAKI_BUSINESS:
                    {
                        // Normalizing the source first lets the indexer find a probed entry. The
                        // assignment runs the PaperFeederValue cascade when the source changes.
                        PaperFeederValue = ConvertPaperFeederValue(PaperFeederValue);
                        PaperFeedersInfo paperFeederInfo = _paperFeedersInfo[PaperFeederValue];
                        int mediaCategoryValue2 = result == MEDIACATEGORY_HAGAKI ? MEDIACATEGORY_HAGAKI_BUSINESS : MEDIACATEGORY_HAGAKI;
                        if (paperFeederInfo.AllPageIds.Contains(mediaCategoryValue2))
                        {
                            result = mediaCategoryValue2;
                            _logUtil.I("mediaCategoryValue = " + mediaCategoryValue + " -> " + result);
                        }
                        break;
                    }
                case MEDIACATEGORY_A6_2:
                case MEDIACATEGORY_A6:
                    {
                        PaperFeederValue = ConvertPaperFeederValue(PaperFeederValue);
                        PaperFeedersInfo paperFeederInfo = _paperFeedersInfo[PaperFeederValue];
                        int mediaCategoryValue2 = result == MEDIACATEGORY_A6 ? MEDIACATEGORY_A6_2 : MEDIACATEGORY_A6;
                        if (paperFeederInfo.AllPageIds.Contains(mediaCategoryValue2))
                        {
                            result = mediaCategoryValue2;
                            _logUtil.I("mediaCategoryValue = " + mediaCategoryValue + " -> " + result);
                        }
                        break;
                    }
            }
            _logUtil.I("E");

            return result;
        }

        /// <summary>
        /// Returns the id unchanged when it is a probed source or nothing is probed. Otherwise it
        /// returns PAPERFEEDER_AUTO when that is probed, or else the first probed source. For
        /// example, PAPERFEEDER_DISKLABEL on a printer without a disc tray becomes
        /// PAPERFEEDER_AUTO.
        /// </summary>
        private int ConvertPaperFeederValue(int paperFeederValue)
        {
            _logUtil.I("S");
            int result = paperFeederValue;
            if (!_paperFeedersInfo.ContainsKey(paperFeederValue) && _paperFeedersInfo.Count() > 0)
            {
                if (_paperFeedersInfo.ContainsKey(PAPERFEEDER_AUTO))
                {
                    result = PAPERFEEDER_AUTO;
                }
                else
                {
                    result = _paperFeedersInfo.First().Key;
                }

                _logUtil.I("paperFeederValue = " + paperFeederValue + " -> " + result);
            }
            _logUtil.I("E");

            return result;
        }

        /// <summary>
        /// The size cascade, in dependency order: border options first, since they can flip
        /// IsBorderless, then sources, which depend on size and margin, then media, quality,
        /// two-sided and page choices, each depending on the settings already in _pic. The canvas
        /// geometry comes last so it sees the final source, media and quality.
        /// </summary>
        private void OnMediaCategoryUpdated()
        {
            _pic.SetPageId(_mediaCategoryValue);
            UpdateBorderlesses();
            UpdatePaperFeeder();
            UpdateMediaType();
            UpdatePrintQuality();
            UpdateTwoSidePrint();
            UpdatePrintPage();
            UpdateCanvasSize();

            if (SettingValueChanged != null)
                SettingValueChanged(this, new ListValueChangedEventArgs(ListValueType.MediaCategory));
        }

        /// <summary>
        /// Takes the media ids the driver enables for _pic's current settings and filters them by
        /// mode and, for the drivers in HokusaiDriverNames, by HokusaiVisibleIds. It keeps the
        /// current media if still allowed, else takes the first allowed id, else _pic's current
        /// media id.
        /// </summary>
        private void UpdateMediaType()
        {
            _logUtil.I("S");

            IEnumerable<int> enabledIds = _pic.GetEnableMediaIds();
            int mediaTypeValue = MediaTypeValue;

            // Disc labels allow only disc media, ID cards only the card type for the current
            // margin mode, and other paper excludes both groups.
            if (IsDiskLabel) // DISKLABEL
            {
                enabledIds = enabledIds.Intersect(MEDIATYPE_DISKLABELS);
            }
            else
            {
                if (IsPaperSN_IC)
                {
                    if (IsBorderless)
                    {
                        enabledIds = enabledIds.Intersect(MEDIATYPE_IDCARDS_BORDERLESS);
                    }
                    else
                    {
                        enabledIds = enabledIds.Intersect(MEDIATYPE_IDCARDS_BORDER);
                    }
                }
                else
                {
                    enabledIds = enabledIds.Except(MEDIATYPE_DISKLABELS);
                    enabledIds = enabledIds.Except(MEDIATYPE_IDCARDS_BORDER);
                    enabledIds = enabledIds.Except(MEDIATYPE_IDCARDS_BORDERLESS);
                }
            }
            if (HokusaiDriverNames.Contains(SelectedPrinterDirverName))
            {
                enabledIds = enabledIds.Intersect(HokusaiVisibleIds);
            }
            if (!enabledIds.Contains(mediaTypeValue))
            {
                mediaTypeValue = (enabledIds.Count() > 0) ? enabledIds.First() : _pic.GetMediaId();
            }

            var types = enabledIds.Select(id => new { id, name = _pic.GetMediaName(id) });
            IEnumerable<MediaType> typesInfo = types.Select(
                b => new MediaType { Name = b.name,
                                     Value = b.id,
                                     IsDefault = ((b.id == mediaTypeValue)) });
            MediaTypes = new ObservableCollection<MediaType>(typesInfo);
            // Assigning MediaTypeValue runs its cascade only when the value actually changes.
            MediaTypeValue = mediaTypeValue;
            _logUtil.I("E");
        }


        /// <summary>
        /// Chooses the default media from template keywords. For each keyword in order, the first
        /// of its ids present in MediaTypes wins, and the result says whether any matched. For
        /// example, {"photo","address"} selects MEDIATYPE_PHOTOPAPER if listed, else
        /// MEDIATYPE_HAGAKI_SENDEE. With no match normal paper is assigned, and UpdateMediaType
        /// then corrects any choice the driver does not enable.
        /// </summary>
        public bool UpdateDefaultMediaType(string[] mediaTypeIdList)
        {
            bool result = false;
            int defaultId = MEDIATYPE_NORMALPAPER;
            if (mediaTypeIdList != null)
            {
                foreach (string mediaTypeId in mediaTypeIdList)
                {
                    if (_mediaTypeIdToValueTable.ContainsKey(mediaTypeId))
                    {
                        var find = _mediaTypeIdToValueTable[mediaTypeId];
                        for (int i = 0; i < find.Length; i++)
                        {
                            int id = find[i];
                            var mediaType = MediaTypes.FirstOrDefault(o => (o.Value == id));
                            if(mediaType != null)
                            {
                                defaultId = mediaType.Value;
                                result = true;
                                break;
                            }
                        }
                        if (result) break;
                    }
                }
            }
            MediaTypeValue = defaultId;
            UpdateMediaType();
            return result;
        }

        /// <summary>
        /// Rebuilds the quality list from _pic's enabled quality ids. For the two plastic card
        /// media it selects the last offered quality, or the only one. Otherwise it keeps the
        /// current quality if offered and falls back to PRINT_QUALITY_NORMAL.
        /// </summary>
        private void UpdatePrintQuality()
        {
            _logUtil.I("S");

            int[] enabledPrintQualityIds = _pic.GetEnableQualityIds();
            var qualities = enabledPrintQualityIds.Select(id => new { id, name = _pic.GetQualityName(id) });
            var printQualities = new ObservableCollection<PrintQuality>(qualities.Select(
                    b => new PrintQuality
                    {
                        Name = b.name,
                        Value = b.id,
                        IsDefault = (b.id == PrintQualityValue)
                    }));
            if (printQualities == null)
            {
                _logUtil.E("No printQualities");
                return;
            }
            if (printQualities.Count() > 0)
            {
                if (MediaTypeValue == MEDIATYPE_PLASTIC_IDCARD_BORDER
                    || MediaTypeValue == MEDIATYPE_PLASTIC_IDCARD_BORDERLESS)
                {
                    // ID Card
                    if (printQualities.Count() > 1)
                    {
                        var lastElem = printQualities.LastOrDefault();
                        if (lastElem == null)
                            return;
                        PrintQualityValue = lastElem.Value;
                    }
                    else
                    {
                        var firstElem = printQualities.FirstOrDefault();
                        if (firstElem == null)
                            return;

                        PrintQualityValue = firstElem.Value;
                    }
                }
                else
                {
                    if (printQualities.FirstOrDefault(o => o.IsDefault) == null)
                    {
                        printQualities.First().IsDefault = true;
                    }
                    if (printQualities.FirstOrDefault(o => o.Value == PrintQualityValue) == null)
                    {
                        PrintQualityValue = PRINT_QUALITY_NORMAL;
                    }
                }
            }
            PrintQualities = printQualities;
            _logUtil.I("E");
        }

        /// <summary>
        /// Rebuilds the two-sided choices from _pic's enabled duplex ids. Off is listed whenever
        /// enabled. Auto and manual are each listed as long-edge and short-edge choices, but only
        /// if the probed entry for the current margin mode allows the current size and media. A
        /// selection that is no longer offered resets to OFF. With no enabled ids the list becomes
        /// null and the value OFF.
        /// </summary>
        private void UpdateTwoSidePrint()
        {
            _logUtil.I("S");

            int[] enabledDuplexIds = _pic.GetEnableDuplexIds();
            if (enabledDuplexIds == null || enabledDuplexIds.Count() == 0)
            {
                TwoSidePrintValue = TwoSidePrintType.OFF;
                TwoSidePrints = null;
                return;
            }
            var twoSidePrints = new ObservableCollection<TwoSidePrint>();
            foreach (int duplexId in enabledDuplexIds)
            {
                // If the duplex table was never filled, the method stops here and TwoSidePrints
                // keeps its previous list.
                if (_duplexInfo.Count == 0)
                {
                    return;
                }
                DuplexInfo duplexInfo = _duplexInfo[duplexId];
                if (duplexInfo != null)
                {
                    // Off needs no capability check. For auto and manual, the entry matching the
                    // current margin mode (0 borderless, 1 bordered) must list both the size and
                    // the media, or the mode is skipped.
                    if (duplexId != DUPLEX_OFF)
                    {
                        var marginValue = IsBorderless ? 0 : 1;
                        DuplexExclusiveInfo duplexExclusiveInfo = null;
                        foreach (var item in duplexInfo.ExclusiveInfoList)
                        {
                            if (item.marginValue == marginValue)
                            {
                                duplexExclusiveInfo = item;
                                break;
                            }
                        }
                        if (duplexExclusiveInfo == null ||
                            !duplexExclusiveInfo.enablePaperSizeIds.Contains(MediaCategoryValue) ||
                            !duplexExclusiveInfo.enableMediaTypes.Contains(MediaTypeValue))
                        {
                            continue;
                        }
                    }

                    switch (duplexId)
                    {
                        case PrintManager.DUPLEX_OFF:
                            twoSidePrints.Add(new TwoSidePrint()
                            {
                                Name = Properties.Resources.IDS_OFF,
                                IsDefault = (TwoSidePrintValue == TwoSidePrintType.OFF),
                                Value = TwoSidePrintType.OFF
                            });
                            break;
                        case PrintManager.DUPLEX_AUTO:
                            twoSidePrints.Add(new TwoSidePrint()
                            {
                                Name = Properties.Resources.IDS_DUPLEX_AUTO_LONGEDGE_BIND,
                                IsDefault = (TwoSidePrintValue == TwoSidePrintType.AUTO_LONG_SIDE_BIND),
                                Value = TwoSidePrintType.AUTO_LONG_SIDE_BIND
                            });

                            twoSidePrints.Add(new TwoSidePrint()
                            {
                                Name = Properties.Resources.IDS_DUPLEX_AUTO_SHORTEDGE_BIND,
                                IsDefault = (TwoSidePrintValue == TwoSidePrintType.AUTO_SHORT_SIDE_BIND),
                                Value = TwoSidePrintType.AUTO_SHORT_SIDE_BIND
                            });
                            break;
                        case PrintManager.DUPLEX_MANUAL:
                            twoSidePrints.Add(new TwoSidePrint()
                            {
                                Name = Properties.Resources.IDS_DUPLEX_MANUAL_LONGEDGE_BIND,
                                IsDefault = (TwoSidePrintValue == TwoSidePrintType.MANUAL_LONG_SIDE_BIND),
                                Value = TwoSidePrintType.MANUAL_LONG_SIDE_BIND
                            });

                            twoSidePrints.Add(new TwoSidePrint()
                            {
                                Name = Properties.Resources.IDS_DUPLEX_MANUAL_SHORTEDGE_BIND,
                                IsDefault = (TwoSidePrintValue == TwoSidePrintType.MANUAL_SHORT_SIDE_BIND),
                                Value = TwoSidePrintType.MANUAL_SHORT_SIDE_BIND
                            });
                            break;
                    }
                }
            }

            if (twoSidePrints.Count() > 0)
            {
                if (twoSidePrints.FirstOrDefault(o => o.IsDefault) == null)
                {
                    twoSidePrints.First().IsDefault = true;
                }
                if (twoSidePrints.FirstOrDefault(o => o.Value == TwoSidePrintValue) == null)
                {
                    TwoSidePrintValue = TwoSidePrintType.OFF;
                }
            }
            TwoSidePrints = twoSidePrints;
            _logUtil.I("E");
            return;
        }

        /// <summary>
        /// All pages (0) is always offered. Current page (1) is offered only while two-sided
        /// printing is not selected.
        /// </summary>
        private void UpdatePrintPage()
        {
            _logUtil.I("S");

            var printPages = new ObservableCollection<PrintPage>();
            printPages.Add(new PrintPage
            {
                Name = Properties.Resources.IDS_PRINT_PAGE_ALL,
                Value = 0,
            });

            if (!IsTwoSidePrintSelected())
            {
                printPages.Add(new PrintPage
                {
                    Name = Properties.Resources.IDS_PRINT_PAGE_CURRENT,
                    Value = 1,
                });
            }

            SetDefaultPrintPageValue(printPages);

            PrintPages = printPages;

            _logUtil.I("E");
        }

        private void SetDefaultPrintPageValue(ObservableCollection<PrintPage> printPages)
        {
            if (printPages.Count() <= 0) { return; }

            // ID card two-sided projects always print all pages, whatever the list offers.
            if (ProjectManager.GetInstance().IsIdCardTwoSideMode())
            {
                PrintPageValue = (int)PrintPage.Types.AllPage;
                return;
            }

            if (printPages.Count == 1)
            {
                PrintPageValue = printPages.First().Value;
            }
            else
            {
                if (printPages.FirstOrDefault(o => o.Value == PrintPageValue) == null)
                {
                    PrintPageValue = (int)PrintPage.Types.AllPage;
                }
            }
        }

        /// <summary>
        /// Lists the layouts allowed by the template restriction or, without one, by the auto
        /// source for the current size. 0 offers both with borderless first and default, 1 only
        /// bordered, and 2 only borderless; 1 and 2 also force IsBorderless, which runs its
        /// cascade. For example, with no restriction and a size the auto source allows only with
        /// margins, GetBorderlessSupport returns 1.
        /// </summary>
        public void UpdateBorderlesses()
        {
            _logUtil.I("S");
            int borderlessSupport = 0;

            // For ID cards the stored border type is used directly, even -1. A value outside 0 to
            // 2 matches no case and leaves the list empty.
            if (IsIDCardFunction)
            {
                borderlessSupport = _currentBorderType;
            }
            else if ((_currentBorderType == -1) || (_currentBorderType == 0))
            {
                borderlessSupport = GetBorderlessSupport();
            }
            else
            {
                borderlessSupport = _currentBorderType;
            }

            var borderlesses = new ObservableCollection<Borderless>();
            switch (borderlessSupport)
            {
                case 0:
                    borderlesses.Add(new Borderless
                    {
                        Name = Properties.Resources.IDS_PRINT_LAYOUT_BORDERLESS,
                        Value = true,
                        IsDefault = true
                    });
                    borderlesses.Add(new Borderless
                    {
                        Name = Properties.Resources.IDS_PRINT_LAYOUT_BORDER,
                        Value = false
                    });
                    if (IsIDCardFunction)
                    {
                        // ID cards are printed with margins even while both layouts are shown.
                        _pic.SetMargins(1);
                    }
                    else
                    {
                        _pic.SetMargins(IsBorderless ? 0 : 1);
                    }
                    break;
                case 1:
                    borderlesses.Add(new Borderless
                    {
                        Name = Properties.Resources.IDS_PRINT_LAYOUT_BORDER,
                        Value = false,
                        IsDefault = true
                    });
                    IsBorderless = false;
                    _pic.SetMargins(1);
                    break;
                case 2:
                    borderlesses.Add(new Borderless
                    {
                        Name = Properties.Resources.IDS_PRINT_LAYOUT_BORDERLESS,
                        Value = true,
                        IsDefault = true
                    });
                    IsBorderless = true;
                    _pic.SetMargins(0);
                    break;
            }

            Borderlesses = borderlesses;
            _logUtil.I("E");
        }

        /// <summary>
        /// Asks the driver about the auto source and returns 0 when both margin modes allow the
        /// current size, 1 when only bordered does or neither does, and 2 when only borderless
        /// does. If the source offers a single margin mode, that mode decides without checking the
        /// size. _pic's source is restored afterwards, and UpdateBorderlesses sets the margins
        /// again after the call.
        /// </summary>
        private int GetBorderlessSupport()
        {
            _logUtil.I("S");
            bool isBorderlessSupport = true;    //０
            bool isBorderSupport = true;    //1

            //今の給紙を保存
            int paperFeederValue = _pic.GetSourceId();
            int currentMargins = _pic.GetMargins();
            _logUtil.I("currentMargins = " + string.Join(",", currentMargins));

            _pic.SetSourceId(PAPERFEEDER_AUTO);
            int[] margins = _pic.GetEnableMargins();
            
            if (margins.All(id => id == 0))
            {
                isBorderlessSupport = true;
                isBorderSupport = false;
            }
            else if (margins.All(id => id == 1))
            {
                isBorderlessSupport = false;
                isBorderSupport = true;
            }
            else
            {
                //余白なし（０）ページＩＤリスト
                _pic.SetMargins(0);
                int[] IDs = _pic.GetEnablePageIds();
                _logUtil.I("ids1 = " + string.Join(",", IDs));
                int mediaCategoryValue = ConvertMediaCategoryValue(MediaCategoryValue);
                isBorderlessSupport = IDs.Contains(mediaCategoryValue) ? true : false;
                //余白あり（１）ページＩＤリスト
                _pic.SetMargins(1);
                int[] IDs2 = _pic.GetEnablePageIds();
                _logUtil.I("ids2 = " + string.Join(",", IDs2));
                isBorderSupport = IDs2.Contains(mediaCategoryValue) ? true : false;
                _logUtil.I("isBorderSupport = " + isBorderSupport);
            }
            _pic.SetSourceId(paperFeederValue);
            
            // For example, borderless allowed and bordered not gives 2; both allowed gives 0;
            // neither allowed gives 1.
            var borderlessSupport = 0;
            if (!isBorderlessSupport || !isBorderSupport)
            {
                borderlessSupport = isBorderlessSupport ? 2 : 1;
            }

            _logUtil.I("E");
            return borderlessSupport;
        }

        /// <summary>
        /// Checks every duplex id the printer has, not just those enabled for the current size and
        /// media.
        /// </summary>
        public bool IsTwoSidePrintSupported()
        {
            int[] enabledDuplexIds = _pic.GetAllDuplexIds();
            if (enabledDuplexIds == null || enabledDuplexIds.Count() == 0)
            {
                return false;
            }
            return true;
        }

        public bool IsTwoSidePrintSelected()
        {
            if (IsTwoSidePrintSupported()
                && TwoSidePrintValue != TwoSidePrintType.OFF)
            {
                return true;
            }
            return false;
        }

        public string PICErrorMessage()
        {
            return _pic.GetErrorString();
        }

        /// <summary>
        /// Adds one entry per matching queue, with the driver name read from a PrintServer opened
        /// for that queue. It writes the field directly, so no list notification is raised.
        /// </summary>
        private void InitPrinterTypes()
        {
            _logUtil.I("S");
            var printerList = GetEpsonPrinterNames();
            _logUtil.I("GetEpsonPrinterNames() = " + string.Join(",", printerList));
            if (!printerList.Any())
            {
                _logUtil.I("if (printerList.Any() == false) 【 return 】");
                return;
            }

            foreach (string printerName in printerList)
            {
                PrintQueue queue;
                using (PrintServer server = new PrintServer())
                {
                    queue = server.GetPrintQueue(printerName);
                }

                string driverName = "";
                if (queue != null)
                {
                    driverName = queue.QueueDriver.Name;
                }

                _printerTypes.Add(new PrinterType { Name = printerName, DriverName = driverName });
                _logUtil.I("プリンタリスト登録 Name = " + printerName + ", DriverName = " + driverName);
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Selects the printer saved in application settings when a matching queue has exactly that
        /// name. Selecting runs the full PrinterTypeValue cascade.
        /// </summary>
        private bool CheckPrinterTypes()
        {
            _logUtil.I("S");

            var printerList = GetEpsonPrinterNames();
            _logUtil.I("CheckPrinterTypes() = " + string.Join(",", printerList));
            if (!printerList.Any())
            {
                return false;
            }

            foreach (string printerName in printerList)
            {
                if (printerName == (string)Properties.Settings.Default["PrinterType"])
                {

                    PrinterTypeValue = printerName;
                    _logUtil.I("this.PrinterTypeValue = " + printerName + " 【 return 】");
                    return true;
                }
            }

            _logUtil.I("E");
            return false;
        }

        /// <summary>
        /// Applies a template's size code. _mediaId is cleared so the MediaId setter sees a change.
        /// The size comes from the table, or else from the list's default entry. The source is then
        /// chosen: the disc-label source for disc-tray templates, otherwise the listed default if
        /// it is probed (for jackets only if it takes the jacket size with margins), else auto.
        /// Default media and quality follow.
        /// </summary>
        public void InitPrinterSettings(string mediaId)
        {
            _logUtil.I("S");

            _mediaId = "";
            MediaId = mediaId;
            _logUtil.I("MediaId = " + MediaId);

            int mediaCategoryValue = _mediaIdToCategoryTable.ContainsKey(mediaId) ?
                _mediaIdToCategoryTable[mediaId]
                : MediaCategories.First(o => o.IsDefault).Value;

            // -1 matches no page id, so the next assignment always differs and runs
            // OnMediaCategoryUpdated even when the size is unchanged.
            _mediaCategoryValue = -1;
            MediaCategoryValue = ConvertMediaCategoryValue(mediaCategoryValue);

            if (IsDiscTrayPrintFunction)
            {
                PaperFeederValue = PAPERFEEDER_DISKLABEL;
                GetDiscModePICMessage();
            }
            else
            {
                int? feederValue = PaperFeeders.FirstOrDefault(o => o.IsDefault)?.Value;
                if (IsDiskJacket)
                {
                    // A null feederValue makes the lifted comparison false, so a list without a
                    // default falls through to the auto source.
                    if ((feederValue >= 0) && _paperFeedersInfo.ContainsKey(feederValue.Value) && _paperFeedersInfo[feederValue.Value].enableMarginsPageIds.Contains(JacketMediaCategory))
                        PaperFeederValue = feederValue.Value;
                    else
                        PaperFeederValue = ConvertPaperFeederValue(PAPERFEEDER_AUTO);
                }
                else
                {
                    if ((feederValue >= 0) && _paperFeedersInfo.ContainsKey(feederValue.Value))
                        PaperFeederValue = feederValue.Value;
                    else
                        PaperFeederValue = ConvertPaperFeederValue(PAPERFEEDER_AUTO);
                }
            }
            _logUtil.I("PaperFeederValue=" + PaperFeederValue);
            // Takes the listed default media, or else the first listed one. When no media is
            // listed, MediaTypeValue is left as is.
            int? mediaTypeValue = ((MediaTypes?.FirstOrDefault(o => o.IsDefault)?.Value) ?? (MediaTypes?.FirstOrDefault()?.Value));
            if (mediaTypeValue != null)
            {
                MediaTypeValue = (int)mediaTypeValue;
            }
            PrintQualityValue = (PrintQualities.FirstOrDefault(o => o.IsDefault)?.Value) ?? PrintQualities.First().Value;

            // Jackets start without a cut-off line.
            if (IsDiskJacket)
            {
                IsCutoffLine = false;
            }
            _logUtil.I("E");
        }

        //-------------------------------------
        public bool LoadSettingsData(string settingsDataPath)
        {
            // Loads saved settings from an XML file and applies them in order: printer, size code,
            // source, size, media, quality, layout. Each failed check throws a bare exception to
            // reach the catch, which logs it and returns false. Settings applied before the
            // failure remain applied, such as the source and size before a disc label is rejected.
            _logUtil.I("S");
            if (!File.Exists(settingsDataPath))
                return false;

            try
            {
                SettingsData settingsData;
                // CloseInput makes disposing the reader close the FileStream as well.
                using (XmlReader reader = XmlReader.Create(new FileStream(settingsDataPath, FileMode.Open), new XmlReaderSettings { CloseInput = true }))
                {
                    var serializer = new XmlSerializer(typeof(SettingsData));
                    settingsData = (SettingsData)serializer.Deserialize(reader);
                }
                if (!settingsData.IsValid())
                {
                    _logUtil.I("SettingsData is invalid.");
                    throw new Exception();
                }

                // 設定をプリントマネージャに反映し有効性をチェックする
                string printerType = settingsData.QueueName;
                if (!IsPrintDriverEnabled(printerType))
                {
                    _logUtil.I("PrintDriver is not enabled. printerType = " + printerType);
                    throw new Exception();
                }

                // The printer is selected again only when it differs, because selecting runs the
                // full capability probe.
                if (IsPrinterTypeChanged(printerType))
                {
                    if (IsSimpleDriver(printerType))
                    {
                        _logUtil.I("PrinterType is not SimpleDriver. PrinterType = " + printerType);
                        throw new Exception();
                    }

                    if (!PrinterSpecifies(printerType))
                    {
                        _logUtil.I("PrinterSpecifies(printerType) Error. PrinterType = " + printerType);
                        throw new Exception();
                    }
                    PrinterTypeValue = printerType;
                }

                // Clearing the field first means the MediaId assignment always counts as a change.
                _mediaId = "";
                MediaId = settingsData.PaperSize.DisplayName;
                _logUtil.I("MediaId = " + MediaId);

                PaperFeederValue = settingsData.FeedSource.Value;
                MediaCategoryValue = settingsData.PaperSize.Value;

                if (IsDiskLabel)
                {
                    _logUtil.I("Error! DiskLabel is not supported.");
                    throw new Exception();
                }

                MediaTypeValue = settingsData.MediaType.Value;
                PrintQualityValue = settingsData.Quality.Value;

                if (IsDiskJacket)
                {
                    _logUtil.I("Error! DiskJacket is not supported.");
                    throw new Exception();
                }

                IsBorderless = settingsData.NoMargin;
            }
            catch (Exception e)
            {
                _logUtil.I(e.ToString());
                return false;
            }

            _logUtil.I("E");
            return true;
        }

        /// <summary>
        /// Restricts the sizes to A4 and letter, marks letter as default in the regions IsEaiRegion
        /// lists and A4 elsewhere, then forces the bordered layout and normal paper. The IsDefault
        /// loop only marks entries and does not change MediaCategoryValue.
        /// </summary>
        public void ChangeSettingsForTestPrinting()
        {
            bool isEaiMedia = IsEaiRegion(RegionInfo.CurrentRegion.TwoLetterISORegionName);

            var ids = new string[]
            {
                    "A4",
                    "LT"
            };
            MediaCategories = GetEnabledMediaCategories(ids.ToArray(), -1);

            // Assigning MediaCategories above raises nothing, since GetEnabledMediaCategories
            // already stored the same collection object.
            int defaultId = isEaiMedia ? MEDIACATEGORY_LETTER : MEDIACATEGORY_A4;
            foreach (var mediaCategory in MediaCategories)
            {
                mediaCategory.IsDefault = (mediaCategory.Value == defaultId);
            }

            IsBorderless = false;

            const int DefaultMediaTypeValue = MEDIATYPE_NORMALPAPER;
            MediaTypeValue = DefaultMediaTypeValue;
        }

        /// <summary>
        /// The queue counts as available when PrintServer.GetPrintQueue returns for the given name,
        /// or for the selected printer when the name is null or empty. Any exception counts as
        /// unavailable.
        /// </summary>
        public bool IsPrintDriverEnabled(string printerType = null)
        {
            _logUtil.I("S");
            using (PrintServer ps = new PrintServer())
            {
                try
                {
                    var result = ps.GetPrintQueue((string.IsNullOrEmpty(printerType)) ? PrinterTypeValue : printerType);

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

        /// <summary>
        /// Guard for the setters: shows an alert and returns false when the selected queue cannot
        /// be opened.
        /// </summary>
        private bool IsDriverEnabled()
        {
            _logUtil.I("S");
            if (!IsPrintDriverEnabled())
            {
                Util.MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A12);
                _logUtil.I(Properties.Resources.IDS_A12 + "【 return 】");
                return false;
            }
            _logUtil.I("E");
            return true;
        }
        /// <summary>
        /// Background check that never waits. If another check holds _syncobj, it only sets the
        /// check-required flag, and the running check makes one more pass. It passes no
        /// selected-media list, so an unreachable printer counts as Match and no event is raised.
        /// </summary>
        public System.Threading.Tasks.Task CheckPrinterSettingsASync()
        {
            var task = TaskUtil.Run(() =>
                     {
                         bool isLockTaken = false;
                         try
                         {
                             // A timeout of 0 returns at once, with isLockTaken saying whether the
                             // lock was acquired.
                             Monitor.TryEnter(_syncobj, 0, ref isLockTaken);
                             if (isLockTaken)
                             {
                                 _logUtil.I("CheckPrinterSettingsASync.S");
                                 var mismatchedCheckStatus = CheckPrinterSettings();
                                 this.IsMismatchedPrintSettings = (mismatchedCheckStatus == 0 ? false : true);
                                 _logUtil.I("CheckPrinterSettingsASync.E");
                             }
                             else
                             {
                                 SetCheckRequired(true);
                                 _logUtil.I("CheckPrinterSettingsASync.already chacking");
                             }

                         }
                         catch (Exception e)
                         {
                             _logUtil.I(e.ToString());
                         }
                         finally
                         {
                             if (isLockTaken)
                             {
                                 Monitor.Exit(_syncobj);
                             }
                         }
                     });
            return task;
        }

        /// <summary>
        /// Blocking check used by the UI. It waits for the lock, collects a description of each
        /// mismatching path reported for a listed source, and raises ShowMismatchedCheckStatus with
        /// the result.
        /// </summary>
        public void CheckPrinterSettingsSync()
        {
            bool isLockTaken = false;
            PrinterStatusType mismatchedCheckStatus;
            try
            {
                Monitor.Enter(_syncobj, ref isLockTaken);
                _logUtil.I("CheckPrinterSettingsSync.S");
                    
                Dictionary<int, string> selectedMediaList = new Dictionary<int, string>();
                foreach (var paperFeeder in PaperFeeders)
                {
                    // Keys are the listed source ids. Only paths the printer reports for these
                    // sources receive a description.
                    selectedMediaList.Add(paperFeeder.Value, "");
                }
                mismatchedCheckStatus = CheckPrinterSettings(selectedMediaList);
                this.IsMismatchedPrintSettings = (mismatchedCheckStatus == 0 ? false : true);
                _logUtil.I("CheckPrinterSettingsSync.E");

                if (ShowMismatchedCheckStatus != null)
                    ShowMismatchedCheckStatus(this,
                        new ShowMismatchedCheckStatusEventArgs(mismatchedCheckStatus, selectedMediaList));
            }
            catch (Exception e)
            {
                _logUtil.I(e.ToString());
            }
            finally
            {
                // The lock is released only when Enter took it.
                if (isLockTaken)
                {
                    Monitor.Exit(_syncobj);
                }
            }
        }

        /// <summary>
        /// Reads the flag and, with isReset, clears it in the same locked step, so a request cannot
        /// be set between the read and the clear and then lost.
        /// </summary>
        private bool IsCheckRequired(bool isReset)
        {
            _logUtil.I("S");
            bool isCheckRequired = false;
            lock (_syncCheckRequired)
            {
                isCheckRequired = _isCheckRequired;
                if (isReset)
                    _isCheckRequired = false;

                _logUtil.I("isCheckRequired = " + _isCheckRequired);
            }
            _logUtil.I("E");
            return isCheckRequired;
        }

        private void SetCheckRequired(bool isCheckRequired)
        {
            _logUtil.I("S");
            lock (_syncCheckRequired)
            {
                if (_isCheckRequired != isCheckRequired)
                    _isCheckRequired = isCheckRequired;

                _logUtil.I("isCheckRequired = " + _isCheckRequired);
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// A test print keeps the auto source for disc-tray templates, and in MakePrintingCanvas it
        /// uses a white background and offset placement.
        /// </summary>
        private bool _isTestPrinting = false;
        public bool IsTestPrinting
        {
            get { return _isTestPrinting; }
            set
            {
                _isTestPrinting = value;
                NotifyPropertyChanged("IsTestPrinting");
            }
        }

        /// <summary>
        /// On .NET Framework this attribute lets the catch in the method receive corrupted-state
        /// exceptions such as access violations. The method compares the selection with each paper
        /// path the printer reports and repeats while a new check was requested meanwhile.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private PrinterStatusType CheckPrinterSettings(Dictionary<int, string> selectedMediaList = null)
        {
            // The result starts as MisMatch once the check applies and becomes Match at the first
            // fitting path. When any reported path has the selected source id, a path must match
            // source, size and media; otherwise size and media are enough. For example, with
            // source 7 (automatic), A4 and plain paper selected, and only a path 1 holding A4
            // plain, the size-and-media rule gives Match.
            _logUtil.I("CheckPrinterSettings.S");
            SetCheckRequired(false);  //RequiredチェックのフラグはＯＦＦにする

            var mismatchedCheckStatus = PrinterStatusType.Match;
            try
            {
                do
                {
                    List<PrinterStatus.EPESCAPE_STRUCT_PAPERPATHINFO> pathInfos = null;
                    try
                    {
                        pathInfos = PrinterStatus.GetPaperPathInfos(PrinterTypeValue).ToList();
                    }
                    catch (PrinterNotFoundException)     //プリンタが見つからない
                    {
                        // An unreachable printer is an error only for the synchronous check, which
                        // passes a list. The background check reports Match.
                        mismatchedCheckStatus = (selectedMediaList != null) ? PrinterStatusType.CommunicationError : PrinterStatusType.Match;
                        break;
                    }

                    // Cleared again after the status read, so only requests raised during the
                    // comparison below cause another pass.
                    SetCheckRequired(false);//RequiredチェックのフラグはＯＦＦにする

                    // When the check does not apply (no paths, or a non-automatic source the
                    // printer does not report), the status stays Match.
                    if (pathInfos != null && pathInfos.Count() > 0 && IsExecPaperMismatchCheck(pathInfos))
                    {
                        mismatchedCheckStatus = PrinterStatusType.MisMatch;
                        foreach (var pathInfo in pathInfos)
                        {
                            if (ContainsPaperFeederValue(pathInfos))
                            {
                                if (PaperFeederValue != pathInfo.wPaperPathID
                                    || MediaCategoryValue != pathInfo.wPaperSizeID
                                    || MediaTypeValue != pathInfo.wPaperTypeID)
                                {
                                    //チェック不一致
                                }
                                else
                                {
                                    mismatchedCheckStatus = PrinterStatusType.Match;
                                    break;
                                }
                            }
                            else
                            {
                                if (MediaCategoryValue == pathInfo.wPaperSizeID
                                    && MediaTypeValue == pathInfo.wPaperTypeID)
                                {
                                    mismatchedCheckStatus = PrinterStatusType.Match;
                                    break;
                                }
                            }
                            if (selectedMediaList != null)
                            {
                                string mediaName = (_pic.GetSourceName(pathInfo.wPaperPathID)
                                    + ": "
                                    + _pic.GetPageName(pathInfo.wPaperSizeID)
                                    + ", "
                                    + _pic.GetMediaName(pathInfo.wPaperTypeID));
                                if (selectedMediaList.ContainsKey(pathInfo.wPaperPathID))
                                {
                                    selectedMediaList[pathInfo.wPaperPathID] = mediaName;
                                }
                            }
                        }
                    }
                    pathInfos.Clear();
                    pathInfos = null;
                } while (IsCheckRequired(true));
            }
            catch (Exception e)
            {
                _logUtil.I(e.ToString());
            }
            finally
            {
                _logUtil.I("mismatchedCheckStatus = " + mismatchedCheckStatus);
            }

            _logUtil.I("CheckPrinterSettings.E");
            return mismatchedCheckStatus;
        }

        /// <summary>
        /// Path ids are ushort, so the source value is cast before comparing.
        /// </summary>
        private bool ContainsPaperFeederValue(IEnumerable<PrinterStatus.EPESCAPE_STRUCT_PAPERPATHINFO> settings)
        {
            return settings.Select(setting => setting.wPaperPathID).Contains((ushort)PaperFeederValue);
        }

        /// <summary>
        /// The check applies when the printer reports the selected source. With an automatic source
        /// it applies only if a reported path that is a probed source offers the current size with
        /// or without margins.
        /// </summary>
        private bool IsExecPaperMismatchCheck(List<PrinterStatus.EPESCAPE_STRUCT_PAPERPATHINFO> settings)
        {
            if (ContainsPaperFeederValue(settings))
                return true;

            if (!_autoFeederIds.Contains(PaperFeederValue))
                return false;

            List<int> mediaCategoryValues = new List<int>();
            foreach (var eachSetting in settings)
            {
                if (_paperFeedersInfo.ContainsKey(eachSetting.wPaperPathID))
                {
                    var eachPaperFeederInfo = _paperFeedersInfo[eachSetting.wPaperPathID];
                    mediaCategoryValues.AddRange(eachPaperFeederInfo.enableMarginsPageIds);
                    mediaCategoryValues.AddRange(eachPaperFeederInfo.enableNoMarginsPageIds);
                }
            }

            if (mediaCategoryValues.Contains(MediaCategoryValue))
                return true;

            return false;
        }

        /// <summary>
        /// Switches to the bordered layout if needed, which runs the full IsBorderless cascade, and
        /// reads _pic's error string as the disc mode message; an empty string leaves it null. The
        /// previous layout is then restored with another cascade.
        /// </summary>
        private void GetDiscModePICMessage()
        {
            this.DriverMessage.DiscModeMessage = null;

            bool isBorderless = IsBorderless;
            if (isBorderless)
            {
                IsBorderless = false;
            }

            string picMessage = _pic.GetErrorString();
            if (picMessage != null && picMessage.Length > 0)
            {
                this.DriverMessage.DiscModeMessage = picMessage;
            }

            IsBorderless = isBorderless;
        }

        /// <summary>
        /// Computes the canvas geometry for the current selection in 360-per-inch units. The driver
        /// is asked with margin 1, so the base and clip rectangles describe the bordered layout;
        /// the current margin mode is restored at the end. A resolution of zero or less shuts the
        /// application down.
        /// </summary>
        public void UpdateCanvasSize()
        {
            _logUtil.I("S");
            if (_currentPrinterTypeValue != this.PrinterTypeValue)
            {
                _pic.PrinterSpecifies(this.PrinterTypeValue);
            }
            var printerType = _pic.GetPrinterType();

            _pic.SetSourceId(this.PaperFeederValue);
            _pic.SetMargins(1);
            _pic.SetPageId(this.MediaCategoryValue);
            _pic.SetMediaId(this.MediaTypeValue);
            _pic.SetQualityId(this.PrintQualityValue);
            PicClr.PrintingInfo info = _pic.GetPrintingInfo();
            Size size = info.xyRealPaperSize;
            Size printSize = info.xyPaperSize;
            Size resolution = info.xyRealResolution;

            if (resolution.Width <= 0 || resolution.Height <= 0)
            {
                //double check. If error, shut down this app.
                System.Windows.Application.Current?.Shutdown();
                return;
            }


            // Converts driver units to canvas units. For example, with a real resolution of 720,
            // rateX is 0.5, so a paper 5952 dots wide gives a base width of 2976.
            double rateX = PRINT_DPI / resolution.Width;
            double rateY = PRINT_DPI / resolution.Height;

            _logUtil.I(
                string.Format(

                    CultureInfo.InvariantCulture,
                    "info = {0},  paperSize ={1}, printSize = {2}, dpi.Height = {3}, dpi.Width = {4} rateX = {5}, rateY = {6}",
                    info, size, printSize, resolution.Height, resolution.Width, rateX, rateY));

            _baseRect.X = 0;
            _baseRect.Y = 0;
            _baseRect.Width = size.Width * rateX;
            _baseRect.Height = size.Height * rateY;

            _clipRect.X = info.PhysicalOffsetX * rateX;
            _clipRect.Y = info.PhysicalOffsetY * rateY;
            // The clip rectangle is inset by the physical offset on both sides: width = printable
            // width × rate − 2 × X offset.
            _clipRect.Width = printSize.Width * rateX - _clipRect.X * 2;
            _clipRect.Height = printSize.Height * rateY - _clipRect.Y * 2;

            PaperWidth = printSize.Width * rateX;
            PaperHeight = printSize.Height * rateY;

            _logUtil.I(
                string.Format(
                    CultureInfo.InvariantCulture,
                    "_baseRect.Width = {0},  _baseRect.Height ={1}, _clipRect.X = {2}, _clipRect.Y = {3}, _clipRect.Width = {4} _clipRect.Height = {5}, this.PaperWidth = {6},this.PaperHeight = {7} ",
                    _baseRect.Width, _baseRect.Height, _clipRect.X, _clipRect.Y, _clipRect.Width, _clipRect.Height, PaperWidth, PaperHeight));

            _pic.SetMargins(_isBorderless ? 0 : 1);
            _logUtil.I("E");
        }

        public bool IsPrinterTypeChanged(string printerType)
        {
            _logUtil.I("S");
            bool result = (printerType != _printerTypeValue) ? true : false;
            _logUtil.I("result = " + result);
            _logUtil.I("E");
            return result;
        }

        /// <summary>
        /// Checks whether printerType can take over the current job without changing
        /// PrinterTypeValue. It points _pic at the new printer, requires the template's function to
        /// be supported, maps a HAGAKI or A6 size to the other id of its pair if needed, and
        /// requires the right source and the size with margins. On success _pic stays on the new
        /// printer and the size may change. On any failure _pic is pointed back at the old printer
        /// with its previous settings, and false is returned.
        /// </summary>
        public bool ChangePrinterType(string printerType)
        {
            _logUtil.I("S");
            string currentPrinterType = PrinterTypeValue;
            bool currentIsBorderless = IsBorderless;
            int currentPaperFeeder = PaperFeederValue;
            int currentMediaTypeValue = MediaTypeValue;
            int currentMediaCategoryValue = MediaCategoryValue;
            int currentPrintQualityValue = PrintQualityValue;

            try
            {
                if (!PrinterSpecifies(printerType))
                {
                    throw new Exception();
                }

                var templateDataManager = ProjectManager.GetInstance().TemplateDataManager;
                if (templateDataManager != null && !IsPrinterSupportFunction(templateDataManager.DataRoot.function))
                {
                    throw new Exception();
                }

                // A size the new printer lacks is replaced by the other id of its pair; any other
                // missing size is accepted here and checked with margins further down.
                int[] ids = _pic.GetAllPageIds();
                if (!ids.Contains(currentMediaCategoryValue))
                {
                    // 変更前プリンタとサポート用紙が異なる場合はハガキに切り替え
                    switch (currentMediaCategoryValue)
                    {
                        case MEDIACATEGORY_HAGAKI:
                        case MEDIACATEGORY_HAGAKI_BUSINESS:
                            {
                                int mediaCategoryValue = currentMediaCategoryValue
                                    == MEDIACATEGORY_HAGAKI
                                    ? MEDIACATEGORY_HAGAKI_BUSINESS
                                    : MEDIACATEGORY_HAGAKI;
                                if (!ids.Contains(mediaCategoryValue))
                                {
                                    throw new Exception();
                                }
                                currentMediaCategoryValue = mediaCategoryValue;
                            }
                            break;
                        case MEDIACATEGORY_A6_2:
                        case MEDIACATEGORY_A6:
                            {
                                int mediaCategoryValue = currentMediaCategoryValue
                                    == MEDIACATEGORY_A6
                                    ? MEDIACATEGORY_A6_2
                                    : MEDIACATEGORY_A6;
                                if (!ids.Contains(mediaCategoryValue))
                                {
                                    throw new Exception();
                                }
                                currentMediaCategoryValue = mediaCategoryValue;
                            }
                            break;
                    }
                }

                int[] ids2 = _pic.GetSourceIds();
                if (IsDiskLabel)
                {
                    if (!ids2.Contains(PAPERFEEDER_DISKLABEL))
                    {
                        throw new Exception();
                    }
                }
                else
                {
                    if (IsIDCardFunction)
                    {
                        // Remembers the old default source so the old printer's table can be
                        // rebuilt if the new printer cannot print cards. IsSupportedIdcard reads
                        // the newly probed table.
                        var mediaCategoryValue = _paperFeedersInfo.Keys.First(o => _paperFeedersInfo[o].IsDefault);
                        GetPaperFeedersInfo(printerType, _pic.GetSourceId());

                        // ポスカ特別用紙の出力可否をチェック
                        if (!IsSupportedIdcard())
                        {
                            // 出力できないので	_paperFeedersInfoの値は元に戻す
                            GetPaperFeedersInfo(currentPrinterType, mediaCategoryValue);
                            throw new Exception();
                        }
                    }
                    else
                    {
                        if (!IsSupportMediaUsePic(printerType, currentMediaCategoryValue))
                        {
                            throw new Exception();
                        }
                        GetPaperFeedersInfo(printerType, _pic.GetSourceId());
                    }
                }

                // Final check on _pic: the converted size must be allowed with margin 1 on the new
                // printer.
                _pic.SetPageId(currentMediaCategoryValue);
                _pic.SetMargins(1);
                int[] ids3 = _pic.GetEnablePageIds();
                if (!ids3.Contains(currentMediaCategoryValue))
                {
                    throw new Exception();
                }

                if (MediaCategoryValue != currentMediaCategoryValue)
                {
                    MediaCategoryValue = currentMediaCategoryValue;
                }
            }
            catch
            {
                // Restores _pic to the old printer and its previous source, margins, media, size
                // and quality.
                _pic.PrinterSpecifies(currentPrinterType);
                _pic.SetSourceId(currentPaperFeeder);
                _pic.SetMargins(currentIsBorderless ? 0 : 1);
                _pic.SetMediaId(currentMediaTypeValue);
                _pic.SetPageId(currentMediaCategoryValue);
                _pic.SetQualityId(currentPrintQualityValue);

                return false;
            }

            _logUtil.I("E");
            return true;
        }
        /// <summary>
        /// Asks a temporary PicClr whether the printer allows the size with margin 1. Any exception
        /// counts as unsupported.
        /// </summary>
        private bool IsSupportMediaUsePic(string printerType, int mediaCategoryValue)
        {
            using (PicClr pic = new PicClr())
            {
                try
                {
                    pic.PrinterSpecifies(printerType);

                    pic.SetMargins(1);
                    int[] ids1 = pic.GetEnablePageIds();
                    foreach (int id in ids1)
                    {
                        if (id == mediaCategoryValue)
                        {
                            return true;
                        }
                    }
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// True when a source offers the code's size under layout (0 all, 1 bordered, 2
        /// borderless). The disc-label code is checked only against the disc-label source, other
        /// codes only against the other sources. Unknown or null codes give false.
        /// </summary>
        public bool IsSupportedPaperSize(string mediaId, int layout = 0)
        {
            mediaId = mediaId ?? "";
            if (!_mediaIdToCategoryTable.ContainsKey(mediaId))
            {
                return false;
            }
            bool isDiskLabel = (mediaId == MEDIAID_DISKLABEL);

            int sourceId = isDiskLabel ? PAPERFEEDER_DISKLABEL : PAPERFEEDER_AUTO;
            if (isDiskLabel && !_paperFeedersInfo.ContainsKey(sourceId))
            {
                return false;
            }
            sourceId = ConvertPaperFeederValue(sourceId);
            int mediaCategoryValue = _mediaIdToCategoryTable[mediaId];
            mediaCategoryValue = ConvertMediaCategoryValue(mediaCategoryValue);

            bool isResult = false;
            foreach (var kvp in _paperFeedersInfo)
            {
                var paperFeederInfo = kvp.Value;
                int[] enableMarginsPageIds = null;
                switch (layout)
                {
                    case 0:
                        enableMarginsPageIds = paperFeederInfo.AllPageIds;
                        break;
                    case 1:
                        enableMarginsPageIds = paperFeederInfo.enableMarginsPageIds;
                        break;
                    case 2:
                        enableMarginsPageIds = paperFeederInfo.enableNoMarginsPageIds;
                        break;
                }

                if (enableMarginsPageIds.Contains(mediaCategoryValue))
                {
                    if ((kvp.Key == PAPERFEEDER_DISKLABEL && sourceId == PAPERFEEDER_DISKLABEL)
                        || (kvp.Key != PAPERFEEDER_DISKLABEL && sourceId != PAPERFEEDER_DISKLABEL))
                    {
                        isResult = true;
                        break;
                    }
                }
            }

            return isResult;
        }

        /// <summary>
        /// ID card and "PB" functions need special media from the printer; any other non-null
        /// function id is accepted.
        /// </summary>
        public bool IsPrinterSupportFunction(string functionID)
        {
            if (functionID == null)
            {
                return false;
            }

            if (functionID.Equals(PrintManager.MEDIAID_IDCARD))
            {
                return IsSupportedIdcard();
            }
            return functionID.Equals("PB") ? IsSupportedPhotoBook() : true;
        }

        /// <summary>
        /// Requires the disc-label source to be probed and at least one of its media ids to be a
        /// plastic card type.
        /// </summary>
        public bool IsSupportedIdcard()
        {
            if (!_paperFeedersInfo.ContainsKey(PAPERFEEDER_DISKLABEL))
            {
                return false;
            }
            PaperFeedersInfo paperFeederInfo = _paperFeedersInfo[PAPERFEEDER_DISKLABEL];
            if (!paperFeederInfo.AllDiscMedias.Any())
            {
                return false;
            }
            return paperFeederInfo.AllDiscMedias.Any(id => GetCardMediaType(id) != CardMediaType.None);
        }

        /// <summary>
        /// True when the printer has either duplex photo media type or the page size that
        /// _mediaIdToCategoryTable maps to "5A".
        /// </summary>
        public bool IsSupportedPhotoBook()
        {
            int[] medias = _pic.GetAllMediaIds();
            foreach (int id in medias) {
                if (id == MEDIATYPE_DUPLEX_PHOTO_GLOSS || id == MEDIATYPE_DUPLEX_PHOTO_SEMIGLOSS)
                {
                    return true;
                }
            }
            int[] mediaSizes = _pic.GetAllPageIds();
            foreach (int id in mediaSizes) {
                if (id == _mediaIdToCategoryTable[MEDIAID_A5_24HOLE]) {
                    return true;
                }      
            }
            return false;
        }

        /// <summary>
        /// Shows a one-button information box naming the media when duplex photo gloss is selected.
        /// It always returns true.
        /// </summary>
        private bool displayMessageChangeMediaType()
        {
            if (MediaTypeValue == MEDIATYPE_DUPLEX_PHOTO_GLOSS)
            {
                string MediaTypeName = MediaTypes.First(type => type.Value == MediaTypeValue).Name;
                MessageBoxUtil.ShowJustConveyInformation(
                    string.Format(Properties.Resources.IDS_A40,
                    MediaTypeName), Properties.Resources.IDS_OK,
                    MessageBoxUtil.MessageID.A40);
            }
            return true;
        }

        public enum CardMediaType
        {
            None = 0,
            Border,
            Borderless,
        }

        private CardMediaType GetCardMediaType(int mediaID)
        {

            if (MEDIATYPE_IDCARDS_BORDER.Contains(mediaID))
            {
                return CardMediaType.Border;
            }

            if (MEDIATYPE_IDCARDS_BORDERLESS.Contains(mediaID))
            {
                return CardMediaType.Borderless;
            }

            return CardMediaType.None;
        }
        /// <summary>
        /// Letter in the regions IsEaiRegion lists and A4 elsewhere, based on the current region's
        /// two-letter ISO code.
        /// </summary>
        private int JacketMediaCategory
        {
            get
            {
                return IsEaiRegion(RegionInfo.CurrentRegion.TwoLetterISORegionName)
                    ? MEDIACATEGORY_LETTER
                    : MEDIACATEGORY_A4;
            }
        }
        /// <summary>
        /// ISO 3166 two-letter codes compared with RegionInfo.CurrentRegion.TwoLetterISORegionName.
        /// </summary>
        private List<String> EaiTwoLetterISORegionNames = new List<String>
            { "AR", "AW", "BB", "BZ", "BO", "BR", "CA", "CL", "CO", "CR", "CW",
              "DO", "EC", "SV", "GF", "GL", "GP", "GU", "GT", "GY", "HN", "JM",
              "MQ", "MX", "NI", "PA", "PY", "PE", "PR", "BL", "MF", "SX", "TT",
              "VI", "US", "UY", "VE" };

        public bool IsEaiRegion(string twoLetterISORegionName)
        {
            return EaiTwoLetterISORegionNames.Contains(twoLetterISORegionName);
        }

        /// <summary>
        /// Converts canvas units to millimetres. For example, 720 × 25.4 / 360 = 50.8 mm.
        /// </summary>
        public static double ChangePixelToMillimeter(double pixel)
        {
            return pixel * ONEINCH / PRINT_DPI;
        }

        /// <summary>
        /// Saves the selected printer name to application settings when the instance is finalized.
        /// </summary>
        ~PrintManager()
        {
            Properties.Settings.Default.PrinterType = PrinterTypeValue;
            Properties.Settings.Default.Save();
        }
    }
}
