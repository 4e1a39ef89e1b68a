/*
 * Combines several multi-binding values into one WPF Visibility with OR logic. It returns OnTrue
 * when at least one boolean value is true, and OnFalse otherwise.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Linq;
using System.Globalization;

namespace TORVOVO.Common.Components
{
    public class MultiBooleanToVisibilityORConverter : IMultiValueConverter
    {
        #region properties
        /// <summary>
        /// visibility returned if any boolean is true
        /// </summary>
        public System.Windows.Visibility OnTrue { get { return _onTrue; } set { _onTrue = value; } }
        /// <summary>
        /// Unset, this defaults to Visibility.Visible, the enum's zero value.
        /// </summary>
        private System.Windows.Visibility _onTrue;
        /// <summary>
        /// visibility returned when none are true
        /// </summary>
        public System.Windows.Visibility OnFalse { get { return _onFalse; } set { _onFalse = value; } }
        private System.Windows.Visibility _onFalse = System.Windows.Visibility.Collapsed;
        #endregion

        #region Methods
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not bool are ignored. Any returns false on an empty sequence, so
            // {null} or {} give OnFalse, while {false, true} gives OnTrue.
            return values.OfType<bool>().Any(x => x) ? OnTrue : OnFalse;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
