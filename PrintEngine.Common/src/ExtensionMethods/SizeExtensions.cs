using System;
using System.Drawing;

namespace PrintEngine.Common.ExtensionMethods
{
    /// <summary>
    /// Static extension methods for System.Drawing.SizeF
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static class SizeExtensions
    {
        #region Convert methods
        /// <summary>
        /// Converts a size defined in dots with the default DPI value to a size defined in inches.
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static SizeF DotsToInches(this SizeF size)
        {
            return DotsToInches(size, UnitConvert.DefaultDpi);
        }

        /// <summary>
        /// Converts a size defined in dots with the given DPI value to a size defined in inches.
        /// </summary>
        /// <param name="size"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static SizeF DotsToInches(this SizeF size, double dpi)
        {
            return DotsToInches(size, dpi, dpi);
        }

        /// <summary>
        /// Converts a size defined in dots with the given DPI value to a size defined in inches.
        /// </summary>
        /// <param name="size"></param>
        /// <param name="horizontalDpi"></param>
        /// <param name="verticalDpi"></param>
        /// <returns></returns>
        public static SizeF DotsToInches(this SizeF size, double horizontalDpi, double verticalDpi)
        {
            SizeF result = new SizeF();
            // Height uses the vertical DPI and width the horizontal DPI, so a size in dots from a
            // printer with different DPI per axis converts correctly.
            result.Height = size.Height.DotsToInches(verticalDpi);
            result.Width = size.Width.DotsToInches(horizontalDpi);
            return result;
        }
        
        /// <summary>
        /// Converts a size defined in inches to a size defined in dots with the default DPI value.
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static SizeF InchesToDots(this SizeF size)
        {
            return InchesToDots(size, UnitConvert.DefaultDpi);
        }

        /// <summary>
        /// Converts a size defined in inches to a size defined in dots with the given DPI value.
        /// </summary>
        /// <param name="size"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static SizeF InchesToDots(this SizeF size, double dpi)
        {
            return InchesToDots(size, dpi, dpi);
        }

        /// <summary>
        /// Converts a size defined in inches to a size defined in dots with the given DPI value.
        /// </summary>
        /// <param name="size"></param>
        /// <param name="horizontalDpi"></param>
        /// <param name="verticalDpi"></param>
        /// <returns></returns>
        public static SizeF InchesToDots(this SizeF size, double horizontalDpi, double verticalDpi)
        {
            SizeF result = new SizeF();
            // With 203 DPI on both axes, a 2x1 inch size becomes 406x203 dots; the values stay
            // float and are not rounded to whole dots.
            result.Height = size.Height.InchesToDots(verticalDpi);
            result.Width = size.Width.InchesToDots(horizontalDpi);
            return result;
        }
        #endregion
    }
}
