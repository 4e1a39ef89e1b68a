/*
 * One-way WPF converter that turns a date string into the invariant culture's short date text.
 * Null passes through, text that does not parse gives null, and ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TORVOVO.BatchPrint.App
{
    public class StringToDateConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return value;
            }

            DateTime dt;
            // Parses the value's ToString with invariant culture, ignoring the culture argument,
            // so the input format does not depend on the user's locale.
            bool success = DateTime.TryParse(value.ToString(),
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out dt);
            
            if (success)
            {
                // The "d" pattern of the invariant culture is month/day/four-digit year, and any
                // time of day is dropped.
                return dt.ToString("d", DateTimeFormatInfo.InvariantInfo);
            }

            // Unparsable input yields null rather than the original string.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throws NotSupportedException, so the converter suits one-way bindings only.
            throw new NotSupportedException();
        }

        #endregion
    }
}
