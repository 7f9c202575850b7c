/*
 * Answers two connectivity questions: whether any network interface is reported as available, and
 * whether a URL responds to an HTTP HEAD request without error.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace EPPlus.Util
{
    public static class NetworkUtil
    {
        public static bool NetworkIsConnect()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>URLの先が有効かどうか</summary>
        /// <param name="contentUrl">URLのアドレス</param>
        /// <returns>URL先がなければfalse</returns>
        public static bool FileIExists(string contentUrl)
        {
            var res = true;

            System.Uri uri = new System.Uri(contentUrl);

            HttpWebResponse webobj = null;

            HttpWebRequest webreq = (HttpWebRequest)WebRequest.Create(uri);
            // HEAD asks only for headers, so the check does not download the resource body.
            webreq.Method = "HEAD";

            try
            {
                // GetResponse throws WebException on error status codes such as 404 and on
                // connection failures, and that becomes false.
                webobj = (HttpWebResponse)webreq.GetResponse();
            }
            catch (WebException)
            {
                res = false;
            }
            finally
            {
                // The response is null when the request threw; otherwise closing it frees the
                // connection.
                if (webobj != null)
                    webobj.Close();
            }
            return res;
        }
    }
}
