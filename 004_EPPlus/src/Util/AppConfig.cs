/*
 * Holds application-wide settings for a WPF app as a lazily created singleton. Most instance
 * properties read and write the generated Settings.Default store, save on every set, and raise
 * either PropertyChanged or one of the public EventHandler fields when the stored value really
 * changes. The private constructor fills four derived collections in turn: image extensions found
 * from WIC codecs in the registry plus a built-in list, user colors and color-dialog colors read
 * from JSON strings, and disc-diameter presets. Static helpers persist paths, disc geometry, card
 * adjustments and color lists, and several reach the singleton through GetInstance so they share
 * its collections. Launch parameters from a URI scheme or a tool command line are parsed into
 * instance state that later calls such as SetUriSchemeSelectData and IsUriSchemeEdit read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Media;
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.Properties;
using Microsoft.Win32;

namespace EPPlus.Util
{
    /// <summary>
    /// Implements INotifyPropertyChanged so bindings can follow the properties that call
    /// NotifyPropertyChanged; properties that raise only one of the EventHandler fields, or
    /// nothing, give bindings no change signal.
    /// </summary>
    public class AppConfig : INotifyPropertyChanged
    {
        /// <summary>
        /// Carries no data; it only signals that one of the date-time appearance settings (font,
        /// size, format, time display, color, edge, edge color) changed.
        /// </summary>
        public class DateTimePropertyChangedEventArgs : RoutedEventArgs
        {
            public DateTimePropertyChangedEventArgs()
                : base() { }
        }

        /// <summary>
        /// Raised only by the DateTimeFormat and TimeDisplays setters, and only alongside
        /// DateTimePropertyChanged.
        /// </summary>
        public class DateTimeForIndexPropertyChangedEventArgs : RoutedEventArgs
        {
            public DateTimeForIndexPropertyChangedEventArgs()
                : base() { }
        }

        /// <summary>
        /// Values start at 1, so default(LaunchMode), which is 0, matches no named member;
        /// _launchMode below is set to NormalMode explicitly for that reason.
        /// </summary>
        public enum LaunchMode
        {
            NormalMode = 1,
            EditMode = 2,
            SilentMode = 3,
            UriSchemeMode = 4,
            PreUninstallMode = 5,
        };

        /// <summary>
        /// Only stored through DiscDiameterPresetSortDirection; nothing in this class sorts the
        /// preset collection by it.
        /// </summary>
        public enum DiscPresetListSortDirection
        {
            None,
            Ascending,
            Descending,
        };

        /// <summary>
        /// These are public delegate fields rather than events, so besides += any code can replace
        /// the whole handler list by assignment or invoke it directly. Each setter that raises one
        /// first checks for null and for a real change.
        /// </summary>
        public EventHandler<DateTimePropertyChangedEventArgs> DateTimePropertyChanged;
        public EventHandler<DateTimeForIndexPropertyChangedEventArgs> DateTimeForIndexPropertyChanged;
        public EventHandler UseSurveyChanged;
        public EventHandler IsRulerVisiblePropertyChanged;
        public EventHandler GridIntervalPropertyChanged;

        /// <summary>
        /// Filled once by InitializeSupportedFileExtList with dotted extensions such as ".png";
        /// SupportedPhotoFrameFileExtList hands out this same list instance.
        /// </summary>
        private List<string> _supportedPhotoFrameFileExtList;
        private string _photoFrameFileExtFilter;
        /// <summary>
        /// Set to the same string as _photoFrameFileExtFilter at the end of
        /// InitializeSupportedFileExtList; nothing in this class changes either afterwards.
        /// </summary>
        private string _additionalPhotoFileExtFilter;
        /// <summary>
        /// Not persisted; starts false each run and changes only through IsUnableArchiveMode.
        /// </summary>
        private bool _isUnableArchiveMode;

        /// <summary>
        /// Replaced by a fresh empty collection at the start of
        /// InitializeDiscDiameterPresetCollection, so after construction it is not null even when
        /// the stored JSON cannot be read.
        /// </summary>
        private ObservableCollection<DiscDiameterPreset> _discDiameterPresetCollection = null;
        private DiscPresetListSortDirection _discDiameterPresetSortDirection = DiscPresetListSortDirection.None;

         // ID Photo
        public static bool IsCurrentVersionFirstLaunch { get; set; } = false;

        #region singleton

        /// <summary>
        /// Created on the first GetInstance call and kept for the rest of the process.
        /// </summary>
        private static AppConfig _instance = null;

        /// <summary>
        /// This is to make enable to access to this instance from all code anywhere.
        /// </summary>
        public static AppConfig GetInstance()
        {
            // Only the creating call is checked for a background thread; once _instance is set,
            // callers on any thread get the cached object without that check.
            if (_instance == null)
            {
                if (System.Threading.Thread.CurrentThread.IsBackground)
                {
                    throw (new Exception("Prohibit to generate AppConfig in background thread."));
                }
                _instance = new AppConfig();
            }

            return _instance;
        }

        /// <summary>
        /// An explicit static constructor, even an empty one, makes the static field initializers
        /// run right before the first use of the class instead of at an earlier point the runtime
        /// chooses.
        /// </summary>
        static AppConfig()
        {
        }

        #endregion  // singleton

        public static readonly string TemplatesDirName = "templates";
        public static readonly string StampsDirName = "stamps";
        public static readonly string BgPatternsDirName = "backgrounds";

        /// <summary>
        /// CategoriesDirName and CustomTemplatesDirName are aliases of TemplatesDirName, so
        /// changing that value moves all three folders.
        /// </summary>
        public static readonly string CategoriesDirName = TemplatesDirName;
        public static readonly string TemplateThumbnailsDirName = "infofiles";

        public static readonly string CustomDataDirName = "CustomData";
        public static readonly string CustomBackgroundDirName = "Backgournds";
        public static readonly string CustomTemplatesDirName = TemplatesDirName;
        public static readonly string CustomTemplateThumbnailsDirName = TemplateThumbnailsDirName;
        /// <summary>
        /// Also serves as the only category id that GetCustomTemplatesDirPath(string) and
        /// GetCustomTemplateThumbnailsDirPath(string) accept.
        /// </summary>
        public static readonly string CustomIPTemplatesDirName = "IP_Custom";

        /// <summary>
        /// Extensions here carry no leading dot.
        /// </summary>
        public static readonly string TemplateFileNameExtension = "etdx";
        public static readonly string PrintCdFileNameExtension = "ec4";
        public static readonly string TemplateThumbnailImageExtension = "png";

        // ファイルデフォルト保存先フォルダ
        private static readonly string DefaultSaveDirName = "Mivolix";

        /// <summary>
        /// DeleteUserCache also removes user-data folders whose names contain this file name.
        /// </summary>
        public static readonly string EPToolFileName = "EPPlusTool.exe";
        public static readonly string EPPlusDebugFileName = "EPPlus.debug";

        /// <summary>
        /// Nothing in this class assigns these flags; they start false.
        /// </summary>
        public bool ToolIniFileParameter_ShowWindow_When_EditMode_Success;
        public bool ToolIniFileParameter_ShowReturnButton_When_EditMode_Success;
        public bool ToolIniFileParameter_RemoveApp;
        public bool ToolIniFileParameter_PurchaseFlag;
        public bool ToolIniFileParameter_SendUpdateCofinrm_During_Uninstall;

        // 配置可能な写真枚数の最大値。
        public static readonly int MaxSelectedImageNum = 100;
        /// <summary>
        /// A const, unlike the static readonly limits around it, so its value is compiled into any
        /// code that references it.
        /// </summary>
        public const int MaxEditPageNum = 100;

        /// <summary>
        /// The three Tool values are reset and refilled by SetToolParamData; GalleryActionParam is
        /// reset and filled by SetUriSchemeParamData.
        /// </summary>
        public string ToolActionParam { get; set; } = "";
        public string ToolModeParam { get; set; } = "";
        public string ToolTypeParam { get; set; } = "";
        public string GalleryActionParam { get; set; } = "";

        // ツールバー折り畳みの関連
        public static readonly double ToolBarExpander_MinHeight = 40.0;
        /// <summary>
        /// The Min/Max pairs here and below are the collapsed and expanded sizes; the *_CloseLength
        /// and *_OpenLength instance properties expose some of them through the instance.
        /// </summary>
        public static readonly double ToolBarExpander_MaxHeight = 70.0;

        // ファイルプレビューView折り畳みの関連
        public static readonly double FolderViewExpander_MinWidth = 48.0;
        public static readonly double FolderViewExpander_MaxWidth = 220.0;

        // テンプレートカテゴリView折り畳みの関連
        public static readonly double TemplateCategoryViewExpander_MinWidth = 48.0;
        public static readonly double TemplateCategoryViewExpander_MaxWidth = 220.0;

        // 編集アイテムボタン列折り畳みの関連
        public static readonly double EditTypeButtonsExpander_MinWidth = 48.0;
        public static readonly double EditTypeButtonsExpander_MaxWidth = 180.0;

        // ディスク設定
        // このサイズはディスク裏面画質良く出力時に使用する。その為値変更は画質に影響あり。
        public static readonly int DiscInsideDiameter_OriginalSize = 18;

        // このサイズはディスク裏面画質良く出力時に使用する。その為値変更は画質に影響あり。
        public static readonly int DiscOutsideDiameter_OriginalSize = 120;

        /// <summary>
        /// Diameter limits; SetDiscInsideDiameter and SetDiscOutsideDiameter do not clamp to them.
        /// </summary>
        public static readonly int DiscInsideDiameter_MinSize = 18;
        public static readonly int DiscInsideDiameter_MaxSize = 50;
        /// <summary>
        /// Read from Settings.Default once, when the class is first used, so later changes to that
        /// setting in the same run do not reach this field.
        /// </summary>
        public static readonly int DiscInsideDiameter_DefaultSize = Settings.Default.DiscInsideDiameter_Default;
        public static readonly int DiscOutsideDiameter_MinSize = 70;
        public static readonly int DiscOutsideDiameter_MaxSize = 120;
        public static readonly int DiscOutsideDiameter_DefaultSize = Settings.Default.DiscOutsideDiameter_Default;
        /// <summary>
        /// Written as tenths: -20/10 = -2.0, 20/10 = 2.0 and 0/10 = 0.0.
        /// </summary>
        public static readonly double DiscOffset_MinValue = -20.0 / 10.0;
        public static readonly double DiscOffset_MaxValue = 20.0 / 10.0;
        public static readonly double DiscOffset_DefaultValue = 0 / 10.0;

        // IDカードの用紙サイズ
        public static readonly System.Windows.Size CardPageSize      = new System.Windows.Size( 2124, 2124 );
        /// <summary>
        /// Width 765 by height 1219, against the square 2124 by 2124 of CardPageSize.
        /// </summary>
        public static readonly System.Windows.Size IdCardPaperSize = new System.Windows.Size( 765,  1219 );

        // IDカードの印刷位置
        public static readonly double IdCardLeftMarginPrint   = 108  +  42      +    1.5;   // 印刷時
        /// <summary>
        /// The print value above sums to 151.5 and this preview value to 222.0; both include a 42
        /// term, the same as BorderlessMargin.
        /// </summary>
        public static readonly double IdCardLeftMarginPreview = 180  +  42      +    0.0;   // プレビュー表示

        public static readonly double IdCardTopMarginPrint    = 549.5; // 印刷時
        public static readonly double IdCardTopMarginPreview  = 390.0; // プレビュー表示

        public static readonly double IdCardCenterMarginPrint   = 291.0; // 印刷時
        public static readonly double IdCardCenterMarginPreview = 150.0; // プレビュー表示
        /// <summary>
        /// BorderlessMargin and BorderMargin hold the same 42.0.
        /// </summary>
        public static readonly double BorderlessMargin = 42.0;
        public static readonly double BorderMargin = 42.0;

        // IDカードの余白(IDカードの用紙サイズφ51*24*3が2124になっているため、１はφ1* 51*24*3/2124になる)
        public static readonly double IdCardBorderlessMargin_Max   = 1;      // 最大値
        /// <summary>
        /// Range 0 to 1 with default 1, in the unit the comment above defines.
        /// </summary>
        public static readonly double IdCardBorderlessMargin_Min   = 0;      // 最小値
        public static readonly double IdCardBorderlessMargin_Default = 1;    // 初期値

        // グリッド表示
        public static readonly bool IsGridVisible_DefaultValue = false;
        // ルーラ表示
        public static readonly bool IsRulerVisible_DefaultValue = true;
        /// <summary>
        /// GridInterval range 1 to 100, default 10; GridIntervalMinValue and GridIntervalMaxValue
        /// return these through the instance, but the GridInterval setter stores whatever it is
        /// given.
        /// </summary>
        public static readonly int GridInterval_DefaultValue = 10;
        public static readonly int GridInterval_MinValue = 1;
        public static readonly int GridInterval_MaxValue = 100;

        // ユーザーカラー最大登録数
        public static readonly int UserColorMaxRegisterCount = 7;

        // カラーダイアログユーザーカラー最大登録数
        public static readonly int ColorDialogUserColorMaxRegisterCount = 16;

        // ディスク直径お気に入り最大登録数
        public static readonly int DiscDiameterPreset_MaxCount = 10;

        /// フォトフレームに位置情報を出さない。
        public static readonly bool IsShowPhotoFrameDateTime_Default = false;

        // 選択フォルダ名の区切り文字
        private static string _dirNameSeparator = "/\\*";

        /// <summary>
        /// Opaque mid-grey, alpha 255 and each channel 128, shared as one static instance.
        /// </summary>
        public static readonly Brush DiskJacketCutoffLineBrush = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));

        /// <summary>
        /// Returned unchanged by the static address getter further down.
        /// </summary>
        public static readonly string ADDRESS_INFORMSTION_URL = "http://support.vendor.example/appinfo/photoplus/import/";

        // Windowsに標準であるもの
        private static readonly List<string> WICDefaultFileExtensionsList = new List<string>(new string[] { "jpg", "jpeg", "tif", "tiff", "bmp", "png", "gif" });

        private static string RegKey_CLASSES = "Software\\Classes\\CLSID\\";
        /// <summary>
        /// Registry paths are relative to HKEY_LOCAL_MACHINE; this one joins RegKey_CLASSES with a
        /// fixed class id and its Instance subkey, under which each subkey stands for one installed
        /// codec.
        /// </summary>
        private static string RegKey_WIC_CODEC_PATH = RegKey_CLASSES + "{7ED96837-96F0-4812-B211-F13C24117ED3}\\Instance";
        private static string RegKey_CLSID = "CLSID";
        private static string RegKey_FILEEXTENSIONS = "FileExtensions";

        /// <summary>
        /// Base address for the async help lookup; the UriBuilder there replaces the query part,
        /// trailing "?" included.
        /// </summary>
        private static string HelpUrl = "https://support.vendor.example/appinfo/photoplus/redirect/photoplus/help.php?";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged on the calling thread; the name passed must match the property
        /// name exactly for bindings to react.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Runs the four initializers in this order; each catches the errors of its registry or
        /// JSON step, so a bad registry entry or a corrupt setting leaves defaults instead of
        /// failing construction.
        /// </summary>
        private AppConfig()
            :base()
        {
            InitializeSupportedFileExtList();
            InitializeUserColorCollection();
            InitializeColorDialogUserColorCollection();
            InitializeDiscDiameterPresetCollection();
        }

        /// <summary>
        /// Starts from the built-in WIC list, adds the extensions each registered codec declares,
        /// then builds the sorted list and the filter. Any exception in the registry walk, the
        /// deliberate throws for a missing key included, stops the walk but keeps the extensions
        /// already added.
        /// </summary>
        private void InitializeSupportedFileExtList()
        {
            // Windowsに標準であるものだけ書いておく
            List<string> extStringList = new List<string>(WICDefaultFileExtensionsList);
            // レジストリに登録されたWICコーデックから拡張子を取得する
            try
            {
                // Tries the 32-bit registry view first and falls back to the 64-bit view, so the
                // codec list is found in whichever view holds it.
                RegistryKey wicKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                wicKey = wicKey.OpenSubKey(RegKey_WIC_CODEC_PATH);
                if (wicKey == null)
                {
                    wicKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    wicKey = wicKey.OpenSubKey(RegKey_WIC_CODEC_PATH);
                }
                if (wicKey == null)
                {
                    // Throws only to jump to the empty catch below, which leaves just the built-in
                    // extensions.
                    throw (new Exception());
                }

                // WICImagingCodecsの登録順番通りにコーデックのサブキー一覧を取得する
                string[] subKeys = wicKey.GetSubKeyNames();
                if (subKeys == null)
                {
                    throw (new Exception());
                }
                foreach (string subKey in subKeys)
                {
                    // A codec subkey that cannot be opened is skipped and does not end the walk.
                    RegistryKey clsidKey = wicKey.OpenSubKey(subKey);
                    if (clsidKey == null)
                    {
                        continue;
                    }
                    // コーデックのクラスIDを取得する
                    string clsid = clsidKey.GetValue(RegKey_CLSID) as string;
                    // If the CLSID value is missing, clsid is null and string concatenation treats
                    // it as empty, so the path becomes RegKey_CLASSES alone.
                    string fileExtensionsPath = RegKey_CLASSES + clsid;
                    RegistryKey fileExtensionsKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    fileExtensionsKey = fileExtensionsKey.OpenSubKey(fileExtensionsPath);
                    if (fileExtensionsKey == null)
                    {
                        fileExtensionsKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                        fileExtensionsKey = fileExtensionsKey.OpenSubKey(fileExtensionsPath);
                    }
                    if (fileExtensionsKey == null)
                    {
                        continue;
                    }

                    // 拡張子(例:.jpg)を取得する
                    string fileExtensions = fileExtensionsKey.GetValue(RegKey_FILEEXTENSIONS) as string;
                    // A null or empty value means the codec declares no extensions.
                    if ((fileExtensions == null) || (fileExtensions.Length <= 0))
                    {
                        continue;
                    }
                    // 拡張子の"."を削除して一覧に追加する
                    string[] extKeyList = fileExtensions.Replace(".", "").Split(',');
                    // The value is a comma list such as ".jpg,.jpeg"; removing every dot and
                    // splitting on commas gives "jpg" and "jpeg", the same dotless form as the
                    // built-in list.
                    extStringList.AddRange(extKeyList);
                }
            }
            catch
            {
            }

            // Distinct uses the default case-sensitive string comparison, so "JPG" from a codec
            // and "jpg" from the built-in list both stay; Sort then orders with the current
            // culture.
            extStringList = extStringList.Distinct().ToList();
            extStringList.Sort();
            _supportedPhotoFrameFileExtList = new List<string>();
            // Seeded with "|", the separator between a description and its patterns in a
            // file-dialog filter string; the check below uses this seed to tell the first
            // extension from later ones.
            _photoFrameFileExtFilter = "|";
            foreach (string ext in extStringList)
            {
                string extString = ("." + ext);
                SupportedPhotoFrameFileExtList.Add(extString);
                string fileExt1 = ("*." + ext);
                string fileExt2 = ";" + fileExt1;
                // Example: extensions ["gif", "bmp"] sort to ["bmp", "gif"]; the first pass sees
                // the bare "|" and appends "*.bmp", the second appends ";*.gif", giving
                // "|*.bmp;*.gif".
                if (PhotoFrameFileExtFilter == "|")
                {
                    _photoFrameFileExtFilter += fileExt1;
                }
                else
                {
                    _photoFrameFileExtFilter += fileExt2;
                }
            }
            _additionalPhotoFileExtFilter = PhotoFrameFileExtFilter;
        }

        /// <summary>
        /// Loads every color stored in the StoredUserColors JSON string, then pads with empty
        /// UserColor slots up to UserColorMaxRegisterCount (7). More than 7 stored colors are all
        /// kept, since padding only adds.
        /// </summary>
        private void InitializeUserColorCollection()
        {
            try
            {
                StoredUserColor[] StoredUserColorList = Newtonsoft.Json.JsonConvert.DeserializeObject<StoredUserColor[]>(Settings.Default.StoredUserColors);
                if (StoredUserColorList != null)
                {
                    foreach (StoredUserColor storedColor in StoredUserColorList)
                    {
                        // Alpha is forced to 255; each int channel is cast to byte, which in the
                        // default unchecked context keeps only the low eight bits, so 300 becomes
                        // 44.
                        UserColorCollection.Add(new UserColor(Color.FromArgb(255, (byte)storedColor.r, (byte)storedColor.g, (byte)storedColor.b)));
                    }
                }
            }
            catch (Exception ex)
            {
                // Padding below still runs after a failure, so the collection always ends with at
                // least 7 slots.
                LogUtil.GetInstance().E(ex.StackTrace);
            }

            // ないとこに空データをいれておく。
            for (int i = UserColorCollection.Count; i < UserColorMaxRegisterCount; i++)
            {
                UserColorCollection.Add(new UserColor());
            }
        }

        /// <summary>
        /// Same pattern for the color-dialog list, but it stores StoredUserColor values directly
        /// and pads to ColorDialogUserColorMaxRegisterCount (16) with white (255, 255, 255) instead
        /// of empty entries.
        /// </summary>
        private void InitializeColorDialogUserColorCollection()
        {
            try
            {
                StoredUserColor[] StoredUserColorList = Newtonsoft.Json.JsonConvert.DeserializeObject<StoredUserColor[]>(Settings.Default.StoredColorDialogUserColors);
                if (StoredUserColorList != null)
                {
                    foreach (StoredUserColor storedColor in StoredUserColorList)
                    {
                        ColorDialogUserColorCollection.Add(storedColor);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.GetInstance().E(ex.StackTrace);
            }

            // ないとこに空データをいれておく。
            for (int i = ColorDialogUserColorCollection.Count; i < ColorDialogUserColorMaxRegisterCount; i++)
            {
                StoredUserColor userColor = new StoredUserColor();
                userColor.r = (int)255;
                userColor.g = (int)255;
                userColor.b = (int)255;
                ColorDialogUserColorCollection.Add(userColor);
            }
        }

        /// <summary>
        /// Creating the collection before the try keeps DiscDiameterPresetCollection non-null when
        /// the stored JSON is null or malformed; those cases just leave it empty.
        /// </summary>
        private void InitializeDiscDiameterPresetCollection()
        {
            DiscDiameterPresetCollection = new ObservableCollection<DiscDiameterPreset>();

            try
            {
                DiscDiameterPreset[] presets =
                    Newtonsoft.Json.JsonConvert.DeserializeObject<DiscDiameterPreset[]>(
                        Settings.Default.DiscDiameterPresets);

                if (presets == null)
                {
                    // A null result, for example from the JSON text "null", returns early and
                    // leaves the empty collection assigned above.
                    return;
                }

                foreach (DiscDiameterPreset preset in presets)
                {
                    DiscDiameterPresetCollection.Add(preset);
                }
            }
            catch (Exception ex)
            {
                LogUtil.GetInstance().E(ex.StackTrace);
            }
        }

        /// <summary>
        /// Each set writes and saves the setting even if unchanged; UseSurveyChanged fires only
        /// when the value differs and a handler is attached.
        /// </summary>
        public bool IsUseSurveyValid
        {
            get
            {
                return Settings.Default.UseSurvey;
            }
            set
            {
                bool oldValue = Settings.Default.UseSurvey;
                Settings.Default.UseSurvey = value;
                Settings.Default.Save();

                if ((UseSurveyChanged != null) && (oldValue != value))
                {
                    UseSurveyChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Returns the live list, so a caller that modifies it changes what every other caller
        /// sees.
        /// </summary>
        public List<string> SupportedPhotoFrameFileExtList
        {
            get
            {
                return _supportedPhotoFrameFileExtList;
            }
        }

        public string PhotoFrameFileExtFilter
        {
            get
            {
                return _photoFrameFileExtFilter;
            }
        }

        public string AdditionalPhotoFileExtFilter
        {
            get
            {
                return _additionalPhotoFileExtFilter;
            }
        }

        /// <summary>
        /// Persisted; raises PropertyChanged only on a real change, unlike IsAutoPhotoLayout, which
        /// notifies on every set.
        /// </summary>
        public bool ConfirmsTemplateUpdateOnLaunch
        {
            get
            {
                return Settings.Default.ConfirmsTemplateUpdateOnLaunch;
            }
            set
            {
                bool oldValue = Settings.Default.ConfirmsTemplateUpdateOnLaunch;
                Settings.Default.ConfirmsTemplateUpdateOnLaunch = value;
                Settings.Default.Save();

                if (oldValue != value)
                {
                    NotifyPropertyChanged("ConfirmsTemplateUpdateOnLaunch");
                }
            }
        }

        /// <summary>
        /// Stored as an int and cast both ways, so any int in settings becomes a SaveFormat value
        /// even if it matches no named member.
        /// </summary>
        public SaveFormat SavePhotoFormat
        {
            get
            {
                return (SaveFormat)Settings.Default.SavePhotoFormat;
            }
            set
            {
                int oldValue = Settings.Default.SavePhotoFormat;
                Settings.Default.SavePhotoFormat = (int)value;
                Settings.Default.Save();

                if(oldValue != (int)value)
                {
                    NotifyPropertyChanged("SavePhotoFormat");
                }
            }
        }

        /// <summary>
        /// Setting null stores false, and the getter converts the stored bool back, so it never
        /// returns null. PropertyChanged is raised on every set, changed or not.
        /// </summary>
        public bool? IsTopBarExpanded
        {
            get
            {
                return Settings.Default.IsTopBarExpanded;
            }
            set
            {
                Settings.Default.IsTopBarExpanded = (value.HasValue ? value : false).Value;
                Settings.Default.Save();
                NotifyPropertyChanged("IsTopBarExpanded");
            }
        }

        /// <summary>
        /// The getter reports false whatever the setter saved (see the comment below), so saved
        /// values show up only in Settings.Default.
        /// </summary>
        public bool? IsBottomBarExpanded
        {
            get
            {
                // 縁や編集アイテムが編集状態でも強制的に下Barは開かない。
                return false;
            }
            set
            {
                Settings.Default.IsBottomBarExpanded = (value.HasValue ? value : false).Value;
                Settings.Default.Save();
                NotifyPropertyChanged("IsBottomBarExpanded");
            }
        }
        /// <summary>
        /// The backing fields for these three expanders live only in memory; IsFolderViewExpanded
        /// and IsTemplateCategoryViewExpanded return what was last set.
        /// </summary>
        private bool? _isFolderViewExpanded = true;  // この値は保存しない。起動時は常に true。
        public bool? IsFolderViewExpanded
        {
            get
            {
                return _isFolderViewExpanded;
            }
            set
            {
                _isFolderViewExpanded = value;
                NotifyPropertyChanged("IsFolderViewExpanded");
            }
        }

        private bool? _isTemplateCategoryViewExpanded = true;  // この値は保存しない。起動時は常に true。
        public bool? IsTemplateCategoryViewExpanded
        {
            get
            {
                return _isTemplateCategoryViewExpanded;
            }
            set
            {
                _isTemplateCategoryViewExpanded = value;
                NotifyPropertyChanged("IsTemplateCategoryViewExpanded");
            }
        }

        /// <summary>
        /// The setter keeps this field updated, but the getter below does not read it and returns
        /// false.
        /// </summary>
        private bool? _isEditTypeButtonsExpanded = true;  // この値は保存しない。
        public bool? IsEditTypeButtonsExpanded
        {
            get
            {
                // 編集アイテムが編集状態でも強制的に編集アイテムBarは開かない。
                return false;
            }
            set
            {
                _isEditTypeButtonsExpanded = value;
                NotifyPropertyChanged("IsEditTypeButtonsExpanded");
            }
        }
       
        /// <summary>
        /// PropertyChanged fires on every set, whether or not the value changed; the same holds for
        /// IsShowPhotoFrameDateTime.
        /// </summary>
        public bool IsAutoPhotoLayout
        {
            get
            {
                return Settings.Default.IsAutoPhotoLayout;
            }
            set
            {
                bool oldValue = Settings.Default.IsAutoPhotoLayout;
                Settings.Default.IsAutoPhotoLayout = value;
                Settings.Default.Save();

                NotifyPropertyChanged("IsAutoPhotoLayout");
            }
        }

        public bool IsShowPhotoFrameDateTime
        {
            get
            {
                return Settings.Default.IsShowPhotoFrameDateTime;
            }
            set
            {
                bool oldValue = Settings.Default.IsShowPhotoFrameDateTime;
                Settings.Default.IsShowPhotoFrameDateTime = value;
                Settings.Default.Save();

                NotifyPropertyChanged("IsShowPhotoFrameDateTime");
            }
        }
        /// <summary>
        /// Public field of .NET custom date format strings covering three orders and three
        /// separators; DateTimeFormat is stored separately and is not checked against this list.
        /// </summary>
        public ObservableCollection<string> DateTimeFormats = new ObservableCollection<string>
            {
                "yyyy.MM.dd",
                "MM.dd.yyyy",
                "dd.MM.yyyy",
                "yyyy/MM/dd",
                "MM/dd/yyyy",
                "dd/MM/yyyy",
                "yyyy-MM-dd",
                "MM-dd-yyyy",
                "dd-MM-yyyy"
            };
        /// <summary>
        /// A null or empty stored name falls back to the FontUtil default. The setter compares raw
        /// stored strings, so explicitly setting the default name over an empty setting still
        /// counts as a change and raises DateTimePropertyChanged.
        /// </summary>
        public string DateTimeFontFamily
        {
            get
            {
                string fontFamilyName = Settings.Default.DateTimeFontFamily;
                if (string.IsNullOrEmpty(fontFamilyName))
                {
                    return FontUtil.DefaultFontFamilyNameForEditItem;
                }
                return fontFamilyName;
            }
            set
            {
                string oldFontFamilyName = Settings.Default.DateTimeFontFamily;
                string newFontFamilyName = value;

                Settings.Default.DateTimeFontFamily = value;
                Settings.Default.Save();

                if ((DateTimePropertyChanged != null) && (oldFontFamilyName != newFontFamilyName))
                {
                    DateTimePropertyChanged(this, new DateTimePropertyChangedEventArgs());
                }
            }
        }

        /// <summary>
        /// Compares against the raw stored int and stores the value with no range check.
        /// </summary>
        public int DateTimeFontSize
        {
            get
            {
                return (int)Settings.Default.DateTimeFontSize;
            }
            set
            {
                int oldFontSize = Settings.Default.DateTimeFontSize;
                int newFontSize = value;

                Settings.Default.DateTimeFontSize = value;
                Settings.Default.Save();

                if ((DateTimePropertyChanged != null) && (oldFontSize != newFontSize))
                {
                    DateTimePropertyChanged(this, new DateTimePropertyChangedEventArgs());
                }
            }
        }

        /// <summary>
        /// Both notifications sit inside the DateTimePropertyChanged null check, so
        /// DateTimeForIndexPropertyChanged fires on a format change only when
        /// DateTimePropertyChanged also has a handler.
        /// </summary>
        public string DateTimeFormat
        {
            get
            {
                return Settings.Default.DateTimeFormat;
            }
            set
            {
                // 設定に保存値と違う値を設定されたら、DateTimePropertyChangedを呼び出し、フォトフレームの作り直しをかける
                string oldDateTimeFormat = Settings.Default.DateTimeFormat;
                string newDateTimeFormat = value;

                Settings.Default.DateTimeFormat = value;
                Settings.Default.Save();

                if ((DateTimePropertyChanged != null) && (oldDateTimeFormat != newDateTimeFormat))
                {
                    DateTimePropertyChanged(this, new DateTimePropertyChangedEventArgs());
                    DateTimeForIndexPropertyChanged?.Invoke(this, new DateTimeForIndexPropertyChangedEventArgs());
                }
            }
        }
        /// <summary>
        /// Same gating as DateTimeFormat: the index event depends on DateTimePropertyChanged having
        /// handlers.
        /// </summary>
        public bool TimeDisplays
        {
            get
            {
                return Settings.Default.TimeDisplays;
            }
            set
            {
                // 設定に保存値と違う値を設定されたら、DateTimePropertyChangedを呼び出し、フォトフレームの作り直しをかける
                bool oldTimeDisplays = Settings.Default.TimeDisplays;
                bool newTimeDisplays = value;

                Settings.Default.TimeDisplays = value;
                Settings.Default.Save();

                if ((DateTimePropertyChanged != null) && (oldTimeDisplays != newTimeDisplays))
                {
                    DateTimePropertyChanged(this, new DateTimePropertyChangedEventArgs());
                    DateTimeForIndexPropertyChanged?.Invoke(this, new DateTimeForIndexPropertyChangedEventArgs());
                }
            }
        }
        /// <summary>
        /// Stored as a packed ARGB int; the getter unpacks it through System.Drawing.Color and
        /// always returns alpha 255, dropping any stored alpha.
        /// </summary>
        public Color DateTimeColor
        {
            get
            {
                System.Drawing.Color oldColor = System.Drawing.Color.FromArgb(Settings.Default.DateTimeColor);
                Color dateTimeColor = Color.FromArgb(0xff, oldColor.R, oldColor.G, oldColor.B);
                return dateTimeColor;
            }

            set
            {
                Color newWindowsColor = value;
                // -0x01000000 is 0xFF000000 as a signed int, so the stored value is always opaque.
                // Example: R=0x12, G=0x34, B=0x56 gives 0xFF123456, which is -15584170 as an int.
                int newColor = -0x01000000
                            | (newWindowsColor.R << 16)
                            | (newWindowsColor.G << 8)
                            | (newWindowsColor.B);
                // Rebuilt from the getter before the new value is saved. Since that alpha is 255,
                // 255 << 24 gives the same high bits as -0x01000000, so equal colors compare equal
                // and only a real RGB change raises the event.
                int oldWindowsColorValue
                    = (DateTimeColor.A << 24)
                    | (DateTimeColor.R << 16)
                    | (DateTimeColor.G << 8)
                    | (DateTimeColor.B);
                int oldColor = newColor;

                Settings.Default.DateTimeColor = newColor;
                Settings.Default.Save();

                if ((DateTimePropertyChanged != null) && (oldWindowsColorValue != oldColor))
                {
                    DateTimePropertyChanged(this, new DateTimePropertyChangedEventArgs());
                }
            }
        }
        public bool IsDateTimeEdge
        {
            get
            {
                return Settings.Default.IsDateTimeEdge;
            }
            set
            {
                bool newIsDateTimeEdge = value;
                bool oldIsDateTimeEdge = Settings.Default.IsDateTimeEdge;

                Settings.Default.IsDateTimeEdge = value;
                Settings.Default.Save();

                if ((DateTimePropertyChanged != null) && (oldIsDateTimeEdge != newIsDateTimeEdge))
                {
                    DateTimePropertyChanged(this, new DateTimePropertyChangedEventArgs());
                }
            }
        }

        /// <summary>
        /// Same packing and comparison as DateTimeColor, applied to the edge color setting.
        /// </summary>
        public Color DateTimeEdgeColor
        {
            get
            {
                System.Drawing.Color oldColor = System.Drawing.Color.FromArgb(Settings.Default.DateTimeEdgeColor);
                Color dateTimeEdgeColor = Color.FromArgb(0xff, oldColor.R, oldColor.G, oldColor.B);
                return dateTimeEdgeColor;
            }

            set
            {
                Color newWindowsColor = value;
                int newColor = -0x01000000
                            | (newWindowsColor.R << 16)
                            | (newWindowsColor.G << 8)
                            | (newWindowsColor.B);
                int oldWindowsColorValue
                    = (DateTimeEdgeColor.A << 24)
                    | (DateTimeEdgeColor.R << 16)
                    | (DateTimeEdgeColor.G << 8)
                    | (DateTimeEdgeColor.B);
                int oldColor = newColor;

                Settings.Default.DateTimeEdgeColor = newColor;
                Settings.Default.Save();

                if ((DateTimePropertyChanged != null) && (oldWindowsColorValue != oldColor))
                {
                    DateTimePropertyChanged(this, new DateTimePropertyChangedEventArgs());
                }
            }
        }

        /// <summary>
        /// Raises IsRulerVisiblePropertyChanged and not PropertyChanged, so a plain binding on this
        /// property is not told of changes.
        /// </summary>
        public bool IsRulerVisible
        {
            get
            {
                return Settings.Default.IsRulerVisible;
            }
            set
            {
                bool newIsRulerVisible = value;
                bool oldIsRulerVisible = Settings.Default.IsRulerVisible;

                Settings.Default.IsRulerVisible = value;
                Settings.Default.Save();

                if ((IsRulerVisiblePropertyChanged != null) && (oldIsRulerVisible != newIsRulerVisible))
                {
                    IsRulerVisiblePropertyChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Stored as given, without clamping to GridInterval_MinValue..GridInterval_MaxValue;
        /// GridIntervalPropertyChanged fires only on a real change.
        /// </summary>
        public int GridInterval
        {
            get
            {
                return Settings.Default.GridInterval;
            }
            set
            {
                int newGridInterval = value;
                int oldGridInterval = Settings.Default.GridInterval;

                Settings.Default.GridInterval = value;
                Settings.Default.Save();

                if ((GridIntervalPropertyChanged != null) && (oldGridInterval != newGridInterval))
                {
                    GridIntervalPropertyChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Settings hold the IDs as a StringCollection; the getter builds a new List&lt;int&gt; on
        /// every call, so editing the returned list changes nothing until it is assigned back.
        /// </summary>
        public List<int> NotDisplayMessageIds
        {
            get
            {
                List<int> notDispalyMsgList = new List<int>();

                var tmpSettingsList = Settings.Default.NotDisplayMessageIDs;
                if ((tmpSettingsList != null) && (tmpSettingsList.Count > 0))
                {
                    foreach (var s in tmpSettingsList)
                    {
                        // int.Parse throws FormatException on any non-numeric entry, and that
                        // exception leaves the getter.
                        notDispalyMsgList.Add(int.Parse(s));
                    }
                }
                return notDispalyMsgList;
            }

            set
            {
                // A null or empty list is ignored, so this setter cannot clear IDs already stored;
                // a non-empty list replaces them completely.
                if((value != null) && (value.Count > 0))
                {
                    var tmpSettingsList = new StringCollection();
                    foreach (var i in value)
                    {
                        tmpSettingsList.Add(i.ToString());
                    }

                    Settings.Default.NotDisplayMessageIDs = tmpSettingsList;
                    Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// Collapsed width of the folder view, fixed at 48.0.
        /// </summary>
        public double FolderViewExpander_CloseLength
        {
            get
            {
                return AppConfig.FolderViewExpander_MinWidth;
            }
        }

        /// <summary>
        /// Starts at FolderViewExpander_MaxWidth (220.0) each run and changes only through the
        /// setter below, which notifies.
        /// </summary>
        private double _folderViewExpander_OpenLength = AppConfig.FolderViewExpander_MaxWidth;  // この値は保存しない。起動時は MaxWidth。

        public double FolderViewExpander_OpenLength
        {
            get
            {
                return _folderViewExpander_OpenLength;
            }
            set
            {
                _folderViewExpander_OpenLength = value;
                NotifyPropertyChanged("FolderViewExpander_OpenLength");
            }
        }

        /// <summary>
        /// double.NaN is how WPF expresses Auto for Width and Height.
        /// </summary>
        public double FolderViewExpander_Auto
        {
            get
            {
                return double.NaN; // Auto
            }
        }

        public double TemplateCategoryViewExpander_CloseLength
        {
            get
            {
                return AppConfig.TemplateCategoryViewExpander_MinWidth;
            }
        }

        /// <summary>
        /// Unlike the folder view, this open length is fixed at 220.0 and has no setter.
        /// </summary>
        public double TemplateCategoryViewExpander_OpenLength
        {
            get
            {
                return AppConfig.TemplateCategoryViewExpander_MaxWidth;
            }
        }

        /// <summary>
        /// Both preview diameters come from the original-size constants (120 and 18), not from the
        /// current disc settings.
        /// </summary>
        public int DiscSettingDialog_PreviewCanvasOutsideDiameter
        {
            get
            {
                return AppConfig.DiscOutsideDiameter_OriginalSize;
            }
        }

        public int DiscSettingDialog_PreviewCanvasInsideDiameter
        {
            get
            {
                return AppConfig.DiscInsideDiameter_OriginalSize;
            }
        }

        public int GridIntervalMinValue
        {
            get
            {
                return AppConfig.GridInterval_MinValue;
            }
        }

        public int GridIntervalMaxValue
        {
            get
            {
                return AppConfig.GridInterval_MaxValue;
            }
        }

        /********************************************************************************/
        // 起動モード取得
        private LaunchMode _launchMode = LaunchMode.NormalMode;
        /// <summary>
        /// Not persisted; SetUriSchemeParamData sets it to NormalMode or UriSchemeMode, and the
        /// public setter allows direct assignment.
        /// </summary>
        public LaunchMode AppLaunchMode
        {
            get
            {
                return _launchMode;
            }
            set
            {
                _launchMode = value;
            }
        }

        // eTDXファイルのフルパス
        private string _etdxPath = "";
        // Setting.dataのフルパス
        private string _settingsDataPath = "";
        /// <summary>
        /// In-memory paths, empty until assigned; nothing in this class checks that they exist.
        /// </summary>
        public string EtdxPath
        {
            get
            {
                return _etdxPath;
            }
            set
            {
                _etdxPath = value;
            }
        }
        public string SettingsDataPath
        {
            get
            {
                return _settingsDataPath;
            }
            set
            {
                _settingsDataPath = value;
            }
        }

        // 除外フォルダのアーカイブ機能の可否。デフォルトは可能とする。
        public bool IsUnableArchiveMode
        {
            get
            {
                return _isUnableArchiveMode;
            }
            set
            {
                _isUnableArchiveMode = value;
            }
        }       

        // グリッド表示フラグ
        private bool _isGridVisible = IsGridVisible_DefaultValue;
        /// <summary>
        /// Starts from IsGridVisible_DefaultValue (false) each run; unlike IsRulerVisible it is not
        /// saved and raises nothing.
        /// </summary>
        public bool IsGridVisible
        {
            get
            {
                return _isGridVisible;
            }
            set
            {
                _isGridVisible = value;
            }
        }

        /// <summary>
        /// These auto-properties start false; IsGalleryActionProcess and IsCreatePlusActionProcess
        /// are reset and set by SetUriSchemeParamData.
        /// </summary>
        public bool IsMultipleExecutionProhibited { get; set; }

        public bool IsToolLaunch { get; set; }
        public bool IsGalleryActionProcess { get; set; }
        public bool IsCreatePlusActionProcess { get; set; }

        /// <summary>
        /// Created with the instance and filled by InitializeUserColorCollection; with no setter,
        /// the same object lasts as long as the singleton.
        /// </summary>
        private UserColorCollection _userColorCollection = new UserColorCollection();
        public UserColorCollection UserColorCollection
        {
            get { return _userColorCollection; }
        }

        /// <summary>
        /// Exposed as ColorDialogUserColorCollection; SaveColorDialogColorCollection clears and
        /// refills this same instance, so existing references see the new colors.
        /// </summary>
        private ObservableCollection<StoredUserColor> _subUserColorCollection = new ObservableCollection<StoredUserColor>();
        public ObservableCollection<StoredUserColor> ColorDialogUserColorCollection
        {
            get { return _subUserColorCollection; }
        }

        /// <summary>
        /// Only InitializeDiscDiameterPresetCollection replaces the collection; the static Add and
        /// Remove helpers change it in place and then save it.
        /// </summary>
        public ObservableCollection<DiscDiameterPreset> DiscDiameterPresetCollection
        {
            get { return _discDiameterPresetCollection; }
            private set { _discDiameterPresetCollection = value; }
        }

        public DiscPresetListSortDirection DiscDiameterPresetSortDirection
        {
            get { return _discDiameterPresetSortDirection; }
            set { _discDiameterPresetSortDirection = value; }
        }

        /// <summary>
        /// Set by SetUriSchemeParamData, which clears it first and can clear it again after a
        /// failed CreatePlus check.
        /// </summary>
        public PhotoPlusUriScheme UriScheme { get; set; }

        /// <summary>
        /// True only when launched in UriSchemeMode and the scheme's function is edit; a null
        /// UriScheme makes the null-conditional comparison false.
        /// </summary>
        public bool IsUriSchemeEdit
        {
            get { return AppLaunchMode == LaunchMode.UriSchemeMode &&
                         UriScheme?.GetFunction() == PhotoPlusUriScheme.Function.edit; }
        }

        /// <summary>
        /// Does not look at AppLaunchMode; a null UriScheme gives false.
        /// </summary>
        public bool IsInternalBrowserScheme
        {
            get { return UriScheme?.GetSchemeSource() == PhotoPlusUriScheme.SchemeSource.CreatePlus_InternalBrowser; }
        }

        /* --------- Static members --------- */
        public static bool UpgradeUserFile()
        {
            // Runs the body and returns true only while IsUpgraded is false; after that it returns
            // false. Upgrade copies the previous version's user settings, so setting IsUpgraded
            // after it makes sure the flag ends true whatever value was copied.
            if (!Settings.Default.IsUpgraded)
            {
                //VERSIONUP時にUPGRADE_USERの仕組みが働くようにする
                Settings.Default.Upgrade();
                Settings.Default.IsUpgraded = true;

                //【1.0.0→1.0.1】 バージョンフラグでの初回起動判定
                //バージョンフラグ付与版「1.0.0」から初回起動時でもIsRulerVisibleがtrueで保持されているとルーラーが出てしまい解除できないバグがあるため
                if (Settings.Default.AppVersion == null || Settings.Default.AppVersion.Equals(string.Empty))
                {
                    Settings.Default.IsRulerVisible = false;   //ルーラーオフ
                }

                // ID Photo
                Settings.Default.AppVersion = AppRegistry.GetAppVersion();
                // One Save persists the values Upgrade copied, the flag, the ruler override and
                // the new version together.
                Settings.Default.Save();

                // id photo
                IsCurrentVersionFirstLaunch = true;
                                
                // IsCurrentVersionFirstLaunch is static and stays true for the rest of the process
                // once set here.
                return true;
            }

            return false;
        }

        /// <summary>
        /// FirstLaunch stays true until SetFirstLaunch writes false and saves; nothing in this
        /// class sets it back.
        /// </summary>
        public static bool IsFirstLaunch()
        {
            return Settings.Default.FirstLaunch;
        }

        public static void SetFirstLaunch()
        {
            Settings.Default.FirstLaunch = false;
            Settings.Default.Save();
        }

        /// <summary>
        /// Uses the last save folder if it still exists; otherwise it falls back to a fixed
        /// subfolder of the user's Documents folder and creates it if needed. A stale LastSaveDir
        /// is not overwritten, so the fallback is worked out again on each call.
        /// </summary>
        public static string GetDefaultSaveDir()
        {
            string defaultSaveDir = Settings.Default.LastSaveDir;
            if ((defaultSaveDir == null) || (Directory.Exists(defaultSaveDir) != true))
            {
                defaultSaveDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DefaultSaveDirName);

                // デフォルト保存先ディレクトリがなければ、新規作成する
                if(!Directory.Exists(defaultSaveDir))
                {
                    Directory.CreateDirectory(defaultSaveDir);
                }
            }

            return defaultSaveDir;
        }

        //ZZ保存先ディレクトリを退避する
        public static void SetDefaultSaveDir(string dirPath)
        {
            // Stores the path without checking it; GetDefaultSaveDir ignores it later if the
            // folder no longer exists.
            Settings.Default.LastSaveDir = dirPath;
            Settings.Default.Save();
        }
        //EE保存先ディレクトリを退避する

        public static string GetBuiltinTemplateInstallDirPath()
        {
            return AppRegistry.GetInstallDir();
        }

        public static List<string> GetExtTemplateInstallDirPathList()
        {
            return AppRegistry.GetExtTemplateDirList();
        }

        /// <summary>
        /// Custom data root under the PathUtil user data folder; the custom template paths below
        /// all nest inside it.
        /// </summary>
        public static string GetCustomDataDirPath()
        {
            return Path.Combine(PathUtil.GetUserDataDirPath(), CustomDataDirName);
        }

        public static string GetCustomTemplatesDirPath()
        {
            // Gives <user data>\CustomData\templates, and the thumbnail path below adds
            // \infofiles.
            return Path.Combine(GetCustomDataDirPath(), CustomTemplatesDirName);
        }

        public static string GetCustomTemplateThumbnailsDirPath()
        {
            return Path.Combine(GetCustomTemplatesDirPath(), CustomTemplateThumbnailsDirName);
        }

        /// <summary>
        /// Only CustomIPTemplatesDirName ("IP_Custom") is recognised; any other category id, null
        /// included, returns null, so callers must handle null.
        /// </summary>
        public static string GetCustomTemplatesDirPath(string categoryId)
        {
            string path = null;
            if (categoryId == CustomIPTemplatesDirName)
            {
                path = GetCustomIPTemplatesDirPath();
            }
            return path;
        }

        public static string GetCustomTemplateThumbnailsDirPath(string categoryId)
        {
            string path = null;
            if (categoryId == CustomIPTemplatesDirName)
            {
                path = GetCustomIPTemplateThumbnailsDirPath();
            }
            return path;
        }

        /// <summary>
        /// IP_Custom folder inside the custom templates folder, e.g.
        /// ...\CustomData\templates\IP_Custom; its thumbnails go to
        /// ...\templates\infofiles\IP_Custom.
        /// </summary>
        public static string GetCustomIPTemplatesDirPath()
        {
            return Path.Combine(GetCustomTemplatesDirPath(), CustomIPTemplatesDirName);
        }

        public static string GetCustomIPTemplateThumbnailsDirPath()
        {
            return Path.Combine(GetCustomTemplateThumbnailsDirPath(), CustomIPTemplatesDirName);
        }

        public static void SetDefaultPhotoDialogDir(string dirPath)
        {
            Settings.Default.PhotoDialogDir = dirPath;
            Settings.Default.Save();
        }

        public static void SetUpdateDateOfContentCache(DateTime dateTime)
        {
            Settings.Default.UpdateDateOfContentCache = dateTime;
            Settings.Default.Save();
        }

        public static DateTime GetUpdateDateOfContentCache()
        {
            return Settings.Default.UpdateDateOfContentCache;
        }

        /// <summary>
        /// Falls back to My Pictures when the stored folder is null or gone; unlike
        /// GetDefaultSaveDir it creates nothing.
        /// </summary>
        public static string GetDefaultPhotoDialogDir()
        {
            string defaultPhotoDialogDir = Settings.Default.PhotoDialogDir;
            if ((defaultPhotoDialogDir == null) || (Directory.Exists(defaultPhotoDialogDir) != true))
            {
                defaultPhotoDialogDir = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }

            return defaultPhotoDialogDir;
        }

        /// <summary>
        /// Removes the fixed prefix from the printer type value to get a device id, inserts it into
        /// a fixed gallery address with invariant formatting, and escapes the whole string.
        /// </summary>
        public static string GetMivolixGalleryUri()
        {
            string deviceId = PrintManager.GetInstance().PrinterTypeValue;
            deviceId = deviceId.Replace("MIVOLIX ", "");
            return Uri.EscapeUriString(
                string.Format(CultureInfo.InvariantCulture,
                 "http://support.vendor.example/dvc_sn/?DeviceID={0}&PINF=fun&EXE=Photoplus",
                    deviceId));
        }

        /// <summary>
        /// Returns null without a request when the network check fails. Otherwise it sends one GET
        /// with a 10-second timeout; on 200 OK it returns the request URI recorded on the response.
        /// Any other status gives null, and request exceptions, timeouts included, reach the
        /// caller.
        /// </summary>
        public static async Task<Uri> GetMivolixHelpUri()
        {
            if (!NetworkUtil.NetworkIsConnect())
            {
                return null;
            }
            Uri redirectUri = null;
            using (var client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromMilliseconds(10000);

                // ParseQueryString("") gives an empty collection whose ToString encodes the pairs
                // as name=value joined by &, e.g. LNG=<language id>&EPV=2.3.
                var query = HttpUtility.ParseQueryString("");
                query.Add("LNG", Properties.Resources.IDS_LANG_ID);
                query.Add("EPV", GetAppVersionForEPV());
                // STG is added only when debug mode and its debug item flag are both on.
                if (DebugUtil.GetInstance().IsDebugMode &&
                    DebugUtil.GetInstance().DebugItemData.stgMivolixHelpUriFlag)
                {
                    query.Add("STG", "TRUE");
                }

                var uriBuilder = new UriBuilder(HelpUrl)
                {
                    Query = query.ToString()
                };

                HttpResponseMessage responseMessage = null;
                try
                {
                    responseMessage = await client.GetAsync(uriBuilder.Uri);
                }
                catch
                {
                    throw;
                }
                var status = responseMessage.StatusCode;
                if (status == System.Net.HttpStatusCode.OK)
                {
                    // HttpClient follows redirects by default, and RequestMessage then refers to
                    // the last request sent, so this is the redirected address and not the one
                    // built above.
                    redirectUri = responseMessage.RequestMessage.RequestUri;
                }
                return redirectUri;
            }
        }

        public static string GetAppVersionForEPV()
        {
            var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            return string.Format(CultureInfo.InvariantCulture,
                "{0}.{1}",
                info.FileMajorPart,
                info.FileMinorPart);
        }

        public static string GetMivolixAddressUri()
        {
            return ADDRESS_INFORMSTION_URL;
        }

        /// <summary>
        /// Appends the separator after each name, then cuts the trailing separator. Example: ["A",
        /// "B"] becomes "A" + sep + "B" + sep and is trimmed to "A" + sep + "B". A name that itself
        /// contains the separator cannot be told apart when read back.
        /// </summary>
        public static void SetLastSelectImageDirName(string[] dirNames)
        {
            // 結合して保存
            string dirNamesValue = "";
            foreach (var dirName in dirNames)
            {
                dirNamesValue += dirName + _dirNameSeparator;
            }
            // 最後の区切り文字は混じらないように切っておく
            string LastSelectImageDirNames = StringUtil.Substring(dirNamesValue, 0, StringUtil.GetLength(dirNamesValue) - StringUtil.GetLength(_dirNameSeparator));
            Settings.Default.LastSelectImageDirName = LastSelectImageDirNames;
            Settings.Default.Save();
        }

        public static string[] GetLastSelectImageDir()
        {
            string LastSelectImageDirNames = Settings.Default.LastSelectImageDirName;
            List<string> LastSelectImageDirNamesList = new List<string>();
            // Cuts the stored string at each first separator. Example: "A" + sep + "B" yields "A";
            // the remainder "B" has no separator and is taken whole, ending the loop. An empty
            // setting gives an empty array, and two adjacent separators give an empty name.
            while (StringUtil.GetLength(LastSelectImageDirNames) >= 1)       // 非空文字列のみ対象とする
            {
                if (LastSelectImageDirNames.IndexOf(_dirNameSeparator, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string LastSelectImageDirName = LastSelectImageDirNames.Substring(0, LastSelectImageDirNames.IndexOf(_dirNameSeparator, StringComparison.OrdinalIgnoreCase));
                    LastSelectImageDirNamesList.Add(LastSelectImageDirName);
                    LastSelectImageDirNames = LastSelectImageDirNames.Remove(0, StringUtil.GetLength(LastSelectImageDirName) + _dirNameSeparator.Length);
                }
                else
                {
                    LastSelectImageDirNamesList.Add(LastSelectImageDirNames);
                    LastSelectImageDirNames = LastSelectImageDirNames.Remove(0, StringUtil.GetLength(LastSelectImageDirNames));
                }
            }

            return LastSelectImageDirNamesList.ToArray();
        }

        /// <summary>
        /// The disc geometry setters save at once and do not check the Min/Max constants above; the
        /// getters return the stored values unchanged.
        /// </summary>
        public static void SetDiscOutsideDiameter(int diameter)
        {
            Settings.Default.DiscOutsideDiameter = diameter;
            Settings.Default.Save();
        }

        public static int GetDiscOutsideDiameter()
        {
            return Settings.Default.DiscOutsideDiameter;
        }

        public static void SetDiscInsideDiameter(int diameter)
        {
            Settings.Default.DiscInsideDiameter = diameter;
            Settings.Default.Save();
        }

        public static int GetDiscInsideDiameter()
        {
            return Settings.Default.DiscInsideDiameter;
        }

        public static void SetDiscVerticalOffset(double offset)
        {
            Settings.Default.DiscVerticalOffset = offset;
            Settings.Default.Save();
        }

        public static double GetDiscVerticalOffset()
        {
            return Settings.Default.DiscVerticalOffset;
        }

        public static void SetDiscHorizontalOffset(double offset)
        {
            Settings.Default.DiscHorizontalOffset = offset;
            Settings.Default.Save();
        }

        public static double GetDiscHorizontalOffset()
        {
            return Settings.Default.DiscHorizontalOffset;
        }

        /// <summary>
        /// Adds to the shared singleton collection, so views watching the ObservableCollection see
        /// the new item, then saves the whole collection as JSON. There is no duplicate check here,
        /// and DiscDiameterPreset_MaxCount is not consulted.
        /// </summary>
        public static void AddDiscDiameterPreset(DiscDiameterPreset newPreset)
        {
            AppConfig manager = GetInstance();

            manager.DiscDiameterPresetCollection.Add(newPreset);

            string newDiameters = Newtonsoft.Json.JsonConvert.SerializeObject(manager.DiscDiameterPresetCollection);

            Settings.Default.DiscDiameterPresets = newDiameters;
            Settings.Default.Save();
        }

        /// <summary>
        /// Remove uses the preset type's equality; when nothing matches, the collection is
        /// unchanged but is still serialized and saved.
        /// </summary>
        public static void RemoveDiscDiameterPreset(DiscDiameterPreset targetPreset)
        {
            AppConfig manager = GetInstance();

            manager.DiscDiameterPresetCollection.Remove(targetPreset);

            string newDiameters = Newtonsoft.Json.JsonConvert.SerializeObject(manager.DiscDiameterPresetCollection);

            Settings.Default.DiscDiameterPresets = newDiameters;
            Settings.Default.Save();
        }

        /// <summary>
        /// The card adjustment values are stored and saved without range checks.
        /// </summary>
        public static void SetCardLongSideAdjustment(double value)
        {
            Settings.Default.CardLongSideAdjustment = value;
            Settings.Default.Save();
        }

        public static void SetCardShortSideAdjustment(double value)
        {
            Settings.Default.CardShortSideAdjustment = value;
            Settings.Default.Save();
        }

        public static double GetCardLongSideAdjustment()
        {
            return Settings.Default.CardLongSideAdjustment;
        }

        public static double GetCardShortSideAdjustment()
        {
            return Settings.Default.CardShortSideAdjustment;
        }

        /// <summary>
        /// Only non-empty slots are serialized, so gaps close up: slots [red, empty, blue] store
        /// two colors, and on the next start InitializeUserColorCollection loads them into slots 0
        /// and 1 and pads the rest with empty slots.
        /// </summary>
        public static void SaveUserColors()
        {
            AppConfig manager = GetInstance();

            List<StoredUserColor> colors = new List<StoredUserColor>();
            foreach (UserColor color in manager.UserColorCollection)
            {
                if (color.IsEmpty == false)
                {
                    StoredUserColor storedColor = new StoredUserColor();
                    storedColor.r = color.Color.R;
                    storedColor.g = color.Color.G;
                    storedColor.b = color.Color.B; ;
                    colors.Add(storedColor);
                }
            }

            string userColor = Newtonsoft.Json.JsonConvert.SerializeObject(colors);

            Settings.Default.StoredUserColors = userColor;

            Settings.Default.Save();
        }

        /// <summary>
        /// 現在登録されているカラーダイアログにおけるユーザ-カラーのコレクションを返します。
        /// カラーダイアログユーザーカラー数はINDEXが同一だと最上段のカラー指定と判定されるため登録してあるコレクションの色数量にINDEXが影響があります。
        /// </summary>
        public static int[] GetColorDialogColorCollection()
        {
            AppConfig config = AppConfig.GetInstance();
            int[] list = new int[config.ColorDialogUserColorCollection.Count];
            for (int i = 0; i < config.ColorDialogUserColorCollection.Count; i++)
            {
                StoredUserColor c = config.ColorDialogUserColorCollection[i];
                // Packs each entry as 0x00BBGGRR, the Win32 COLORREF order; e.g. r=0x40, g=0x80,
                // b=0xFF gives 0x00FF8040.
                list[i] = (c.b << 16) | (c.g << 8) | (c.r);
            }
            return list;
        }

        /// <summary>
        /// カラーダイアログにおけるユーザ-カラーのコレクションをファイルに保存します。
        /// </summary>
        /// <param name="colorList"></param>
        public static void SaveColorDialogColorCollection(int[] colorList)
        {
            // Clears the shared collection, refills it from the packed values and saves it; the
            // array length becomes the new count, so fewer than 16 entries shrink the list until
            // the next start pads it back.
            AppConfig manager = AppConfig.GetInstance();
            manager.ColorDialogUserColorCollection.Clear();

            foreach (int color in colorList)
            {
                // Unpacks the 0x00BBGGRR layout: 0x00FF8040 gives r=0x40, g=0x80 and b=0xFF.
                int r = color & 0xFF;
                int g = (color >> 8) & 0xFF;
                int b = (color >> 16);

                StoredUserColor update = new StoredUserColor { r = r, g = g, b = b };
                manager.ColorDialogUserColorCollection.Add(update);
            }

            string colors = Newtonsoft.Json.JsonConvert.SerializeObject(manager.ColorDialogUserColorCollection);
            Settings.Default.StoredColorDialogUserColors = colors;
            Settings.Default.Save();
        }

        /// <summary>
        /// Deletes the per-executable cache folders first, then the whole user data folder, both
        /// through PathUtil.DeleteDirectory.
        /// </summary>
        public static void PreUninstall()
        {
            // Local/<ProcessName>の削除
            DeleteUserCache();
            // %AppData%/Local/Mivolix 直下のファイル削除
            PathUtil.DeleteDirectory(PathUtil.GetUserDataDirPath());            
        }

        /// <summary>
        /// Matches by substring, so it deletes any folder under the user data root whose last path
        /// part contains this executable's name or the tool's file name. Directory.GetDirectories
        /// throws if the root folder does not exist.
        /// </summary>
        public static void DeleteUserCache()
        {
            // Built from the assembly name plus ".exe", so it follows the assembly name and not
            // the file name on disk.
            string thisFileName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".exe";
            foreach (var dir in Directory.GetDirectories(PathUtil.GetUserDataRootPath()))
            {
                string exeFileName = PathUtil.GetPathComponent(dir);
                if (exeFileName.Contains(thisFileName) || exeFileName.Contains(EPToolFileName))
                {
                    PathUtil.DeleteDirectory(dir);
                }
            }
        }

        /// <summary>
        /// Resets every URI-related value first, so a null or empty argument simply clears the
        /// earlier launch state back to NormalMode.
        /// </summary>
        public void SetUriSchemeParamData(string uriParam)
        {
            UriScheme = null;
            IsGalleryActionProcess = false;
            IsCreatePlusActionProcess = false;
            GalleryActionParam = "";
            AppLaunchMode = LaunchMode.NormalMode;

            if (uriParam == null || uriParam.Length == 0)
            {
                return;
            }

            var scheme = new PhotoPlusUriScheme(uriParam);
            if (scheme == null)
            {
                return;
            }
            UriScheme = scheme;
            AppLaunchMode = LaunchMode.UriSchemeMode;

            // Project IDs other than Gallery and CreatePlus keep UriSchemeMode and the scheme but
            // set neither process flag.
            var id = scheme.GetProjectID();
            switch (id)
            {
                case PhotoPlusUriScheme.ProjectID.Gallery:
                    IsGalleryActionProcess = true;
                    GalleryActionParam = UriScheme.GetArticleId();
                    break;

                case PhotoPlusUriScheme.ProjectID.CreatePlus:
                    IsCreatePlusActionProcess = true;
                    var templateId = UriScheme.GetTemplateId();
                    var paperSizeId = UriScheme.GetPaperSizeId();
                    // A missing template id or an unsupported paper size shows an alert and drops
                    // UriScheme, but AppLaunchMode stays UriSchemeMode and
                    // IsCreatePlusActionProcess stays true; IsUriSchemeEdit then returns false
                    // because UriScheme is null.
                    if (string.IsNullOrEmpty(templateId) ||
                        !PrintManager.GetInstance().IsSupportedPaperSize(paperSizeId, 0))
                    {
                        MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A41);
                        UriScheme = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Must run after SetUriSchemeParamData. It sets the ProjectManager's selected category to
        /// the root category containing the scheme's top category id, and does nothing when there
        /// is no scheme or no id.
        /// </summary>
        public void SetUriSchemeSelectData()
        {
            if (UriScheme == null)
            {
                return;
            }
            var rootCategoryId = UriScheme.GetTopCategoryId();
            if (rootCategoryId != null)
            {
                var asm = TemplateCategoryManager.GetInstance();
                ProjectManager.GetInstance().SelectedCategoryData = asm.GetBelongRootCategoryWhichCategoryId(rootCategoryId);
            }
        }

        /// <summary>
        /// Returns MaxSelectedImageNum (100) normally and 4 in ID-card two-side mode.
        /// </summary>
        public int SelectPhotoCountMax()
        {
            if (false == ProjectManager.GetInstance().IsIdCardTwoSideMode())
            {
                return MaxSelectedImageNum;
            }
            else
            {
                return 4;   // IDカード（差し替えがない場合のみ2ページパターン）として定義されていた場合の最大写真選択数、というのは4枚
            }
        }

        /// <summary>
        /// Example: "ac=open&amp;md=edit" splits into two parts; the first contains "ac=" and gives
        /// ToolActionParam "open", the second gives ToolModeParam "edit", and ToolTypeParam stays
        /// empty.
        /// </summary>
        public void SetToolParamData(string param)
        {
            ToolActionParam = "";
            ToolModeParam = "";
            ToolTypeParam = "";
            ProjectManager.GetInstance().ProjectEditMode = ProjectManager.EditMode.Normal;
            if (param == null || param.Length == 0)
            {
                return;
            }

            string[] paramList = param.Split('&');
            if (paramList == null || paramList.Count() == 0)
            {
                return;
            }

            foreach (string val in paramList)
            {
                // Keys are found with Contains, not a prefix test, and one part may match more
                // than one key; each match takes the text after the first '=' in that part.
                if (val.Contains(ToolParamKey_Action))
                {
                    ToolActionParam = GetParamData(ToolParamKey_Action, val);
                }
                if (val.Contains(ToolParamKey_Mode))
                {
                    ToolModeParam = GetParamData(ToolParamKey_Mode, val);
                }
                if (val.Contains(ToolParamKey_Type))
                {
                    ToolTypeParam = GetParamData(ToolParamKey_Type, val);
                }
            }
            // Edit mode is Tool only when a non-empty parameter was given.
            ProjectManager.GetInstance().ProjectEditMode = ProjectManager.EditMode.Tool;

            // Returns everything after the first '=', so "md=a=b" gives "a=b"; a part that
            // contains a key always has an '=', since every key ends in one.
            string GetParamData(string key, string setData)
            {
                if (!setData.Contains(key))
                {
                    return "";
                }

                int valPos = setData.IndexOf('=');
                return setData.Substring(valPos + 1);
            }
        }

        /// <summary>
        /// Each key includes its '=', which the Contains checks rely on so that, for example, "ac"
        /// inside a value does not match.
        /// </summary>
        private const string ToolParamKey_Action = "ac=";
        private const string ToolParamKey_Mode = "md=";
        private const string ToolParamKey_Type = "tp=";

        // 起動パラメータは使用しない
        public void ClearGAStacks()
        {
            // The null call resets the tool parameters and sets ProjectEditMode back to Normal;
            // the second clears the URI scheme state and returns AppLaunchMode to NormalMode.
            SetToolParamData(null);
            SetUriSchemeParamData(null);
        }

        /// <summary>
        /// Fixed folder under the system temp path; it is only built here, not created.
        /// </summary>
        public static string GetDebugDirPath()
        {
            return Path.Combine(Path.GetTempPath(), "Mivolix.PhotoPlus.Debug");
        }

        /// <summary>
        /// Not persisted; starts false each run.
        /// </summary>
        public bool IsDebugPrint { get; set; }
    }
}
