/*
 * Maps true to TrueOpacity, and false, null or a non-bool to FalseOpacity. Converting back, a
 * value equal to TrueOpacity gives true and any other value gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TORVOVO.DataPipeline.App.Converters
{
    public class BoolToOpacityConverter : IValueConverter
    {
        public double TrueOpacity { get; set; }
        public double FalseOpacity { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool? realValue = value as bool?;
            return realValue.HasValue && realValue.Value ? TrueOpacity : FalseOpacity;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return object.Equals(value, TrueOpacity);
        }
    }
}
