/*
 * Sends usage events to the GA4 Measurement Protocol through a persisted queue. Each public Send
 * method checks survey consent and builds an event of the form {name, params}. SendAnalytics wraps
 * the event with client_id and user properties, serializes it to JSON and appends it to a string
 * collection in application settings. SendUnsentData then drains that collection: it takes up to
 * 50 entries and clears the stored copy, then posts entries newest first. Anything that fails is
 * written back; if the whole batch succeeds, another drain starts. _isSending stops overlapping
 * drains, and withdrawing consent wipes the queue.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;

using Newtonsoft.Json;
using EPPlus.Properties;

namespace EPPlus.Util
{
    class GoogleAnalytics4Manager
    {

        /// <summary>
        /// Lazily created shared instance returned by GetInstance. The constructor is also public,
        /// so other instances can exist, and each one subscribes to UseSurveyChanged.
        /// </summary>
        private static GoogleAnalytics4Manager _instance = null;

        /// <summary>
        /// Built once in the constructor and attached to every payload as user_properties.
        /// </summary>
        private AnalyticsUserProperty _userProperty;
        /// <summary>
        /// True while a drain is running. A second SendUnsentData call during that time returns at
        /// once, and the entries stored since stay in settings for the running drain's follow-up
        /// pass or a later drain.
        /// </summary>
        private bool _isSending;

        public static GoogleAnalytics4Manager GetInstance()
        {
            if (GoogleAnalytics4Manager._instance == null)
                GoogleAnalytics4Manager._instance = new GoogleAnalytics4Manager();
            return GoogleAnalytics4Manager._instance;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GoogleAnalytics4Manager()
        {
            this._userProperty = new AnalyticsUserProperty();
            // This subscription makes withdrawing consent wipe the stored queue through
            // AppConfig_UseServeyChanged.
            AppConfig.GetInstance().UseSurveyChanged += this.AppConfig_UseServeyChanged;
        }


#region "送信データ生成＆完了後の処理"

        /// <summary>
        /// 起動情報を送信
        /// </summary>
        /// <param name="launchType"></param>
        public void SendAppStart(LaunchType launchType)
        {
            // Without consent, nothing is built or stored.
            if (AppConfig.GetInstance().IsUseSurveyValid == false)
                return;
            // パラメーター作成
            var eventParams = new Dictionary<string, object>()
            {
                { CustomParamKey_LaunchType     , GetLaunchTypeString(launchType) },    // 起動タイプ
            };
            // パラメーターから送信イベントデータを作成する
            var eventData = this.CreateEventData(CustomEvent_AppStart, eventParams);
            // アナリティクス送信
            this.SendAnalytics(eventData, true);
        }
        /// <summary>
        /// 印刷情報を送信
        /// </summary>
        /// <param name="analyticsPrintInfo"></param>
        public void SendPrint(AnalyticsPrintInfo analyticsPrintInfo, bool isAsync = true)
        {
            if (AppConfig.GetInstance().IsUseSurveyValid == false)
                return;
            // パラメーター作成
            var eventParams = analyticsPrintInfo.sendParams();
            // パラメーターから送信イベントデータを作成する
            var eventData = this.CreateEventData(CustomEvent_Print, eventParams);
            // アナリティクス送信
            this.SendAnalytics(eventData, isAsync);
        }

        /// <summary>
        /// 日ごとの利用情報を送信
        /// </summary>
        public void SendDailyUsage(AnalyticsDailyUsageInfo analyticsDailyUsageInfo, bool isAsync = true)
        {
            if (AppConfig.GetInstance().IsUseSurveyValid == false)
                return;
            // params come from the usage object's own sendParams. If that returns null,
            // CreateEventData returns null and the payload is stored without an events entry.
            var eventData = this.CreateEventData(CustomEvent_DailyUsage, analyticsDailyUsageInfo.sendParams());
            this.SendAnalytics(eventData, isAsync);
        }

        /// <summary>
        /// 月ごとの利用情報を送信
        /// </summary>
        public void SendMonthlyUsage(AnalyticsMonthlyUsageInfo analyticsMonthlyUsageInfo, bool isAsync = true)
        {
            if (AppConfig.GetInstance().IsUseSurveyValid == false)
                return;
            var eventData = this.CreateEventData(CustomEvent_MonthlyUsage, analyticsMonthlyUsageInfo.sendParams());
            this.SendAnalytics(eventData, isAsync);
        }

        /// <summary>
        /// 送信未了データを送信
        /// </summary>
        public void SendUnsentData(Action didEnd, bool isAsync = true)
        {
            // Every exit path, including the ones further down, ends by invoking didEnd, so a
            // caller waiting on completion is released.
            if (AppConfig.GetInstance().IsUseSurveyValid == false)
            {
                didEnd?.Invoke();
                return;
            }
            if (this._isSending == true)
            {
                didEnd?.Invoke();
                return;
            }
            // 送信用データを取得
            var sendDataList = this.GetSendData();
            if (sendDataList.Count == 0)
            {
                didEnd?.Invoke();
                return;
            }
            // アナリティクス送信開始
            this._isSending = true;
            // 送信処理
            if (isAsync == false)
            {
                // Synchronous mode runs on the caller's thread and may work through several
                // batches before returning.
                this.SendUnsentDataProcessing(sendDataList);
                this._isSending = false;
                this.SendUnsentDataRetrySend(sendDataList, didEnd, isAsync);
            }
            else
            {
                // DoWork runs on a background thread, so in async mode didEnd is invoked on that
                // thread, not on the caller's.
                using (var bgworker = new BackgroundWorker())
                {
                    bgworker.WorkerReportsProgress      = false;    // 進捗通知しない
                    bgworker.WorkerSupportsCancellation = false;    // キャンセルしない
                    bgworker.DoWork += (s, evt) =>
                    {
                        this.SendUnsentDataProcessing(sendDataList);
                        this._isSending = false;
                        this.SendUnsentDataRetrySend(sendDataList, didEnd, isAsync);
                    };
                    bgworker.RunWorkerAsync();
                }
            }
        }
        private void SendUnsentDataProcessing(List<string> sendDataList)
        {
            var isSendSuccess = true;
            // Enumerable.Reverse buffers its source, so removing from sendDataList inside this
            // loop is allowed, and the newest entries go first. The first failure stops the loop
            // and leaves that entry and all older ones in the list.
            foreach (var sendData in sendDataList.Reverse<string>())
            {
                if (this.SendDataToAnalytics(sendData) == false)
                {
                    isSendSuccess = false;
                    break;
                }
                // 送信成功したものはリストから削除
                sendDataList.Remove(sendData);
            }
        }
        private void SendUnsentDataRetrySend(List<string> sendDataList, Action didEnd, bool isAsync)
        {
            // Example: a batch of 3 that all succeed leaves the list empty, so another drain
            // starts and picks up events stored meanwhile. The cycle ends when the store is empty
            // or a send fails.
            if (sendDataList.Count == 0)
            {
                // 送信できてない送信内容が無い場合は、最後の送信から再度送信する
                this.SendUnsentData(didEnd, isAsync);
            }
            else
            {
                // 送信できていない送信内容が残っている場合は、再設定データとして保管して終了
                foreach (var data in sendDataList)
                {
                    // Failed entries are appended after anything queued while this batch ran, so
                    // the stored order can differ from the order in which events were created.
                    this.AddDataToAppConfig(data);
                }
                didEnd?.Invoke();
            }
        }

		/// <summary>
		/// 送信用データ取得
		/// </summary>
		/// <returns></returns>
		private List<string> GetSendData()
		{
			var sendData = new List<string>();

			// GA4_SendData is a persisted StringCollection of JSON payloads, appended in creation
			// order, so index 0 is the oldest.
			var collection = this.Settings().GA4_SendData;
			if (collection != null)
			{
				sendData = collection.Cast<string>().ToList();
				// Example: with 70 entries stored, the oldest 50 are taken for this batch, and
				// ClearData below removes all 70, so the newest 20 are not sent.
				if (sendData.Count > SendData_Max)
				{
					sendData		= sendData.Take(SendData_Max).ToList();
				}

				// The stored copy is removed here. Only entries that fail are written back, later,
				// by SendUnsentDataRetrySend.
				this.ClearData();
			}
			return sendData;
		}

        public void ClearData()
        {
            // Setting null rather than an empty collection is consistent with the null checks in
            // GetSendData and AddDataToAppConfig. Save persists the change immediately.
            this.Settings().GA4_SendData        = null;
            this.Settings().Save();
        }


        /// <summary>
        /// 送信処理
        /// </summary>
        /// <param name="events"></param>
        /// <param name="isAsync"></param>
        private void SendAnalytics(Dictionary<string, object> events, bool isAsync = true)
        {
            // 親階層データ生成
            var analyticsData = new CustomDictionary<string, object>();
            // client_id is a GUID created on first use and kept in settings, so all events from
            // this installation share it.
            analyticsData.AddIfNotNull(Paramkey_ClientId        , this.GetCliantID());
            analyticsData.AddIfNotNull(Paramkey_Events          , events);
            if (this._userProperty != null)
            {
                // The payload is JSON of the form {client_id, events, user_properties}. It is
                // stored before any network attempt and then sent by the drain, so even a direct
                // send passes through the persisted queue.
                analyticsData.AddIfNotNull(Paramkey_UserProperties  , this._userProperty.sendParams());
            }
            // データ生成
            var data    = JsonConvert.SerializeObject(analyticsData);
            // 送信内容保存
            this.AddDataToAppConfig(data);

            // 送信未送信処理実行
            this.SendUnsentData(null, isAsync);
        }

        /// <summary>
        /// アナリティクスへ送信
        /// </summary>
        /// <param name="sendData"></param>
        /// <returns></returns>
        bool SendDataToAnalytics(string sendData)
        {
            // Returns false on any failure so the caller keeps the record for a later try.
            // Exceptions from the request itself are caught and also count as a failure.
            if (NetworkUtil.NetworkIsConnect() == false)
            {
                return false;
            }
            // Always builds the production collect URL; passing true would select the debug
            // endpoint.
            var sendUri     = this.GetSendURI(false);
            if (sendUri == null)
            {
                return false;
            }
            var request     = this.GetSendRequest(sendUri, sendData);
            if (request == null)
            {
                return false;
            }
            try
            {
                // 送信処理
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    // The body is written as JSON text. ContentLength was set from its UTF-8 byte
                    // count, which matches StreamWriter's default UTF-8 encoding.
                    streamWriter.Write(sendData);
                    streamWriter.Close();
                }
                var response    = request.GetResponse() as HttpWebResponse;
                // Only 200 and 204 count as delivered; any other status keeps the entry for
                // another try. Error statuses such as 4xx or 5xx surface from GetResponse as
                // WebException and land in the catch.
                if (response.StatusCode != HttpStatusCode.NoContent && response.StatusCode != HttpStatusCode.OK)
                {
                    return false;
                }
                response.Close();
                request.Abort();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 送信先URI生成
        /// </summary>
        /// <returns></returns>
        private Uri GetSendURI(bool isVerifyServer = false)
        {
            // Builds the query api_secret=...&measurement_id=..., whose values are URL-encoded
            // when the collection's ToString is called.
            var query = HttpUtility.ParseQueryString(string.Empty);
            query.Add(ParamKey_Apisecret       , API_Secret);
            query.Add(ParamKey_Measurementid   , Measurement_ID);

            // アドレス
            var urlStr  = Analytics_URL;
            if (isVerifyServer)
            {
                urlStr  = Analytics_URL_Debug;
            }
            var builder = new UriBuilder(urlStr)
            {
                Query = query.ToString()
            };
            return builder.Uri;
        }

        /// <summary>
        /// HTTPリクエスト生成
        /// </summary>
        /// <returns></returns>
        private HttpWebRequest GetSendRequest(Uri sendUri, string httpBody)
        {
            // Returns null if Create yields something other than an HttpWebRequest, and the caller
            // treats that as a failed send.
            var request                 = HttpWebRequest.Create(this.GetSendURI()) as HttpWebRequest;
            if (request == null)
            {
                return null;
            }
            request.Method              = "POST";
            request.ContentType         = "application/json";
            request.ContentLength       = System.Text.Encoding.UTF8.GetByteCount(httpBody);
            return request;
        }

        /// <summary>
        /// 送信の確実性を高めるためにConfigに送信内容を保存しておく
        /// </summary>
        /// <param name="sendData"></param>
        private void AddDataToAppConfig(string sendData)
        {
            // Null payloads are ignored, so the stored collection holds only strings.
            if (sendData == null)
            {
                return;
            }
            // 文字列コレクション取得
            var collection      = this.Settings().GA4_SendData;
            // 無ければ生成
            if (collection == null)
            {
                collection      = new StringCollection();
            }
            // 送信データ追加
            collection.Add(sendData);
            // 更新
            this.Settings().GA4_SendData        = collection;
            // Saved after every append, so queued events survive an application exit before they
            // are sent.
            this.Settings().Save();
        }

        /// <summary>
        /// 設定値
        /// </summary>
        /// <returns></returns>
        private EPPlus.Properties.Settings Settings()
        {
            // All queue and client-ID state lives in the application's default settings object,
            // shared by every caller.
            return EPPlus.Properties.Settings.Default;
        }


        /// <summary>
        /// イベントパラメーターから送信イベントデータを作成する
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="eventParams"></param>
        /// <returns></returns>
        private Dictionary<string, object> CreateEventData(string eventName, Dictionary<string, object> eventParams)
        {
            // A null return makes SendAnalytics omit the events key, because AddIfNotNull skips
            // null values.
            if (eventName == null || eventName.Length == 0)
            {
                return null;
            }
            if (eventParams == null)
            {
                return null;
            }
            var eventData = new Dictionary<string, object>()
            {
                { Paramkey_Name     , eventName },
                { Paramkey_Params   , eventParams},
            };
            return eventData;
        }


        /// <summary>
        /// 起動タイプ文字列
        /// </summary>
        /// <param name="launchType"></param>
        /// <returns></returns>
        private string GetLaunchTypeString(LaunchType launchType)
        {
            // Unknown LaunchType values are reported as "Nomal", the same as LaunchType.Nomal.
            switch (launchType)
            {
                case LaunchType.Nomal:          return GoogleAnalytics4Manager.LaunchType_Nomal;
                case LaunchType.SaveFile:       return GoogleAnalytics4Manager.LaunchType_SaveFile;
                case LaunchType.Gallery:        return GoogleAnalytics4Manager.LaunchType_Gallery;
                case LaunchType.CreatePlus:     return GoogleAnalytics4Manager.LaunchType_CreatePlus;
                case LaunchType.Tool:           return GoogleAnalytics4Manager.LaunchType_Tool;
                case LaunchType.ExternalApp:    return GoogleAnalytics4Manager.LaunchType_ExternalApp;
                default:                        return GoogleAnalytics4Manager.LaunchType_Nomal;
            }
        }

        /// <summary>
        /// クライアントID取得
        /// </summary>
        /// <returns></returns>
        private string GetCliantID()
        {
            string clientID     = this.Settings().GA_AnalyticsUserID;
            // An empty stored value triggers creation of a new random GUID. The GUID is saved at
            // once and reused on later calls.
            if (clientID.Length == 0)
            {
                clientID        = System.Guid.NewGuid().ToString();
                this.Settings().GA_AnalyticsUserID = clientID;
                this.Settings().Save();
            }
            return clientID;
        }

        #endregion      // 送信データ生成＆完了後の処理

#region "通知からのメッセージ"

        // 「すべてを送信」が変更
        private void AppConfig_UseServeyChanged(object sender, EventArgs e)
        {
            // Runs when the consent setting changes. Turning consent off drops every stored unsent
            // payload; turning it on does nothing here.
            if (AppConfig.GetInstance().IsUseSurveyValid == false)
            {
                // 送信しない場合は、データを削除
                this.ClearData();
            }
        }
        #endregion   // 通知からのメッセージ

#region "Google Analytics 送信用パラメーターキー"

        // ==============================================================
        //  定数
        // ==============================================================

        private static string Analytics_URL                                 = "https://www.google-analytics.com/mp/collect";
        /// <summary>
        /// Debug endpoint, selected only by GetSendURI(true).
        /// </summary>
        private static string Analytics_URL_Debug                           = "https://www.google-analytics.com/debug/mp/collect";
        private static string API_Secret                                    = "YOUR_API_SECRET";
        private static string Measurement_ID                                = "G-XXXXXXXXXX";
        private static string ParamKey_Apisecret                            = "api_secret";
        private static string ParamKey_Measurementid                        = "measurement_id";
        
        // パラメーターキー
        private static string Paramkey_ClientId                             = "client_id";                  // クライアント識別子（ユーザーセッション単位での識別子）
        private static string Paramkey_UserProperties                       = "user_properties";            // ユーザー情報
        /// <summary>
        /// Field names of the JSON payload: top-level keys set by SendAnalytics and event keys set
        /// by CreateEventData.
        /// </summary>
        private static string Paramkey_Events                               = "events";                     // イベント
        private static string Paramkey_Name                                 = "name";                       // 名称
        private static string Paramkey_Params                               = "params";                     // パラメーター

        /// <summary>
        /// Event names passed to CreateEventData by the matching Send methods.
        /// </summary>
        private static string CustomEvent_AppStart                          = "app_start";                  // アプリ起動
        private static string CustomEvent_Print                             = "print";                      // 印刷
        private static string CustomEvent_DailyUsage                        = "daily_usage";                // 日ごとの利用状況
        private static string CustomEvent_MonthlyUsage                      = "monthly_usage";              // 月ごとの利用状況
        private static string CustomParamKey_LaunchType                     = "launch_type";                // 起動タイプ

        /// <summary>
        /// Strings reported for launch_type by GetLaunchTypeString, spelled exactly as they are
        /// sent.
        /// </summary>
        private static string LaunchType_Nomal                              = "Nomal";
        private static string LaunchType_SaveFile                           = "SaveFile";
        private static string LaunchType_Gallery                            = "Gallery";
        private static string LaunchType_CreatePlus                         = "CreatePlus";
        private static string LaunchType_Tool                               = "Tool";
        private static string LaunchType_ExternalApp                        = "ExternalApp";

        private static string ResponseKey_ValidationMessages                = "validationMessages";         // 通信不備の結果

        // 保存できる送信可能な数
        private static int SendData_Max                                     = 50;
#endregion
    }

}
