using System;
using System.Net;
using System.Threading;

namespace EPPlus.Util
{
    /// <summary>
    /// WebClient whose requests give up when no response has come within the timeout (ms; -1 waits
    /// without limit).
    /// </summary>
    public class WebClientWithTimeout : WebClient
    {
        /// <summary>
        /// The default of WebRequest itself (100 s).
        /// </summary>
        public const int DEFAULT_TIMEOUT = 100 * 1000;

        private readonly int _timeout;
        private Timer _timer;

        public WebClientWithTimeout(int timeout)
        {
            _timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            request.Timeout = _timeout;
            // WebRequest.Timeout holds only for synchronous calls: for the async ones the request is
            // aborted when the response has not come in time.
            _timer = new Timer(o => request.Abort(), null, _timeout, Timeout.Infinite);
            return request;
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            try
            {
                return base.GetWebResponse(request);
            }
            finally
            {
                _timer.Dispose();
            }
        }

        protected override WebResponse GetWebResponse(WebRequest request, IAsyncResult result)
        {
            try
            {
                return base.GetWebResponse(request, result);
            }
            finally
            {
                _timer.Dispose();
            }
        }
    }
}
