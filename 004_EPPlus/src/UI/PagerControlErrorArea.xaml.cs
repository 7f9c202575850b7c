/*
 * Turns a ruler-visible flag into the pager's margin, shifting it right and down by the ruler
 * thickness while rulers are shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EPPlus.UI
{
    /// <summary>
    /// ルーラー表示時のマージンコンバータ
    /// </summary>
    public class PagerContorlMarginConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The as cast gives null for a value that is not a bool. Both null and false fail the
            // == true test and produce a zero margin, while true gives Thickness(RULER_THICKNESS,
            // RULER_THICKNESS, 0, 0).
            bool? isRuler = value as bool?;
            int left = isRuler == true ? EditViewRuler.RULER_THICKNESS : 0;
            int top = isRuler == true ? EditViewRuler.RULER_THICKNESS : 0;
            return new System.Windows.Thickness(left, top, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
