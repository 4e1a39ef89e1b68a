/*
 * Trims surrounding whitespace from a string binding value and gives an empty string for null. Any
 * other non-string value makes the cast throw, and ConvertBack returns the value as it is.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TORVOVO.Presentation
{
	public class TrimStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return ((string)value ?? String.Empty).Trim();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value;
		}
	}
}
