/*
 * Folds several bound boolean values into one three-state check value and, going back, pushes one
 * check value out to every source.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace TORVOVO.Common.Components.Converters
{
    public class CheckBoxConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Contains compares with object equality, so boxed booleans match and non-bool entries
            // are ignored. For example, {true,false} gives null (the indeterminate state),
            // {true,true} gives true, and {} or {false} gives false.
            var hasTrue = values.Contains(true);
            var hasFalse = values.Contains(false);

            if (hasTrue && hasFalse)
            {
                return null;
            }
            else if (hasTrue)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            var count = targetTypes.Length;
            object[] result = new object[count];

            // Value must be a boxed bool, because the cast is an unboxing conversion. Every target
            // gets that same value.
            if ((bool)value)
            {
                for (int i = 0; i < count; i++)
                {
                    result[i] = true;
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    result[i] = false;
                }
            }

            return result;
        }
    }
}
