using System;
using System.Globalization;
using System.Windows.Data;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Converter used to convert an inches value to a millimeters value. Use like this:
    /// &lt;Converters:InchesToMillimetersConverter x:Key="InchesToMillimetersConverter"/&gt;
    /// </summary>
    public class InchesToMillimetersConverter : IValueConverter
    {
        #region Properties

        /// <summary>
        /// The default is 0. For example, 1.5 inches is 38.1 millimetres, which rounds to 38; with
        /// 2 decimal places the result is 38.1.
        /// </summary>
        public int DecimalPlaces { get; set; }
        #endregion
        #region Implementation of IValueConverter

        /// <summary>
        /// Converts inches to millimeters when the unit of measure is millimeters.
        /// </summary>
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            double valueD;
            // Values that do not parse, and any unit other than "Millimeter", are passed through
            // unchanged.
            if (double.TryParse(value.ToString(), out valueD) &&
                ApplicationBase.EnvironmentForSingleton.UnitOfMeasure == "Millimeter")
            {
                return Math.Round(valueD * 25.4, DecimalPlaces); // 1 inch is 25.4 millimeters
            }
            return value;
        }

        /// <summary>
        /// Converts millimeters back to inches when the unit of measure is millimeters.
        /// </summary>
        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            double valueD;
            if (double.TryParse(value.ToString(), out valueD) &&
                ApplicationBase.EnvironmentForSingleton.UnitOfMeasure == "Millimeter")
            {
                // For example, 50 millimetres is 1.9685 inches, which gives 2 with 0 decimal
                // places.
                return Math.Round(valueD / 25.4, DecimalPlaces); // 1 millimeter is 0.0393701 inches
            }
            return value;
        }

        #endregion
    }
}
