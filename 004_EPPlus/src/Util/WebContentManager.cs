/*
 * Hosts one WPF WebView2 control that shows built-in web content and passes its navigation back
 * into the app. GetInstance creates the shared instance on first use. InitializeAsync clears the
 * WebView2 cache folder, creates an environment there and picks the start URL. Its completion
 * handler then locks down browser settings and hooks navigation events. Links using the app's own
 * URI scheme are cancelled and turned into in-app page navigation, other navigations hide the
 * control until they finish, and new-window requests open in the system browser.
 */
using Microsoft.Web.WebView2.Core;
using EPPlus.Views;
using System;
using System.Windows;
using System.Diagnostics;
using System.IO;


namespace EPPlus.Util
{
    internal class WebContentManager
    {
        public enum WebContents
        {
            CreatePlus
        }

        private LogUtil _logUtil = LogUtil.GetInstance();

        #region Singleton
        private static WebContentManager _instance;
        /// <summary>
        /// The constructor subscribes to AppConfig's UseSurveyChanged, so the first call also ties
        /// this object to that event.
        /// </summary>
        public static WebContentManager GetInstance()
        {
            if(_instance == null)
            {
                _instance = new WebContentManager();
            }
            return _instance;
        }
        #endregion Singleton

        public Microsoft.Web.WebView2.Wpf.WebView2 WebView { get; set; } = new Microsoft.Web.WebView2.Wpf.WebView2();

        private string WebContentTopURL { get; set; }
        public WebContents WebContent { get; set; }

        /// <summary>
        /// True only after EnsureCoreWebView2Async has succeeded and CoreWebView2 exists.
        /// </summary>
        public bool IsActive
        {
            get
            {
                if(WebView == null)
                {
                    return false;
                }
                else
                {
                    if(WebView.CoreWebView2 == null)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }

        private WebContentManager()
        {
            AppConfig.GetInstance().UseSurveyChanged += AppConfig_UseServeyChanged;
        }

        /// <summary>
        /// Being async void, callers cannot await it and use IsActive to see readiness. If the core
        /// already exists it returns at once, leaving WebContent and the URL unchanged.
        /// </summary>
        public async void InitializeAsync(WebContents webContent)
        {
            _logUtil.I("S");
            try
            {
                if (WebView.CoreWebView2 != null)
                {
                    return;
                }

                // Subscribed before EnsureCoreWebView2Async so the handler runs when that
                // initialization finishes.
                WebView.CoreWebView2InitializationCompleted += WebView2_CoreWebView2InitializationCompleted;


                // Each session starts without stored browsing data. If the delete fails, for
                // example on locked files, the error is swallowed and the existing folder is
                // reused.
                try
                {
                    if (Directory.Exists(CacheManager.GetInstance().GetWebview2CachePath()))
                    {
                        Directory.Delete(CacheManager.GetInstance().GetWebview2CachePath(), true);
                    }
                }
                catch(Exception)
                {
                    
                }

                // A null browser folder selects the installed runtime; user data is kept under the
                // cache path.
                CoreWebView2Environment coreWebView2Environment = await CoreWebView2Environment.CreateAsync(null, CacheManager.GetInstance().GetWebview2CachePath());
                await WebView.EnsureCoreWebView2Async(coreWebView2Environment);
                // Set only once the core exists, because InitWebViewContent reads it to choose the
                // URL.
                WebContent = webContent;

                InitWebViewContent();
            }
            catch(Exception e)
            {
                _logUtil.I(e.ToString());
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// For any value without a case, url stays null, so neither Source nor WebContentTopURL is
        /// changed.
        /// </summary>
        private void InitWebViewContent()
        {
            string url = null;
            switch (WebContent)
            {
                case WebContents.CreatePlus:
                    url = CreatePlus.GetCreatePlusURLForBuildIn();
                    break;
                default:
                    break;
            }

            if (!string.IsNullOrEmpty(url))
            {
                WebView.Source = new Uri(url);
                WebContentTopURL = url;
            }

        }


        /// <summary>
        /// On failure it only logs, so no settings or navigation handlers are applied.
        /// </summary>
        private void WebView2_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            _logUtil.I("S");

            if (e.IsSuccess)
            {
                SettingWebView2();
                WebView.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;
                WebView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
                WebView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
            }
            else
            {
                _logUtil.E("Init Failed");
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Needs CoreWebView2 to be non-null, which the completion handler ensures before calling
        /// it.
        /// </summary>
        public void SettingWebView2()
        {
            WebView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
            WebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            WebView.CoreWebView2.Settings.AreDevToolsEnabled = false;

            WebView.CoreWebView2.Settings.IsStatusBarEnabled = false;
        }


        /// <summary>
        /// For app-scheme URIs, AppConfig parses the parameters, and only a resolved
        /// SelectLayoutPage is shown in the main window. Any other URI hides the view until
        /// NavigationCompleted shows it again.
        /// </summary>
        private void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            if (PhotoPlusUriScheme.IsPhotoPlusProtocol(e.Uri))
            {
                MainWindow window = (MainWindow)Application.Current.MainWindow;

                AppConfig appConfig = AppConfig.GetInstance();
                appConfig.SetUriSchemeParamData(e.Uri);
                appConfig.SetUriSchemeSelectData();
                if (appConfig.UriScheme != null)
                {
                    PageBase nextPage = window.GetNavigatedPage(appConfig.UriScheme);
                    if (nextPage is SelectLayoutPage)
                    {
                        window.Navigate(nextPage);
                    }
                }
                // Cancelled even when no page matched, so the web view never tries to load the
                // custom scheme.
                e.Cancel = true;
            }
            else
            {
                WebView.Visibility = Visibility.Hidden;
            }
        }


        private void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            WebView.Visibility = Visibility.Visible;
        }

        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs args)
        {
            try
            {
                Uri uri;
                // Only absolute http or https URIs go on. Anything else is marked handled, which
                // keeps WebView2 from opening its own window.
                if (!Uri.TryCreate(args.Uri, UriKind.Absolute, out uri)
                    || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                {
                    _logUtil.E("Unsupported new window uri");
                    args.Handled = true;
                    return;
                }

                // UseShellExecute hands the URL to the user's default browser.
                ProcessStartInfo psInfo = new ProcessStartInfo(uri.AbsoluteUri)
                {
                    UseShellExecute = true
                };
                Process.Start(psInfo);

                // If Process.Start throws, this line is skipped and the exception is only logged.
                args.Handled = true;
            }
            catch (Exception e)
            {
                _logUtil.E(e.ToString());
            }
        }



        /// <summary>
        /// Static, so it can run before any control exists. An empty version string or an
        /// exception, such as when no runtime is installed, gives false.
        /// </summary>
        public static bool CheckWebView2Runtime()
        {
            try
            {
                string wv2Version = CoreWebView2Environment.GetAvailableBrowserVersionString();
                if (string.IsNullOrEmpty(wv2Version))
                {
                    return false;
                }
                return true;
            }
            catch(Exception e)
            {
                LogUtil.GetInstance().E(e.ToString());
                return false;
            }
        }


        /// <summary>
        /// Returns to the remembered start URL; with none stored it does nothing.
        /// </summary>
        public void RedirectTopPage()
        {
            if (!string.IsNullOrEmpty(WebContentTopURL))
            {
                WebView.CoreWebView2.Navigate(WebContentTopURL);
            }
        }

        /// <summary>
        /// Reloads the current page, unlike RedirectTopPage, which returns to the start URL.
        /// </summary>
        public void Reload()
        {
            if(WebView != null)
            {
                WebView.Reload();
            }
        }

        /// <summary>
        /// The start URL depends on the survey setting, so it is recomputed here. The open page is
        /// not reloaded; the new URL applies on the next RedirectTopPage.
        /// </summary>
        private void AppConfig_UseServeyChanged(object sender, EventArgs e)
        {
            switch (WebContent)
            {
                case WebContents.CreatePlus:
                    WebContentTopURL = CreatePlus.GetCreatePlusURLForBuildIn();
                    break;
                default:
                    break;
            }
        }
    }
}
