/*
 * Maps true to TrueVisibility, and false, null or a non-bool to FalseVisibility. Converting back,
 * only a value equal to TrueVisibility gives true, so any other Visibility reads as false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TORVOVO.DataPipeline.App.Converters
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public Visibility TrueVisibility { get; set; }
        public Visibility FalseVisibility { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool? realValue = value as bool?;
            return realValue.HasValue && realValue.Value ? TrueVisibility : FalseVisibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return object.Equals(value, TrueVisibility);
        }
    }
}
