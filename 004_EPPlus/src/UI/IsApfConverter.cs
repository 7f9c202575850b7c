/*
 * Passes a nullable bool through when the converter parameter reads "on" in any letter case and
 * negates it otherwise, the same way in both directions; a value that is not a bool comes out
 * null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EPPlus.UI
{
    public class IsApfConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = parameter as string;

            return name.ToLower(CultureInfo.InvariantCulture) == "on" ? value as bool? : !(value as bool?);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = parameter as string;

            return name.ToLower(CultureInfo.InvariantCulture) == "on" ? value as bool? : !(value as bool?);
        }
    }
}
