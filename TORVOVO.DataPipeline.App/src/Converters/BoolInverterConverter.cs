/*
 * Negates a bool in both directions, so a two-way binding can flip a flag. Null or any non-bool
 * value becomes false rather than passing through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TORVOVO.DataPipeline.App.Converters
{
    public class BoolInverterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var boolValue = value as bool?;
            if (boolValue.HasValue)
            {
                return !boolValue.Value;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var boolValue = value as bool?;
            if (boolValue.HasValue)
            {
                return !boolValue.Value;
            }
            return false;
        }
    }
}
