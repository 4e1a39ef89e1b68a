/*
 * Converts WPF Size values between printer dots and inches. The overload chain is the same as for
 * points: default dpi, one dpi used for both axes, and a per-axis form that applies the horizontal
 * dpi to Width and the vertical dpi to Height.
 */
using System.Windows;

namespace PrintEngine.Common.Framework.Extensions
{
    public static class SizeExtensions
    {
        public static Size DotsToInches(this Size size)
        {
            return size.DotsToInches(UnitConvert.DefaultDpi);
        }

        public static Size DotsToInches(this Size size, double dpi)
        {
            return size.DotsToInches(dpi, dpi);
        }

        public static Size DotsToInches(this Size size, double horizontalDpi, double verticalDpi)
        {
            Size ret = new Size();

            ret.Height = size.Height.DotsToInches(verticalDpi);
            ret.Width = size.Width.DotsToInches(horizontalDpi);

            return ret;
        }

        public static Size InchesToDots(this Size size)
        {
            return size.InchesToDots(UnitConvert.DefaultDpi);
        }

        public static Size InchesToDots(this Size size, double dpi)
        {
            return size.InchesToDots(dpi, dpi);
        }

        /// <summary>
        /// Example: 2 by 1 inches at 300 dpi gives 600 by 300 dots. Size setters throw on negative
        /// values, so a negative dpi makes this method throw.
        /// </summary>
        public static Size InchesToDots(this Size size, double horizontalDpi, double verticalDpi)
        {
            Size ret = new Size();

            ret.Height = size.Height.InchesToDots(verticalDpi);
            ret.Width = size.Width.InchesToDots(horizontalDpi);

            return ret;
        }
    }
}
