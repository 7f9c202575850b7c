/*
 * Turns end-of-session figures (an engagement level, a photo-select count and a staying time in
 * seconds) into string parameters. sendParams calls three private formatters: the enum becomes its
 * name, the count is capped above 300, and the time is rounded up to whole minutes and capped
 * above 3600.
 */
using System;
using System.Collections.Generic;

namespace EPPlus.Util
{
    public class AnalyticsAppEndInfo
    {
        public enum EngagementLevelForGA4
        {
            // 印刷未実施
            NotPrint = 0,
            // 保存実施
            SaveData = 1,
            // 印刷実施
            Printed = 2
        }

        private static string CustomParamKey_EngagementLevel = "engagement_level";

        private static string CustomParamKey_PhotoSelectCount = "photoselect_count";

        private static string CustomParamKey_StayingTime = "staying_time";

        // エンゲージメント情報

        /// <summary>
        /// まず押し回数 (1～300（300以上は"300_Over"）)
        /// </summary>
        public int PhotoSelectCount { get; set; }

        public EngagementLevelForGA4 EngagementLevel { get; set; }

        /// <summary>
        /// 滞在時間
        /// </summary>
        public int StayingTime { get; set; }

        private static string EngagementLevel_NotPrint = "NotPrint";
        private static string EngagementLevel_SaveData = "SaveData";
        private static string EngagementLevel_Printed = "Printed";

        private static string PhotoSelectCount_Over = "300_Over";
        private static int PhotoSelectCount_OverNum = 300;

        private static string StayingTime_Over = "3600_Over";
        private static int StayingTime_OverNum = 3600;


        public Dictionary<string, object> sendParams()
        {
            var p = new CustomDictionary<string, object>();

            p.AddIfNotNull(CustomParamKey_EngagementLevel, GetEngagementLevelValue());

            // まず押し回数
            p.AddIfNotNull(CustomParamKey_PhotoSelectCount, GetPhotoSelectCount());

            // 滞在時間
            p.AddIfNotNull(CustomParamKey_StayingTime, GetStayingTime());

            return p;
        }

        private string GetEngagementLevelValue()
        {
            if (EngagementLevel == EngagementLevelForGA4.NotPrint) { return EngagementLevel_NotPrint; }
            if (EngagementLevel == EngagementLevelForGA4.SaveData) { return EngagementLevel_SaveData; }
            if (EngagementLevel == EngagementLevelForGA4.Printed) { return EngagementLevel_Printed; }

            // Values outside the enum are reported as NotPrint.
            return EngagementLevel_NotPrint;
        }

        // まず押し回数
        private string GetPhotoSelectCount()
        {
            // Only values strictly above 300 become "300_Over". A count of 300, or anything lower
            // including zero or a negative count, is sent as the plain number.
            if (PhotoSelectCount > PhotoSelectCount_OverNum)
            {
                return PhotoSelectCount_Over;
            }

            return PhotoSelectCount.ToString();
        }

        private string GetStayingTime()
        {
            // A time of 3600 is still sent as a number; 3601 and above collapse to "3600_Over".
            if (StayingTime > StayingTime_OverNum)
            {
                return StayingTime_Over;
            }
            // 60で切り上げ
            var tmp = (int)Math.Ceiling(StayingTime / 60.0);
            // Rounds up to a multiple of 60: 61 seconds gives ceil(1.02)=2, so 120; 3599 gives
            // 3600; 0 stays 0.
            int value = tmp * 60;
            // A time of -60 or less produces a negative multiple (for example -90 gives
            // ceil(-1.5)=-1, so -60), and it is clamped to 0.
            if (value < 0)
            {
                value = 0;
            }
            return value.ToString();
        }
    }
}
