/*
 * Holds the image-correction settings of one source image, kept in a TemplateApfInfo, as bindable
 * properties, and uses ApfClr to produce corrected previews and output files. Each settings setter
 * writes into the template and, only when the value changed, raises PropertyChanged for it and for
 * the flags derived from it, then CorrectionPropetyChanged. Previews and output share one work
 * file in the cache directory. In hdr mode CreateApfImageFileCore first writes an EnhanceHDR
 * result there, which later requests use as input. In other modes the work file is a resized copy
 * of the original. Until the HDR file exists, hdr previews fall back to the original image, and
 * Dispose removes any work file left behind.
 */
using EPPlus.Properties;
using EPPlus.Util;
using epc;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using static epc.ApfClr;
using static System.Net.Mime.MediaTypeNames;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;

namespace EPPlus.Data
{
    public class ApfManager : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public delegate void CorrectionPropetyChangedEventHandler(object sender, CorrectionPropetyChangedEventArgs e);
        public sealed class CorrectionPropetyChangedEventArgs : RoutedEventArgs
        {
            public CorrectionPropetyChangedEventArgs(string propertyName)
            {
                PropertyName = propertyName;
            }
            public string PropertyName { get; private set; }
        }
        /// <summary>
        /// This is a public delegate field rather than an event, so assigning with = replaces every
        /// handler already attached. Only the settings properties raise it; the derived flags never
        /// do.
        /// </summary>
        public CorrectionPropetyChangedEventHandler CorrectionPropetyChanged;
        
        private EPPlus.Util.LogUtil _logUtil = EPPlus.Util.LogUtil.GetInstance();
        
        /// <summary>
        /// Pairs a display name with the mode stored in the template and the ApfClr scene used for
        /// it; GetApfScene looks the scene up by Value.
        /// </summary>
        public class Mode
        {
            public string Name { get; set; }
            public TemplateApfInfo.ModeEnum Value { get; set; }
            public SCENE ApfScene { get; set; }
        }

        private ObservableCollection<Mode> _modes = new ObservableCollection<Mode>();

        /// <summary>
        /// Builds the seven selectable modes in display order. Mono and sepia share the STANDARD
        /// scene and are told apart later through ApfColor, and hdr gets the BACKLIGHT scene. This
        /// constructor alone leaves _tapf null, and every settings member except the TempMode
        /// getter dereferences it.
        /// </summary>
        public ApfManager()
        {
            _modes.Add(new ApfManager.Mode() { Name = EPPlus.Properties.Resources.IDS_COLOR_MODE_STANDARD, Value = TemplateApfInfo.ModeEnum.standard, ApfScene = SCENE.STANDARD });
            _modes.Add(new ApfManager.Mode() { Name = EPPlus.Properties.Resources.IDS_COLOR_MODE_PORTRAIT, Value = TemplateApfInfo.ModeEnum.portrait, ApfScene = SCENE.PORTRAIT });
            _modes.Add(new ApfManager.Mode() { Name = EPPlus.Properties.Resources.IDS_COLOR_MODE_SCENERY, Value = TemplateApfInfo.ModeEnum.scenery, ApfScene = SCENE.SCENERY });
            _modes.Add(new ApfManager.Mode() { Name = EPPlus.Properties.Resources.IDS_COLOR_MODE_NIGHT, Value = TemplateApfInfo.ModeEnum.night, ApfScene = SCENE.NIGHT });
            _modes.Add(new ApfManager.Mode() { Name = EPPlus.Properties.Resources.IDS_COLOR_MODE_MONO, Value = TemplateApfInfo.ModeEnum.mono, ApfScene = SCENE.STANDARD });
            _modes.Add(new ApfManager.Mode() { Name = EPPlus.Properties.Resources.IDS_COLOR_MODE_SEPIA, Value = TemplateApfInfo.ModeEnum.sepia, ApfScene = SCENE.STANDARD });
            _modes.Add(new ApfManager.Mode() { Name = EPPlus.Properties.Resources.IDS_COLOR_MOD_BACKLIGHT, Value = TemplateApfInfo.ModeEnum.hdr, ApfScene = SCENE.BACKLIGHT });
        }
        public ObservableCollection<ApfManager.Mode> Modes
        {
            get { return _modes; }
            // Replacing the list also changes which scene GetApfScene finds for a mode; a mode
            // missing from the new list gets scene 0.
            set { _modes = value; NotifyPropertyChanged("Modes"); }
        }

        /// <summary>
        /// テンプレートAPFのインスタンス
        /// </summary>
        private TemplateApfInfo _tapf;

        /// <summary>
        /// テンプレートAPF情報を指定してインスタンスを生成する
        /// </summary>
        /// <param name="templateApfInfo"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public ApfManager(TemplateApfInfo templateApfInfo) : this()
        {
            if (templateApfInfo == null)
            {
                throw new ArgumentNullException();
            }
            _tapf = templateApfInfo;
        }

        /// <summary>
        /// APF画像化対象のファイルパス
        /// </summary>
        private string _srcFilePath;

        /// <summary>
        /// APF情報、APF画像化対象ファイルのファイルパスを指定してインスタンスを生成する
        /// </summary>
        /// <param name="srcFilePath"></param>
        /// <param name="templateApfInfo"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public ApfManager(string srcFilePath, TemplateApfInfo templateApfInfo) : this(templateApfInfo)
        {
            // An empty or whitespace-only path is rejected with the same ArgumentNullException as
            // null.
            if (string.IsNullOrWhiteSpace(srcFilePath))
            {
                throw new ArgumentNullException();
            }
            _srcFilePath = srcFilePath;

            // IsValid is evaluated once, here, from the file's format and bit depth. Nothing else
            // assigns it, so later changes to the file are not picked up.
            string filePath = GetOrgImageFilePath();
            this.IsValid = IsApfApplicable(filePath);
            _logUtil.I("File=" + Path.GetFileName(filePath) + ", IsValid=" + IsValid + ", APF{" + _tapf.ToString() + "}");
        }

        /// <summary>
        /// APF化または階調補正化された画像ファイルのファイルパス
        /// </summary>
        private string _workImageFilePath;

        /// <summary>
        /// 作業用画像ファイルをUI表示用にリサイズした際のデコードピクセル幅
        /// </summary>
        private int _workImageFileDecodePixelWidth;

        /// <summary>
        /// True for every mode except standard, including mono, sepia and hdr; this decides whether
        /// ApfClr receives the full settings.
        /// </summary>
        public bool IsAPF
        {
            get { return _tapf.mode != TemplateApfInfo.ModeEnum.standard; }
        }

        public TemplateApfInfo.ModeEnum ModeValue
        {
            get { return _tapf.mode; }
            set {
                // The new mode is written before the comparison, so the template always holds the
                // assigned value. TempMode remembers the last non-standard mode: going from
                // portrait to standard leaves TempMode at portrait. IsAPF, IsLevelEnabled, IsMono
                // and IsSepia are notified as well because they are computed from the mode.
                var prevValue = this._tapf.mode;
                this._tapf.mode = value;
                if (prevValue != this._tapf.mode)
                {
                    if (this._tapf.mode != TemplateApfInfo.ModeEnum.standard)
                    {
                        this.TempMode = this._tapf.mode;
                    }
                    NotifyPropertyChanged("ModeValue");
                    NotifyPropertyChanged("IsAPF");
                    NotifyPropertyChanged("IsLevelEnabled");
                    NotifyPropertyChanged("IsMono");
                    NotifyPropertyChanged("IsSepia");
                    if (CorrectionPropetyChanged != null)
                    {
                        CorrectionPropetyChanged(this, new CorrectionPropetyChangedEventArgs("ModeValue"));
                    }
                }
            }
        }

        public bool IsLevelEnabled
        {
            get { return this._tapf.mode != TemplateApfInfo.ModeEnum.hdr; }
        }
        /// <summary>
        /// Level, Brightness, Contrast, Saturation and Sharpness follow the ModeValue pattern. The
        /// value goes into the template, and only an actual change raises PropertyChanged and then
        /// CorrectionPropetyChanged. No range is checked here.
        /// </summary>
        public int Level
        {
            get { return _tapf.level; }
            set { 
                var prevValue = this._tapf.level;
                this._tapf.level = value;
                if (prevValue != this._tapf.level)
                {
                    NotifyPropertyChanged("Level");
                    if (CorrectionPropetyChanged != null)
                    {
                        CorrectionPropetyChanged(this, new CorrectionPropetyChangedEventArgs("Level"));
                    }
                }
            }
        }
        public bool IsMono
        {
            get { return this._tapf.mode == TemplateApfInfo.ModeEnum.mono; }
        }
        public bool IsSepia
        {
            get { return this._tapf.mode == TemplateApfInfo.ModeEnum.sepia; }
        }
        public int Brightness
        {
            get { return _tapf.brightness; }
            set { 
                var prevValue = this._tapf.brightness;
                this._tapf.brightness = value;
                if (prevValue != this._tapf.brightness)
                {
                    NotifyPropertyChanged("Brightness");
                    if (CorrectionPropetyChanged != null)
                    {
                        CorrectionPropetyChanged(this, new CorrectionPropetyChangedEventArgs("Brightness"));
                    }
                }
            }
        }
        public int Contrast
        {
            get { return _tapf.contrast; }
            set { 
                var prevValue = this._tapf.contrast;
                this._tapf.contrast = value;
                if (prevValue != this._tapf.contrast)
                {
                    NotifyPropertyChanged("Contrast");
                    if (CorrectionPropetyChanged != null)
                    {
                        CorrectionPropetyChanged(this, new CorrectionPropetyChangedEventArgs("Contrast"));
                    }
                }
            }
        }
        public int Saturation
        {
            get { return _tapf.saturation; }
            set { 
                var prevValue = this._tapf.saturation;
                this._tapf.saturation = value;
                if (prevValue != this._tapf.saturation)
                {
                    NotifyPropertyChanged("Saturation");
                    if (CorrectionPropetyChanged != null)
                    {
                        CorrectionPropetyChanged(this, new CorrectionPropetyChangedEventArgs("Saturation"));
                    }
                }
            }
        }
        public int Sharpness
        {
            get { return _tapf.sharpness; }
            set { 
                var prevValue = this._tapf.sharpness;
                this._tapf.sharpness = value;
                if (prevValue != this._tapf.sharpness)
                {
                    NotifyPropertyChanged("Sharpness");
                    if (CorrectionPropetyChanged != null)
                    {
                        CorrectionPropetyChanged(this, new CorrectionPropetyChangedEventArgs("Sharpness"));
                    }
                }
            }
        }
        /// <summary>
        /// The getter returns standard when no template is set; the setter writes straight to the
        /// template and raises no notification.
        /// </summary>
        public TemplateApfInfo.ModeEnum TempMode
        {
            get { return _tapf == null ? TemplateApfInfo.ModeEnum.standard : _tapf.TempMode; }
            set { _tapf.TempMode = value; }
        }

        public bool IsValid { get; private set; }

        /// <summary>
        /// True while a work file decoded at a positive width is recorded. DeleteWorkImageFile
        /// resets the width to 0, which makes this false.
        /// </summary>
        public bool IsApplyReducedImageFile
        {
            get { return _workImageFileDecodePixelWidth > 0; }
        }

        #region 【静的メソッド】

        /// <summary>
        /// 画像ファイルの補正処理が適用可能かどうか
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsApfApplicable(string path)
        {
            bool isApfApplicable = false;
            if (!isApfApplicable)
            {
                if (ImageUtil.IsJpegFile(path))
                {
                    isApfApplicable = ImageUtil.GetBitPerPixel(path) > 1;
                }
            }
            if (!isApfApplicable) 
            {
                if (ImageUtil.IsTiffFile(path))
                {
                    isApfApplicable = ImageUtil.GetBitPerPixel(path) == 24;
                }
            }
            return isApfApplicable;
        }

        #endregion

        #region 【インスタンスメソッド】

        /// <summary>
        /// Removes only the work file and its recorded width; the template and source path are
        /// kept. The class does not implement IDisposable, so callers must invoke this explicitly.
        /// </summary>
        public void Dispose()
        {
            // 作業用画像ファイルは除去する
            DeleteWorkImageFile();
        }

        /// <summary>
        /// オリジナルの画像ファイルのファイルパスを取得する
        /// </summary>
        /// <returns>オリジナルの画像ファイルのファイルパス</returns>
        public string GetOrgImageFilePath()
        {
            return _srcFilePath;
        }

        /// <summary>
        /// APF化または階調補正化された画像ファイルのファイルパスを取得する
        /// </summary>
        /// <param name="decodePixelWidth">オリジナル画像ファイルよりもピクセル数を減らしてUI表示する場合はそのピクセル数を、縮小せず表示する場合は0を指定する</param>
        /// <returns>APF化または階調補正化された画像ファイルのファイルパス</returns>
        private string GetWorkImageFilePath(int decodePixelWidth)
        {
            string path = null;
            if (_workImageFilePath != null && decodePixelWidth > 0)
            {
                if (decodePixelWidth > _workImageFileDecodePixelWidth)
                {
                    path = CreateWorkImageFile(decodePixelWidth);
                }
                else
                {
                    path = this._workImageFilePath;
                }
            }
            else if (decodePixelWidth > 0)
            {
                path = CreateWorkImageFile(decodePixelWidth);
            }
            else
            {
                if (ModeValue == TemplateApfInfo.ModeEnum.hdr)
                {
                    path = this._workImageFilePath;
                }
                else
                {
                    DeleteWorkImageFile();
                }
            }
            if (path == null)
            {
                path = GetOrgImageFilePath();
            }
            return path;
        }

        /// <summary>
        /// APF化または階調補正化された画像ファイルを新規作成する
        /// </summary>
        /// <param name="decodePixelWidth">オリジナル画像ファイルよりもピクセル数を減らしてUI表示する場合はそのピクセル数を、縮小せず表示する場合は0を指定する</param>
        /// <returns>APF化または階調補正化された画像ファイルのファイルパス</returns>
        private string CreateWorkImageFile(int decodePixelWidth)
        {
            string inputPath = null;
            if (ModeValue == TemplateApfInfo.ModeEnum.hdr)
            {
                if (_workImageFilePath == null)
                {
                    return null;
                }
                inputPath = _workImageFilePath;
            }
            else
            {
                DeleteWorkImageFile();
                inputPath = GetOrgImageFilePath();
            }
            string ext = ImageUtil.IsJpegFile(inputPath) ? "jpg" : (ImageUtil.IsTiffFile(inputPath) ? "tif" : null);
            if (ext == null)
            {
                return null;
            }
            // Orientation is always read from the original file, even when the input is a work
            // file, and is applied while decoding at the requested width.
            ushort orientation = ImageUtil.GetImageOrientation(GetOrgImageFilePath());
            var bi = ImageUtil.GetBitmapImage(inputPath, orientation, decodePixelWidth);
            if (bi == null)
            {
                return null;
            }
            
            var cache = CacheManager.GetInstance();
            // Each call writes under a new GUID name, so an earlier work file is not overwritten
            // and has to be removed through DeleteWorkImageFile.
            string outputPath = Path.Combine(cache.CacheDirPath, "APF_TMP_" + Guid.NewGuid().ToString() + "." + ext);
            using (FileStream stream = new FileStream(outputPath, FileMode.Create))
            {
                if (ext.Equals("jpg"))
                {
                    var encoder = new JpegBitmapEncoder();
                    encoder.QualityLevel = 100;
                    encoder.Frames.Add(BitmapFrame.Create(bi));
                    encoder.Save(stream);
                }
                else if (ext.Equals("tif"))
                {
                    var encoder = new TiffBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bi));
                    encoder.Save(stream);
                }
                else
                {
                    outputPath = null;
                }
            }
            // Recording the path and width here is what lets GetWorkImageFilePath reuse the file.
            // In hdr mode this replaces the HDR work file path, so later calls take this resized
            // file as input.
            _workImageFilePath = outputPath;
            _workImageFileDecodePixelWidth = decodePixelWidth;
            return outputPath;
        }

        /// <summary>
        /// APF化または階調補正化された画像ファイルを削除する
        /// </summary>
        private void DeleteWorkImageFile()
        {
            if (this._workImageFilePath != null)
            {
                if (File.Exists(_workImageFilePath))
                {
                    File.Delete(_workImageFilePath);
                }
            }
            // Path and width are cleared even when the file was already gone, so the next request
            // rebuilds from scratch.
            this._workImageFilePath = null;
            this._workImageFileDecodePixelWidth = 0;
        }

        private SCENE GetApfScene(TemplateApfInfo.ModeEnum mode)
        {
            var one = this._modes.FirstOrDefault(x => x.Value == mode);
            if (one == null) 
            {
                // A mode not found in _modes yields scene 0 instead of an exception.
                return 0;
            }
            return one.ApfScene;
        }

        /// <summary>
        /// UI表示用のBitmapImageオブジェクトを取得する
        /// </summary>
        /// <param name="decodePixelWidth">UI表示のため、オリジナルの画像ファイルよりもピクセル数を減らして読み込む場合はそのピクセル数、UI表示で縮小させない場合は0を指定する</param>
        /// <returns>BitmapImageオブジェクト</returns>
        public BitmapImage GetBitmapImageForUIPreview(int decodePixelWidth)
        {
            if (!this.IsValid)
            {
                return null;
            }
            _logUtil.I("S");
            string path = GetWorkImageFilePath(decodePixelWidth);
            if (path == null)
            {
                return null;
            }
            var ret = GetBitmapImage(path, decodePixelWidth, COLORSPACE.RGB);
            _logUtil.I("E");
            return ret;
        }

        /// <summary>
        /// BitmapImageオブジェクトを取得する
        /// </summary>
        /// <param name="path">画像ファイルのファイルパス</param>
        /// <param name="decodePixelWidth">オリジナルの画像ファイルよりもピクセル数を減らして読み込む場合はそのピクセル数、UI表示で縮小させない場合は0を指定する</param>
        /// <param name="colorSpace">取得する画像の色空間（RGBおよびCMYKに対応、UI表示用途の場合にはRGBを指定する）</param>
        /// <returns>BitmapImageオブジェクト、生成に失敗した場合は null</returns>
        private BitmapImage GetBitmapImage(string path, int decodePixelWidth, COLORSPACE colorSpace, bool isLimited = false)
        {
            _logUtil.I("S");
            if (path == null)
            {
                _logUtil.I("E (path=null)");
                return null;
            }
            if (!File.Exists(path))
            {
                _logUtil.I("E (path not exist)");
                return null;
            }

            ushort orientation = ImageUtil.GetImageOrientation(path);
            BitmapImage bi = null;
            _logUtil.I("IsAPF=" + this.IsAPF);
            if (IsAPF)
            {
                var cache = CacheManager.GetInstance();
                string ext = Path.GetExtension(path);
                string outputPath = Path.Combine(cache.CacheDirPath, "APF_O_" + Guid.NewGuid().ToString() + ext);
                // The second argument is always the original source path, even when the first is a
                // work file.
                using (var apf = new ApfClr(path, this._srcFilePath))
                {
                    apf.Scene = (isLimited ? 0 : GetApfScene(this.ModeValue));
                    apf.ApfColor = IsMono ? APFCOLOR.MONO : (IsSepia ? APFCOLOR.SEPIA : 0);
                    apf.Level = isLimited ? 0 : Level;
                    if(!isLimited)
                    {
                        apf.Brightness = Brightness;
                        apf.Contrast = Contrast;
                        apf.Saturation = Saturation;
                        apf.Sharpness = Sharpness;
                        apf.ColorSpace = colorSpace;
                        // On normal paper, contrast, saturation and sharpness are each sent one
                        // step higher than the template values; a Contrast of 0 is sent as 1. The
                        // template itself is not changed.
                        if (PrintManager.GetInstance().SelectsNormalPaperMediaType)
                        {
                            apf.Contrast = apf.Contrast + 1;
                            apf.Saturation = apf.Saturation + 1;
                            apf.Sharpness = apf.Sharpness + 1;
                        }
                    }
                    try
                    {
                        _logUtil.I("ApfClr.Enhance.S");
                        apf.Enhance(outputPath, true);
                        _logUtil.I("ApfClr.Enhance.E");
                    }
                    catch
                    {
                        _logUtil.I("E (Exception)");
                        return null;
                    }
                }
                _logUtil.I("ImageUtil.GetBitmapImage().S");
                bi = ImageUtil.GetBitmapImage(outputPath, orientation, decodePixelWidth);
                _logUtil.I("ImageUtil.GetBitmapImage().E");
                // The temporary copy is deleted right after ImageUtil.GetBitmapImage returns.
                File.Delete(outputPath);
            }
            else
            {
                _logUtil.I("ImageUtil.GetBitmapImage().S");
                bi = ImageUtil.GetBitmapImage(path, orientation, decodePixelWidth);
                _logUtil.I("ImageUtil.GetBitmapImage().E");
            }
            _logUtil.I("E");
            return bi;
        }

        /// <summary>
        /// UI表示用の画像ファイルを抽出する
        /// </summary>
        /// <param name="outFilePath">出力する画像ファイルのファイルパス</param>
        /// <param name="decodePixelWidth">オリジナルの画像ファイルよりもピクセル数を減らして読み込む場合はそのピクセル数、UI表示で縮小させない場合は0を指定する</param>
        /// <returns>true:成功、false:失敗</returns>
        public bool CreateApfImageFileForUI(string outFilePath, int decodePixelWidth)
        {
            _logUtil.I("S");
            bool ret = CreateApfImageFileCore(outFilePath, decodePixelWidth, COLORSPACE.RGB);
            _logUtil.I("E");
            return ret;
        }

        /// <summary>
        /// プリンタ用の印刷用の画像ファイルを抽出する
        /// </summary>
        /// <param name="outFilePath">出力する画像ファイルのファイルパス</param>
        /// <param name="decodePixelWidth">オリジナルの画像ファイルよりもピクセル数を減らして読み込む場合はそのピクセル数、UI表示で縮小させない場合は0を指定する</param>
        /// <returns>true:成功、false:失敗</returns>
        public bool CreateApfImageFileForPrint(string outFilePath, int decodePixelWidth)
        {
            _logUtil.I("S");
            bool ret = CreateApfImageFileCore(outFilePath, decodePixelWidth, COLORSPACE.CMYK);
            _logUtil.I("E");
            return ret;
        }

        /// <summary>
        /// 画像処理を施した画像ファイルを抽出する
        /// </summary>
        /// <param name="outFilePath">出力する画像ファイルのファイルパス</param>
        /// <param name="decodePixelWidth">オリジナルの画像ファイルよりもピクセル数を減らして読み込む場合はそのピクセル数、UI表示で縮小させない場合は0を指定する</param>
        /// <param name="colorSpace">取得する画像の色空間（RGBおよびCMYKに対応、UI表示用途の場合にはRGBを指定する）</param>
        /// <returns>true:成功、false:失敗</returns>
        private bool CreateApfImageFileCore(string outFilePath, int decodePixelWidth, COLORSPACE colorSpace)
        {
            _logUtil.I("S");
            if (!this.IsValid)
            {
                _logUtil.I("E (IsValid=false)");
                return false;
            }
            // In hdr mode every call creates a new HDR TIFF from the original and records it as
            // the work file before GetWorkImageFilePath runs. With width 0 that file is used
            // directly, and a positive width resizes it. The chosen file then goes through ApfClr
            // into outFilePath. An invalid source, a null path or an exception returns false.
            if (ModeValue == TemplateApfInfo.ModeEnum.hdr)
            {
                var cache = CacheManager.GetInstance();
                this._workImageFilePath = Path.Combine(cache.CacheDirPath, "APF_TMP_" + Guid.NewGuid().ToString() + ".tif");
                if (!CreateApfHDRImageFile(GetOrgImageFilePath(), this._workImageFilePath, colorSpace))
                {
                    return false;
                }
            }

            string path = GetWorkImageFilePath(decodePixelWidth);
            if (path == null)
            {
                _logUtil.I("E (path=null)");
                return false;
            }
            ushort orientation = ImageUtil.GetImageOrientation(path);
            try
            {
                _logUtil.I("");
                // The same file is given as both input and source here, unlike GetBitmapImage,
                // which passes the original as the source.
                using (var apf = new ApfClr(path, path)) {
                    if (this.IsAPF)
                    {
                        apf.Scene = GetApfScene(this.ModeValue);
                        apf.ApfColor = IsMono ? APFCOLOR.MONO : (IsSepia ? APFCOLOR.SEPIA : 0);
                        apf.Level = Level;
                        apf.Brightness = Brightness;
                        apf.Contrast = Contrast;
                        apf.Saturation = Saturation;
                        apf.Sharpness = Sharpness;
                        apf.ColorSpace = colorSpace;
                        if (PrintManager.GetInstance().SelectsNormalPaperMediaType)
                        {
                            apf.Contrast = apf.Contrast + 1;
                            apf.Saturation = apf.Saturation + 1;
                            apf.Sharpness = apf.Sharpness + 1;
                        }
                    }
                    else
                    {
                        // Standard mode still goes through Enhance with scene 0, so the output is
                        // written in the requested color space, such as CMYK for print.
                        apf.Scene = 0;
                        apf.ColorSpace = colorSpace;
                    }
                    _logUtil.I("ApfClr.Enhance.S");
                    apf.Enhance(outFilePath, true);
                    _logUtil.I("ApfClr.Enhance.E");
                }
                _logUtil.I("");
            }
            catch
            {
                _logUtil.I("E (Exception)");
                return false;
            }
            _logUtil.I("E");
            return true;
        }

        /// <summary>
        /// 階調補正の画像ファイルを抽出する
        /// </summary>
        /// <param name="inputPath">元となる画像ファイルのファイルパス</param>
        /// <param name="outputPath">出力する画像ファイルのファイルパス</param>
        /// <param name="colorSpace">取得する画像の色空間（RGBおよびCMYKに対応、UI表示用途の場合にはRGBを指定する）</param>
        /// <returns>true:成功、false:失敗</returns>
        private bool CreateApfHDRImageFile(string inputPath, string outputPath, COLORSPACE colorSpace)
        {
            int ret = 0;
            if (!IsAPF)
            {
                return false;
            }
            try
            {
                _logUtil.I("");
                using (var apf = new ApfClr(inputPath)) {
                    apf.ColorSpace = colorSpace;
                    _logUtil.I("ApfClr.Enhance.S");
                    ret = apf.EnhanceHDR(outputPath);
                    _logUtil.I("ApfClr.Enhance.E");
                }
                _logUtil.I("");
            }
            catch
            {
                _logUtil.I("E (Exception)");
                return false;
            }
            return ret == 0;
        }

        /// <summary>
        /// Reset all APF settings to Auto (Standard).
        /// </summary>
        public void Reset()
        {
            var apf = new TemplateApfInfo();
            this.ModeValue = apf.mode;
            this.Level = apf.level;
            this.Brightness = apf.brightness;
            this.Contrast = apf.contrast;
            this.Saturation = apf.saturation;
            this.Sharpness = apf.sharpness;
        }

        #endregion
    }
}
