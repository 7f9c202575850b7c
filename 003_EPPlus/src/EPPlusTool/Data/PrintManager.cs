/*
 * Prepares image, photo and document print jobs for an external tool and starts that tool as a
 * process. Initialize creates a per-run temp folder and the PNG path, and SaveClipData writes the
 * image there and sets ImageFilePath, which the template choice and template data later read.
 * ExecutePrintProcess extracts a zipped template into the temp folder, then edits its _info.json
 * through CreateTemplateData. It repacks the result with CreateEtdxData, may write an XML settings
 * file, and launches the tool through ExecutePhotoPlus with arguments from CreateToolParam.
 * Documents go first to a reader found in the registry and then to the same tool, while the
 * printer helpers list local print queues and filter them with IsSimpleDriver.
 */
using epc;
using EPPlus.Data;
using EPPlus.Util;
using EPPlusTool.Util;
using Ionic.Zip;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using AppConfig = EPPlusTool.Util.AppConfig;

namespace EPPlusTool.Data
{
	/// <summary>
	/// Shared through GetInstance. Initialize must be called before the print methods, because
	/// TempFolderPath and PngFilePath start out empty.
	/// </summary>
	public class PrintManager : INotifyPropertyChanged
	{
		/// <summary>
		/// One entry of PrinterTypes as filled by GetAvailablePriners, which sets Name and
		/// DriverName and leaves Value at 0.
		/// </summary>
		public class PrinterType
		{
			public string Name { get; set; }
			public string DriverName { get; set; }
			public int Value { get; set; }
		}
		private string _currentPrinterName;
		private LogUtil _logUtil = LogUtil.GetInstance();
		private readonly object _printerTypesLock = new object();
		private List<PrintManager.PrinterType> _printerTypes = new List<PrintManager.PrinterType>();

		/// <summary>
		/// Creates the shared instance on the first call. It does not call Initialize, so callers
		/// still have to.
		/// </summary>
		public static PrintManager GetInstance()
		{
			if (_instance == null) _instance = new PrintManager();

			return _instance;
		}

		public string CurrentPrinterType
		{
			get { return _currentPrinterName; }
			private set { _currentPrinterName = value; }
		}

		/// <summary>
		/// The getter returns the live list rather than a copy, so GetAvailablePriners adds to it
		/// directly. The setter swaps in a new list only when it is a different reference.
		/// </summary>
		public List<PrintManager.PrinterType> PrinterTypes
		{
			get
			{
				lock (_printerTypesLock)
				{
					var data = _printerTypes;
				}
				return _printerTypes;
			}
			set
			{
				lock (_printerTypes)
				{
					if (_printerTypes != value)
						_printerTypes = value;
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged with the given name when any handler is attached.
		/// </summary>
		protected void NotifyPropertyChanged(String propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private epc.PicClr _pic = new PicClr();

		/// <summary>
		/// These paths stay empty until Initialize and SaveClipData, or the ImageFilePath setter,
		/// fill them. CreateTemplateData returns null while ImageFilePath or TempFolderPath is
		/// empty.
		/// </summary>
		private string _tempFolderPath = "";
		private string _pngFilePath = "";
		private string _imageFilePath = "";

		/// <summary>
		/// GetPaperSizeID returns "LT" when the current region's two-letter code is in this list
		/// and "A4" otherwise.
		/// </summary>
		private List<string> EaiTwoLetterISORegionNames = new List<string>()
		{
			"AR", "AW", "BB", "BZ", "BO", "BR", "CA", "CL", "CO", "CR", "CW", "DO", "EC", "SV", "GF", "GL", "GP",
			"GU", "GT", "GY", "HN", "JM", "MQ", "MX", "NI", "PA", "PY", "PE", "PR", "BL", "MF", "SX", "TT", "VI", "US", "UY", "VE"
		};

		/// <summary>
		/// These six values become the ac, md and tp fields of the /toolparam argument built by
		/// CreateToolParam.
		/// </summary>
		private static string Function_Drop = "Drop";
		private static string Function_Clip = "Clip";
		private static string Mpde_Print = "Print";
		private static string Mpde_Edit = "Edit";
		private static string Type_Photo = "Photo";
		private static string Type_Document = "Document";

		private static LogUtil logUtil = LogUtil.GetInstance();
		private static readonly string CLIP_FILE_NAME = "ClipData";
		private static readonly string SETTINGS_FILE_NAME = "SettingsData";
		private static readonly string JSON_FILE_NAME = "_info.json";
		private static readonly string PNG_FILE_EXTENSION = "png";
		/// <summary>
		/// GetClipTemplatePath picks the portrait or the landscape file based on
		/// CheckPortraitImage, while photo printing always uses the landscape photo template. Each
		/// file is read as a zip archive.
		/// </summary>
		private static readonly string CLIP_TEMPLATE_FILENAME_PORTRAIT = "LA_S_003" + AppConfig.TemplateFileNameExtension;
		private static readonly string CLIP_TEMPLATE_FILENAME_LANDSCAPE = "LA_S_004" + AppConfig.TemplateFileNameExtension;
		private static readonly string PHOTO_TEMPLATE_FILENAME_LANDSCAPE = "LA_T_004" + AppConfig.TemplateFileNameExtension;
		private static readonly string CLIP_TEMPLATE_FOLDERNAME = "LA_S";
		private static readonly string PHOTO_TEMPLATE_FOLDERNAME = "LA_T";

		/// <summary>
		/// Used to read the extracted _info.json and to write both the repacked JSON and the
		/// settings XML.
		/// </summary>
		public static readonly Encoding MivolixTemplateEncoding = Encoding.UTF8;
		private static readonly int PhotoFrameZIndex = 100;

		/// <summary>
		/// Milliseconds that ExecutePhotoPlus waits for the tool in silent mode, which is two
		/// minutes.
		/// </summary>
		public static readonly int PROCESS_EXIT_WAITTIME = 120000;

		/// <summary>
		/// Selects the template, the paper size source, the settings values and the tool parameters
		/// in the print methods.
		/// </summary>
		public enum SettingDataType
		{
			Photo, Doc, Clip
		}

		/// <summary>
		/// Only logs; all path setup happens in Initialize.
		/// </summary>
		public PrintManager()
		{
			logUtil.I("S");

			logUtil.I("E");
		}

        public void Initialize()
        {

            logUtil.I("S");

            var basePath = Path.Combine(Path.GetTempPath(), AppConfig.CACHE_DIR_BASE);
            // The folder name is the local time as yyyyMMddHHmmss, an underscore and a new GUID,
            // so each Initialize call gets a distinct folder.
            var cacheDirName = DateTime.Now.ToString("yyyyMMddHHmmss_", CultureInfo.InvariantCulture) + Guid.NewGuid().ToString();
            TempFolderPath = Path.Combine(basePath, cacheDirName);
            Directory.CreateDirectory(_tempFolderPath);
            // Fixes the clip image as ClipData.png inside that folder, and SaveClipData overwrites
            // it on each save.
            PngFilePath = Path.Combine(TempFolderPath, CLIP_FILE_NAME + "." + PNG_FILE_EXTENSION);

            logUtil.I("E");
        }

		/// <summary>
		/// Compares the name against the FullName of every local queue. The match is exact and
		/// case-sensitive, because Contains uses default string equality.
		/// </summary>
		public bool IsInstalledPrinter(string printerName)
		{
			bool result = false;
			using (var printServer = new LocalPrintServer())
			{
				var printers = printServer.GetPrintQueues().Select(queue => queue.FullName);
				result = printers.Contains(printerName);
			}
			return result;
		}

		public bool IsAvailablePrinter(string printerName)
		{
			// A null name returns false before any query is made. Otherwise the name must be an
			// installed queue that IsSimpleDriver does not report as simple, and each call opens a
			// new print server and enumerates the queues again.
			return printerName != null && IsInstalledPrinter(printerName) && (IsSimpleDriver(printerName) == false);
		}

		/// <summary>
		/// Returns the FullName of the first queue, in enumeration order, that passes
		/// IsAvailablePrinter. It returns an empty string when there are no queues or none passes.
		/// </summary>
		public string GetFirstAvailablePrinter()
		{
			string prName = "";
			using (var printServer = new LocalPrintServer())
			{
				var printList = printServer.GetPrintQueues().Select(queue => queue.FullName);
				_logUtil.I("GetMivolixPrinterNames() = " + string.Join(",", printList));
				if (printList.Any() == false)
				{
					_logUtil.I("if (printerList.Any() == false) 【 return 】");
					return "";
				}

				foreach (var printerName in printList)
				{
					PrintQueue printerQueue = null;
					// A queue that cannot be opened is logged and skipped instead of ending the
					// search.
					try
					{
						printerQueue = printServer.GetPrintQueue(printerName);
					}
					catch (Exception ex)
					{
						_logUtil.I(ex.ToString());
						continue;
					}

					if (IsAvailablePrinter(printerQueue?.FullName))
					{
						prName = printerQueue.FullName;
						break;
					}
				}
			}
			return prName;
		}

		/// <summary>
		/// Appends an entry to PrinterTypes for each queue that opens and is not reported as
		/// simple. The list is not cleared first, so a second call adds the same printers again.
		/// </summary>
		public void GetAvailablePriners()
		{
			using (var printServer = new LocalPrintServer())
			{
				var printList = printServer.GetPrintQueues().Select(queue => queue.FullName);

				if (printList.Any())
				{
					foreach (var printerName in printList)
					{
						PrintQueue printerQueue = null;
						try
						{
							printerQueue = printServer.GetPrintQueue(printerName);
						}
						catch (Exception ex)
						{
							_logUtil.I(ex.ToString());
							continue;
						}
						var printerDriverName = "";
						if (printerQueue != null) printerDriverName = printerQueue.QueueDriver.Name;
						// The simple-driver check receives the queue's Name, while the entry
						// stores the FullName taken from the enumeration.
						if (!IsSimpleDriver(printerQueue.Name))
						{
							this.PrinterTypes.Add(new PrintManager.PrinterType
							{
								Name = printerName,
								DriverName = printerDriverName
							});
						}
						continue;
					}
				}
			}
		}

		public string TempFolderPath
		{
			get { return _tempFolderPath; }
			private set { _tempFolderPath = value; }
		}

		public string PngFilePath
		{
			get { return _pngFilePath; }
			private set { _pngFilePath = value; }
		}

		/// <summary>
		/// The public setter lets callers point printing at an existing image instead of the saved
		/// clip PNG.
		/// </summary>
		public string ImageFilePath
		{
			get { return _imageFilePath; }
			set { _imageFilePath = value; }
		}

		/// <summary>
		/// Returns false only when PrinterSpecifies returns 0 for the name and the reported
		/// lPrinterYear is positive; any nonzero result from PrinterSpecifies counts as simple. A
		/// new PicClr is created and disposed on each call.
		/// </summary>
		public static bool IsSimpleDriver(string printerName)
		{
			using (var picDriver = new PicClr())
			{
				if (0 == picDriver.PrinterSpecifies(printerName))
				{
					return picDriver.GetPrinterType().lPrinterYear <= 0;
				}
				return true;
			}
		}

		/// <summary>
		/// Encodes the bitmap as a single-frame PNG at PngFilePath, replacing any earlier file, and
		/// sets ImageFilePath to that path on success. Any exception, including an empty path
		/// before Initialize, is logged and returns false.
		/// </summary>
		internal bool SaveClipData(BitmapSource bmp)
		{
			logUtil.I("S");
			try
			{
				using (var fs = new FileStream(PngFilePath, FileMode.Create))
				{
					PngBitmapEncoder encoder = new PngBitmapEncoder();
					encoder.Frames.Add(BitmapFrame.Create(bmp));
					encoder.Save(fs);
					ImageFilePath = PngFilePath;
				}
			}
			catch (Exception ex)
			{
				logUtil.E(ex.ToString());
				logUtil.I("E");
				return false;

			}
			logUtil.I("E");
			return true;
		}

		internal string GetClipTemplatePath()
		{
			// Templates live in AppConfig.TemplatesDirName beside the running assembly, not in the
			// temp folder.
			var templatesFolderPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), AppConfig.TemplatesDirName);
			var fileName = "";
			// CheckPortraitImage reads ImageFilePath, so the clip image must be saved before the
			// template is chosen. If the image cannot be read, the landscape file is used.
			if (CheckPortraitImage())
			{
				fileName = CLIP_TEMPLATE_FILENAME_PORTRAIT;
			}
			else
			{
				fileName = CLIP_TEMPLATE_FILENAME_LANDSCAPE;
			}

			return Path.Combine(templatesFolderPath, CLIP_TEMPLATE_FOLDERNAME, fileName);
		}

		internal string GetPhotoTemplatePath()
		{
			var templatesFolderPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), AppConfig.TemplatesDirName);

			return Path.Combine(templatesFolderPath, PHOTO_TEMPLATE_FOLDERNAME, PHOTO_TEMPLATE_FILENAME_LANDSCAPE);
		}

		public async Task ExecutePrintProcessAsync(SettingDataType type)
		{
			// Awaits TaskUtil.Run on the synchronous pipeline. In silent mode that pipeline
			// includes waiting up to PROCESS_EXIT_WAITTIME for the tool.
			await TaskUtil.Run(() => ExecutePrintProcess(type));
		}

		internal void ExecutePrintProcess(SettingDataType type)
		{
			logUtil.I("S");


			// Silent mode is true for Photo and Doc, and for Clip only when Clip_EditMode is off.
			// It decides whether a settings file is written, which command line is built, and
			// whether the tool is awaited and the temp folders removed.
			var isSilentMode = type != SettingDataType.Clip || !EPPlusTool.Properties.Settings.Default.Clip_EditMode;
			//１．tempフォルダにETDXファイルを展開
			var tplDirPath = Path.Combine(TempFolderPath, AppConfig.TemplatesDirName);
			try
			{

				var template = "";
				if (type == SettingDataType.Photo)
				{
					template = GetPhotoTemplatePath();

					var paperSizeVal = EPPlusTool.Properties.Settings.Default.Photo_PaperSize_Value;
					// The saved paper size value maps to an ID through _categoryToMediaIdTable,
					// giving an empty string when the value is not a key. CreateTemplateData later
					// matches this ID against the template's paper sizes.
					PaperSizeID = SettingWindowData._categoryToMediaIdTable.ContainsKey(paperSizeVal) ? SettingWindowData._categoryToMediaIdTable[paperSizeVal] : "";
				}
				else if (type == SettingDataType.Clip)
				{
					template = GetClipTemplatePath();

					if (isSilentMode)
					{
						var paperSizeVal = EPPlusTool.Properties.Settings.Default.Clip_PaperSize_Value;
						PaperSizeID = SettingWindowData._categoryToMediaIdTable.ContainsKey(paperSizeVal) ? SettingWindowData._categoryToMediaIdTable[paperSizeVal] : "";
					}
					else
					{
						// Edit mode ignores the saved paper size and uses the region default from
						// GetPaperSizeID.
						PaperSizeID = GetPaperSizeID();
					}
				}
				// A true result from CheckZipSlip aborts before extraction by throwing into the
				// catch below, which shows the not-printed message.
				if (ZipUtil.CheckZipSlip(template, tplDirPath))
				{
					throw new Exception();
				}

				using (ZipFile zip = ZipFile.Read(template))
				{
					// Overwriting allows extraction into a templates folder left from an earlier
					// run, which remains whenever the cleanup action did not run.
					zip.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
					zip.ExtractAll(tplDirPath);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(Properties.Resources.IDS_ERR_NOTPRINTED, Properties.Resources.IDS_APP_NAME, MessageBoxButton.OK, MessageBoxImage.Error);
				logUtil.E("  etdxファイル展開(ZIP解凍)失敗");

				return;
			}


			//２．展開したJsonファイルを編集
			var zipDirPath = Path.Combine(TempFolderPath, AppConfig.ZipDirName);
			try
			{
				// Reads the _info.json that was just extracted into the templates folder, so this
				// step must follow extraction.
				var tplData = CreateTemplateData(type);
				if (tplData == null)
				{
					logUtil.E("  Jsonデータ作成失敗");
					throw new Exception();
				}

				Directory.CreateDirectory(zipDirPath);
				// EtdxDataPath lies inside zipDirPath, the same folder that CreateEtdxData zips.
				EtdxDataPath = Path.Combine(zipDirPath, CLIP_FILE_NAME + AppConfig.TemplateFileNameExtension);

				// CreateEtdxData logs its own exceptions and does not rethrow them, so a failed
				// repack does not reach this catch.
				CreateEtdxData(tplData, zipDirPath);
			}
			catch (Exception ex)
			{
				MessageBox.Show(Properties.Resources.IDS_ERR_NOTPRINTED, Properties.Resources.IDS_APP_NAME, MessageBoxButton.OK, MessageBoxImage.Error);
				logUtil.E("  etdxデータ作成失敗");

				return;
			}

			//Settingsデータの作成
			if (isSilentMode)
			{
				try
				{
					// Only silent mode writes the settings XML. Edit mode's command line has no
					// /set, and SettingsDataPath keeps any earlier value.
					SettingsDataPath = Path.Combine(zipDirPath, SETTINGS_FILE_NAME + AppConfig.SettingFileNameExtension);
					CreateSettingsData(type);
				}
				catch (Exception ex)
				{
					MessageBox.Show(Properties.Resources.IDS_ERR_NOTPRINTED, Properties.Resources.IDS_APP_NAME, MessageBoxButton.OK, MessageBoxImage.Error);
					logUtil.E("  設定データ作成失敗");

					return;
				}
			}


			//3.データの作製
			var param = "";
			var toolparam = CreateToolParam(type);
			if (isSilentMode)
			{
				// Silent mode example: /s "<etdx>" /set:"<settings>"
				// /toolparam:ac=Drop&md=Print&tp=Photo. Edit mode instead gives "<etdx>" /ua
				// /toolparam:ac=Clip&md=Edit&tp=<Clip_Type>.
				param = "/s \"" + EtdxDataPath + "\" /set:\"" + SettingsDataPath + "\" " + toolparam;
			}
			else
			{
				param = "\"" + EtdxDataPath + "\" /ua " + toolparam;
			}

			// Removes the extracted templates and the repacked data. ExecutePhotoPlus runs this
			// only in silent mode, and only after the tool has exited within the wait time.
			Action action = () =>
			{
				Directory.Delete(tplDirPath, true);
				Directory.Delete(zipDirPath, true);
			};

			ExecutePhotoPlus(param, isSilentMode, action);

			logUtil.I("E");
		}

		/// <summary>
		/// Starts AppConfig.PhotoPlusFileName from the assembly folder with the given arguments. In
		/// silent mode it blocks up to PROCESS_EXIT_WAITTIME, running didEnd and disposing the
		/// Process if the tool exits in time, or only logging a timeout otherwise. Outside silent
		/// mode it returns right after Start, and exceptions, including those from didEnd, are
		/// logged and not rethrown.
		/// </summary>
		private void ExecutePhotoPlus(string param, bool isSilientMode, Action didEnd)
		{
			try
			{
				var folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				Process pp = new Process();
				pp.StartInfo.FileName = Path.Combine(folderPath, AppConfig.PhotoPlusFileName);
				pp.StartInfo.Arguments = param;
				pp.Start();
				if (isSilientMode)
				{
					pp.WaitForExit(PROCESS_EXIT_WAITTIME);
					if (pp.HasExited)
					{
						if (didEnd != null) didEnd();
						pp.Dispose();
						logUtil.E("  Etdx and Settings data were deleted completely.");
					}
					else
					{
						logUtil.E("  Timeout occured.(Photo+ process has exited)");
					}
				}
			}
			catch (Exception ex)
			{
				logUtil.E(ex.ToString());
			}
		}

		/// <summary>
		/// Builds /toolparam:ac=&lt;function&gt;&amp;md=&lt;mode&gt;&amp;tp=&lt;type&gt;. For
		/// example, Clip with Clip_EditMode on and Clip_Type "X" gives
		/// /toolparam:ac=Clip&amp;md=Edit&amp;tp=X, and Doc gives
		/// /toolparam:ac=Drop&amp;md=Print&amp;tp=Document. A null Clip_Type leaves tp empty.
		/// </summary>
		private string CreateToolParam(SettingDataType dataType)
		{
			var isClip = dataType == SettingDataType.Clip;
			var tParam_Function = dataType == SettingDataType.Clip ? Function_Clip : Function_Drop;
			var tParam_Mode = "";
			var tParam_Type = "";

			if (isClip)
			{
				tParam_Mode = EPPlusTool.Properties.Settings.Default.Clip_EditMode ? Mpde_Edit : Mpde_Print;
				var caption = EPPlusTool.Properties.Settings.Default.Clip_Type;
				if (caption != null)
					tParam_Type = caption;
			}
			else
			{
				tParam_Mode = Mpde_Print;
				tParam_Type = dataType == SettingDataType.Doc ? Type_Document : Type_Photo;
			}
			return "/toolparam:ac=" + tParam_Function + "&md=" + tParam_Mode + "&tp=" + tParam_Type;
		}

		private string GetPaperSizeID()
		{
			if (EaiTwoLetterISORegionNames.Contains(RegionInfo.CurrentRegion.TwoLetterISORegionName))
			{
				return "LT";
			}
			else
			{
				return "A4";
			}
		}

		/// <summary>
		/// Returns false without starting anything when the document is missing, no reader is
		/// registered, or Doc_QueueName is empty. Otherwise it starts the reader with /t
		/// "&lt;doc&gt;" "&lt;queue&gt;", then starts the tool in silent mode with only the Doc
		/// tool parameter, and returns true whatever the tool does.
		/// </summary>
		public bool ExecutePrintProcessDoc(string docPath)
		{
			if (string.IsNullOrEmpty(docPath) || !File.Exists(docPath))
			{
				return false;
			}

			var adobeReaderPath = GetAdobeReaderPath();
			if (string.IsNullOrEmpty(adobeReaderPath))
			{
				return false;
			}

            var queueName = EPPlusTool.Properties.Settings.Default.Doc_QueueName;
            if (string.IsNullOrEmpty(queueName))
            {
                return false;
            }
            var parameter = $"/t \"{docPath}\" \"{queueName}\"";
			// 印刷キューの変更と印刷画面の起動処理
			Process.Start(adobeReaderPath, parameter);

			// Photo+に処理を引き継ぐ。
			var toolparam = CreateToolParam(SettingDataType.Doc);
			// No etdx or settings file is passed for documents, and no cleanup action is given.
			var paraPhotoPlus = $"/s {toolparam}";
            ExecutePhotoPlus(paraPhotoPlus, true, null);

			return true;
		}

		/// <summary>
		/// Unlike GetAdobeReaderPath, this also requires the registered file to exist on disk.
		/// </summary>
		public bool IsAvailableAdobeReader()
		{
			var adobeReaderPath = GetAdobeReaderPath();
			if (string.IsNullOrEmpty(adobeReaderPath)
				|| !File.Exists(adobeReaderPath))
			{
				return false;
			}

			return true;			
		}

        /// <summary>
        /// Looks under the local machine App Paths key for AcroRd32.exe first and Acrobat.exe
        /// second, and returns the key's default value. It returns null when neither key exists.
        /// </summary>
        public string GetAdobeReaderPath()
        {
            RegistryKey rkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\AcroRd32.exe");
            if (rkey == null)
            {
                rkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\Acrobat.exe");
            }

            return rkey?.GetValue("").ToString();
        }

		/// <summary>
		/// Fills a SettingsData from the saved Photo_ or Clip_ settings and writes it as XML to
		/// SettingsDataPath, overwriting any existing file. Any other type writes four empty pairs
		/// and no queue name, and SettingsDataPath must be set beforehand, as ExecutePrintProcess
		/// does.
		/// </summary>
		private void CreateSettingsData(SettingDataType type)
		{
			var data = new SettingsData();
			data.PaperSize = new DisplayNameValuePair();
			data.FeedSource = new DisplayNameValuePair();
			data.MediaType = new DisplayNameValuePair();
			data.Quality = new DisplayNameValuePair();

			switch (type)
			{
				case SettingDataType.Photo:
					data.QueueName = Properties.Settings.Default.Photo_QueueName;
					data.NoMargin = Properties.Settings.Default.Photo_NoMargin;
					data.PaperSize.DisplayName = Properties.Settings.Default.Photo_PaperSize_Name;
					data.PaperSize.Value = Properties.Settings.Default.Photo_PaperSize_Value;
					data.FeedSource.DisplayName = Properties.Settings.Default.Photo_Feedsource_Name;
					data.FeedSource.Value = Properties.Settings.Default.Photo_Feedsource_Value;
					data.MediaType.DisplayName = Properties.Settings.Default.Photo_MediaType_Name;
					data.MediaType.Value = Properties.Settings.Default.Photo_MediaType_Value;
					data.Quality.DisplayName = Properties.Settings.Default.Photo_Quality_Name;
					data.Quality.Value = Properties.Settings.Default.Photo_Quality_Value;
					break;

				case SettingDataType.Clip:
					data.QueueName = Properties.Settings.Default.Clip_QueueName;
					data.NoMargin = Properties.Settings.Default.Clip_NoMargin;
					data.PaperSize.DisplayName = Properties.Settings.Default.Clip_PaperSize_Name;
					data.PaperSize.Value = Properties.Settings.Default.Clip_PaperSize_Value;
					data.FeedSource.DisplayName = Properties.Settings.Default.Clip_Feedsource_Name;
					data.FeedSource.Value = Properties.Settings.Default.Clip_Feedsource_Value;
					data.MediaType.DisplayName = Properties.Settings.Default.Clip_MediaType_Name;
					data.MediaType.Value = Properties.Settings.Default.Clip_MediaType_Value;
					data.Quality.DisplayName = Properties.Settings.Default.Clip_Quality_Name;
					data.Quality.Value = Properties.Settings.Default.Clip_Quality_Value;
					break;

				default:
					break;
			}

			var serializer = new XmlSerializer(typeof(SettingsData));
			using (var sw = new StreamWriter(SettingsDataPath, false, MivolixTemplateEncoding))
			{
				serializer.Serialize(sw, data);
			}
		}

		/// <summary>
		/// Loads the extracted _info.json, copies the paper size matching PaperSizeID into
		/// editedPaperSize, and replaces its photos with a single photo for ImageFilePath. Returns
		/// null when a path is empty or any exception occurs, such as an unreadable image, and
		/// ExecutePrintProcess treats null as failure.
		/// </summary>
		internal TemplateDataRoot CreateTemplateData(SettingDataType type)
		{
			logUtil.I("S");
			TemplateDataRoot tplData = null;

			try
			{

				if (string.IsNullOrEmpty(ImageFilePath)
					|| string.IsNullOrEmpty(TempFolderPath))
				{
					return null;
				}

				var jsonFilePath = Path.Combine(Path.Combine(TempFolderPath, AppConfig.TemplatesDirName), JSON_FILE_NAME);

				var sr = new StreamReader(jsonFilePath, MivolixTemplateEncoding);
				var jsonString = sr.ReadToEnd();
				sr.Close();

				tplData = JsonConvert.DeserializeObject<TemplateDataRoot>(jsonString);

				var paperSize = tplData.paperSizeList.FirstOrDefault(o => o.paperSizeId == this.PaperSizeID);
				tplData.editedPaperSize = new TemplateData(paperSize);

				TemplateData editTemplatePaperSize = tplData.editedPaperSize;

				// The first image frame of the chosen paper size receives the photo and its
				// fitting, so the template must have at least one frame.
				TemplateImageFrame targetImageFrame = editTemplatePaperSize.imageFrames[0];
				// Clear first
				editTemplatePaperSize.photos = new List<TemplatePhoto>();
				TemplatePhoto editTemplatePhoto = new TemplatePhoto();
				editTemplatePhoto.imagepath = ImageFilePath;
				// CachePath holds only the file name, for example ClipData.png for a saved clip.
				editTemplatePhoto.CachePath = Path.GetFileName(ImageFilePath);

				Size orgSize = System.Windows.Size.Empty;
				Size dpiSize = System.Windows.Size.Empty;
				ushort rotation = ImageUtil.GetImageOrientation(ImageFilePath);
				if (ImageUtil.GetImageSize(ImageFilePath, rotation, out orgSize, out dpiSize) == false)
				{
					logUtil.I("!ImageUtil.GetImageSize()");
					logUtil.I($"orgSize = {orgSize}, dpiSize = {dpiSize}");
					throw new ArgumentException();
				}

				// Converts the frame center with toLeftTop false. Example: Left 100 and Width 400
				// give a center of 300, and with size[0] 800 and topleft[0] 10, ConvertCordinateX
				// subtracts 410, giving -110.
				editTemplatePhoto.CenterX = (float)(ConvertCordinateX(
					 targetImageFrame.Left + targetImageFrame.Width / 2, // center
					 false, tplData.editedPaperSize));
				editTemplatePhoto.CenterY = (float)(ConvertCordinateY(
					 targetImageFrame.Top + targetImageFrame.Height / 2, // center
					 false, tplData.editedPaperSize));

				editTemplatePhoto.OriginalWidth = (int)orgSize.Width;
				editTemplatePhoto.OriginalHeight = (int)orgSize.Height;

				// Edit image fit position
				if (editTemplatePhoto.apfInfo == null) editTemplatePhoto.apfInfo = new TemplateApfInfo();
				if (editTemplatePhoto.crop == null) editTemplatePhoto.crop = new TemplatePhotoCrop();
				// Photo and Doc fill the frame and turn a portrait or square image (width <=
				// height) by 270. Clip sets no angle and switches every frame of every paper size
				// to fit.
				if (type != SettingDataType.Clip)
				{
					//Textは画像を編集しないため処理を分ける
					editTemplatePhoto.apfInfo.mode = TemplateApfInfo.ModeEnum.standard;
					editTemplatePhoto.apfInfo.level = 5;
					targetImageFrame.fitting = TemplateImageFrame.Fitting.fill;

					if (editTemplatePhoto.OriginalWidth <= editTemplatePhoto.OriginalHeight)
					{
						editTemplatePhoto.angle = 270;
					}
					else
					{
						editTemplatePhoto.angle = 0;
					}
				}
				else
				{
					editTemplatePhoto.apfInfo.mode = TemplateApfInfo.ModeEnum.none;
					targetImageFrame.fitting = TemplateImageFrame.Fitting.fit;

					foreach (var paper in tplData.paperSizeList)
					{
						foreach (var frame in paper.imageFrames)
						{
							frame.fitting = TemplateImageFrame.Fitting.fit;
						}
					}
				}

				//画像比率計算
				float wScale = 0;
				float hScale = 0;
				// Fit uses the smaller ratio so the whole image shows. Example: a 600x400 frame
				// and a dpiSize of 1200x600 give 0.5 and 0.667, so the scale is 0.5.
				if (targetImageFrame.fitting == TemplateImageFrame.Fitting.fit)
				{
					wScale = (float)(targetImageFrame.Width / dpiSize.Width);
					hScale = (float)(targetImageFrame.Height / dpiSize.Height);
					editTemplatePhoto.scale = Math.Min(wScale, hScale);
				}
				else
				{
					// Fill uses the larger ratio so the frame is covered, and at 270 the image's
					// width and height swap. Example: a 600x400 frame and a dpiSize of 600x1200 at
					// 270 give 600/1200 = 0.5 and 400/600 = 0.667, so the scale is 0.667.
					if (editTemplatePhoto.angle == 0 || editTemplatePhoto.angle == 180)
					{
						wScale = (float)(targetImageFrame.Width / dpiSize.Width);
						hScale = (float)(targetImageFrame.Height / dpiSize.Height);
					}
					else if (editTemplatePhoto.angle == 90 || editTemplatePhoto.angle == 270)
					{
						wScale = (float)(targetImageFrame.Width / dpiSize.Height);
						hScale = (float)(targetImageFrame.Height / dpiSize.Width);
					}
					else
					{
						wScale = 1;
						hScale = 1;
					}
					editTemplatePhoto.scale = Math.Max(hScale, wScale);
				}

				editTemplatePhoto.frameIndex = 1;
				editTemplatePhoto.zindex = PhotoFrameZIndex;
				logUtil.I(string.Format(CultureInfo.InvariantCulture, "templatePhoto.CenterX ={0},templatePhoto.CenterY = {1}, templatePhoto.scale = {2},templatePhoto.OriginalWidth = {3}, templatePhoto.OriginalHeight = {4}",
																	 editTemplatePhoto.CenterX, editTemplatePhoto.CenterY, editTemplatePhoto.scale, editTemplatePhoto.OriginalWidth, editTemplatePhoto.OriginalHeight));

				editTemplatePaperSize.photos.Add(editTemplatePhoto);
			}
			catch (Exception ex)
			{
				logUtil.I(ex.ToString());
				return null;
			}

			logUtil.I("E");
			return tplData;
		}



		/// <summary>
		/// Writes tplData as JSON named _info.json into zipDirPath, then zips that whole folder
		/// into EtdxDataPath. It returns quietly on null data or empty paths, and logs exceptions
		/// here without passing them on.
		/// </summary>
		internal void CreateEtdxData(TemplateDataRoot tplData, string zipDirPath)
		{
			logUtil.I("S");
			try
			{
				if (tplData == null || string.IsNullOrEmpty(zipDirPath) || string.IsNullOrEmpty(EtdxDataPath)
					)
				{
					return;
				}

				var newJsonPath = Path.Combine(zipDirPath, JSON_FILE_NAME);
				var jsonToEtdx_TXT = JsonConvert.SerializeObject(tplData);
				// FileMode.Create replaces any JSON left from an earlier run in the same folder.
				using (var jsonStream = new FileStream(newJsonPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
				{
					var data = MivolixTemplateEncoding.GetBytes(jsonToEtdx_TXT);
					jsonStream.Write(data, 0, data.Length);
				}





				using (ZipFile zip = new ZipFile())
				{
					zip.AddDirectory(zipDirPath);
					zip.Save(EtdxDataPath);
				}

			}
			catch (Exception ex)
			{
				logUtil.I(ex.ToString());
			}

			logUtil.I("E");

			return;
		}

		/// <summary>
		/// True when the image is portrait or square (width &lt;= height), using the size read with
		/// the orientation from GetImageOrientation. False when ImageFilePath is null or its size
		/// cannot be read.
		/// </summary>
		private bool CheckPortraitImage()
		{
			bool result = false;
			if (ImageFilePath == null)
			{
				return result;
			}

			Size orgSize = System.Windows.Size.Empty;
			Size dpiSize = System.Windows.Size.Empty;
			ushort rotation = ImageUtil.GetImageOrientation(ImageFilePath);
			if (ImageUtil.GetImageSize(ImageFilePath, rotation, out orgSize, out dpiSize) == false)
			{
				return result;
			}

			if (orgSize.Width <= orgSize.Height)
			{
				result = true;
			}

			return result;
		}

		/// <summary>
		/// Shifts x by half of size[0] plus twice topleft[0], subtracting when toLeftTop is false
		/// and adding when it is true. A null td returns src unchanged, and a null size or topleft
		/// gives a zero shift.
		/// </summary>
		public double ConvertCordinateX(double src, bool toLeftTop, TemplateData td_src)
		{
			double val = src;

			TemplateData td = td_src;

			if (td != null)
			{
				double width_2 = 0;
				if (td.size != null && td.topleft != null)
					width_2 = (td.size[0] + (td.topleft[0] * 2)) / 2;

				if (toLeftTop)
					val = src + width_2;
				else
					val = src - width_2;
			}

			return val;
		}

		/// <summary>
		/// Works like the X case, but the half-span is (size[1] + topleft[1] - 70) / 2, with
		/// topleft counted once. Example: size[1] 1200 and topleft[1] 30 give 580, so a center of
		/// 600 becomes 20.
		/// </summary>
		public double ConvertCordinateY(double src, bool toLeftTop, TemplateData td_src)
		{
			double val = src;

			TemplateData td = td_src;

			if (td != null)
			{
				double height_2 = 0;
				if (td.size != null && td.topleft != null)
					height_2 = (td.size[1] + td.topleft[1] - 70) / 2;

				if (toLeftTop)
					val = src + height_2;
				else
					val = src - height_2;
			}

			return val;
		}

		/// <summary>
		/// Set in ExecutePrintProcess for Photo and Clip, and read by CreateTemplateData to select
		/// the paper size.
		/// </summary>
		public string PaperSizeID { get; private set; }

		/// <summary>
		/// Path of the repacked template archive, set before CreateEtdxData runs and passed to the
		/// tool on its command line.
		/// </summary>
		public string EtdxDataPath { get; private set; }

		public string SettingsDataPath { get; private set; }

		private static PrintManager _instance = null;
	}
}
