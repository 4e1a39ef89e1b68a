/*
 * Helpers that copy data into and reshape the DataTables used for bound labels.
 * ImportRowAsRichTextValues turns one source row into RichTextDocument cells, each cloned from a
 * per-column sample so it keeps that sample's formatting. DisableConstraints returns a disposable
 * that turns constraint checks off until it is disposed. ApplyColumnsDataFormatting turns DateTime
 * columns into string columns of formatted text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PrintEngine.UDF.LinkedData.SchemeObjects;
using PrintEngine.UDF.Version1.Subsystems.ParserDateTime;

namespace PrintEngine.UDF.Version1.Extensions {
    public static class DataTableExtensions {
        public static void ImportRowAsRichTextValues(this DataTable table, DataRow row, Dictionary<string, RichTextDocument> boundValueSamples) {
            var newRow = table.NewRow();
            foreach (DataColumn column in row.Table.Columns) {
                // A column is copied only if both tables have it by name, and the label number
                // column is always skipped. Target columns with no match stay unset in the new
                // row.
                if (!table.Columns.Contains(column.ColumnName) || column.ColumnName.Equals("Label_Number_Column"))
                    continue;

                RichTextDocument val;
                // When there is no sample, val stays null and the converter starts from a new,
                // empty RichTextDocument.
                boundValueSamples.TryGetValue(column.ColumnName, out val);
                var richTextDocument =
                    row[column.ColumnName] == DBNull.Value
                        ? RichTextDocumentConverter(string.Empty, val)
                        : RichTextDocumentConverter(row[column.ColumnName].ToString(), val);
                newRow[column.ColumnName] = richTextDocument;
            }
            // Adding the row checks the table's constraints unless they are switched off, as
            // FillTable does with DisableConstraints.
            table.Rows.Add(newRow);
        }

        /// <summary>
        /// Creates a new DataTable extension object that disables constraints of the DataTable until it is disposed.
        /// </summary>
        /// <param name="table">DataTable that must be extended</param>
        /// <returns>DataTable extension object</returns>
        public static IDisposable DisableConstraints(this DataTable table)
        {
            return new DisableConstraintsHelper(table);
        }

        /// <summary>
        /// Applies custom format code to dataTable columns.
        /// Creates additional 'service' columns with formatted content and replaces column content and column data format with it.
        /// </summary>
        /// <param name="table">DataTable</param>
        /// <param name="columnsWithCustomFormat">Columns, custom format of which to apply</param>
        public static void ApplyColumnsDataFormatting(this DataTable table, IEnumerable<ColumnInfo> columnsWithCustomFormat)
        {
            if( columnsWithCustomFormat.Count() == 0 )
                return;

            var serviceColumns = new Dictionary<string, string>();

            var index = 0;
            foreach (var columnInfo in columnsWithCustomFormat)
            {
                // Service names follow the order of the columns: the first and second formatted
                // columns get CustomFormattedColumn_0 and CustomFormattedColumn_1. Add throws if
                // the table already has a column with that name.
                var serviceColumnName = string.Format("CustomFormattedColumn_{0}", index);
                var column = new DataColumn(serviceColumnName, typeof(string));
                table.Columns.Add(column);
                serviceColumns.Add(columnInfo.ColumnName, serviceColumnName);
                index++;
            }

            foreach (var columnInfo in columnsWithCustomFormat)
            {
                DateTimeExpression expression = null;

                // If the stored format does not parse as a date/time expression, the format string
                // is cleared on the ColumnInfo itself. DateTime.ToString with an empty format then
                // uses the current culture's general pattern.
                if (!DateTimeExpressionExtensions.TryParseSerializedFormatForDataImport(columnInfo.ColumnDataFormatString, out expression))
                    columnInfo.ColumnDataFormatString = string.Empty;

                var originalColumnName = columnInfo.ColumnName;
                var serviceColumnName = serviceColumns[columnInfo.ColumnName];

                foreach (DataRow row in table.Rows)
                {
                    if (row[originalColumnName] == DBNull.Value)
                        continue;

                    var formattedValue = string.Empty;
                    if (expression != null)
                    {
                        formattedValue = GetFormattedDateTimeValue(expression, Convert.ToDateTime(row[originalColumnName]));
                    }
                    else
                        formattedValue = Convert.ToDateTime(row[originalColumnName]).ToString(columnInfo.ColumnDataFormatString);

                    row[serviceColumnName] = formattedValue;
                }
            }

            // The original column is removed and its service column takes its name. The column is
            // now typed string and sits at the end of the column list.
            foreach (var serviceColumn in serviceColumns)
            {
                table.Columns.Remove(serviceColumn.Key);
                table.Columns[serviceColumn.Value].ColumnName = serviceColumn.Key;
            }
        }

        private static string GetFormattedDateTimeValue(DateTimeExpression formatExpression, DateTime dateTime)
        {
            // Every command token gets this row's date and stops reading the system clock. The
            // expression is shared by all rows, so each call overwrites the previous row's date
            // before Value is read.
            foreach (DateTimeToken token in formatExpression.AsEnumerable())
            {
                if (token is CommandToken)
                {
                    ((CommandToken)token).Date = dateTime;
                    ((CommandToken)token).UseSystemDateTime = false;
                }
            }

            return formatExpression.Value;
        }

        #region Supporting routines

        private static RichTextDocument RichTextDocumentConverter(string valueToConvert, RichTextDocument boundValueSample) {
            // Cloning leaves the shared sample unchanged while each cell gets its own text.
            var value = boundValueSample == null ? new RichTextDocument() : boundValueSample.Clone();
            value.Text = valueToConvert;
            return value;
        }
        #endregion
    }

    #region DataTableExtension helper classes
    internal class DisableConstraintsHelper : IDisposable
    {
        private DataTable m_table;
        private DataSet m_dataSet;
        public DisableConstraintsHelper(DataTable table)
        {
            m_table = table;

            m_dataSet = new DataSet();
            // DataSet.Tables.Add throws if the table already belongs to another DataSet, so the
            // table must not be in one when DisableConstraints is called.
            m_dataSet.Tables.Add(table);
            m_dataSet.EnforceConstraints = false;
        }
        public void Dispose()
        {
            // Turning enforcement back on throws ConstraintException if the added rows break a
            // constraint, and the table then stays in the temporary DataSet.
            m_dataSet.EnforceConstraints = true;
            m_dataSet.Tables.Remove(m_table);
            m_dataSet = null;
            m_table = null;
        }
    }
    #endregion
}
