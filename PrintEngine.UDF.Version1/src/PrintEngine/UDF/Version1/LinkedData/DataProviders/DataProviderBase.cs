/*
 * Base provider that builds a DataboundTable for a scheme, adds it to every region, and fills it
 * from a source DataTable. A fill copies each source row NumberOfCopies times as RichTextDocument
 * cells with constraints off, then numbers the rows. DataBoundTable must be set by
 * BuildDataboundTable or RefreshDataBoundTable before any fill.
 */
using System.Collections.Generic;
using System.Linq;
using PrintEngine.UDF.Version1.Extensions;
using System.Data;
using PrintEngine.UDF.LinkedData;
using PrintEngine.UDF.LinkedData.SchemeObjects;

namespace PrintEngine.UDF.Version1.LinkedData.DataProviders {
    /// <summary>
    /// Represents a base dataprovider implementation
    /// </summary>
    public class DataProviderBase : IDataboundDataProvider
    {
        /// <summary>
        /// Label numbering stops once the number passes this value, and rows after that keep
        /// whatever their first column already held.
        /// </summary>
        public static readonly int MaxLabelNumber = 9999;

        private readonly IEnumerable<Region> _regions;

        internal DataProviderBase(IEnumerable<Region> regions)
        {
            _regions = regions;
        }

        /// <summary>
        /// Gets or sets the databound table.
        /// </summary>
        /// <value>The data bound table.</value>
        public DataboundTable DataBoundTable { get; set; }

        /// <summary>
        /// Fills the data bound table.
        /// </summary>
        public virtual void FillDataboundTable(DataTable dataToBind)
        {
            FillDataboundTable(dataToBind, new Dictionary<string, RichTextDocument>());
        }

        /// <summary>
        /// Fills the data bound table.
        /// </summary>
        public virtual void FillDataboundTable(DataTable dataToBind, Dictionary<string, RichTextDocument> boundValueSamples)
        {
            if( dataToBind == null )
                return;
            
            FillTable(dataToBind, boundValueSamples);
        }

        private void FillTable(DataTable dataToFill, Dictionary<string, RichTextDocument> boundValueSamples) {
            // Constraints stay off through both the copies and the numbering, and are checked once
            // when the using block ends.
            using (DataBoundTable.Table.DisableConstraints()) {
                foreach (DataRow row in dataToFill.Rows)
                {
                    // Rows A and B with NumberOfCopies 2 give A, A, B, B, while zero copies add no
                    // rows.
                    for (var copyIndex = 0; copyIndex < DataBoundTable.Scheme.NumberOfCopies; copyIndex++)
                    {
                        DataBoundTable.Table.ImportRowAsRichTextValues(row, boundValueSamples);
                    }
                }

                UpdateLabelNumbers();
            }
        }

        public virtual void RefreshDataBoundTable(DataboundTable table, DataTable dataToRefresh)
        {
            // Samples are taken before the table is cleared, so new rows keep the existing
            // formatting; an empty table gives no samples.
            var boundValueSamples = GetBoundValuesSamples(table);
            DataBoundTable = table;
            // The rows are cleared before the scheme check, so a null scheme leaves an empty
            // table.
            DataBoundTable.Table.Clear();
            if (table.Scheme == null)
                return;

            FillTable(dataToRefresh, boundValueSamples);
        }

        private static Dictionary<string, RichTextDocument> GetBoundValuesSamples(DataboundTable dataBoundTable)
        {
            var boundValueSamples = new Dictionary<string, RichTextDocument>();
            if (dataBoundTable.Table.Rows.Count == 0)
                return boundValueSamples;
            // Samples come only from the first row and only from RichTextDocument columns. Cloning
            // keeps them valid after the rows are cleared.
            var row = dataBoundTable.Table.Rows[0];
            foreach (DataColumn column in dataBoundTable.Table.Columns)
            {
                if (column.DataType != typeof(RichTextDocument))
                {
                    continue;
                }

                boundValueSamples.Add(column.ColumnName, ((RichTextDocument)row[column]).Clone());
            }
            return boundValueSamples;
        }

        public virtual void BuildDataboundTable(SchemeObjectBase scheme) {
            if ( scheme == null )
                return;

            // Each call makes a new table, and a null scheme keeps the previous one. Each region
            // gets the table once, and subclasses add their columns afterwards.
            DataBoundTable = new DataboundTable();
            DataBoundTable.Scheme = scheme;

            foreach (var region in _regions) {
                if( !region.DataboundTables.Contains(DataBoundTable) )
                    region.DataboundTables.Add(DataBoundTable);
            }
        }

        private void UpdateLabelNumbers() {
            // i counts rows while labelNumber starts at StartLabelNumber and grows by LabelStep.
            // With start 1, step 2 and four rows, the normalizer gets 1, 3, 5, 7. The loop ends at
            // the last row or once the number passes MaxLabelNumber.
            for (int i = 0, labelNumber = DataBoundTable.Scheme.StartLabelNumber;
                labelNumber <= MaxLabelNumber && i < DataBoundTable.Table.Rows.Count;
                labelNumber += DataBoundTable.Scheme.LabelStep) {

                // Enumerable.First throws if the region list is empty. Numbering always uses the
                // first region and a top-left start position.
                var normalizedLabelNumber = LabelLocation.GetNormalizedLabelNumber(System.Linq.Enumerable.First(_regions),
                    DataBoundTable.Scheme.ProcessingDirection, StartLabelPos.TopLeft, labelNumber,
                    DataBoundTable.Scheme.VerticalLabelsDown, DataBoundTable.Scheme.StartLabelNumber);

                DataBoundTable.Table.Rows[i][0] = normalizedLabelNumber;
                i++;
            }
        }
    }
}
