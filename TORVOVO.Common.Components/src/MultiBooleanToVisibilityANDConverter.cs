/*
 * Combines several multi-binding values into one WPF Visibility with AND logic. It returns Visible
 * only when every boolean value is true; otherwise it returns DesiredVisibility.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace TORVOVO.Common.Components
{
    public class MultiBooleanToVisibilityANDConverter : IMultiValueConverter
    {
        /// <summary>
        /// Used to determine the which visibility to return when false
        /// Choices are Visibility.Hidden or Visibility.Collapsed
        /// </summary>
        public Visibility DesiredVisibility
        {
            get
            {
                return _desiredVisibility;
            }
            set 
            {
                _desiredVisibility = value; 
            }
        }
        /// <summary>
        /// Collapsed by default, so the element takes no layout space when hidden.
        /// </summary>
        private Visibility _desiredVisibility = Visibility.Collapsed;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // OfType drops values that are not bool, such as null, so they do not count. All
            // returns true on an empty sequence, so {true, null} and {} both give Visible.
            if (values.OfType<bool>().All(x => x))
                return Visibility.Visible;

            return DesiredVisibility;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotSupportedException();
        }
    }
}
