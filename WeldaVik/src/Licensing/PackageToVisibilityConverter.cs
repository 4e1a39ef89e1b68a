/*
 * A binding converter that shows an element only when the bound value is a BundleInfo. Any other
 * value, including null, collapses the element, and converting back is not supported.
 */
namespace TORVOVO.Shell.Licensing
{
    using TORVOVO.Core.Bundle;
    using System;
    using System.Windows;
    using System.Windows.Data;

    public class PackageToVisibilityConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value is BundleInfo)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Throws, so the converter can be used only in one-way bindings.
            throw new NotSupportedException();
        }
    }
}
