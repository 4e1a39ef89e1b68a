/*
 * A multi-value converter that turns a screen value and a second bound value into a boolean. It
 * returns true only when the first value is LoadSchemeScreen.Recent or Search and the second value
 * is a string. It returns null for a null array and false in every other case.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Data;

namespace TORVOVO.Common.Components.Schemes
{
    public class OpenVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null)
                return null;

            // The "as" cast to a nullable enum gives null when the array is empty or its first
            // element is not a LoadSchemeScreen. Example: [Recent, null] gives false, because null
            // is not a string.
            var curScreen = values.FirstOrDefault() as LoadSchemeScreen?;
            if (curScreen == null)
                return false;

            else if (curScreen == LoadSchemeScreen.Recent && values.ElementAtOrDefault(1) is string)
                return true;

            else if (curScreen == LoadSchemeScreen.Search && values.ElementAtOrDefault(1) is string)
                return true;

            else
                return false;
        }

        /// <summary>
        /// One-way only: any attempt to convert back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
