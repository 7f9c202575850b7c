/*
 * Turns the page, category and time of an app exit into a dictionary of GA4 custom parameters
 * keyed exit_page, exit_category and exit_time. Each value is mapped to a fixed string. sendParams
 * is the public output, and each of the three private getters converts one property.
 */
using System;
using System.Collections.Generic;

namespace EPPlus.Util
{
    public class AnalyticsExitInfo
    {
        /// <summary>
        /// 終了時のページを表す列挙子
        /// </summary>
        public enum ExitPageForGA4
        {
            /// <summary>
            /// TOP
            /// </summary>
            Top,
            /// <summary>
            /// 写真選択
            /// </summary>
            FrameSelect,
            /// <summary>
            /// エディタ
            /// </summary>
            Edit
        }

        private static string CustomParamKey_ExitPage = "exit_page";
        private static string CustomParamKey_ExitCategory = "exit_category";
        private static string CustomParamKey_ExitTime = "exit_time";

        private static string ExitPage_Top = "Top";
        private static string ExitPage_FrameSelect = "FrameSelect";
        private static string ExitPage_Edit= "Edit";

        /// <summary>
        /// Category that is sent when ExitCategory is null or empty.
        /// </summary>
        private static string ExitCategory_Default = "None";

        private static string ExitTime_Over = "600_Over";
        private static int ExitTime_OverTime = 600;

        public ExitPageForGA4 ExitPage { get; set; }

        public string ExitCategory { get; set; }

        public int ExitTime { get; set; }

        /// <summary>
        /// Every getter returns a non-null string, so all three keys reach AddIfNotNull with a
        /// value.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> sendParams()
        {
            var param = new CustomDictionary<string, object>();
            param.AddIfNotNull(CustomParamKey_ExitPage, GetExitPageValue());
            param.AddIfNotNull(CustomParamKey_ExitCategory, GetExitCategoryValue());
            param.AddIfNotNull(CustomParamKey_ExitTime, GetExitTimeValue());

            return param;
        }

        private string GetExitPageValue()
        {
            if(ExitPage == ExitPageForGA4.Top)
            {
                return ExitPage_Top;
            }
            else if(ExitPage == ExitPageForGA4.FrameSelect)
            {
                return ExitPage_FrameSelect;
            }
            else if(ExitPage == ExitPageForGA4.Edit)
            {
                return ExitPage_Edit;
            }
            else
            {
                // Reached only for an ExitPage value cast outside the three declared members.
                return "";
            }
        }

        private string GetExitCategoryValue()
        {
            if(string.IsNullOrEmpty(this.ExitCategory))
            {
                return ExitCategory_Default;
            }
            else
            {
                return ExitCategory;
            }
        }

        private string GetExitTimeValue()
        {
            // Values above 600 become "600_Over". 600 itself still takes the rounding branch and
            // gives "600".
            if (ExitTime > ExitTime_OverTime)
            {
                return ExitTime_Over;
            }
            else
            {
                // Rounds up to the next multiple of 10: 125 becomes 12.5, then 13, then "130",
                // while 120 stays "120". A negative value such as -15 becomes -1.5, then -1, then
                // -10, which the next line clamps to "0".
                int exitTime = (int)Math.Ceiling(ExitTime / 10.0) * 10;
                if (exitTime < 0) exitTime = 0;
                return exitTime.ToString();
            }
        }

    }
}
