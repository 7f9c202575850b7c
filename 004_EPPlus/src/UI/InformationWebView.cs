/*
 * Hosts a WebView2 page that intercepts navigations using the photo+ custom scheme, both top-level
 * and in frames. Each such URI is passed to SchemePhotoPlusUri, recorded, cancelled, and reported
 * through the Closed event. Requests for new windows open http/https links through the shell's
 * default handler, and other schemes are swallowed.
 */
using EPPlus.Util;
using EPPlus.Views;
using Microsoft.Web.WebView2.Core;
using System;
using System.Diagnostics;

namespace EPPlus.UI
{
    internal class InformationWebView : WebView2Base
    {
        public event EventHandler Closed;
        private string ContentURL { get; set; }

        private LogUtil _logUtil = LogUtil.GetInstance();

        /// <summary>
        /// Starts empty and is set only by a photo+ navigation or an http/https new-window request.
        /// It is assigned before Closed fires, so handlers can read the URI that triggered closing.
        /// </summary>
        public string LastRedirectURL { get; set; } = "";

        public InformationWebView()
        {
        }

        protected override void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // NOTE：JavaScript から photo+ プロトコルへのURLアクセスを（e.Cancel = true で）キャンセルすると、
            // 込み入った例外が発生して、アプリが強制終了するため、
            // e.Cancel = true のタイミングで、閉じられた（EventHandler Closed）ことを通知する。

            if (PhotoPlusUriScheme.IsPhotoPlusProtocol(e.Uri))
            {
                this.SchemePhotoPlusUri(e.Uri);
                this.LastRedirectURL = e.Uri;
                e.Cancel = true;
                this.Closed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Applies the same handling as top-level navigation, so a photo+ link inside an iframe
        /// also closes the view.
        /// </summary>
        protected override void CoreWebView2_FrameNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            if (PhotoPlusUriScheme.IsPhotoPlusProtocol(e.Uri))
            {
                this.SchemePhotoPlusUri(e.Uri);
                this.LastRedirectURL = e.Uri;
                e.Cancel = true;
                this.Closed?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
        }

        protected override void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs args)
        {
            try
            {
                if (!IsWebUri(args.Uri))
                {
                    // Setting Handled without supplying a window suppresses the popup, so a
                    // mailto: or file: link opens nothing.
                    args.Handled = true;
                    return;
                }
                Process.Start(new ProcessStartInfo(args.Uri) { UseShellExecute = true });
                this.LastRedirectURL = args.Uri;
                args.Handled = true;
            }
            catch (Exception e)
            {
                // If the launch throws, Handled stays false, so WebView2 falls back to its default
                // new-window behaviour.
                _logUtil.E(e.ToString());
            }
        }

        private static bool IsWebUri(string value)
        {
            Uri uri;
            return Uri.TryCreate(value, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}
