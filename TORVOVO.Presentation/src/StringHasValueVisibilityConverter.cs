/*
 * Maps a binding value to a Visibility. A string with any non-whitespace character gives
 * StringHasValue; null, non-strings, empty strings and whitespace-only strings give
 * StringDoesNotHaveValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
		
namespace TORVOVO.Presentation
{
	public class StringHasValueVisibilityConverter : IValueConverter
	{
	    // Properties //
		public Visibility StringHasValue = Visibility.Visible;
		public Visibility StringDoesNotHaveValue = Visibility.Collapsed;

	    // Public Methods //
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(value is string stringValue)) { return StringDoesNotHaveValue; }

			if (String.IsNullOrWhiteSpace(stringValue)) { return StringDoesNotHaveValue; }

			return StringHasValue;
		}
		
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Returning Binding.DoNothing leaves the source untouched on two-way bindings.
			return Binding.DoNothing;
		}
	}
}
