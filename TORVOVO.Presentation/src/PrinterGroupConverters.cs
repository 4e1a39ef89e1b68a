/*
 * Converts a PrinterComboBoxGroup into the header text shown for a printer group, or into a flag
 * that is true only for the other-printers group. Both converters are one-way.
 */
#region Using declarations

using TORVOVO.Presentation.Properties;
using System;
using System.Globalization;
using System.Windows.Data;

#endregion Using declarations

namespace TORVOVO.Presentation;

public class PrinterGroupNameConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The cast throws for null or non-enum input, and MySystemPrinters falls to the default
        // case, giving an empty header.
        var groupId = (PrinterComboBoxGroup)value;
        switch (groupId)
        {
            case PrinterComboBoxGroup.MyPrinters:
                return Resources.PrinterComboBoxGroup_PrintersFound;
            case PrinterComboBoxGroup.OtherSyranexPrinters:
                return Resources.PrinterComboBoxGroup_OtherSyranexPrinters;
            case PrinterComboBoxGroup.NoPrinter:
                return Resources.PrinterComboBoxGroup_NoPrinter;
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// One-way binding only; it always returns null.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}

public class PrinterGroupIsPrinterComboBoxGroupOtherPrinters : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Returns true only for OtherSyranexPrinters and false for all other groups.
        var groupId = (PrinterComboBoxGroup)value;
        switch (groupId)
        {
            case PrinterComboBoxGroup.OtherSyranexPrinters:
                return true;
        }

        return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}
