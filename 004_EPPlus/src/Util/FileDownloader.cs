/*
 * Downloads a file synchronously on top of WebClientWithTimeout. DownloadFile starts an
 * asynchronous download and polls IsBusy every 100 ms until it stops. The client's completion
 * callback is raised again as DownloadCompleted, carrying the stored target path. Cancel, called
 * from another thread, calls CancelAsync, which ends that wait. Dispose releases the client.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Threading;

namespace EPPlus.Util
{
    /// <summary>
    /// ファイル取得用クラス。引数でタイムアウトを指定できるようにしたWebClientの派生クラスを使用する
    /// </summary>
    public class FileDownloader : IDisposable
    {
        private WebClientWithTimeout _webClient;

        /// <summary>
        /// Set at the start of each DownloadFile call and read by the completion handler, because
        /// the client's completion arguments do not carry the path.
        /// </summary>
        private string _dstPath;

        public WebClientWithTimeout WebClient
        {
            get
            {
                return _webClient;
            }
        }

        internal class DownloadProgressChangedEventArgs : EventArgs
        {
            public string DstPath { get; private set; }
            public int CurrentProgressValue { get; private set; }
            public int LastProgressValue { get; private set; }

            /// <summary>
            /// Parameterless construction leaves the path null, the numbers 0 and, in
            /// DownloadCompletedEventArgs, the flag false and the error null.
            /// </summary>
            public DownloadProgressChangedEventArgs()
            {
            }

            public DownloadProgressChangedEventArgs(string dstPath, int currentProgressValue, int lastProgressValue)
            {
                this.DstPath = dstPath;
                this.CurrentProgressValue = currentProgressValue;
                this.LastProgressValue = lastProgressValue;
            }
        }

        internal class DownloadCompletedEventArgs : EventArgs
        {
            public string DstPath { get; private set; }
            public bool Cancelled { get; private set; }
            public Exception Error { get; private set; }

            public DownloadCompletedEventArgs()
            {
            }

            public DownloadCompletedEventArgs(string dstPath, bool cancelled, Exception error)
            {
                DstPath = dstPath;
                Cancelled = cancelled;
                Error = error;
            }
        }

        internal event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
        internal event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;

        public FileDownloader()
        {
            // Uses the client's own DEFAULT_TIMEOUT, while the other constructor passes the
            // caller's value straight through.
            Initialize(WebClientWithTimeout.DEFAULT_TIMEOUT);
        }

        public FileDownloader(int timeout)
        {
            Initialize(timeout);
        }

        private void Initialize(int timeout)
        {
            this._webClient = new WebClientWithTimeout(timeout);
        }

        public void DownloadFile(Uri uri, string dstPath)
        {
            this._dstPath = dstPath;

            // A new handler is added on every call, so reusing one instance fires
            // DownloadCompleted once more per earlier call. A download that can't start throws to
            // the caller.
            this._webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(WebClient_DownloadFileCompleted);
            this._webClient.DownloadFileAsync(uri, dstPath);

            // Blocks the calling thread until the client is no longer busy, whether the download
            // finished, failed or was cancelled.
            while(_webClient.IsBusy)
            {
                Thread.Sleep(100);
            }
        }

        private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (DownloadCompleted != null)
            {
                // Failures and cancellations also arrive here, so handlers must check Cancelled
                // and Error before they use the file at DstPath.
                DownloadCompleted(this, new DownloadCompletedEventArgs(this._dstPath, e.Cancelled, e.Error));
            }
        }

        public void Cancel()
        {
            if (this._webClient != null)
            {
                this._webClient.CancelAsync();
            }
        }

        public void Dispose()
        {
            _webClient.Dispose();
        }
    }
}
