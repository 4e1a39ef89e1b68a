/*
 * Multi-value converter that decides whether the landscape print layout shows, from the selected
 * label part and the control's orientation setting.
 */
using TORVOVO.Presentation;
using PrintEngine.LabelPartsDB;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TORVOVO.Common.Components
{
    [ValueConversion(typeof(bool), typeof(PrinterStatus))]
    public class PrintControlLandscapeVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var labelPartSelected = values[0] as LabelPartInfo;
            // A non-orientation second value collapses the layout; a first value that is null or
            // of another type reads as no selected part.
            if (!(values[1] is PrintControl.PrintControlOrientation orientation))
                return Visibility.Collapsed;

            // Rigid parts always collapse; otherwise explicit Landscape or Portrait wins, and Auto
            // follows the part's output orientation, collapsing when no part is selected.
            if (labelPartSelected?.IsRigid == true)
                return Visibility.Collapsed;

            if (orientation == PrintControl.PrintControlOrientation.Landscape)
                return Visibility.Visible;

            if (orientation == PrintControl.PrintControlOrientation.Portrait)
                return Visibility.Collapsed;

            if (labelPartSelected == null)
                return Visibility.Collapsed;

            if (labelPartSelected.OutputOrientation == LabelOutputOrientation.Landscape)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
