/*
 * Provider for imported database tables, whose bound table gets one RichTextDocument column per
 * selected source column. Before a fill or refresh, the incoming DataTable is changed in place: it
 * is first cut to the scheme's row ranges, and its custom-formatted DateTime columns are rewritten
 * as strings. Only then does the base class copy and number the rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PrintEngine.UDF.Version1.Extensions;
using PrintEngine.UDF.LinkedData;
using PrintEngine.UDF.LegacyData;
using PrintEngine.UDF.LinkedData.SchemeObjects;

namespace PrintEngine.UDF.Version1.LinkedData.DataProviders {
    /// <summary>
    /// Represents a bound labels content provider for database bound labels
    /// </summary>
    public class DatabaseDataProvider : DataProviderBase {

        public DatabaseDataProvider(IEnumerable<Region> regions) : base(regions) { }
        
        public override void BuildDataboundTable(SchemeObjectBase scheme) {
            base.BuildDataboundTable(scheme);

            var dataImportScheme = scheme as DataImportSchemeObject;

            if( dataImportScheme == null )
                return;

            foreach (ColumnInfo column in dataImportScheme.SelectedTable.Columns)
            {
                var bindableColumn = new DataboundColumn(column.ColumnName, typeof(RichTextDocument));
                DataBoundTable.Table.Columns.Add(bindableColumn);
            }
        }
        
        /// <summary>
        /// Fills the data bound table.
        /// </summary>
        public override void FillDataboundTable(DataTable dataToBind, Dictionary<string, RichTextDocument> boundValueSamples) {
            // A scheme that is not an import scheme makes the call do nothing, so no rows are
            // added.
            var scheme = DataBoundTable.Scheme as DataImportSchemeObject;
            if( scheme == null )
                return;

            ApplyConstraints(dataToBind, scheme);

            base.FillDataboundTable(dataToBind, boundValueSamples);
        }

        private void ApplyConstraints(DataTable data, DataImportSchemeObject scheme) {
            AdjustRowRanges(data, scheme);

            ApplyDataFormatting(data, scheme);
        }
        
        public override void RefreshDataBoundTable(DataboundTable table, DataTable dataToApply) {
            // Unlike the base, a non-import scheme returns before the table is cleared, so its
            // rows stay in place.
            var scheme = table.Scheme as DataImportSchemeObject;

            if( scheme == null )
                return;

            ApplyConstraints(dataToApply, scheme);

            base.RefreshDataBoundTable(table, dataToApply);
        }

        private void ApplyDataFormatting(DataTable dataToBind, DataImportSchemeObject scheme) {
            // Only columns whose stored type name is System.DateTime and that have a format string
            // are rewritten.
            var columnsWithCustomFormat = scheme.SelectedTable.Columns
                .Where(column => !string.IsNullOrEmpty(column.ColumnDataFormatString) && column.ColumnDataType.Equals(typeof(DateTime).FullName));

            dataToBind.ApplyColumnsDataFormatting(columnsWithCustomFormat);
        }

        private void AdjustRowRanges(DataTable dataToBind, DataImportSchemeObject scheme) {
            // Data ranges must be removed before counters will be built
            if( scheme.RowRanges == null || scheme.RowRanges.Count == 0 )
                return;

            var rows = new List<int>();

            foreach (DataRowRange rowRange in scheme.RowRanges)
            {
                // Ranges hold zero-based row positions. Ranges 0–1 and 1–3 give 0, 1, 2, 3, so a
                // six-row table loses rows 5 and 4. Enumerable.Range throws when EndRow is below
                // StartRow minus one.
                rows.AddRange(Enumerable.Range(rowRange.StartRow, rowRange.EndRow - rowRange.StartRow + 1));
            }

            rows = rows.Distinct().ToList();
            rows.Sort();
            // Walking backwards keeps the positions of rows not yet visited unchanged while rows
            // are removed.
            for (var index = dataToBind.Rows.Count - 1; index > -1; index--)
            {
                if (!rows.Contains(index))
                    dataToBind.Rows.RemoveAt(index);
            }
        }
    }
}
