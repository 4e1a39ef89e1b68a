using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PrintEngine.UDF.Extensions
{
    /// <summary>
    /// Defines extension methods for <see cref="DataTable"/>.
    /// </summary>
    /// <preliminary/>
    /// <exclude/>
    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    internal static class DataTableExtensions
    {
        /// <summary>
        /// Using RichTextDocumentConverter method imports data from the given row into corrsponding RichText Values.
        /// </summary>
        /// <param name="table"><see cref="DataTable"/> to which add the row.</param>
        /// <param name="row"><see cref="DataRow"/> whose value to import.</param>
        /// <param name="boundValueSamples"><see cref="Dictionary{TKey,TValue}"/> containing column names as key and bound <see cref="RichTextDocument"/> as value. It is used for keeping formatting when seting new values.</param>
        public static void ImportRowAsRichTextValues(this DataTable table, DataRow row, Dictionary<string, RichTextDocument> boundValueSamples)
        {
            var newRow = table.NewRow();
            foreach (DataColumn column in row.Table.Columns)
            {
                // The label number column is never copied, so the target table's own value or
                // default for it stays in place.
                if (table.Columns.Contains(column.ColumnName) && !column.ColumnName.Equals("Label_Number_Column"))
                {
                    RichTextDocument convertedValue;
                    RichTextDocument boundValueSample;
                    boundValueSamples.TryGetValue(column.ColumnName, out boundValueSample);
                    // Null source values are skipped, leaving the new row's default in that
                    // column.
                    if (row[column.ColumnName] != DBNull.Value)
                    {
                        convertedValue = RichTextDocumentConverter(row[column.ColumnName].ToString(), boundValueSample);
                        newRow[column.ColumnName] = convertedValue;
                    }
                }
            }
            table.Rows.Add(newRow);
        }

        /// <summary>
        /// Temporarily disable constraints in data table.
        /// </summary>
        /// <param name="table">Data table, which constraints will be disabled.</param>
        /// <returns><see cref="IDisposable"/> object that enables constraints at the end of 'using' block.</returns>
        public static IDisposable DisableConstraints(this DataTable table)
        {
            return new DisableConstraintsHelper(table);
        }

        /// <summary>
        /// Applies columns data formatting.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="columnsWithCustomFormat">The columns with custom format.</param>
        public static void ApplyColumnsDataFormatting(this DataTable table, IEnumerable<LinkedData.SchemeObjects.ColumnInfo> columnsWithCustomFormat)
        {
            // Temporary string columns are added first, filled, then swapped in. This is needed
            // because a column's DataType cannot be changed once the table holds data.
            if (columnsWithCustomFormat.Count() == 0)
                return;

            // Temporary table columns which will take data formatting instead of old ones.
            var tempPairs = new Dictionary<string, string>();

            // Creating temporary DataTable columns.
            int tempIndex = 0;
            foreach (var pair in columnsWithCustomFormat)
            {
                // For example, the first custom column becomes CustomFormattedColumn_0. A table
                // that already has a column by that name makes Columns.Add throw.
                string tempColumnName = string.Format(
                    "CustomFormattedColumn_{0}",
                    tempIndex);
                var tempColumn = new DataColumn(tempColumnName, typeof(string));
                table.Columns.Add(tempColumn);
                // A duplicate source column name in the input makes this Add throw, after the
                // temporary column has already been added to the table.
                tempPairs.Add(pair.ColumnName, tempColumnName);
                tempIndex++;
            }

            // Filling temporary columns with custom formatted values.
            foreach (var pair in columnsWithCustomFormat)
            {
                string colName = pair.ColumnName;
                string tempColName = tempPairs[pair.ColumnName];
                foreach (DataRow row in table.Rows)
                {
                    if (row[colName] != DBNull.Value)
                    {
                        string formattedValue = string.Empty;
                        try
                        {
                            if (pair.ColumnDataFormatExpression != null)
                            {
                                formattedValue = GetFormattedDateTimeValue(pair.ColumnDataFormatExpression, Convert.ToDateTime(row[colName]));
                            }
                            else
                                formattedValue =
                                    Convert.ToDateTime(row[colName])
                                        .ToString();
                        }
                        catch (Exception ex)
                        {
                            // A value that cannot be converted or formatted as a date is logged
                            // and kept as its plain string, so one bad cell does not stop the
                            // import.
                            Logging.ProxyLogger.Instance.Error(ex);
                            formattedValue = row[colName].ToString();
                        }
                        row[tempColName] = formattedValue;
                    }
                }
            }

            // Replacing the old columns with formatted ones.
            foreach (KeyValuePair<string, string> pair in tempPairs)
            {
                // Removing the original column and then renaming the temporary one puts the
                // replacement at the end of the column order.
                table.Columns.Remove(pair.Key);
                table.Columns[pair.Value].ColumnName = pair.Key;
            }
        }

        /// <summary>
        /// Gets the formatted date time value.
        /// </summary>
        /// <param name="formatExpression">The format expression.</param>
        /// <param name="dateTime">The date time.</param>
        /// <returns></returns>
        private static string GetFormattedDateTimeValue(Databinding.DateTimeData.DateTimeExpression formatExpression, DateTime dateTime)
        {
            foreach (var token in formatExpression.AsEnumerable())
            {
                if (token is Databinding.DateTimeData.CommandToken)
                {
                    ((Databinding.DateTimeData.CommandToken)token).Date = dateTime;
                    ((Databinding.DateTimeData.CommandToken)token).UseSystemDateTime = false;
                }
            }
            return formatExpression.Value;
        }

        static private RichTextDocument RichTextDocumentConverter(string valueToConvert, RichTextDocument boundValueSample)
        {
            RichTextDocument convertedValue;
            if (boundValueSample == null)
                convertedValue = new RichTextDocument(); 
            else
                convertedValue = boundValueSample.Clone();
            convertedValue.Text = valueToConvert;
            return convertedValue;
        }

    }

    internal class DisableConstraintsHelper : IDisposable
    {
        /// <summary>
        /// Represents the table for which the constraints are disabled.
        /// </summary>
        DataTable m_table;

        /// <summary>
        /// Auxiliary data set which makes the disabled constraints to work.
        /// </summary>
        DataSet m_dataSet;

        public DisableConstraintsHelper(DataTable table)
        {
            m_table = table;
            m_dataSet = new DataSet();
            // A table can belong to only one DataSet. Passing a table that already has one makes
            // this Add throw.
            m_dataSet.Tables.Add(table);
            // EnforceConstraints exists only on DataSet, which is why the table is wrapped in a
            // temporary set.
            m_dataSet.EnforceConstraints = false;
        }

        #region IDisposable implementation

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Turning constraints back on throws a ConstraintException if the data now breaks
            // them. In that case the table is not removed from the temporary set.
            m_dataSet.EnforceConstraints = true;
            m_dataSet.Tables.Remove(m_table);
            m_dataSet = null;
            m_table = null;
        }
        #endregion

    }
    
}
