/*
 * Multi-value converter that reports whether content still extends past the far edge of the
 * viewport, meaning there is more to scroll. The inputs are the offset, the viewport size and the
 * extent, in that order. Missing or NaN inputs give false. Otherwise the offset plus the size is
 * compared with the extent, both rounded to two decimals.
 */
using System;
using System.Windows.Data;

namespace TORVOVO.Shell;


    /// <summary>
    /// Values are (depends on scroll orientation (vertical VOfffset, VExtent, VSize horizontal HOffset, HExtent, HSize)):
    /// [0] - screenOffset
    /// [1] - screenViewportSize
    /// [2] - recentFilesExtent
    /// Returns true if screenOffset + screenViewportSize &lt; recentFilesExtent
    /// </summary>
    public class ScrollbarOnFarRightConverter : IMultiValueConverter
    {
        /// <inheritdoc />
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // With no values or a null value, the result is "nothing more to scroll".
            if (values == null)
            {
                return false;
            }

            if(values[0] == null || values[1] == null || values[2] == null)
            {
                return false;
            }

            // Comparing a boxed double with double.NaN through Equals is true for NaN, so this
            // catches values that are not yet measured.
            if (values[0].Equals(double.NaN) || values[1].Equals(double.NaN) || values[2].Equals(double.NaN))
            {
                return false;
            }

            // The values round-trip through text. Input that fails to parse becomes 0.
            double.TryParse(values[0].ToString(), out double offset);
            double.TryParse(values[1].ToString(), out double size);
            double.TryParse(values[2].ToString(), out double extent);

            // Rounding absorbs tiny layout differences. For example, offset 100.004, size 400 and
            // extent 500.001 give 500.00 < 500.00, which is false, so the view counts as already
            // at the far end.
            return Math.Round(offset + size, 2) < Math.Round(extent, 2);
        }

        /// <inheritdoc />
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
