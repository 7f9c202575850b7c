/*
 * Collects print usage counts per printer and per template in user settings, then reports them as
 * Google Analytics events over HTTP. Add merges sheet counts into comma-separated name=count
 * strings kept in settings. Send checks connectivity and takes stored entries up to a request
 * budget. It builds one query string per entry and sends the requests one after another on
 * background workers. Drop and clip counts come from the tool-side counter singleton and are reset
 * after a send runs. The budget and the start of the current send window are kept in settings, so
 * the limit holds across instances and restarts.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using EPPlus.Properties;
using System.Net;
using System.Net.NetworkInformation;
using System.Linq;
using System.Globalization;
using Microsoft.Win32;

namespace EPPlus.Util
{
    /// <summary>
    /// Each instance holds the client ID and device fields sent with every hit, while stored counts
    /// live in shared settings, so all instances read and write the same totals.
    /// </summary>
    public class GoogleAnalytics
    {
        // リクエストの送信先
        private static string Url = "http://www.google-analytics.com/collect?";

        // プロトコルのバージョン (必須)
        private static int Version = 1;

        // Google アナリティクスのプロパティの ID (例: UA-XXXX-Y) (必須)
        private static string TrackingID = "UA-XXXXXXXX-X";

        // 特定のウェブサイト ユーザーの ID (必須)
        private string UserID { get; set; }

        // デバイスが存在する可能性の高い地理的な場所を表します。
        private string Country { get; set; }

        // ユーザーの言語 (デフォルトは en-us)
        private string Language { get; set; }

        // オペレーティング システムのバージョン (デフォルトはプラットフォーム)
        private string OsVersion { get; set; }

        // アプリケーションの名前
        private string ApplicationName { get; set; }

        // アプリケーションのバージョン 
        private string ApplicationVersion { get; set; }

        /// <summary>
        /// Event category sent as ec on every hit; the Action values become ea and also name the
        /// GA_Printer and GA_Template settings read in GetAnalyticsDictionary.
        /// </summary>
        private static string Category = "Print";

        private static string ActionPrinter = "Printer";
        private static string ActionTemplate = "Template";
        private static string ActionDrop = "Drop";
        private static string ActionClip = "Clip";

        /// <summary>
        /// Labels (el) for drop and clip hits, one per counter read from the tool singleton.
        /// </summary>
        private static string LabelDrop_Photo = "Photo";
        private static string LabelDrop_Document = "Document";
        private static string LabelClip_Block = "Block";
        private static string LabelClip_Window = "Window";
        private static string LabelClip_Full = "Full";

        /// <summary>
        /// Hits allowed per window; Send refills the stored budget to this once 300 seconds have
        /// passed since the window opened.
        /// </summary>
        private static int RequestMax = 50; // 外部アクセス数の最大数

        /// <summary>
        /// Stored counts use these separators, e.g. "P1=3,P2=10".
        /// </summary>
        private static string DataSeparator = ",";
        private static string ValueSeparator = "=";
        /// <summary>
        /// Send times are stored as seconds elapsed since this base and compared against
        /// DateTime.UtcNow.
        /// </summary>
        private static DateTime CommonDate = new DateTime(2001, 1, 1, 0, 0, 0, 0);    // 世界協定時刻（UTC）を算出する為の基準日

        // コンストラクタ
        public GoogleAnalytics(string country, string language, string osVersion, string applicationName, string applicationVersion)
        {
            // The client ID is loaded or created first so that hits from these user settings share
            // one cid.
            UserID = LoadGUID();
            Country = country;
            Language = language;
            OsVersion = osVersion;
            ApplicationName = applicationName;
            ApplicationVersion = applicationVersion;
        }

        //--------------------------------------------------
        // 特定のウェブサイト ユーザーの ID
        private string LoadGUID()
        {
            string sGUID = Settings.Default.GA_AnalyticsUserID;

            // An empty stored ID means none exists yet; a new GUID is generated and saved at once
            // so later instances reuse it.
            if(sGUID.Length == 0)
            {
                sGUID = Guid.NewGuid().ToString();
                Settings.Default.GA_AnalyticsUserID = sGUID;
                PropertiesSave();
            }

            return sGUID;
        }

        //--------------------------------------------------
        // ネットワーク接続確認
        private bool IsConnect()
        {
            // Skips the HTTP probe when no network interface is up.
            if (NetworkInterface.GetIsNetworkAvailable() == false)
            {
                return false;
            }

            HttpWebResponse response = null;
            try
            {
                // A HEAD request to the collection host; any exception, including an error status
                // thrown by GetResponse, reports no connection.
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create("http://www.google-analytics.com");
                httpWebRequest.Method = "HEAD";

                response = (HttpWebResponse)httpWebRequest.GetResponse();
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Closing the response frees the connection whether or not the probe succeeded.
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        //--------------------------------------------------
        // トラッキングに使用するパラメータの作成

        private string PrepareParamsString()
        {
            // Builds the fields shared by every hit: v, tid and cid first, geoid and ua only when
            // non-empty, then t=event. Values are appended unescaped; RequestSend escapes the
            // whole URL.
            string param;

            // 全ヒット共通の必須パラメータ
            param = "v=" + Version;                     // プロトコルのバージョン
            param += "&tid=" + TrackingID;              // Google アナリティクスのプロパティの ID
            param += "&cid=" + UserID;                  // 特定のウェブサイト ユーザーの ID

            // 全ヒット共通のオプションパラメータ
            if(Country != null && Country.Length > 0)
            {
                param += "&geoid=" + Country;               // デバイスが存在する可能性の高い地理的な場所を表します。
            }
            param += "&ul=" + Language;                 // ユーザーの言語 (デフォルトは en-us)
            param += "&an=" + ApplicationName;          // アプリケーションの名前
            param += "&av=" + ApplicationVersion;       // アプリケーションのバージョン 
            if(OsVersion != null && OsVersion.Length > 0)
            {
                param += "&ua=" + OsVersion;                // オペレーティング システムのバージョン (デフォルトはプラットフォーム)
            }

            // ヒットタイプ別に必須な送信項目
            // [イベント]
            param += "&t=event";

            return param;
        }

        //--------------------------------------------------
        // トラッキングに使用するパラメータの作成
        private string MakeSendParamsString(string action, string label, int value)
        {
            // For example, action Printer, label P1 and value 3 append
            // &ec=Print&ea=Printer&el=P1&ev=3 to the common fields.
            string strParams = PrepareParamsString()              // 基本情報
                             + "&ec=" +  Category                 // イベントのカテゴリ
                             + "&ea=" +  action                   // イベントのアクション
                             + "&el=" +  label                    // イベントのラベル
                             + "&ev=" +  value;                   // イベントの値
            return strParams;
        }

        //--------------------------------------------------
        // 追加
        public void Add(string templateName, string printerID, int numberOfSheets)
        {
            // Adds numberOfSheets to the totals for both the printer and the template and saves
            // each at once. Example: stored "P1=3" and Add("T", "P1", 2) leave "P1=5" for printers
            // and add "T=2" to templates.
            Dictionary<string, int> dic;
            int nNum;

            // プリンター
            dic = GetAnalyticsDictionary(ActionPrinter);
            nNum = 0;
            if(dic.ContainsKey(printerID) == true) {
                nNum = dic[printerID];
            }
            dic[printerID] = nNum + numberOfSheets;
            SaveAnalyticsData(ActionPrinter, dic);

            // テンプレート
            dic = GetAnalyticsDictionary(ActionTemplate);
            nNum = 0;
            if(dic.ContainsKey(templateName) == true) {
                nNum = dic[templateName];
            }
            dic[templateName] = nNum + numberOfSheets;
            SaveAnalyticsData(ActionTemplate, dic);
        }

        //--------------------------------------------------
        // 取り出し
        //      key   : テンプレート名またはプリンター名
        //      value : 枚数
        private Dictionary<string, int> GetAnalyticsDictionary(string type)
        {
            // Unknown types and empty stored data yield an empty dictionary.
            Dictionary<string, int> dic = new Dictionary<string, int>();

            // 印刷
            if(type == ActionTemplate || type == ActionPrinter)
            {
                // Reads GA_Printer or GA_Template by name; each comma-separated item splits on '='
                // into a name and an invariant-culture count.
                string data = (string)Settings.Default["GA_" + type];

                if (data.Length > 0)
                {
                    string[] list = data.Split(DataSeparator[0]);

                    foreach (string val in list)
                    {
                        string[] pair = val.Split(ValueSeparator[0]);

                        dic.Add(pair[0], int.Parse(pair[1], CultureInfo.InvariantCulture));
                    }
                }
            }
            // ドロップ
            else if (type == ActionDrop)
            {
                // Drop and clip counts are not stored here but read from the tool singleton, and
                // only positive counts become entries, so a zero counter produces no hit.
                GoogleAnalyticsForTool ga = GoogleAnalyticsForTool.GetInstance();
                if (ga != null)
                {
                    int nCount;

                    nCount = ga.GetCount(GoogleAnalyticsForTool.CountType.DropPhoto);
                    if (nCount > 0) dic.Add(LabelDrop_Photo, nCount);

                    nCount = ga.GetCount(GoogleAnalyticsForTool.CountType.DropDocument);
                    if (nCount > 0) dic.Add(LabelDrop_Document, nCount);
                }
            }
            // クリップ
            else if (type == ActionClip)
            {
                GoogleAnalyticsForTool ga = GoogleAnalyticsForTool.GetInstance();
                if (ga != null)
                {
                    int nCount;

                    nCount = ga.GetCount(GoogleAnalyticsForTool.CountType.ClipBlock);
                    if (nCount > 0) dic.Add(LabelClip_Block, nCount);

                    nCount = ga.GetCount(GoogleAnalyticsForTool.CountType.ClipWindow);
                    if (nCount > 0) dic.Add(LabelClip_Window, nCount);

                    nCount = ga.GetCount(GoogleAnalyticsForTool.CountType.ClipFull);
                    if (nCount > 0) dic.Add(LabelClip_Full, nCount);
                }
            }

            return dic;
        }

        //--------------------------------------------------
        // 保存
        private void SaveAnalyticsData(string type, Dictionary<string, int> dic)
        {
            // Writes the entries sorted by key as name=count items joined by commas; an empty
            // dictionary sets the setting to "".
            string data = "";

            SortedDictionary<string, int> sortedDict = new SortedDictionary<string, int>(dic);

            if(sortedDict.Count > 0)
            {
                foreach (string name in sortedDict.Keys.ToList())
                {
                    if (data.Length > 0)
                    {
                        data += DataSeparator;
                    }
                    data += name + ValueSeparator + sortedDict[name];
                }
            }

            // Only printer and template data are persisted; for drop and clip the call only saves
            // settings, because those counts live in the tool singleton.
            if (type == ActionPrinter)
            {
                Settings.Default.GA_Printer = data;
            }
            else if (type == ActionTemplate)
            {
                Settings.Default.GA_Template = data;
            }

            PropertiesSave();
        }

        //--------------------------------------------------
        // 送信
        public void Send()
        {
            // ネットワーク未接続
            if (IsConnect() == false)
            {
                return;
            }

            // These are the budget left in the current window and the window start in seconds
            // since CommonDate; 0 means no window is open.
            int LimitRequestMax = Settings.Default.GA_RequestMax;
            double SendDate = Settings.Default.GA_SendDate;

            // Once 300 seconds have passed since the window opened, the budget is refilled to
            // RequestMax and SendDate is cleared, so this send opens a new window.
            if (SendDate != 0)
            {
                // 最大数回復
                if ((DateTime.UtcNow - CommonDate.AddSeconds(SendDate)).TotalSeconds >= 300)
                {
                    SendDate = 0;
                    LimitRequestMax = RequestMax;
                }
            }

            // 最大数は無い
            if (LimitRequestMax == 0)
            {
                // When the budget is used up within an open window, nothing is sent and stored
                // counts stay as they are.
                return;
            }

            ArrayList list = new ArrayList();

            // The same list goes through each category, and max caps its total length, so earlier
            // categories claim the budget first. Example: with a budget of 50, 30 printers and 30
            // templates, all printers and 20 templates are queued, and 10 templates stay stored.
            list = RequestSendDataList(ActionPrinter, list, LimitRequestMax);
            list = RequestSendDataList(ActionTemplate, list, LimitRequestMax);

            // Drop and clip hits are queued only when the application version read from the
            // registry matches this instance's ApplicationVersion.
            if (GoogleAnalyticsForTool.GetInstance().GetAppVersionFromReg() == ApplicationVersion)
            {
                list = RequestSendDataList(ActionDrop, list, LimitRequestMax);
                list = RequestSendDataList(ActionClip, list, LimitRequestMax);
            }

            // The budget drops by the number of hits queued, counted before they are sent.
            LimitRequestMax -= list.Count;

            // 送信最大数を保存
            Settings.Default.GA_RequestMax = LimitRequestMax;

            RequestSend(list);

            // 送信時間が未設定なら更新
            if (SendDate == 0)
            {
                // Stamps the window start only when no window was open, so the 300 seconds run
                // from the first send in the window.
                Settings.Default.GA_SendDate = (DateTime.UtcNow - CommonDate).TotalSeconds;
            }

            PropertiesSave();

            // 送信時に状態を0にする
            GoogleAnalyticsForTool.GetInstance().ResetAll();
        }

        //--------------------------------------------------
        // 送信リクエスト
        private void RequestSend(ArrayList list)
        {
            // Sends the first queued hit on a background worker, removes it, then recurses to
            // start a new worker for the rest. Hits go out one at a time in list order, and the
            // caller does not wait for them.
            using (BackgroundWorker bw = new BackgroundWorker())
            {
                bw.WorkerReportsProgress = false;
                bw.WorkerSupportsCancellation = false;
                bw.DoWork += (s, evt) =>
                {
                    if (list.Count == 0)
                    {
                        return;
                    }

                    string strParams = (string)list[0];
                    Random rand = new Random(Environment.TickCount);

                    // z adds a random number so each request URL differs; the full URL is escaped
                    // here because the values were appended raw.
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(Uri.EscapeUriString(Url + strParams + "&z=" +  rand.Next()));
                    httpWebRequest.Method = "GET";
                    HttpWebResponse res = (HttpWebResponse)httpWebRequest.GetResponse();
                    res.Dispose();
                    httpWebRequest.Abort();

                    list.RemoveAt(0);

                    RequestSend(list);
                };
                bw.RunWorkerAsync();
            }
        }

        //--------------------------------------------------
        // 送信データリスト作成
        private ArrayList RequestSendDataList(string Action, ArrayList list, int max)
        {
            // Moves entries into list until it holds max items or the data runs out, taking the
            // first key in the dictionary's enumeration order each time, then writes back what was
            // not taken.
            Dictionary<string, int> dic = GetAnalyticsDictionary(Action);

            while((list.Count < max) && (dic.Count > 0))
            {
                List<string> keys = new List<string>(dic.Keys);
                string strFirst = keys[0];
                int value = dic[strFirst];

                list.Add(MakeSendParamsString(Action, strFirst, value));

                dic.Remove(strFirst);
            }

            // Saving the remainder drops the queued entries from settings, so the same entry is
            // not queued again.
            SaveAnalyticsData(Action, dic);

            return list;
        }

        //--------------------------------------------------
        // 消去
        public void Clear()
        {
            // Clears stored printer and template totals; the drop and clip counters and the send
            // budget are left as they are.
            Settings.Default.GA_Printer = "";
            Settings.Default.GA_Template = "";

            PropertiesSave();
        }

        //--------------------------------------------------
        // アプリケーションのユーザー設定を保存
        private void PropertiesSave()
        {
            Settings.Default.Save();
        }
        //--------------------------------------------------
        // ユーザー設定確認
        public static bool ExistsCXGARegistryKey()
        {
            // Opens the key read-only under HKEY_LOCAL_MACHINE; null means the key is absent.
            using (var hkcu = Registry.LocalMachine.OpenSubKey(@"Software\EPSON\CXGA"))
            {
                if (hkcu != null)
                {
                    return true;
                }

                return false;
            }
        }
        //--------------------------------------------------
        // ユーザー設定値取得
        public static int? GetCXGARegistryValue()
        {
            using (var hkcu = Registry.LocalMachine.OpenSubKey(@"Software\EPSON\CXGA"))
            {
                if (hkcu != null)
                {
                    // Returns Accepted only when it is stored as a 32-bit integer; a missing key,
                    // a missing value or another type yields null.
                    return hkcu.GetValue("Accepted") as int?;
                }

                return null;
            }
        }
    }
}
