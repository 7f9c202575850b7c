/*
 * Converts between a frame margin held as a double and its display text. Convert snaps the number
 * to the STEP_VALUE grid that starts at LayoutSettingsControl.MIN_FRAME_MARGIN and formats it with
 * the invariant culture. ConvertBack parses invariant text back to a double.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EPPlus.UI
{
    [ValueConversion(typeof(double), typeof(string))]
    class DoubleToFrameMarginStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The step count is rounded with Math.Round, so midpoints go to the even count: 3.3 is
            // 4.6 steps, rounded to 5, shown as "3.5"; 3.25 is 4.5 steps, rounded to 4, shown as
            // "3".
            var result = ConvertStepValue((double)value);
            return result.ToString(CultureInfo.InvariantCulture);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double result;
            if (double.TryParse((string)value, NumberStyles.Number, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            // Text that fails to parse yields 0, and nothing is clamped or snapped on the way
            // back.
            return 0;
        }

        /// <summary>
		/// 引数として渡された数値をステップ値(0.5)に合わせて返す
		/// </summary>
		/// <param name="value">convert値</param>
		/// <returns>ステップ値</returns>
		public static double ConvertStepValue(double value)
        {
            //ステップのステップ数
            var step = Math.Round((value - LayoutSettingsControl.MIN_FRAME_MARGIN) / LayoutSettingsControl.STEP_VALUE);
            //ステップにあわせた値
            return LayoutSettingsControl.MIN_FRAME_MARGIN + LayoutSettingsControl.STEP_VALUE * step;
        }
    }
}
