/*
 * Two WPF converters for showing a location path: one swaps path separators for a display glyph,
 * and the other narrows a width for the path text.
 */
namespace TORVOVO.Common.Components
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    [ValueConversion(typeof(string), typeof(string))]
    public class DirectoryPathConverter : IValueConverter
    {
        /// <summary>
        /// Any value that is not a string, null included, becomes an empty string. Example:
        /// Labels\Shop becomes Labels»Shop.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var data = String.Empty;

            string filePath = value as string;
            if (filePath == null)
            {
                return data;
            }

            data = filePath.Replace("\\", "»");

            return data;
        }

        /// <summary>
        /// Both converters return null from ConvertBack, so bindings that use them work in one
        /// direction only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    [ValueConversion(typeof(double), typeof(double))]
    public class DirectoryPathWidthConverter : IValueConverter
    {
        /// <summary>
        /// Subtracts a fixed 75 from the incoming width; for example 300 gives 225. The value must
        /// be a boxed double or the cast throws, and a width under 75 gives a negative result.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (double)value - 75;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
