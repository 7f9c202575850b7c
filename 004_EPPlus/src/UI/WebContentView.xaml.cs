/*
 * Hosts a WebView2 page and remembers its start URL so it can be reopened later. Any URI that
 * PhotoPlusUriScheme.IsPhotoPlusProtocol accepts is passed to SchemePhotoPlusUri and not loaded,
 * whether it comes from the main page, a frame or a new-window request. The view is collapsed
 * while a main-page navigation runs and shown again when that navigation completes. New-window
 * requests go to the system's default handler, but only for absolute http or https URLs.
 */
using System;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using EPPlus.Util;
using EPPlus.Views;

namespace EPPlus.UI
{
    public class WebContentView : WebView2Base
    {
        private LogUtil _logUtil = LogUtil.GetInstance();
        public string WebContentTopURL { get; set; }

        public WebContentView()
        {
        }

        /// <summary>
        /// Does nothing for a null or empty URL, so WebContentTopURL keeps whatever value it had
        /// before.
        /// </summary>
        public void InitWebViewContent(string webContentURL)
        {
            if (!string.IsNullOrEmpty(webContentURL))
            {
                SetContent(webContentURL);

                WebContentTopURL = webContentURL;
            }
        }

        /// <summary>
        /// Navigates back to the URL saved by InitWebViewContent, and does nothing if no URL was
        /// ever saved.
        /// </summary>
        public void RedirectTopPage()
        {
            if (!string.IsNullOrEmpty(WebContentTopURL))
            {
                WebView.CoreWebView2.Navigate(WebContentTopURL);
            }
        }

        public void Reload()
        {
            if (WebView != null)
            {
                WebView.Reload();
            }
        }

        protected override void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            if (PhotoPlusUriScheme.IsPhotoPlusProtocol(e.Uri))
            {
                SchemePhotoPlusUri(e.Uri);

                // Cancelling stops WebView2 from loading the custom-scheme URI. Returning here,
                // before the visibility change, keeps the view from being collapsed for a
                // navigation that never happens.
                e.Cancel = true;
                return;
            }

            // ページ遷移中は画面非表示
            WebView.Visibility = Visibility.Collapsed;
        }

        protected override void CoreWebView2_FrameNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            if (PhotoPlusUriScheme.IsPhotoPlusProtocol(e.Uri))
            {
                SchemePhotoPlusUri(e.Uri);

                e.Cancel = true;
            }
        }

        protected override void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // ページ遷移が終わったので表示
            WebView.Visibility = Visibility.Visible;
        }

        protected override void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs args)
        {
            try
            {
                if (PhotoPlusUriScheme.IsPhotoPlusProtocol(args.Uri))
                {
                    SchemePhotoPlusUri(args.Uri);
                    // Setting Handled to true keeps WebView2 from opening its own window. The same
                    // is done below for rejected URLs and for URLs opened externally.
                    args.Handled = true;
                    return;
                }

                // デフォルトのブラウザで開くのは http / https のみ
                if (!Uri.TryCreate(args.Uri, UriKind.Absolute, out Uri uri)
                    || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                {
                    args.Handled = true;
                    return;
                }

                // 別ウィンドウではなく、デフォルトのブラウザで開く
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri.AbsoluteUri)
                {
                    UseShellExecute = true
                });
                args.Handled = true;
            }
            catch (Exception ex)
            {
                _logUtil.E(ex.ToString());
            }
        }
    }
}
