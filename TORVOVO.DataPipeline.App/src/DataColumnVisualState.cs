using System.Collections.Generic;
using System.Windows.Controls;

namespace TORVOVO.DataPipeline.App
{
    /// <summary>
    /// Stores custom data column settings for the 
    /// <see cref="DataImportSchemeGrid"/>. This instance can also be serialized
    /// </summary>
    public class DataColumnVisualState
    {
        /// <summary>
        /// Width returned for any column with no stored entry, 100 pixels.
        /// </summary>
        private static readonly DataGridLength DefaultColumnWidth = new DataGridLength(100);
        private Dictionary<string, DataGridLength> _columnsWidth = new Dictionary<string, DataGridLength>();

        /// <summary>
        /// Retreives width of the specified column. Please note that the
        /// property name is used to specify a column. Only bounded columns are 
        /// currently supported.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public DataGridLength GetColumnWidth(string propertyName)
        {
            // Unknown names get the default width and are not added to the dictionary. A null name
            // throws ArgumentNullException.
            DataGridLength result;
            if (!_columnsWidth.TryGetValue(propertyName, out result))
            {
                result = DefaultColumnWidth;
            }

            return result;
        }

        /// <summary>
        /// Sets width of the specified column
        /// </summary>
        /// <remarks>
        /// We don't distinguish between different types of widths: Auto, Pixel or
        /// Star.
        /// </remarks>
        /// <param name="propertyName"></param>
        /// <param name="width"></param>
        public void SetColumnWidth(string propertyName, DataGridLength width)
        {
            // Adds or overwrites the entry. Any DataGridLength unit is stored exactly as given.
            _columnsWidth[propertyName] = width;
        }

        /// <summary>
        /// Resets the state
        /// </summary>
        public void Reset()
        {
            // After this call every column falls back to DefaultColumnWidth.
            _columnsWidth.Clear();
        }
    }
}
