using System.Collections.Generic;

namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// Contract for a data table, including how often it is processed and which row ranges it
    /// reads.
    /// </summary>
    public interface ITableProvider
    {
        /// <summary>
        /// Query definition for this table definition
        /// </summary>
        QueryDefinition DataQuery { get; set; }

        /// <summary>
        /// A collection of DataRowRange objects that indicate the start and finishing data row when processing this
        /// table and how those data rows need to print.
        /// </summary>
        List<DataRowRange> RowRanges { get; set; }

        /// <summary>
        /// Determines how often this table provider can be processed during a print job.  
        /// 0 = processed once at start of a print job.
        /// 1 = processed on each printed label.
        /// 2 = processed on every other printed label.
        /// </summary>
        int ProcessFrequency { get; set; }

        /// <summary>
        /// Determines whether a duplicated label will have duplicated side data.
        /// </summary>
        bool DuplicateSide { get; set; }

        /// <summary>
        /// Returns the select statement for this table.
        /// </summary>
        string GetSelectStatement();
    }
}
