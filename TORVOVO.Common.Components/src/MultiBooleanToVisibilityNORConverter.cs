/*
 * Combines several bound values into one Visibility as a NOR: OnTrue only when no bool among them
 * is true, OnFalse otherwise.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Converter of multiple bools to visibility Or of the values
    /// </summary>
    public class MultiBooleanToVisibilityNORConverter : IMultiValueConverter
    {
        /// <summary>
        /// Defaults to Visible, the zero value of Visibility.
        /// </summary>
        private Visibility _onTrue;
        public Visibility OnTrue { get { return _onTrue; } set { _onTrue = value; } }

        private Visibility _onFalse = Visibility.Collapsed;
        public Visibility OnFalse { get { return _onFalse; } set { _onFalse = value; } }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-bool values, including null, are skipped, so an empty or all-non-bool array
            // counts as none true and gives OnTrue.
            bool isVisible = values.OfType<bool>().Any(x => x); 
            return (isVisible ? OnFalse : OnTrue);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
