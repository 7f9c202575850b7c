/*
 * Records app usage in one JSON file per day and one per month, and reports finished periods to
 * GA4. StartTracking starts a 15-minute DispatcherTimer; each tick, plus a final call from
 * EndTracking, writes the span since the previous record into that day's file as a session, split
 * at midnight. Each record then sends the days before today, folds them into their month's file
 * and deletes them. SendUnsentMonthlyUsage does the same for months other than the current one.
 * StartTracking, EndTracking and both send methods do nothing while IsUseSurveyValid is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.IO;
using System.Globalization;
using System.Threading.Tasks;

namespace EPPlus.Util
{
    /// <summary>
    /// プリントサイズダウンロードやアプリの起動回数など
    /// </summary>
    public class UsageTracker
    {
        private const string MonthFormat = "yyyy-MM";
        private const string DateFormat = "yyyy-MM-dd";
        private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        private const string TimeFormat = "HH:mm:ss";
        /// <summary>
        /// File-name prefixes: a day file is named daily_yyyy-MM-dd.json and a month file
        /// monthly_yyyy-MM.json.
        /// </summary>
        private const string DailyFileFormat = "daily_";
        private const string MonthlyFileFormat = "monthly_";
        private DateTime _trackingStartDate;
        /// <summary>
        /// Start of the span that has not yet been recorded. RecordSession moves it to the current
        /// time after each record or skipped span.
        /// </summary>
        private DateTime _sessionStartDate;
        /// <summary>
        /// Non-null only between StartTrackingTimer and EndTrackingTimer. IncrementDailyUsage uses
        /// it as its check that tracking is running.
        /// </summary>
        private DispatcherTimer _recordTimer;

        /// <summary>
        /// ジオフェンス利用期間はトラッキングしない
        /// </summary>
        public void StartTracking()
        {
            if (!AppConfig.GetInstance().IsUseSurveyValid)
            {
                return;
            }

            _trackingStartDate = DateTime.Now;
            _sessionStartDate = DateTime.Now;

            StartTrackingTimer();
        }

        /// <summary>
        /// アプリ終了時のセッション確保処理
        /// ジオフェンス利用期間はトラッキングしない
        /// </summary>
        public void EndTracking()
        {
            if (!AppConfig.GetInstance().IsUseSurveyValid)
            {
                return;
            }

            // トラッキングタイマーを終了
            EndTrackingTimer();

            // セッションを保存
            RecordSession();
        }

        /// <summary>
        /// 記録タイマーの開始
        /// </summary>
        private void StartTrackingTimer()
        {
            // A DispatcherTimer raises Tick on the dispatcher thread it was created on, so
            // RecordSession runs on that thread between other UI work.
            _recordTimer = new DispatcherTimer();
            // The interval must stay below the 16-minute limit in RecordSession; otherwise every
            // tick would be treated as a gap and nothing would be saved.
            _recordTimer.Interval = TimeSpan.FromMinutes(15);
            _recordTimer.Tick += (s, e) => RecordSession();
            _recordTimer.Start();
        }

        /// <summary>
        /// 記録タイマーの終了
        /// </summary>
        private void EndTrackingTimer()
        {
            if (_recordTimer != null)
            {
                _recordTimer.Stop();
                // Clearing the field is what makes IncrementDailyUsage stop counting after
                // EndTracking.
                _recordTimer = null;
            }
        }

        /// <summary>
        /// judge条件なしで、GA4へ送信、
        /// ※要件：判定条件（キャンペーンフラグなど）はチェック不要
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendUnsentDailyUsage()
        {
            if (!AppConfig.GetInstance().IsUseSurveyValid)
            {
                // ジオフェンス状態は送信しない
                return false;
            }

            // Only files dated strictly before today are sent, because today's file is still being
            // appended to.
            DateTime today = DateTime.Today;

            List<string> dailyJsonKeyList = GetAllDailyKeys();
            bool isSend = false;

            foreach (string dateKey in dailyJsonKeyList)
            {
                // GetAllDailyKeys already filtered on this format; the parse is repeated here to
                // get the date for the comparison.
                if (DateTime.TryParseExact(dateKey, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) && date < today)
                {
                    // 前日以前の利用データをGA4へ送信
                    DayUsageData usageData = JsonUtil.ParseJsonContents<DayUsageData>(GetDailyJsonPath(dateKey));
                    // A file that holds page views but no sessions is neither sent nor deleted, so
                    // it stays for later runs.
                    if (usageData != null && usageData.Sessions.Count > 0)
                    {
                        // isSend is overwritten for each day, so the result reflects only the last
                        // day sent. It is false when no day qualified.
                        isSend = await SendAsyncDayUsage(dateKey, usageData);

                        // The day's PV is added to that day's own month, not the current month,
                        // and the day counts as one running day.
                        UpdateMonthlyUsage(date, usageData.PV);

                        // The day file is removed whether the send returned true or false, which
                        // keeps a day from being added to its month twice.
                        DeleteDailyJson(dateKey);
                    }
                }
            }

            return isSend;
        }

        /// format：yyyy-MM-dd
        private List<string> GetAllDailyKeys()
        {
            string dirPath = PathUtil.GetPrintDailyLogDirPath();

            string searchPattern = $"{DailyFileFormat}*.json";

            try
            {
                // Names that do not parse as yyyy-MM-dd after the prefix is removed are dropped. A
                // missing directory throws DirectoryNotFoundException, which is an IOException, so
                // it yields an empty list like any other I/O error.
                return Directory.EnumerateFiles(dirPath, searchPattern) // 条件に合わせてファイルを取得（SearchOption.AllDirectoriesは不要）
                    .Select(Path.GetFileNameWithoutExtension) // 拡張子なしのファイル名を取得
                    .Where(name => name.StartsWith(DailyFileFormat))  // "daily_" で始まるファイルを対象とする
                    .Select(name => name.Substring(DailyFileFormat.Length))  // "daily_" を取り除く
                    .Where(date => DateTime.TryParseExact(date, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var _))
                    .ToList();
            }
            catch (IOException)
            {
                return new List<string>(); // エラー時は空リスト
            }
        }

        /// <summary>
        /// フォーマット yyyy-MM-dd
        /// </summary>
        /// <param name="dateKey"></param>
        private void DeleteDailyJson(string dateKey)
        {
            // Missing files are skipped, so a key that was already deleted does not throw.
            string path = GetDailyJsonPath(dateKey);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        /// <summary>
        /// 日ごとのサーベイ用情報を作成する
        /// </summary>
        /// <param name="dateKey">日付</param>
        /// <param name="usageData">日付の分のセッション等の情報</param>
        /// <returns></returns>
        public AnalyticsDailyUsageInfo CreateAnalyticsDailyUsageInfo(string dateKey, DayUsageData usageData) {
            // Local function to parse DateTime
            DateTime ParseDateTime(string date, string time) {
                // Requires dateKey in yyyy-MM-dd form and the time in HH:mm:ss form; any other
                // text throws a FormatException out of CreateAnalyticsDailyUsageInfo.
                return DateTime.ParseExact(date + " " + time, DateTimeFormat, CultureInfo.InvariantCulture);
            }

            // Local function to round down to 15-minute intervals
            DateTime RoundTo15Minutes(DateTime dt) {
                // Integer division truncates, and seconds are dropped: 09:07:30 gives 7 / 15 = 0,
                // so 09:00:00; 23:59:59 gives 59 / 15 = 3, so 23:45:00.
                int roundedMinutes = (dt.Minute / 15) * 15;
                return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, roundedMinutes, 0);
            }

            // usageDataが存在するかチェック（呼び出し元でチェック済みのため、二重処理）
            if (usageData == null || usageData.Sessions.Count == 0) {
                // Returning null lets the senders skip a day that has no sessions.
                return null;
            }

            AnalyticsDailyUsageInfo info = new AnalyticsDailyUsageInfo
            { UsageDate = dateKey, DailyPV = usageData.PV };

            // The day's start and end are taken from the first and last stored sessions, in the
            // order the sessions were appended.
            SessionData firstSession = usageData.Sessions.FirstOrDefault();
            SessionData lastSession = usageData.Sessions.LastOrDefault();

            // 開始時間と終了時間のセット（切り捨て）
            if (firstSession != null && lastSession != null)
            {
                DateTime startDateTime = ParseDateTime(dateKey, firstSession.Start);
                DateTime endDateTime = ParseDateTime(dateKey, lastSession.End);

                info.DailyStarttime = RoundTo15Minutes(startDateTime).ToString(TimeFormat,
                    CultureInfo.InvariantCulture);
                info.DailyEndtime = RoundTo15Minutes(endDateTime).ToString(TimeFormat, CultureInfo.InvariantCulture);
            }

            // 使用時間を計算（分単位に切り上げ→15の倍数に切り上げ）
            double totalSeconds = 0;
            foreach (var session in usageData.Sessions)
            {
                if (string.IsNullOrEmpty(session.Start) || string.IsNullOrEmpty(session.End))
                {
                    continue;
                }
                DateTime startDateTime = ParseDateTime(dateKey, session.Start);
                DateTime endDateTime = ParseDateTime(dateKey, session.End);

                // Spans whose end is not after their start add nothing to the total.
                if (startDateTime < endDateTime)
                {
                    totalSeconds += (endDateTime - startDateTime).TotalSeconds;
                }
            } 

            // Converts total seconds to minutes, then rounds up to whole 15-minute blocks. For
            // example, 1,000 s is 16.7 min, which is 1.11 blocks, rounded up to 2, giving "30".
            // Exactly 900 s gives "15", and no usable session gives "0".
            int roundedMinutes = (int)Math.Ceiling(totalSeconds / 60 / 15) * 15;
            info.DailyRuntime = roundedMinutes.ToString();

            return info;
        }

        /// <summary>
        /// 日ごとのサーベイ用情報をGA4に送信する
        /// </summary>
        /// <param name="dateKey">日付</param>
        /// <param name="usageData">日付の分のセッション等の情報</param>
        private void SendDayUsage(string dateKey, DayUsageData usageData)
        {
            // Synchronous counterpart of SendAsyncDayUsage that passes false as the second
            // argument; any exception is swallowed.
            try
            {
                AnalyticsDailyUsageInfo info = CreateAnalyticsDailyUsageInfo(dateKey, usageData);
                if (info != null)
                    GoogleAnalytics4Manager.GetInstance().SendDailyUsage(info, false);
            }
            catch
            {
                // 現実装ではエラー詳細をログ出力しない
            }
        }

        /// <summary>
        /// 日ごとのサーベイ用情報をGA4に非同期で送信する
        /// </summary>
        /// <param name="dateKey">日付</param>
        /// <param name="usageData">日付の分のセッション等の情報</param>
        private async Task<bool> SendAsyncDayUsage(string dateKey, DayUsageData usageData)
        {
            try
            {
                // Building and sending both run inside TaskUtil.Run; only an exception from
                // awaiting it makes the result false.
                await TaskUtil.Run(() =>
                {
                    AnalyticsDailyUsageInfo info = CreateAnalyticsDailyUsageInfo(dateKey, usageData);
                    if (info != null)
                        GoogleAnalytics4Manager.GetInstance().SendDailyUsage(info, true);
                });
            }
            catch
            {
                // 現実装ではエラー詳細をログ出力しない
                return false;
            }

            // Also true when CreateAnalyticsDailyUsageInfo returned null and nothing was sent.
            return true;
        }

        /// <summary>
        /// judge条件なしで、GA4へ送信、
        /// ※要件：判定条件（キャンペーンフラグなど）はチェック不要
        /// </summary>
        public async Task<bool> SendUnsentMonthlyUsage()
        {
            if (!AppConfig.GetInstance().IsUseSurveyValid)
            {
                // ジオフェンス状態は送信しない
                return false;
            }

            // 送信判定は年月でチェック
            DateTime currentDateTime = DateTime.Today;
            // Month files are compared by year and month only, so any other month, earlier or
            // later, qualifies.
            DateTime currentYearMonth = new DateTime(currentDateTime.Year, currentDateTime.Month, 1);
            List<string> monthlyJsonKeyList = GetAllMonthlyKeys();
            bool isSend = false;

            foreach (string monthKey in monthlyJsonKeyList)
            {
                if (DateTime.TryParseExact(monthKey, MonthFormat, CultureInfo.InvariantCulture, DateTimeStyles.None,
                        out DateTime date)
                    && new DateTime(date.Year, date.Month, 1) != currentYearMonth)
                {
                    // 別年月データをGA4へ送信
                    MonthUsageData usageData = JsonUtil.ParseJsonContents<MonthUsageData>(GetMonthlyJsonPath(monthKey));
                    // Unlike the daily pass there is no content check: any file that parses is
                    // sent and then deleted, whatever the send result.
                    if (usageData != null)
                    {
                        // As in the daily pass, isSend reflects only the last month sent.
                        isSend = await SendAsyncMonthlyUsage(monthKey, usageData);

                        DeleteMonthlyJson(monthKey);
                    }
                }
            }

            return isSend;
        }

        /// format：yyyy-MM
        private List<string> GetAllMonthlyKeys()
        {
            string dirPath = PathUtil.GetPrintMonthlyLogDirPath();

            string searchPattern = $"{MonthlyFileFormat}*.json";

            try
            {
                // Same filtering as GetAllDailyKeys, but with the monthly_ prefix and the yyyy-MM
                // format; I/O errors give an empty list.
                return Directory.EnumerateFiles(dirPath, searchPattern) // 条件に合わせてファイルを取得（SearchOption.AllDirectoriesは不要）
                    .Select(Path.GetFileNameWithoutExtension) // 拡張子なしのファイル名を取得
                    .Where(name => name.StartsWith(MonthlyFileFormat)) // "monthly_" で始まるファイルを対象とする
                    .Select(name => name.Substring(MonthlyFileFormat.Length)) // "monthly_" を取り除く
                    .Where(date => DateTime.TryParseExact(date, MonthFormat, CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out var _))
                    .ToList();
            }
            catch (IOException)
            {
                return new List<string>(); // エラー時は空リスト
            }
        }

        /// <summary>
        /// フォーマット yyyy-MM
        /// </summary>
        /// <param name="monthKey"></param>
        private void DeleteMonthlyJson(string monthKey)
        {
            string path = GetMonthlyJsonPath(monthKey);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// 月ごとのサーベイ用情報をGA4に送信する
        /// </summary>
        /// <param name="monthKey">月</param>
        /// <param name="usageData">月の分の利用情報</param>
        private void SendMonthlyUsage(string monthKey, MonthUsageData usageData)
        {
            try
            {
                // Synchronous counterpart of SendAsyncMonthlyUsage that passes false; exceptions
                // are swallowed.
                AnalyticsMonthlyUsageInfo info = CreateAnalyticsMonthlyUsageInfo(monthKey, usageData);
                if (info != null)
                    GoogleAnalytics4Manager.GetInstance().SendMonthlyUsage(info, false);
            }
            catch
            {
                // 現実装ではエラー詳細をログ出力しない
            }
        }

        /// <summary>
        /// 月ごとのサーベイ用情報をGA4に非同期で送信する
        /// </summary>
        /// <param name="monthKey">月</param>
        /// <param name="usageData">月の分の利用情報</param>
        private async Task<bool> SendAsyncMonthlyUsage(string monthKey, MonthUsageData usageData)
        {
            try
            {
                // Returns false only if awaiting the background send threw.
                await TaskUtil.Run(() =>
                {
                    AnalyticsMonthlyUsageInfo info = CreateAnalyticsMonthlyUsageInfo(monthKey, usageData);
                    if (info != null)
                        GoogleAnalytics4Manager.GetInstance().SendMonthlyUsage(info, true);
                });
            }
            catch
            {
                // 現実装ではエラー詳細をログ出力しない
                return false;
            }

            return true;
        }

        /// <summary>
        /// 月ごとのサーベイ用情報を作成する
        /// </summary>
        /// <param name="monthKey">月</param>
        /// <param name="usageData">月の分の利用情報</param>
        /// <returns></returns>
        private AnalyticsMonthlyUsageInfo CreateAnalyticsMonthlyUsageInfo(string monthKey, MonthUsageData usageData)
        {
            // usageData must be non-null; SendUnsentMonthlyUsage checks this before the call.
            return new AnalyticsMonthlyUsageInfo
            { MonthlyRunnningDays = usageData.RunningDays, MonthlyPV = usageData.PV, UsageMonth = monthKey };
        }

        /// <summary>
        /// 記録時間になったらセッション情報を記録する
        /// </summary>
        private void RecordSession()
        {
            try
            {
                // Ticks come every 15 minutes, so more than 16 minutes since _sessionStartDate
                // means ticks were missed. In that case the span is not saved and counting
                // restarts from now. Example: last record at 10:15 and next tick at 11:00 gives 45
                // minutes, so nothing is written.
                DateTime now = DateTime.Now;

                // セッション時間が長い場合は記録しない
                if ((now - _sessionStartDate).TotalMinutes > 16)
                {
                    _sessionStartDate = now;
                    return;
                }

                // The date keys decide which file is written. If the start and now fall on
                // different days, the span is split at midnight.
                string startDateKey = _sessionStartDate.ToString(DateFormat, CultureInfo.InvariantCulture);
                string nowDateKey = now.ToString(DateFormat, CultureInfo.InvariantCulture);

                // 同一日かチェック
                if (startDateKey == nowDateKey)
                {
                    SessionData singleData = new SessionData
                    {
                        Start = _sessionStartDate.ToString(TimeFormat, CultureInfo.InvariantCulture),
                        End = now.ToString(TimeFormat, CultureInfo.InvariantCulture)
                    };
                    SaveSessionData(startDateKey, singleData);
                }
                else
                {
                    // 複数日にまたがる場合

                    // 保存用の日付の先頭のオブジェクトを作成
                    DateTime firstEnd = new DateTime(_sessionStartDate.Year, _sessionStartDate.Month,
                        _sessionStartDate.Day, 23, 59, 59);

                    // Example: start 23:50:00 and now 00:05:00 gives the start day
                    // 23:50:00–23:59:59 and the new day 00:00:00–00:05:00, the second part being
                    // saved below. Because of the 16-minute limit above, only one midnight can lie
                    // between the two times.
                    SessionData start = new SessionData
                    {
                        Start = _sessionStartDate.ToString(TimeFormat, CultureInfo.InvariantCulture),
                        End = firstEnd.ToString(TimeFormat, CultureInfo.InvariantCulture)
                    };

                    // 1つ目の証跡を保存
                    SaveSessionData(startDateKey, start);


                    // 保存用の日付の終了用のオブジェクトを作成
                    DateTime secondStart = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);

                    SessionData end = new SessionData
                    {
                        Start = secondStart.ToString(TimeFormat, CultureInfo.InvariantCulture),
                        End = now.ToString(TimeFormat, CultureInfo.InvariantCulture)
                    };

                    // 2つ目の証跡を保存
                    SaveSessionData(nowDateKey, end);
                }

                // GA4への送信（前日以前の利用データを送信）
                SendUnsentDailyUsage();

                // The send call above is not awaited, so this line runs once the send first
                // yields. Setting the start last makes the next record begin where this one ended.
                _sessionStartDate = now;
            }
            catch
            {
                // 現実装ではエラー詳細をログ出力しない
            }
        }

        /// <summary>
        /// 日ごとのファイルからデータを読み込む
        /// </summary>
        private DayUsageData LoadDayData(string dateKey)
        {
            // When parsing yields null, an empty day with no sessions and PV 0 is used, so callers
            // can append without further checks.
            return JsonUtil.ParseJsonContents<DayUsageData>(GetDailyJsonPath(dateKey)) ?? new DayUsageData();
        }

        /// <summary>
        /// セッション情報を日ごとのファイルに保存する。
        /// </summary>
        /// <param name="dateKey">書き込む日付</param>
        /// <param name="session">書き込むデータ</param>
        private void SaveSessionData(string dateKey, SessionData session)
        {
            // Reads the whole day file, appends one session and rewrites it, so earlier sessions
            // and the PV count are kept.
            DayUsageData dayData = LoadDayData(dateKey);

            dayData.AddSession(session);

            SaveDayData(dateKey, dayData);
        }

        /// <summary>
        /// 日ごとデータをファイルに保存する
        /// </summary>
        private void SaveDayData(string dateKey, DayUsageData data)
        {
            string filePath = GetDailyJsonPath(dateKey);

            // ディレクトリが存在しない場合に備えて作成
            if (!Directory.Exists(PathUtil.GetPrintDailyLogDirPath()))
            {
                // If the directory cannot be created, the data is dropped without raising an
                // error.
                try
                {
                    Directory.CreateDirectory(PathUtil.GetPrintDailyLogDirPath());
                }
                catch
                {
                    return;
                }
            }

            JsonUtil.WriteData(data, filePath, Newtonsoft.Json.Formatting.Indented);
        }

        /// 指定した日付のデイリーファイルのパスを返却する
        /// <param name="dateKey">日付</param>
        /// <returns>ファイルパス</returns>
        private string GetDailyJsonPath(string dateKey)
        {
            return Path.Combine(PathUtil.GetPrintDailyLogDirPath(), $"{DailyFileFormat}{dateKey}.json");
        }
        /// <summary>
        /// 月ごとのファイルの日付フォーマット
        /// </summary>
        private string GetMonthKey(DateTime date)
        {
            return date.ToString(MonthFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 指定した月ごとのファイルのパスを返却する。
        /// </summary>
        /// <param name="monthKey">月</param>
        private string GetMonthlyJsonPath(string monthKey)
        {
            return Path.Combine(PathUtil.GetPrintMonthlyLogDirPath(), $"{MonthlyFileFormat}{monthKey}.json");
        }

        /// <summary>
        /// 月ごとのファイルからデータを読み込む
        /// </summary>
        /// <param name="targetDate">対象日時</param>
        private MonthUsageData LoadMonthData(DateTime targetDate)
        {
            // The month file is chosen from the date's year and month, so every day of a month
            // maps to the same file.
            string monthKey = GetMonthKey(targetDate);
            return JsonUtil.ParseJsonContents<MonthUsageData>(GetMonthlyJsonPath(monthKey)) ?? new MonthUsageData();
        }

        /// <summary>
        /// 月ごとのデータを保存する
        /// </summary>
        /// <param name="targetDate">対象日時</param>
        /// <param name="data">データ</param>
        private void SaveMonthData(DateTime targetDate, MonthUsageData data)
        {
            string monthKey = GetMonthKey(targetDate);
            string filePath = GetMonthlyJsonPath(monthKey);

            // ディレクトリが存在しない場合に備えて作成
            if (!Directory.Exists(PathUtil.GetPrintMonthlyLogDirPath()))
            {
                // As with day files, a directory that cannot be created means the write is
                // skipped.
                try
                {
                    Directory.CreateDirectory(PathUtil.GetPrintMonthlyLogDirPath());
                }
                catch
                {
                    return;
                }
            }

            JsonUtil.WriteData(data, filePath, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// 日ごとのPVをインクリメント
        /// </summary>
        /// <param name="pvIncrement">PVのインクリメント値</param>
        public void IncrementDailyUsage(int pvIncrement)
        {
            // 記録中（StartTracking の後）だけ数える。ジオフェンス状態とサイレント起動は記録しない
            if (_recordTimer == null)
            {
                // _recordTimer is null before StartTracking, after EndTracking, and when
                // StartTracking returned early because IsUseSurveyValid was false.
                return;
            }

            DateTime now = DateTime.Now;
            // The count goes to today's file, judged by the local clock at the time of the call.
            string dateKey = now.ToString(DateFormat, CultureInfo.InvariantCulture);

            UpdateDailyUsage(dateKey, pvIncrement);
        }

        /// <summary>
        /// 日ごとのPVを更新する。
        /// </summary>
        /// <param name="dateKey">日付</param>
        /// <param name="pvIncrement">PVのインクリメント値</param>
        public void UpdateDailyUsage(string dateKey, int pvIncrement)
        {
            DayUsageData data = LoadDayData(dateKey);
            // Adds to whatever the file already holds; a new day starts from 0.
            data.PV += pvIncrement;
            SaveDayData(dateKey, data);
        }

        /// <summary>
        /// 月ごとのPVと起動日数を更新する
        /// </summary>
        /// <param name="targetDate">対象日時</param>
        /// <param name="pvIncrement">PVのインクリメント値</param>
        public void UpdateMonthlyUsage(DateTime targetDate, int pvIncrement)
        {
            MonthUsageData data = LoadMonthData(targetDate);
            data.PV += pvIncrement;
            // Each call counts one running day, so it must run once per day file rolled up. For
            // example, three day files of one month give RunningDays 3 and the sum of their PV.
            data.RunningDays += 1;
            SaveMonthData(targetDate, data);
        }
    }

    /// <summary>
    /// Totals built up from rolled-up day files, with one running day and that day's PV added per
    /// file.
    /// </summary>
    public class MonthUsageData
    {
        /// <summary>
        /// 利用日数
        /// </summary>
        public int RunningDays { get; set; }

        /// <summary>
        /// PV
        /// </summary>
        public int PV { get; set; }
    }

    /// <summary>
    /// Contents of one day file: the recorded sessions in append order and the day's page-view
    /// count.
    /// </summary>
    public class DayUsageData
    {
        /// <summary>
        /// Starts as an empty list, so a new instance can take sessions at once.
        /// </summary>
        public List<SessionData> Sessions { get; set; } = new List<SessionData>();

        /// <summary>
        /// PV
        /// </summary>
        public int PV { get; set; }

        public void AddSession(SessionData session)
        {
            if (session != null)
            {
                Sessions.Add(session);
            }
        }
    }

    // セッションデータクラス
    public class SessionData
    {
        public string Start { get; set; } // "HH:mm:ss"
        public string End { get; set; } // "HH:mm:ss"
    }

}
