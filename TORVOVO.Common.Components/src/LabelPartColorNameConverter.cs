/*
 * One-way WPF converter that upper-cases the first character of a string, such as a tape color
 * name; ConvertBack always returns null.
 */
namespace TORVOVO.Common.Components
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Converts the name of the label part tape color to first letter upper
    /// </summary>
    public class LabelPartColorNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string input becomes null here and is returned unchanged as null.
            return GetFirstLetterUpperString(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        private static string GetFirstLetterUpperString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // Example: "red" becomes "Red", while "x" becomes "X" without calling Substring;
            // char.ToUpper uses the current culture, not the culture parameter.
            return char.ToUpper(value[0]) + (value.Length > 1 ? value.Substring(1) : string.Empty);
        }
    }
}
