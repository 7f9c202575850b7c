/*
 * One-way WPF binding converter that swaps hyphen characters so that sender text reads correctly
 * when set vertically.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EPPlus.UI
{
    /// <summary>
    /// 縦書きの文字に置き換える。ハイフンは中黒に、全角ハイフンマイナスは横棒にする
    /// </summary>
    class VerticalSenderTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a string, including null, converts to null rather than to its
            // ToString text.
            string text = value as string;
            if (text == null)
            {
                return null;
            }
            return text.Replace("-", "・").Replace("－", "―");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Writing back from the view is not supported, so only one-way bindings can use this
            // converter.
            throw new NotSupportedException();
        }
    }
}
