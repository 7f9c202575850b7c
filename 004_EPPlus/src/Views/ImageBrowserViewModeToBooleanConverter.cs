using System;
using System.Windows.Data;

namespace EPPlus.Views
{
    /// <summary>
    /// Maps an image browser view mode to a boolean that tells whether it matches the parameter.
    /// </summary>
    [ValueConversion(typeof(Boolean), typeof(UI.TextViewAlignment))]
    class ImageBrowserViewModeToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // A null parameter falls back to Symbol, so a control without a parameter counts as on
            // in Symbol mode.
            UI.ImageBrowserViewModeEnum paramValue = (parameter != null) ? (UI.ImageBrowserViewModeEnum)parameter : UI.ImageBrowserViewModeEnum.Symbol;
            return (UI.ImageBrowserViewModeEnum)value == paramValue;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(bool)value)
            {
                // Unchecking leaves the mode unchanged; otherwise every radio control that
                // switches off would overwrite the mode chosen by the one switching on.
                return Binding.DoNothing;
            }
            // Like Convert, a null parameter falls back to Symbol.
            return (parameter != null) ? (UI.ImageBrowserViewModeEnum)parameter : UI.ImageBrowserViewModeEnum.Symbol;
        }
    }
}
