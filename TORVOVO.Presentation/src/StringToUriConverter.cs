/*
 * Turns the text of a binding value into a Uri, accepting relative forms such as "images/a.png" as
 * well as absolute ones. Null values, and text that Uri.TryCreate rejects, yield null. Converting
 * back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TORVOVO.Presentation
{
	[ValueConversion(typeof(string), typeof(Uri))]
	public class StringToUriConverter : IValueConverter
	{
	    // Public Methods //		
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Uri.TryCreate(value?.ToString(), UriKind.RelativeOrAbsolute, out Uri uri);

			return uri;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
