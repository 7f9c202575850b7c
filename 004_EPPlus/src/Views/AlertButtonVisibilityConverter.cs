/*
 * Turns a bool and an int from a multi-binding into a Visibility: the element shows only when the
 * flag is true and the count is zero or below.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EPPlus.Views
{
    /// <summary>
    /// 「フォトを選択」「新規作成」のボタン表示、アラートボタン / アラート表示を切り替える
    /// </summary>
    public class AlertButtonVisibilityConverter : IMultiValueConverter
    {
        public Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
        {
            // Any other number of values, or values of the wrong types, collapse the element
            // instead of throwing.
            if (values.Length != 2)
            {
                return Visibility.Collapsed;
            }

            if (!(values[0] is bool) || !(values[1] is int))
            {
                return Visibility.Collapsed;
            }

            bool enabled = (bool)values[0];
            int num = (int)values[1];

            if (enabled && num <= 0)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotSupportedException();
        }
    }
}
