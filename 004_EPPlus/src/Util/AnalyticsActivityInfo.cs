/*
 * Converts an activity type and an activity parameter, each an enum with a single member, into a
 * parameter dictionary keyed "activity_type" and "activity_param". sendParams calls the two
 * private mappers, which turn each enum value into its fixed string name.
 */
using System.Collections.Generic;

namespace EPPlus.Util
{
    public class AnalyticsActivityInfo
    {
        public enum ActivityTypeForGA4
        {
            ShowHelp = 0
        }
        private static string CustomParamKey_ActivityType = "activity_type";
        public ActivityTypeForGA4 ActivityType { get; set; }

        public enum ActivityParamForGA4
        {
            OnlineHelp = 0
        }
        private static string CustomParamKey_ActivityParam = "activity_param";
        public ActivityParamForGA4 ActivityParam { get; set; }

        private static string ActivityType_ShowHelp = "ShowHelp";

        private static string ActivityParam_OnlineHelp = "OnlineHelp";

        /// <summary>
        /// A new dictionary is built on every call, so a property change made later is not
        /// reflected in a dictionary already returned.
        /// </summary>
        public Dictionary<string, object> sendParams()
        {
            var p = new CustomDictionary<string, object>();

            // アクティビティ種別
            p.AddIfNotNull(CustomParamKey_ActivityType, GetActivityTypeValue());

            // アクティビティパラメータ
            p.AddIfNotNull(CustomParamKey_ActivityParam, GetActivityParamValue());

            return p;
        }

        private string GetActivityTypeValue()
        {
            // Only ShowHelp has a name. Any other value can arrive only through a cast, and it
            // falls through to the empty string.
            if (ActivityType == ActivityTypeForGA4.ShowHelp) { return ActivityType_ShowHelp; }

            return "";
        }

        private string GetActivityParamValue()
        {
            // Uses the same mapping rule as the activity type.
            if (ActivityParam == ActivityParamForGA4.OnlineHelp) { return ActivityParam_OnlineHelp; }
            return "";
        }
    }
}
