/*
 * Turns a bound value into a bool by comparing its string form with the converter parameter, and
 * turns a bool back into one of the parameter's ':'-separated options, e.g. "Yes:No" gives true
 * for "Yes" and "No" for false.
 */
using System;
using System.Windows.Data;

namespace EPPlus.UI
{
    /// <summary>
	/// Converts any value to bool.
	/// </summary>
	public class AnyToBoolConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
				return false;
			}

			// Is Checked?
			var valueString = value.ToString();

			if (valueString == null)
			{
				return false;
			}

			var converterParameter = parameter as string;
			// An empty string matches only when there is no string parameter; a null parameter
			// otherwise leaves keyParameter null, so the final test is false.
			if (string.IsNullOrEmpty(valueString) && converterParameter == null)
			{
				return true;
			}

			var negate = false;
			var keyParameter = converterParameter;
			if (converterParameter != null && converterParameter.Contains(":"))
			{
				keyParameter = converterParameter.Split(':')[0];
			}
			else if (converterParameter != null && !converterParameter.Contains(":") && keyParameter.Length >= 2 && keyParameter[0] == '!')
			{
				// Only "!x" without ':' negates: "!a" is true for "b", while a lone "!" is
				// compared literally.
				negate = true;
				keyParameter = keyParameter.Substring(1);
			}

			return (negate) ? valueString != keyParameter : valueString == keyParameter;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
				return Binding.DoNothing;
			}

			// Return the parameter string.
			var returnString = parameter as string;
			var optionTrue = returnString;
			string optionFalse = null;
			if (returnString != null && returnString.Contains(":"))
			{
				var optionOptions = returnString.Split(':');
				optionTrue = optionOptions[0];
				optionFalse = optionOptions[1];
			}

			// Without ':' the false case falls to the empty string.
			var back = ((bool)value) ? optionTrue : optionFalse;

			if (back == null)
			{
				back = string.Empty;
			}

			return back;
		}

		#endregion
	}
}
