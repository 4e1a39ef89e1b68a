using System;
using System.Windows;
using System.Windows.Data;

namespace TORVOVO.Shell
{
    /// <summary>
    /// Sets the height of the third grid row in order that the two links will always be
    /// displayed one under the other even on expanded view while the Auto height property will be 
    /// used for the rest of the cases
    /// </summary>
    public class RecentFilesHeightConverter : IMultiValueConverter
    {
        /// <inheritdoc />
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            const double authorHeight = 1; // as it is a separator line
            const double authorMarginBottom = 25;
            const double controlButtonsPanelHeight = 57;

            var defaultHeight = GridLength.Auto;

            // values[0] is the available height and values[1] is the recent files height. Each
            // must be a boxed double, otherwise the cast throws. A null array falls back to Auto.
            if (values == null)
            {
                return defaultHeight;
            }

            var doubleValues = new double[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                doubleValues[i] = (double)values[i];
            }

            var recentFilesHeight = doubleValues[1]; // Recent files height
            // For example, a recent files height of 200 gives 200 + 1 + 25 + 57 + 16 = 299. An
            // available height of 299 or less yields a star row, and anything larger yields Auto.
            var recentFilesMaxNeededHeight = recentFilesHeight
                                             + authorHeight
                                             + authorMarginBottom
                                             + controlButtonsPanelHeight
                                             + 16;  // 16 for gaps, to avoid fall into AutoScrollViewer mode

            return doubleValues[0] <= recentFilesMaxNeededHeight
                ? new GridLength(1, GridUnitType.Star)
                : defaultHeight;
        }

        /// <inheritdoc />
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
