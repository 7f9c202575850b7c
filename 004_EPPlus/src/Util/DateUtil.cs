/*
 * Reports whether at least passDay days separate targetDay from the current local time; exactly
 * passDay days counts as passed.
 */
using System;

namespace EPPlus.Util
{
    public static class DateUtil
    {
        /// <summary>
        /// N日前から起算して、targetDayでPassDayだけ経過しているか判定する
        /// </summary>
        public static bool IsDaysPassed(DateTime targetDay, int passDay)
        {
            var now = System.DateTime.Now;
            var daySpan = TimeSpan.FromDays(passDay);
            return ((now - targetDay) >= daySpan);
        }
    }
}
