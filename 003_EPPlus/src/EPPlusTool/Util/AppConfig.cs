/*
 * Holds application-wide settings in one lazily created shared instance: the launch mode, an
 * edit-mode flag, and printer queue names kept in the user settings. It also holds fixed file
 * names, extensions and supported image types. Each queue-name getter fills an empty stored
 * setting with a looked-up printer name and saves it at once. Static helpers check network
 * availability, request the help address with language and tool query parameters, and migrate user
 * settings once per install. The static constructor rejects background threads, so the type must
 * first be touched from a foreground thread.
 */
using EPPlus.Util;
using EPPlusTool;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace EPPlusTool.Util
{
    public class AppConfig: INotifyPropertyChanged
    {
        /// <summary>
        /// Created on the first GetInstance call and then returned by every later call.
        /// </summary>
        private static AppConfig _instance;
        /// <summary>
        /// get instance
        /// </summary>
        /// <returns> AppConfig</returns>
        public static AppConfig GetInstance()
        {
            // The check has no lock, so the first call is expected on the foreground thread that
            // the static constructor demands.
            if (_instance == null)
            {
                _instance = new AppConfig();
            }
            return _instance;
        }

        static AppConfig()
        {
            _instance = null;

            // The static constructor runs on the first use of any member, including
            // NetworkIsConnect and GetMivolixHelpUri. Throwing here leaves the type unusable for
            // the rest of the process.
            if (Thread.CurrentThread.IsBackground)
            {
                throw new Exception("Prohibit to generate AppConfig in background thread.");
            }
        }


        #region "NotifyPropChg"
        /// <summary>
        /// プロパティ変更通知プロパティ
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティ変更通知メソッド
        /// </summary>
        /// <param name="propertyName">プロパティ名</param>
        protected void NotifyPropertyChanged(string propertyName)
        {
            // Raises only when at least one handler is attached; with none, the call does nothing.
            if (null != this.PropertyChanged)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Values start at 1, so default(LaunchMode), which is 0, is not a named member; the field
        /// below therefore starts explicitly at NormalMode.
        /// </summary>
        public enum LaunchMode
        {
            NormalMode = 1,
            ClipMode = 2
        }

        // 起動モード
        private LaunchMode _LaunchMode = LaunchMode.NormalMode;
        /// <summary>
        /// Plain get and set; changing the mode raises no PropertyChanged.
        /// </summary>
        public LaunchMode AppLaunchMode
        {
            get
            {
                return _LaunchMode;
            }
            set
            {
                _LaunchMode = value;
            }
        }

       
        #region "Static Member"
        public static readonly string PhotoPlusFileName = "EPPlus.exe";
        public static readonly string TemplatesDirName = "templates";
        public static readonly string ZipDirName = "etdx";
        public static readonly string TemplateFileNameExtension = ".etdx";
        public static readonly string SettingFileNameExtension = ".xml";
        public static readonly string CACHE_DIR_BASE = "Mivolix.PhotoPlus";
        public static readonly string PDFFileNameExtension = ".pdf";

        private bool _isPhotoPlusEditMode = false;
        public bool IsPhotoPlusEditMode
        {
            get
            {
                return _isPhotoPlusEditMode;
            }
            set
            {
                _isPhotoPlusEditMode = value;
            }
        }

        public string PhotoQueueName
        {
            get
            {
                // An empty queue name is filled with GetMivolixPrinterName and saved. If that also
                // returns empty, the lookup repeats on every read.
                if (string.IsNullOrEmpty(EPPlusTool.Properties.Settings.Default.Photo_QueueName))
                {
                    EPPlusTool.Properties.Settings.Default.Photo_QueueName = EPPlusTool.Data.SettingWindowData.GetMivolixPrinterName();
                    Properties.Settings.Default.Save();
                }
                return EPPlusTool.Properties.Settings.Default.Photo_QueueName;
            }
        }

        /// <summary>
        /// Same fill-on-empty rule as PhotoQueueName, so all three queue names can start as the
        /// same printer.
        /// </summary>
        public string DocQueueName
        {
            get
            {
                if (string.IsNullOrEmpty(EPPlusTool.Properties.Settings.Default.Doc_QueueName))
                {
                    EPPlusTool.Properties.Settings.Default.Doc_QueueName = EPPlusTool.Data.SettingWindowData.GetMivolixPrinterName();
                    Properties.Settings.Default.Save();
                }
                return EPPlusTool.Properties.Settings.Default.Doc_QueueName;
            }
        }
        public string ClipQueueName
        {
            get
            {
                if (string.IsNullOrEmpty(EPPlusTool.Properties.Settings.Default.Clip_QueueName))
                {
                    EPPlusTool.Properties.Settings.Default.Clip_QueueName = EPPlusTool.Data.SettingWindowData.GetMivolixPrinterName();
                    Properties.Settings.Default.Save();
                }
                return EPPlusTool.Properties.Settings.Default.Clip_QueueName;
            }
        }

        /// <summary>
        /// Base address only; GetMivolixHelpUri replaces its query with the built parameters.
        /// </summary>
        private static string HelpUrl = "https://support.vendor.example/appinfo/photoplus/redirect/photoplus/help.php?";
        public static readonly List<string> SupportedImageFileExtList = new List<string>
        {
            ".jpg",
            ".jpeg",
            ".tif",
            ".tiff",
            ".bmp",
            ".png",
            ".gif",
        };


        public static async Task<Uri> GetMivolixHelpUri()
        {
            // With no network interface up, returns null without sending a request.
            if (!NetworkIsConnect()) return null;

            Uri tmt = null;
            using (var httpClient = new HttpClient())
            {
                // After 10 seconds the request is cancelled and the exception leaves this method
                // instead of producing null.
                httpClient.Timeout = TimeSpan.FromMilliseconds(10000);
                // An empty parsed collection serializes added pairs URL-encoded as key=value
                // joined by '&', e.g. LNG=<language id>&EPV=TOOL.
                NameValueCollection parameters = HttpUtility.ParseQueryString("");
                parameters.Add("LNG", EPPlusTool.Properties.Resources.IDS_LANG_ID);
                parameters.Add("EPV", "TOOL");
                // The file is looked up relative to the current working directory; if present,
                // STG=TRUE is appended.
                if (System.IO.File.Exists("DEBUG.txt"))
                {
                    parameters.Add("STG", "TRUE");
                }
                var uri = new UriBuilder(HelpUrl)
                {
                    Query = parameters.ToString()
                };

                var message = await httpClient.GetAsync(uri.Uri);
                // Any status other than 200 leaves the result null; the returned value is the
                // request URI recorded on the response.
                if (message.StatusCode == HttpStatusCode.OK)
                {
                    tmt = message.RequestMessage.RequestUri;
                }
            }
            return tmt;
        }

        public static bool NetworkIsConnect()
        {
            // True when any network interface is up, which does not show that the help host is
            // reachable.
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// 初回起動時のみ、ローカル環境のユーザーファイルを更新
        /// </summary>
        /// <returns>更新したか</returns>
        public static bool UpgradeUserFile()
        {
            // Upgrade pulls values from an earlier settings version; setting and saving the flag
            // makes every later call return false.
            if (!Properties.Settings.Default.IsUpgraded)
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.IsUpgraded = true;
                Properties.Settings.Default.Save();
                return true;
            }
            return false;
        }
        #endregion
    }
}
