/*
 * Specializes the base provider for data-import schemes. When the table is built, it adds one
 * RichTextDocument column per column of the scheme's selected table. Before rows are filled or
 * refreshed, it formats the incoming DateTime columns in place, using each column's format
 * expression. Fills and refreshes for any other scheme type return without touching the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF.LegacyData;
using System.Data;
using PrintEngine.UDF.LinkedData.SchemeObjects;

namespace PrintEngine.UDF.LinkedData.DataProviders
{
    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    internal class DatabaseDataProvider : DataProviderBase
    {
        public DatabaseDataProvider(IEnumerable<Region> regions)
            : base(regions)
        { }

        /// <summary>
        /// The base call has to come first, because it creates the DataBoundTable that the columns
        /// are added to. A null scheme leaves both steps without effect.
        /// </summary>
        public override void BuildDataboundTable(SchemeObjectBase scheme)
        {
            base.BuildDataboundTable(scheme);
            DataImportSchemeObject schemeObject = scheme as DataImportSchemeObject;
            if (schemeObject == null)
                return;

            foreach (var columnInfo in schemeObject.SelectedTable.Columns)
            {
                // These columns follow the label-number column, in the selected table's column
                // order.
                var column = new DataboundColumn(columnInfo.ColumnName, typeof(RichTextDocument));
                DataBoundTable.Table.Columns.Add(column);
            }
        }

        public override void FillDataboundTable(DataTable dataToBind, Dictionary<string, RichTextDocument> boundValueSamples)
        {
            // Checks the scheme of the table already held, so BuildDataboundTable or
            // RefreshDataBoundTable has to have set DataBoundTable first.
            DataImportSchemeObject schemeObject = DataBoundTable.Scheme as DataImportSchemeObject;
            if (schemeObject == null)
                return;

            ApplyConstraints(dataToBind, schemeObject);
            base.FillDataboundTable(dataToBind, boundValueSamples);
        }

        private void ApplyConstraints(DataTable data, DataImportSchemeObject scheme)
        {
            ApplyDataFormatting(data, scheme);
        }

        public override void RefreshDataBoundTable(DataboundTable table, DataTable dataToApply)
        {
            // Unlike the fill, this checks the scheme of the table passed in. For a non-import
            // scheme, DataBoundTable is not reassigned.
            DataImportSchemeObject schemeObject = table.Scheme as DataImportSchemeObject;
            if (schemeObject == null)
                return;

            ApplyConstraints(dataToApply, schemeObject);
            base.RefreshDataBoundTable(table, dataToApply);
        }

        private void ApplyDataFormatting(DataTable dataToBind, DataImportSchemeObject scheme)
        {
            // Picks only selected-table columns whose data type name is "System.DateTime" and that
            // have a format expression. The passed DataTable is changed in place before it is
            // imported.
            var dateTimeColumns = scheme.SelectedTable.Columns.Where(column => column.ColumnDataFormatExpression != null
                && (column.ColumnDataType.Equals(typeof(DateTime).FullName)));
            dataToBind.ApplyColumnsDataFormatting(dateTimeColumns);
        }
    }
}
