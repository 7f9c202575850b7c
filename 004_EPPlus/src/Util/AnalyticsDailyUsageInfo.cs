/*
 * Packages one day's usage summary as string parameters. The start, end and run times and the
 * usage date pass through as strings already formatted by the caller, and the cumulative page-view
 * count is bucketed by GetDailyPVValue.
 */
using System;
using System.Collections.Generic;

namespace EPPlus.Util
{
    public class AnalyticsDailyUsageInfo
    {
        /// <summary>
        /// 開始時間
        /// </summary>
        public string DailyStarttime { get; set; }

        /// <summary>
        /// 終了時間
        /// </summary>
        public string DailyEndtime { get; set; }

        /// <summary>
        /// 稼働時間
        /// </summary>
        public string DailyRuntime { get; set; }

        /// <summary>
        /// 当日累積PV (10未満はそのまま、200までは10刻み、200超は"200_Over"と表記)
        /// </summary>
        public int DailyPV { get; set; }

        #region custom params

        /// <summary>
        /// 稼働を計算するときに使用した日付
        /// </summary>
        public string UsageDate { get; set; }

        #endregion

        private static string CustomParamKey_DailyStarttime = "daily_starttime";

        private static string CustomParamKey_DailyEndtime = "daily_endtime";

        private static string CustomParamKey_DailyRuntime = "daily_runtime";

        private static string CustomParamKey_DailyPV = "daily_pv";

        private static string CustomParamKey_Usage_date = "usage_date";

        private static string DailyPV_Over = "200_Over";
        private static int DailyPV_OverNum = 200;

        private static string TimeFormat = "HH:mm:ss";

        public Dictionary<string, object> sendParams()
        {
            var p = new CustomDictionary<string, object>();

            // 開始時間
            p.AddIfNotNull(CustomParamKey_DailyStarttime, DailyStarttime);

            // 終了時間
            p.AddIfNotNull(CustomParamKey_DailyEndtime, DailyEndtime);

            // 稼働時間
            p.AddIfNotNull(CustomParamKey_DailyRuntime, DailyRuntime);

            // 当日累積PV
            p.AddIfNotNull(CustomParamKey_DailyPV, GetDailyPVValue());

            // 稼働を計算するときに使用した日付
            p.AddIfNotNull(CustomParamKey_Usage_date, UsageDate);

            return p;
        }

        // 当日累積PV
        private string GetDailyPVValue()
        {
            // value stays 0 only if no branch below assigns it. Each branch either assigns it or
            // returns first.
            int value = 0;
            if (DailyPV < 10)
            {
                // そのまま設定
                value = DailyPV;
            }
            else if (DailyPV <= 200)
            {
                // 10で切り上げ
                var tmp = (int)Math.Ceiling(DailyPV / 10.0);
                // Counts from 10 to 200 round up to a multiple of ten. For example, 11 gives
                // ceil(1.1)=2, so 20; 10 stays 10; 191 and 200 both give 200.
                value = tmp * 10;
            }
            else if (DailyPV > DailyPV_OverNum)
            {
                // The first two branches cover every count up to 200, so this branch takes all the
                // rest.
                return DailyPV_Over;
            }

            // Only a negative count, passed through unchanged by the first branch, can be below
            // zero here. It is reported as 0.
            if (value < 0)
            {
                value = 0;
            }

            return value.ToString();
        }
    }
}
