/*
 * WPF binding converter that turns an event record's numeric level into a status icon. The bound
 * value must be a boxed int, which is cast to StandardEventLevel. Informational, Warning and Error
 * each map to a packed image resource that is created on first use and then cached in this
 * converter instance. Only one-way binding is supported.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DaEventViewerRuntime.UI
{
    public class EventRecordLevelToFilledBitmapSourceConverter : IValueConverter
    {
        private ImageSource _errorIcon;
        private ImageSource _warningIcon;
        private ImageSource _infoIcon;

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a boxed int, including null, yields UnsetValue so the binding
            // falls back to its default.
            var level = value as int?;
            if (!level.HasValue)
                return DependencyProperty.UnsetValue;

            // For example, 3 casts to Warning and 2 to Error. Other levels such as Critical or
            // Verbose fall to the default case and return null, so no image is shown.
            var standardEventLevel = (StandardEventLevel) level.Value;
            switch (standardEventLevel)
            {
                case StandardEventLevel.Informational:
                    // Creates the icon on the first request; later calls return the same instance.
                    return _infoIcon ?? (_infoIcon = new BitmapImage(new Uri("pack://application:,,,/DaEventViewerRuntime;component/Images/da_status_success.png", UriKind.Absolute)));
                    
                case StandardEventLevel.Warning:
                    return _warningIcon ?? (_warningIcon = new BitmapImage(new Uri("pack://application:,,,/DaEventViewerRuntime;component/Images/da_status_warning.png", UriKind.Absolute)));

                case StandardEventLevel.Error:
                    return _errorIcon ?? (_errorIcon = new BitmapImage(new Uri("pack://application:,,,/DaEventViewerRuntime;component/Images/da_status_error.png", UriKind.Absolute)));
                    
                default:
                    return null;
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
