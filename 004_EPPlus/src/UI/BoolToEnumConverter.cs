using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EPPlus.UI
{
    public class BoolToEnumConverter : IValueConverter
    {
        /// <summary>
        /// ラジオボタンのチェック結果をenum型にする
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null parameter or a value that is not a defined member gives UnsetValue, so the
            // binding falls back.
            var str = parameter as String;

            if (str == null)
            {
                return DependencyProperty.UnsetValue;
            }
            if (Enum.IsDefined(value.GetType(), value) == false)
            {
                return DependencyProperty.UnsetValue;
            }

            // The parameter must exactly name a member of the value's enum, or Enum.Parse throws.
            var parameterValue = Enum.Parse(value.GetType(), str);

            // Both sides are unboxed to int, so the enum's underlying type must be int.
            var result = ((int)parameterValue == (int)value);

            return result;
        }

        /// <summary>
        /// ラジオボタンに値とチェックを返す
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var str = parameter as String;
            if (!(value is bool && (bool)value))
            {
                return Binding.DoNothing;
            }
            if (str != null)
            {
                // Only a checked button returns the member named by the parameter.
                return Enum.Parse(targetType, str);
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
