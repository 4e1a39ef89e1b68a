/*
 * Builds and fills the table of bound values for a label design: BuildDataboundTable creates a
 * DataboundTable for a scheme and adds it to each region once, and FillDataboundTable or
 * RefreshDataBoundTable then imports rows from a DataTable and numbers them. Each imported row
 * gets a label number in column 0, starting at the scheme's StartLabelNumber and stepping by
 * LabelStep, capped at MaxLabelNumber. BuildListOfLabelNumbers yields the same numbers without
 * touching any table. DataBoundTable has to be set, by BuildDataboundTable or
 * RefreshDataBoundTable, before a fill. Label numbering uses the first of the regions, so the
 * region list needs at least one entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.UDF.LegacyData;
using PrintEngine.UDF.Extensions;
using System.Data;
using PrintEngine.UDF.LinkedData.SchemeObjects;

namespace PrintEngine.UDF.LinkedData.DataProviders
{
    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    internal class DataProviderBase : IDataboundDataProvider
    {
        private readonly IEnumerable<Region> _regions;
        /// <summary>
        /// Highest raw label number assigned; rows that come after this limit are not numbered by
        /// the loops below.
        /// </summary>
        public static readonly int MaxLabelNumber = 9999;

        internal DataProviderBase(IEnumerable<Region> regions)
        {
            _regions = regions;
        }

        public DataboundTable DataBoundTable
        {
            get;
            set;
        }

        #region IDataboundDataProvider Members

        public virtual void FillDataboundTable(DataTable dataToBind)
        {
            // The virtual two-argument overload is called here, so a subclass override of it also
            // handles fills made through this overload.
            FillDataboundTable(dataToBind, new Dictionary<String, RichTextDocument>());
        }

        public virtual void FillDataboundTable(DataTable dataToBind, Dictionary<String, RichTextDocument> boundValueSamples)
        {
            if (dataToBind == null)
                return;

            FillTable(dataToBind, boundValueSamples);
        }

        /// <summary>
        /// Rows are imported and renumbered inside one DisableConstraints scope. New rows can sit
        /// on the label-number primary key before UpdateLabelNumbers has given them their final
        /// values.
        /// </summary>
        private void FillTable(DataTable dataToFill, Dictionary<String, RichTextDocument> boundValueSamples)
        {
            using (DataBoundTable.Table.DisableConstraints())
            {
                foreach (DataRow row in dataToFill.Rows)
                {                 
                    DataBoundTable.Table.ImportRowAsRichTextValues(row, boundValueSamples);
                }
                UpdateLabelNumbers();
            }
        }

        public virtual void RefreshDataBoundTable(DataboundTable table, DataTable dataToRefresh)
        {
            // Samples are taken before Clear, so they come from the table's old contents.
            // Reversing these steps would leave no samples.
            Dictionary<String, RichTextDocument> boundValuesSamples = GetBoundValuesSamples(table);
            DataBoundTable = table;
            DataBoundTable.Table.Clear();
            // With no scheme, the passed table stays assigned and empty.
            if (table.Scheme == null)
                return;

            FillTable(dataToRefresh, boundValuesSamples);
        }

        /// <summary>
        /// Maps each RichTextDocument column name to a clone of its first non-null cell. Columns
        /// whose cells are all null get no entry.
        /// </summary>
        private static Dictionary<String, RichTextDocument> GetBoundValuesSamples(DataboundTable dataBoundTable)
        {
            Dictionary<String, RichTextDocument> boundValuesSamples = new Dictionary<string, RichTextDocument>();
            foreach (DataColumn column in dataBoundTable.Table.Columns)
            {
                if (column.DataType != typeof(RichTextDocument))
                    continue;
                foreach (DataRow row in dataBoundTable.Table.Rows)
                {
                    RichTextDocument sampleBoundValue = row[column] as RichTextDocument;
                    if (sampleBoundValue != null)
                    {
                        boundValuesSamples.Add(column.ColumnName, sampleBoundValue.Clone());
                        break;
                    }
                }
            }
            return boundValuesSamples;
        }

        public virtual void BuildDataboundTable(SchemeObjectBase scheme)
        {
            // A null scheme leaves the current DataBoundTable as it was.
            if (scheme == null)
                return;

            DataBoundTable = new DataboundTable();
            DataBoundTable.Scheme = scheme;
            foreach (var region in _regions)
            {
                if (!region.DataboundTables.Contains(DataBoundTable))
                    region.DataboundTables.Add(DataBoundTable);
            }
            return;
        }

        /// <summary>
        /// Lazily yields one number per row of the table, as UpdateLabelNumbers would assign them.
        /// For example, start 1 and step 2 give raw numbers 1, 3, 5 for three rows, each passed
        /// through GetNormalizedLabelNumber.
        /// </summary>
        public virtual IEnumerable<int> BuildListOfLabelNumbers(SchemeObjectBase scheme, DataTable table)
        {
            // A LabelStep of zero still ends, because rowIndex grows each pass.
            for (int rowIndex = 0, labelNumber = scheme.StartLabelNumber; labelNumber <= MaxLabelNumber && rowIndex < table.Rows.Count; labelNumber += scheme.LabelStep)
            {
                int logicalLabelNbr = LabelLocation.GetNormalizedLabelNumber(_regions.First(), scheme.ProcessingDirection, labelNumber, scheme.VerticalLabelsDown, scheme.StartLabelNumber);
                yield return logicalLabelNbr;

                rowIndex++;
            }
        }

        #endregion

        /// <summary>
        /// Writes the normalized number into column 0 of each row, in row order, until the rows run
        /// out or the raw number passes 9999.
        /// </summary>
        private void UpdateLabelNumbers()
        {
            for (int rowIndex = 0, labelNumber = DataBoundTable.Scheme.StartLabelNumber;
                labelNumber <= MaxLabelNumber
                    && rowIndex < DataBoundTable.Table.Rows.Count;
                labelNumber += DataBoundTable.Scheme.LabelStep)
            {
                int logicalLabelNbr = LabelLocation.GetNormalizedLabelNumber(
                    _regions.First(), DataBoundTable.Scheme.ProcessingDirection, labelNumber,
                    DataBoundTable.Scheme.VerticalLabelsDown, DataBoundTable.Scheme.StartLabelNumber);
                DataBoundTable.Table.Rows[rowIndex][0] = logicalLabelNbr;
                rowIndex++;
            }
        }
    }
}
