using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// This converter either collapses the element or sets the element to be visible if all boolean values are true or all boolean values are false
    /// </summary>
    public class NotXORToVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// The default is Visibility.Visible, since that enum member is 0.
        /// </summary>
        private Visibility _onTrue;
        public Visibility OnTrue { get { return _onTrue; } set { _onTrue = value; } }

        private Visibility _onFalse = Visibility.Collapsed;
        public Visibility OnFalse { get { return _onFalse; } set { _onFalse = value; } }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This requires exactly two values. For example, true and true, or false and false,
            // give OnTrue, while true and false give OnFalse.
            if (values.Count() == 2)
            {
                // A non-bool value, such as DependencyProperty.UnsetValue while loading, makes the
                // result OnFalse.
                if (values.All(x => x is bool) && (bool)values[0] == (bool)values[1])
                {
                    return OnTrue;
                }
            }
            return OnFalse;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
