using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using TORVOVO.DataPipeline.App.DataMapping;

namespace TORVOVO.DataPipeline.App.Converters
{
    /// <summary>
    /// Inputs in order: per-column flags, the column list, and the bound column header.
    /// </summary>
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
                    var tmp = values[2];
                    var BindedColumn = tmp as string;
                    if (BindedColumn != null)
                    {
                        
                        // Headers are compared after trimming, so surrounding whitespace does not
                        // prevent a match.
                        var tempColumn = columnsListCollection.FirstOrDefault(c => c.ColumnHeader.Trim() == BindedColumn.Trim());

                        // No match or no flags gives an empty string instead of a bool.
                        if (tempColumn == null || dataSourceCollection.Count.Equals(0))
                        {
                            return string.Empty;
                        }

                        // The flag list is assumed to be aligned by index with the column list.
                        var indexColumrName = columnsListCollection.IndexOf(tempColumn);

                        // A null flag is returned as null.
                        return dataSourceCollection.ElementAt(indexColumrName);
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
