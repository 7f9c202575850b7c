/*
 * Parses a photoplus-scheme URI string once in the constructor and answers questions about it from
 * the stored Uri. The numeric host picks a project, the first path segment picks a function, and
 * query parameters give the category, template, paper size and PID values. IsPhotoPlusProtocol is
 * a static prefix check that callers can run before constructing, since the constructor throws for
 * strings that Uri cannot parse. Unknown or missing parts fall back to defaults instead of
 * failing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace EPPlus.Util
{
    public class PhotoPlusUriScheme
    {
        /// <summary>
        /// フォトプラススキーマの対象プロジェクトID
        /// </summary>
        public enum ProjectID
        {
            Gallery = 1,
            CreatePlus = 2,
            /// <summary>
            /// Other takes the implicit value 3, but GetProjectID returns it for any host other
            /// than 1 or 2, including 3, through its default branch.
            /// </summary>
            Other
        }

        /// <summary>
        /// フォトプラススキーマのプロトコル文字列
        /// </summary>
        public static readonly string PROTOCOL_STRING = "com.example.photoplus:";


        /// <summary>
        /// Member names match FunctionDictionary's strings exactly, and GetFunction maps URI text
        /// back to these members by searching that dictionary's values.
        /// </summary>
        public enum Function
        {
            top,
            select,
            edit
        }


        /// <summary>
        /// フォトプラススキーマの機能「Function」
        /// </summary>
        private static readonly Dictionary<Function, string> FunctionDictionary = new Dictionary<Function, string>
        {
            {Function.top , "top"},
            {Function.select , "select"},
            {Function.edit , "edit"}
        };

        public enum SchemeSource
        {
            CreatePlus_ExternalBrowser,
            CreatePlus_InternalBrowser,
        }
        /// <summary>
        /// フォトプラススキーマの起動元
        /// </summary>
        private static readonly Dictionary<SchemeSource, string> SchemeSourceDictionary = new Dictionary<SchemeSource, string>
        {
            {SchemeSource.CreatePlus_ExternalBrowser , "createplus_external"},
            {SchemeSource.CreatePlus_InternalBrowser , "createplus_internal"},
        };


        private Uri _uri;

        /// <summary>
        /// 
        /// 指定したURI文字列からフォトプラススキームかどうかを判定する
        /// 
        /// 引数 URI文字列
        /// 
        /// 戻値 判定結果
        /// 
        /// </summary>
        public static bool IsPhotoPlusProtocol(string uriString)
        {
            // The prefix includes the colon, so the bare scheme name without it does not match; a
            // null argument throws because StartsWith is called on it.
            return uriString.StartsWith(PROTOCOL_STRING);
        }

        /// <summary>
        /// 
        /// URI文字列を生成する
        /// 
        /// 引数 URI文字列
        /// 
        /// 戻値  URI
        /// 
        /// </summary>
        public PhotoPlusUriScheme(string uriString)
        {
            // Throws when the string is not a parseable absolute URI, so a string that passes the
            // prefix check can still fail here.
            _uri = new Uri(uriString);
        }

        /// <summary>
        /// 
        /// Hostからフォトプラススキーマの対象プロジェクトIDを取得する
        /// 
        /// 戻値  対象プロジェクトID
        /// 
        /// </summary>
        public ProjectID GetProjectID()
        {
            if (_uri == null)
            {
                return ProjectID.Other;
            }

            //Host判定
            if (_uri.Segments.Count() > 1)
            {
                int hostId;
                // A non-numeric host gives Other; a host that parses as 1 gives Gallery and 2
                // gives CreatePlus through the switch.
                if (!int.TryParse(_uri.Host, out hostId))
                {
                    return ProjectID.Other;
                }
                switch (hostId)
                {
                    case (int)ProjectID.Gallery:
                        return ProjectID.Gallery;
                    case (int)ProjectID.CreatePlus:
                        return ProjectID.CreatePlus;
                    default:
                        return ProjectID.Other;
                }
            }
            else
            {
                return ProjectID.Other;
            }
        }

        /// <summary>
        /// 
        /// Pathからフォトプラススキーマの機能を取得する
        /// 
        /// 戻値  機能
        /// 
        /// </summary>
        public Function GetFunction()
        {
            if (_uri.Segments.Count() > 1)
            {

                // Segments[1] keeps its trailing slash (for example "edit/" in ".../edit/x"), so
                // Trim strips it before the lookup; deeper segments are ignored.
                var uriFunctionString = _uri.Segments[1].Trim('/');
                if (FunctionDictionary.Values.Contains(uriFunctionString))
                {
                    // Reverse lookup by value: the three strings are distinct, so First finds the
                    // one key whose string matched.
                    return FunctionDictionary.First(pair => pair.Value == uriFunctionString).Key;

                }
            }
            // Missing or unrecognised function text falls back to top.
            return Function.top;
        }

        /// <summary>
        /// 
        /// スキームの起動元を取得する
        /// 
        /// 戻値  起動元
        /// 
        /// </summary>
        public SchemeSource GetSchemeSource()
        {
            // The source is carried in the PID query value; a missing PID, or one matching neither
            // "createplus_external" nor "createplus_internal", yields the external-browser source.
            string pidStr = GetArticleId();
            if (pidStr == null)
            {
                return SchemeSource.CreatePlus_ExternalBrowser;
            }

            if (SchemeSourceDictionary.Values.Contains(pidStr))
            {
                return SchemeSourceDictionary.First(pair => pair.Value == pidStr).Key;
            }

            return SchemeSource.CreatePlus_ExternalBrowser;
        }
        public string AbsoluteUri
        {
            get
            {
                return _uri.AbsoluteUri;
            }
        }

        public string GetTopCategoryId()
        {
            return GetQueryValue("TCA");
        }

        public string GetSubCategoryId()
        {
            return GetQueryValue("SCA");
        }

        public string GetTemplateId()
        {
            return GetQueryValue("TID");
        }

        public string GetPaperSizeId()
        {
            return GetQueryValue("SID");
        }

        public string GetArticleId()
        {
            return GetQueryValue("PID");
        }

        private string GetQueryValue(string key)
        {
            // ParseQueryString accepts the query with its leading '?' and URL-decodes keys and
            // values.
            NameValueCollection col = HttpUtility.ParseQueryString(_uri.Query);

            // Keys are compared case-sensitively with ==, so "pid" does not match "PID", and
            // entries without a key enumerate as null and never match. A repeated key comes back
            // from the indexer as one comma-joined string, e.g. "TID=1&TID=2" gives "1,2".
            foreach (string collectionKey in col.Cast<string>())
            {
                if (collectionKey == key)
                {
                    return col[collectionKey];
                }
            }
            // Null means the key is absent; GetSchemeSource treats that as the external-browser
            // source.
            return null;
        }
    }
}
