using System.Drawing.Text;
using PrintEngine.UDF.Version1.Extensions;

namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// Contract for a data item that supplies a value, with its formatting, to labels.
    /// </summary>
    public interface IDataItem : IDataEntity
    {
        bool DuplicateSideData { get; set; }
        string Prefix { get; set; }
        string Suffix { get; set; }
        object CurrentData { get; set; }
        string CurrentDataFormatString { get; set; }

        /// <summary>
        /// For potential future use where a second data provider would accumulate data to be printed.  This is only valid on elements that provide a sequential counting element right now.
        /// </summary>
        IDataItem AccumulatorDataItem { get; set; }
        /// <summary>
        /// For potential future use where a second data provider would accumulate data to be printed.  This is only valid on elements that provide a sequential counting element right now.
        /// </summary>
        bool AccumulateOnDuplicates { get; set; }
        /// <summary>
        /// A prefix that only appears if the counter has accumulated data to print.
        /// </summary>
        string AccumulatorPrefix { get; set; }
        DataInfo110Block DataInfoFor110Block { get; set; }
        VisualElementType ElementType { get; set; }
        /// <summary>
        /// A null value is allowed here.
        /// </summary>
        int? NumberOflabels { get; set; }
        int StartLabelNumber { get; set; }
        int NumberOfTimesToRepeat { get; set; }
        object Tag { get; set; }

        /// <summary>
        /// Returns the value used when printing.
        /// </summary>
        object GetCurrentData();
    }
}
