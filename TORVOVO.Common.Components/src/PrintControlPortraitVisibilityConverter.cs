/*
 * Computes the portrait layout's Visibility from the selected label part and the requested
 * orientation. Every branch returns the opposite of the matching branch in the landscape
 * converter, so exactly one layout shows. Checks run in order: missing orientation, rigid part,
 * explicit orientation, then the part's OutputOrientation.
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
    public class PrintControlPortraitVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Exact complement of the landscape converter: rigid parts, explicit Portrait, Auto with
        /// no part, and Auto with a non-landscape part all show portrait.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var labelPartSelected = values[0] as LabelPartInfo;
            // A value that isn't an orientation, such as an unset binding, falls back to portrait.
            if (!(values[1] is PrintControl.PrintControlOrientation orientation))
                return Visibility.Visible;

            if (labelPartSelected?.IsRigid == true)
                return Visibility.Visible;

            if (orientation == PrintControl.PrintControlOrientation.Landscape)
                return Visibility.Collapsed;

            if (orientation == PrintControl.PrintControlOrientation.Portrait)
                return Visibility.Visible;

            // Any orientation other than Landscape or Portrait reaches here.
            if (labelPartSelected == null)
                return Visibility.Visible;
            if (labelPartSelected.OutputOrientation == LabelOutputOrientation.Landscape)
                return Visibility.Collapsed;

            return Visibility.Visible;
        }
        /// <summary>
        /// No reverse conversion is provided.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
