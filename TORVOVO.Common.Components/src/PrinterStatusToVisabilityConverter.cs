/*
 * Maps a printer status to one of two configurable visibilities: OnTrue for Ready, OnFalse for
 * Busy or any other status.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using TORVOVO.Presentation;

namespace TORVOVO.Common.Components
{
    [ValueConversion(typeof(Visibility), typeof(PrinterStatus))]
    public class PrinterStatusToVisabilityConverter : IValueConverter
    {
        /// <summary>
        /// Both default to Visible, the enum's zero value, so unless XAML sets them the element is
        /// always shown.
        /// </summary>
        public Visibility OnTrue { get; set; }
        public Visibility OnFalse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws on null or non-status input.
            var printer = (PrinterStatus)value;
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

            return isEnabled ? OnTrue : OnFalse;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
