using System;
using System.Windows;
using System.Windows.Data;

namespace EPPlus.UI
{
	/// <summary>
	/// Converts any object value to visibility. Consult http://stackoverflow.com/questions/3659187/wpf-binding-visibility-to-collection-of-any-type for detailed info.
	/// </summary>
	public class AnyToVisibilityConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null value is compared as the text "null", so a parameter of "null" or "!null" can
			// test for it.
			var valueString = (value == null) ? "null" : value.ToString();
			var param = parameter as string;
			// The negation is read from each option, so "!a|b" negates only the first
			// option's text; "b" is tested plainly.
			Func<string, string, Visibility> ParamEquals = (v, p) => { if (p.StartsWith("!", StringComparison.Ordinal)) return v != p.Substring(1) ? Visibility.Visible : Visibility.Collapsed; else return v != p ? Visibility.Collapsed : Visibility.Visible; };

			var returnWhenParamEqualsFails = Visibility.Collapsed; // We usually hide.
			if (param != null)
			{
				// The parameter holds the values to test, separated by '|', optionally followed by ':' and "hidden". A leading '!' negates the test. Returns Visible on a match, otherwise Collapsed, or Hidden when ":hidden" is given.
				var keyParameter = param;
				if (param.Contains(":"))
				{
					// Only the first segment after ':' is read; "a:hidden:x" still yields Hidden
					// on failure.
					var cutter = param.Split(':');

					keyParameter = cutter[0];

					// Visibility to use when not all cases.
					if (cutter[1] != null && cutter[1].ToLower().ToLower().Equals("hidden"))
					{
						returnWhenParamEqualsFails = Visibility.Hidden;
					}
				}

				// Multiple options.
				if (keyParameter.Contains("|"))
				{
					// Options are tried in order and the first match returns Visible; no match
					// falls through to the failure visibility.
					foreach (var paramEqualsValue in keyParameter.Split('|'))
					{
						if (ParamEquals(valueString, paramEqualsValue) == Visibility.Visible)
						{
							return Visibility.Visible;
						}
					}
				}
				else if (ParamEquals(valueString, keyParameter) == Visibility.Visible)
				{
					return Visibility.Visible;
				}
			}

			// With no parameter this always hides, even for a non-null value.
			return returnWhenParamEqualsFails;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
