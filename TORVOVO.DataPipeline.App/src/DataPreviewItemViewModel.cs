/*
 * Wraps one data row together with its position. The string indexer returns the text of the cell
 * at a column index, which is what the "[n]" property paths built by DataPreviewViewModel bind to.
 */
using PrintEngine.UDF.Databinding;
using Prism.Mvvm;

namespace TORVOVO.DataPipeline.App
{
    public class DataPreviewItemViewModel : BindableBase
    {
        private UdfDataRow _row;

        public DataPreviewItemViewModel(UdfDataRow row, int index)
        {
            _row = row;
            Index = index;
        }

        public int Index { get; private set; }

        public string this[int index]
        {
            get { return _row.GetData(index).Text; }
        }
    }
}
