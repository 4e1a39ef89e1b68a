/*
 * Converts a printer status to true only for Ready; Busy and every other status give false.
 */
using TORVOVO.Presentation;
using System;
using System.Globalization;
using System.Windows.Data;

namespace TORVOVO.Common.Components
{
    [ValueConversion(typeof(bool), typeof(PrinterStatus))]
    public class PrinterStatusToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws on null or a value of another type.
            var printer = (PrinterStatus)value;
            // Starts false so any status not listed in the switch yields false; the Busy case only
            // restates that default.
            var isEnabled = false;

            switch (printer)
            {
                case PrinterStatus.Ready:
                    isEnabled = true;
                    break;
                case PrinterStatus.Busy:
                    isEnabled = false;
                    break;
            }

            return isEnabled;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
