/*
 * Packages one month's usage summary (the running-day count, the cumulative page views and the
 * month label) as string parameters. GetMonthlyPVValue coarsens the page views into steps that
 * widen as the count grows.
 */
using System;
using System.Collections.Generic;

namespace EPPlus.Util
{
    public class AnalyticsMonthlyUsageInfo
    {
        /// <summary>
        /// 稼働月の稼働日数
        /// </summary>
        public int MonthlyRunnningDays { get; set; }

        /// <summary>
        /// 当月累積PV (段階的に切り上げ、100000超は"100000_Over"表記)
        /// </summary>
        public int MonthlyPV { get; set; }

        #region custom params

        /// <summary>
        /// 集計対象の月
        /// </summary>
        public string UsageMonth { get; set; }

        #endregion

        private static string CustomParamKey_MonthlyRunningDays = "monthly_running_days";

        private static string CustomParamKey_MonthlyPV = "monthly_pv";

        private static string CustomParamKey_UsageMonth = "usage_month";

        private static string MonthlyPV_Over = "100000_Over";
        private static int MonthlyPV_OverNum = 100000;

        public Dictionary<string, object> sendParams()
        {
            var p = new CustomDictionary<string, object>();
            // 稼働月の稼働日数
            p.AddIfNotNull(CustomParamKey_MonthlyRunningDays, MonthlyRunnningDays.ToString());

            // 当月累積PV
            p.AddIfNotNull(CustomParamKey_MonthlyPV, GetMonthlyPVValue());

            // 集計対象の月
            p.AddIfNotNull(CustomParamKey_UsageMonth, UsageMonth);

            return p;
        }

        // 当月累積PV
        private string GetMonthlyPVValue()
        {
            int value = 0;
            // Every count below 10, including 0, reports 10. A negative count is then forced to 0
            // by the check further down.
            if (MonthlyPV < 10)
            {
                // 10に固定
                value = 10;
            }
            else if (MonthlyPV <= 100)
            {
                // 50で切り上げ
                var tmp = (int)Math.Ceiling(MonthlyPV / 50.0);
                // Counts from 10 to 100 round up to multiples of 50: 10 gives 50, 51 gives 100.
                value = tmp * 50;
            }
            else if (MonthlyPV <= 1000)
            {
                // 100で切り上げ
                var tmp = (int)Math.Ceiling(MonthlyPV / 100.0);
                // Counts from 101 to 1000 round up to hundreds: 101 gives 200.
                value = tmp * 100;
            }
            else if (MonthlyPV <= 100000)
            {
                // 1000で切り上げ
                var tmp = (int)Math.Ceiling(MonthlyPV / 1000.0);
                // Counts from 1001 to 100000 round up to thousands: 1001 gives 2000, and 100000
                // stays 100000.
                value = tmp * 1000;
            }
            else if (MonthlyPV > MonthlyPV_OverNum)
            {
                return MonthlyPV_Over;
            }

            // This tests the raw count, not the rounded value, so it only overrides the fixed 10
            // given to negative counts.
            if (MonthlyPV < 0)
            {
                value = 0;
            }

            return value.ToString();
        }
    }
}
