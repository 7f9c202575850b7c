/*
 * Resolves service links by asking a native library for a lookup URL and then requesting it over
 * HTTP. Each public method passes a product name, and the download lookups also add an EPV version
 * parameter. GetGoMivolixURL appends the region as CN2 and calls GE_GetURLW. GetRedirectURLAsync
 * requests the result with a 10-second HttpClient and returns the address the response came from.
 * Failures surface either as the three nested exception types or as exceptions from GetAsync.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using EPPlus.Properties;
using System.Globalization;


namespace EPPlus.Util
{
    class GoMivolix
    {

        /// <summary>
        /// GoMivolixUrlException marks a URL that could not be built. GoMivolixRequestException
        /// marks a status other than OK or Forbidden. GoMivolixRedirectUrlException marks a lookup
        /// that resolved to the one fixed address checked below.
        /// </summary>
        [Serializable]
        internal class GoMivolixUrlException : Exception
        {
            public GoMivolixUrlException() { }
            public GoMivolixUrlException(string message) : base(message) { }
        }

        [Serializable]
        internal class GoMivolixRequestException : Exception
        {
            public GoMivolixRequestException() { }
            public GoMivolixRequestException(string message) : base(message) { }
        }

        [Serializable]
        internal class GoMivolixRedirectUrlException : Exception
        {
            public GoMivolixRedirectUrlException() { }
            public GoMivolixRedirectUrlException(string message) : base(message) { }
        }

        /// <summary>
        /// Passed unchanged as the category argument of GE_GetURLW.
        /// </summary>
        private const byte _category = 104;
        private const int _timeoutMS = 10000;

        /// <summary>
        /// GoEpsonからアップデート情報リンク先取得
        /// </summary>
        /// <returns></returns>
        public static async Task<Uri> GetUpdateInfoBaseURLAsync()
        {
            return await GetRedirectURLAsync("Photo_Plus_Template");
        }

        /// <summary>
        /// GoEpsonからダウンロードリンク先取得
        /// </summary>
        /// <returns></returns>
        public static async Task<Uri> GetDownloadBaseURLAsync()
        {
            // Download lookups add the app version as EPV, which GetGoMivolixURL joins ahead of
            // the region parameter.
            string additionalParam = $"EPV={AppConfig.GetAppVersionForEPV()}";
            return await GetRedirectURLAsync("Photo_Plus_Template", additionalParam);
        }

        /// <summary>
        /// GoEpsonからダウンロードリンク先取得
        /// </summary>
        /// <returns></returns>
        public static async Task<Uri> GetDownloadCreatePlusBaseURLAsync()
        {
            string additionalParam = $"EPV={AppConfig.GetAppVersionForEPV()}";
            return await GetRedirectURLAsync("Create_Plus_Contents", additionalParam);
        }

        /// <summary>
        /// アプリ取得用URL取得
        /// </summary>
        /// <returns></returns>
        public static async Task<Uri> GetAppDownloadURLAsync()
        {
            // The app download and update links use their own product names and add no extra
            // parameter.
            return await GetRedirectURLAsync("Photo_Plus_Download");
        }

        /// <summary>
        /// アプリ取得用URL取得
        /// </summary>
        /// <returns></returns>
        public static async Task<Uri> GetAppUpdateURLAsync()
        {
            return await GetRedirectURLAsync("Photo_Plus_Update");
        }

        private static async Task<Uri> GetRedirectURLAsync(string prn, string additionalParam = "")
        {            
            Uri redirectUrl = null;
            using (HttpClient client = new HttpClient())
            {
                // The 10000 ms timeout covers the whole request, including any redirects that are
                // followed.
                client.Timeout = TimeSpan.FromMilliseconds(_timeoutMS);

                string strUrl = GetGoMivolixURL(prn, additionalParam);
                if(strUrl == null)
                {
                    // Null means the native call failed or threw, since GetGoMivolixURL swallows
                    // all exceptions.
                    throw new GoMivolixUrlException();
                }

                // The Uri constructor throws UriFormatException if the native library returns text
                // that is not an absolute URI.
                Uri url = new Uri(strUrl);

                HttpResponseMessage response = null;

                try
                {
                    response = await client.GetAsync(url);
                }
                catch
                {
                    throw;
                }

                var status = response.StatusCode;
                // A Forbidden response is accepted like OK, because in both cases only the address
                // is used, never the body.
                if (status == HttpStatusCode.OK ||
                    status == HttpStatusCode.Forbidden)
                {
                    // With the default handler following redirects, RequestMessage holds the last
                    // request sent, so RequestUri is the redirect target rather than the lookup
                    // URL.
                    redirectUrl = response.RequestMessage.RequestUri;

                    // GoEpsonのRN値不正で取得値が間違っているリンク先
                    if (redirectUrl.OriginalString == @"http://www.mivolix.com")
                    {
                        throw new GoMivolixRedirectUrlException();
                    }
                }
                else
                {
                    // Timeouts surface from GetAsync as exceptions. Other status codes become
                    // GoMivolixRequestException.
                    throw new GoMivolixRequestException();
                }
                return redirectUrl;
            }
        }

        /// <summary>
        /// Builds the query from additionalParam plus CN2 with the region code. Example: "EPV=1"
        /// and region JP give "EPV=1&amp;CN2=JP", and an empty additionalParam gives just "CN2=JP".
        /// </summary>
        public static string GetGoMivolixURL(string driverName = "", string additionalParam = "")
        {
            string urlStr = null;

            try
            {
                string regionName = RegionInfo.CurrentRegion.TwoLetterISORegionName;
                // In debug mode, a non-empty region from DebugUtil replaces the system one.
                if (DebugUtil.GetInstance().IsDebugMode && !string.IsNullOrEmpty(DebugUtil.GetInstance().DebugItemData.goMivolixRegionName))
                {
                    regionName = DebugUtil.GetInstance().DebugItemData.goMivolixRegionName;
                }

                if (!string.IsNullOrWhiteSpace(additionalParam))
                {
                    additionalParam += "&";
                }
                additionalParam += "CN2=" + regionName;

                IntPtr ptrUrl;
                // A non-negative return counts as success. The native buffer is copied into a
                // managed string with PtrToStringUni and then handed back to the library through
                // GE_freeW.
                if (NativeMethods.GE_GetURLW(_category, driverName, additionalParam, out ptrUrl) >= 0)
                {
                    urlStr = Marshal.PtrToStringUni(ptrUrl);

                    NativeMethods.GE_freeW(ptrUrl);
                }
            }
            catch (Exception)
            {
                //Do nothing
            }

            return urlStr;
        }

        /// <summary>
        /// Both imports use Unicode marshalling, so the string parameters are passed as UTF-16.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("E_DGE321.dll", EntryPoint = "GE_GetURLW", CharSet = CharSet.Unicode)]
            public extern static Int32 GE_GetURLW(byte bCategory, string pcDriverName, string pcAdditionalParam, out IntPtr pURL);

            [DllImport("E_DGE321.dll", EntryPoint = "GE_freeW", CharSet = CharSet.Unicode)]
            public extern static Int32 GE_freeW(IntPtr pURL);

        }
    }
}
