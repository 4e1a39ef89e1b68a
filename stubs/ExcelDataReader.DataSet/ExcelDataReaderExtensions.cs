// Stand-in for the ExcelDataReader.DataSet add-on, which the package source does not serve: only the
// members TORVOVO.CommonData calls. Each sheet becomes a DataTable named after the sheet, holding the
// raw cell values; with UseHeaderRow the first row gives the column names.
using System;
using System.Collections.Generic;
using System.Data;

namespace ExcelDataReader
{
    /// <summary>Options for reading a whole workbook into a DataSet.</summary>
    public class ExcelDataSetConfiguration
    {
        /// <summary>Gives the options of each sheet's table; null reads every sheet without a header row.</summary>
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
    }

    /// <summary>Options for reading one sheet into a DataTable.</summary>
    public class ExcelDataTableConfiguration
    {
        /// <summary>Takes the column names from the sheet's first row.</summary>
        public bool UseHeaderRow { get; set; }
    }

    public static class ExcelDataReaderExtensions
    {
        /// <summary>Reads every sheet of the workbook into a table of its own.</summary>
        public static DataSet AsDataSet(this IExcelDataReader reader, ExcelDataSetConfiguration configuration = null)
        {
            var dataSet = new DataSet();
            reader.Reset();
            do
            {
                var tableConfiguration = configuration?.ConfigureDataTable?.Invoke(reader) ?? new ExcelDataTableConfiguration();
                var table = new DataTable(reader.Name);
                bool headerPending = tableConfiguration.UseHeaderRow;
                while (reader.Read())
                {
                    if (table.Columns.Count == 0)
                    {
                        AddColumns(table, reader, headerPending);
                        if (headerPending)
                        {
                            headerPending = false;
                            continue;
                        }
                    }

                    var values = new object[table.Columns.Count];
                    for (int i = 0; i < values.Length && i < reader.FieldCount; i++)
                    {
                        values[i] = reader.GetValue(i) ?? DBNull.Value;
                    }
                    table.Rows.Add(values);
                }
                dataSet.Tables.Add(table);
            }
            while (reader.NextResult());

            return dataSet;
        }

        private static void AddColumns(DataTable table, IExcelDataReader reader, bool fromHeaderRow)
        {
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = fromHeaderRow ? Convert.ToString(reader.GetValue(i)) : null;
                if (string.IsNullOrEmpty(name))
                {
                    name = "Column" + i;
                }
                string unique = name;
                for (int n = 1; used.Contains(unique); n++)
                {
                    unique = name + "_" + n;
                }
                used.Add(unique);
                table.Columns.Add(unique, typeof(object));
            }
        }
    }
}
