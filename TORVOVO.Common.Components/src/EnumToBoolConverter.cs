namespace TORVOVO.Common.Components
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    ///  Convert a enum type value to bool value.
    /// </summary>
    public class EnumToBoolConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts the value to true if it equals the parameter, otherwise to false.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throws if no ConverterParameter is set. The enum value must match the parameter's
            // type, so a string parameter never equals an enum value.
            if (parameter.Equals(value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Convert the value back to a enum type value. This method relies on the parameter being the enum type of the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unchecking a radio button yields DoNothing so the source keeps the value set by the
            // checked button; only true writes the parameter back.
            if ((bool)value == false)
            {
                return Binding.DoNothing;
            }

            return parameter;
        }

        #endregion
    }
}
