/*
 * Looks up one column's flag for a multi-binding. values[0] is a list of nullable flags kept
 * parallel to the column list in values[1], and values[2] is the header to look up. The flag at
 * the matching column's index is returned. A wrong-typed value, no matching header or an empty
 * flag list gives an empty string, and binding back throws.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using TORVOVO.DataPipeline.App.DataMapping;

namespace TORVOVO.DataPipeline.App.Converters
{
    internal class ColumnImageCollectionToBoolConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            
            var dataSourceCollection = values[0] as ObservableCollection<bool?>;
            if (dataSourceCollection != null)
            {
                var columnsListCollection = values[1] as ObservableCollection<DataColumnViewModel>;
                if (columnsListCollection != null)
                {
                    var boundColumn = values[2] as string;
                    if (boundColumn != null)
                    {
                        
                        // Headers are compared after trimming both sides, and the first match
                        // wins. For example, headers "Name" and "Qty " with a bound value of "
                        // Qty" match index 1, and flags [true, false] then yield false.
                        var matchingColumn = columnsListCollection.FirstOrDefault(c => c.ColumnHeader.Trim() == boundColumn.Trim());

                        if (matchingColumn == null || dataSourceCollection.Count.Equals(0))
                        {
                            return string.Empty;
                        }

                        var columnIndex = columnsListCollection.IndexOf(matchingColumn);

                        return dataSourceCollection.ElementAt(columnIndex);
                    }
                }
            }

            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
