/*
 * WPF converter that shows an element when the bound boolean is false and collapses it when true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TORVOVO.Common.Components
{
    [ValueConversion(typeof(Visibility), typeof(bool))]
    public class InvBoolToVisabilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws on null or non-boolean input.
            var show = ((bool)value == false);
            return show ? Visibility.Visible : Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
