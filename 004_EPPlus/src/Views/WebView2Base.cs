/*
 * Base class wrapping a WPF WebView2 control. InitializeAsync creates a browser environment whose
 * user-data folder comes from CacheManager, then attaches the core. The completion handler applies
 * browser settings and wires four navigation events to abstract methods that subclasses implement.
 * SchemePhotoPlusUri hands a custom-scheme URI to AppConfig and may navigate the main window.
 */
using EPPlus.Util;
using EPPlus.Views;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Threading.Tasks;

namespace EPPlus.Views
{
    /// <summary>
    /// Subclasses supply the four navigation callbacks. They receive events only after
    /// InitializeAsync completes successfully.
    /// </summary>
    public abstract class WebView2Base
    {
        /// <summary>
        /// WebView2のインスタンス
        /// </summary>
        public WebView2 WebView { get; set; } = new WebView2();

        /// <summary>
        /// 起動状態かどうかの判定
        /// </summary>
        public bool IsActive
        {
            get
            {
                // IsActive is true only once CoreWebView2 exists, which happens when
                // EnsureCoreWebView2Async succeeds; after a failed initialization it stays false.
                if (WebView == null) { return false; }

                if (WebView.CoreWebView2 == null) { return false; }
                else { return true; }
            }
        }

        private LogUtil _logUtil = LogUtil.GetInstance();

        /// <summary>
        /// WebView2初期化
        /// </summary>
        public async Task InitializeAsync()
        {
            _logUtil.I("S");

            // The completion handler is attached before EnsureCoreWebView2Async because that call
            // raises CoreWebView2InitializationCompleted. If it were attached afterwards, settings
            // and navigation handlers would never be applied.
            try
            {

                //すでに初期化済みの場合はなにもしない
                if (WebView.CoreWebView2 != null) { return; }

                //①WebView初期化完了後イベントハンドラーの追加
                WebView.CoreWebView2InitializationCompleted += WebView2_CoreWebView2InitializationCompleted;

                //WebView2Hostingオブジェクト
                var environment = await CoreWebView2Environment.CreateAsync(null, CacheManager.GetInstance().GetWebview2CachePath());

                // ②初期化
                await WebView.EnsureCoreWebView2Async(environment);
            }
            catch (Exception e)
            {
                // Failures are only logged, at info level, and not rethrown. Callers can detect
                // them only through IsActive staying false.
                _logUtil.I(e.ToString());
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// 表示先URL(string)
        /// </summary>
        /// <param name="uri"></param>
        public void SetContent(string uri)
        {
            // new Uri throws UriFormatException for a string that is not an absolute URI, before
            // the control is touched.
            SetContent(new Uri(uri));
        }

        /// <summary>
        /// 表示先URL(Uri)
        /// </summary>
        /// <param name="uri"></param>
        public void SetContent(Uri uri)
        {
            WebView.Source = uri;
        }

        /// <summary>
        /// WebView2初期化完了後処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WebView2_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // On success, SettingWebView2 turns off script dialogs, context menus, dev tools and
            // the status bar before the handlers are subscribed. Each subclass then decides how
            // navigation, frame navigation, completion and new-window requests behave. On failure
            // nothing is subscribed.
            _logUtil.I("S");
            //①初期化完了
            if (e.IsSuccess)
            {
                //ブラウザ初期設定
                SettingWebView2();

                WebView.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;
                WebView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
                WebView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
                WebView.CoreWebView2.FrameNavigationStarting += CoreWebView2_FrameNavigationStarting;
            }
            else
            {
                _logUtil.E("Init Failed");
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// ブラウザ初期設定
        /// </summary>
        public void SettingWebView2()
        {
            //JavaScriptのポップアップを無効
            WebView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;

            //ブラウザでのコンテキストメニューを無効にする
            WebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;

            //ブラウザでのdevToolを無効にする
            WebView.CoreWebView2.Settings.AreDevToolsEnabled = false;

            //ブラウザのステータスを無効
            WebView.CoreWebView2.Settings.IsStatusBarEnabled = false;
        }

        /// <summary>
        /// WebView2Runtime確認処理
        /// </summary>
        /// <returns>WebView2の有無</returns>
        public static bool CheckWebView2Runtime()
        {
            try
            {
                // This call throws when no WebView2 runtime is found. Both that exception and an
                // empty version string lead to false.
                var version = CoreWebView2Environment.GetAvailableBrowserVersionString();

                if (string.IsNullOrEmpty(version))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                LogUtil.GetInstance().E(e.ToString());
                return false;
            }
        }

        protected abstract void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e);

        protected abstract void CoreWebView2_FrameNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e);

        protected abstract void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e);

        /// <summary>
        /// 遷移/ページャー期要求時の共通処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected abstract void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs args);

        /// <summary>
        /// PhotoPlusURIスキーム処理
        /// </summary>
        /// <param name="uri"></param>
        protected void SchemePhotoPlusUri(string uri)
        {
            // The hard cast requires the application's main window to be a MainWindow; any other
            // type throws InvalidCastException here.
            MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
            // SetUriSchemeParamData runs before SetUriSchemeSelectData, and UriScheme is read only
            // after both, so the check below sees the state they leave on the instance from
            // GetInstance.
            var appConf = AppConfig.GetInstance();

            //パラメータ取得
            appConf.SetUriSchemeParamData(uri);

            //データ展開処理
            appConf.SetUriSchemeSelectData();

            //遷移
            if (appConf.UriScheme != null)
            {
                var page = mainWindow.GetNavigatedPage(appConf.UriScheme);
                // Navigation happens only when the resolved page is a SelectLayoutPage. Any other
                // result, including null, is dropped.
                if (page is SelectLayoutPage)
                {
                    mainWindow.Navigate(page);
                }
            }
        }
    }
}
