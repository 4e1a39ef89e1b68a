namespace TORVOVO.Common.Components
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    using TORVOVO.Common.Components.Properties;
    using TORVOVO.Common.DataModel;

    /// <summary>
    /// The LabelOrderTypeToStringConverter class converts a LabelOrderType to string.
    /// </summary>
    public class LabelOrderTypeToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws on null or on any value that is not a LabelOrderType.
            LabelOrderType __labelOrder = (LabelOrderType)value;

            // Only OverDown gets its own text; every other value, including undefined numbers, is
            // shown as DownOver.
            if (__labelOrder == LabelOrderType.OverDown)
            {
                return Resources.LabelPatternLabelOrderControl_OverDown;
            }
            else
            {
                return Resources.LabelOrderTypeToStringConverter_DownOver;
            }
        }

        /// <summary>
        /// This method is not used.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// Return null.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
