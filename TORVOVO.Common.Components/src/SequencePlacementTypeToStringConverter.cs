namespace TORVOVO.Common.Components
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    using TORVOVO.Common.Components.Properties;
    using TORVOVO.Common.DataModel;

    /// <summary>
    /// The SequencePlacementTypeToStringConverter class converts a SequencePlacementType to string.
    /// </summary>
    public class SequencePlacementTypeToStringConverter : IValueConverter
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
            // The unboxing cast throws on null or on a value of another type.
            SequencePlacementType __sequence = (SequencePlacementType)value;

            switch (__sequence)
            {
                case SequencePlacementType.EveryLabel:
                    return Resources.LabelPatternSequencePlacementControl_EveryLabel;
                case SequencePlacementType.EveryOtherLabel:
                    return Resources.LabelPatternSequencePlacementControl_EveryOtherLabel;
                // Other is listed even though default returns the same text, so undefined enum
                // numbers fall back to the Other label as well.
                case SequencePlacementType.Other:
                    return Resources.LabelPatternSequencePlacementControl_Other;
                default:
                    return Resources.LabelPatternSequencePlacementControl_Other;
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
