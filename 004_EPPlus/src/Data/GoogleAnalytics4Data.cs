/*
 * Holds one session's usage facts: print and save flags, exit page and category, launch and exit
 * times, photo-selection count, an Ec4-file flag, and nested edit-feature and screen-transition
 * records. The flags and counters start at false and zero, and GetStartToEndTime turns the two
 * timestamps into whole elapsed seconds.
 */
using EPPlus.Util;
using System;

namespace EPPlus.Data
{
    /// <summary>
    /// 画面遷移ID、エンゲージメントレベル用の情報
    /// </summary>
    public class GoogleAnalytics4Data
    {
        /// <summary>
        /// 印刷実施したか(EngagementLevel用)
        /// </summary>
        public bool IsPrinted { get; set; } = false;

        /// <summary>
        /// 保存したか(EngagementLevel用)
        /// </summary>
        public bool IsSaved { get; set; } = false;

        /// <summary>
        /// 終了画面ページID
        /// </summary>
        public AnalyticsExitInfo.ExitPageForGA4 ExitPageID { get; set; }

        /// <summary>
        /// 終了直前のカテゴリID
        /// </summary>
        public string ExitCategoryId { get; set; }

        /// <summary>
        /// 起動時刻
        /// </summary>
        public DateTime LaunchTime { get; set; }

        /// <summary>
        /// 終了時刻
        /// </summary>
        public DateTime ExitTime { get; set; }

        /// <summary>
        /// 写真選択回数
        /// </summary>
        public int PhotoSelectCount { get; set; } = 0;

        /// <summary>
        /// 起動から終了までの秒数
        /// </summary>
        /// <returns>起動から終了までの秒数</returns>
        public int GetStartToEndTime()
        {
            // If either time is still the DateTime default, the result is 0, so a session whose
            // exit was never recorded reports no duration instead of a span measured from year 1.
            if (LaunchTime == default(DateTime) || ExitTime == default(DateTime)) { return 0; }
            if (ExitTime < LaunchTime) { return 0; }

            var timeSpan = ExitTime - LaunchTime;

            // The cast truncates: launch 10:00:00 and exit 10:01:30.9 give a TotalSeconds of 90.9,
            // which is returned as 90.
            return (int)timeSpan.TotalSeconds;
        }

        /// <summary>
        /// 印刷ファイルがEcアプリのファイルか
        /// </summary>
        public bool IsEc4File { get; set; } = false;

        /// <summary>
        /// 編集機能使用状況等データ
        /// </summary>
        public GoogleAnalytics4EditData GoogleAnalytics4EditData
        {
            // The property starts out non-null. The GoogleAnalytics4EditData constructor stamps
            // EditStartTime with the time this object is created, so edit time counts from then
            // unless the property is replaced.
            get;
            set;
        } = new GoogleAnalytics4EditData();

        /// <summary>
        /// 画面遷移ID集計用データ
        /// </summary>
        public GoogleAnalytics4ScreenTransitionData GoogleAnalytics4ScreenTransitionData
        {
            get;
            set;
        } = new GoogleAnalytics4ScreenTransitionData();
    }
}
