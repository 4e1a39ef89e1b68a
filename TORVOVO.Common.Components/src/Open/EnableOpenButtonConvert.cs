/*
 * Decides whether the open action is enabled from an array of bound values. Index 0 names the
 * active tab, and the tab decides which index must hold a FileMetadata selection: 1 for Recent and
 * CloudRecent, 2 for Category, 4 for Labelmark, 5 for Classification. For Classification and
 * CloudRecent, optional bools at index 6 and 7 can still turn it off. Any other tab, or a
 * selection that is not FileMetadata, gives false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

namespace TORVOVO.Common.Components.Open
{
    public class EnableOpenButtonConvert : IMultiValueConverter
    {
        #region Public
        [SuppressMessage("Maintainability",
                         "CA1502:Avoid excessive complexity",
                         Justification = "Just too many switch-type statements to break down")]
        public object Convert(object[] values,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            // A null array yields null rather than false.
            if(values == null)
            {
                return null;
            }

            string tabType = values[0] as string;
            if (tabType == "Recent" && values[1] is FileMetadata)
            {
                return true;
            }

            if (tabType == "Category" && values[2] is FileMetadata)
            {
                return true;
            }

            if (tabType == "Labelmark" && values[4] is FileMetadata)
            {
                return true;
            }

            if (tabType == "Classification" && values[5] is FileMetadata)
            {
                // Index 6 disables only when it is exactly false, and index 7 disables when it is
                // true; missing or non-bool entries leave the result true. Example: values[6] true
                // and values[7] true gives false.
                if (values.Length > 6 && values[6] != null && values[6] is bool && !(bool)values[6])
                {
                    return false;
                }

                if (values.Length > 7 && values[7] != null && values[7] is bool)
                {
                    return !(bool)values[7];
                }

                return true;
            }

            if (tabType == "CloudRecent" && values[1] is FileMetadata)
            {
                // Make sure that we are connected to the print partner before opening the file
                if (values.Length > 6 && values[6] != null && values[6] is bool && !(bool)values[6])
                {
                    return false;
                }

                if (values.Length > 7 && values[7] != null && values[7] is bool)
                {
                    return !(bool)values[7];
                }

                return true;
            }

            return false;
        }

        public object[] ConvertBack(object value,
                                    Type[] targetTypes,
                                    object parameter,
                                    CultureInfo culture)
        {
            // Only one-way conversion is supported.
            throw new NotImplementedException();
        }
        #endregion

    }
}
