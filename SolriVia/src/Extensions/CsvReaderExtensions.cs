/*
 * Copies every remaining record of a LumenWorks CSV reader into a new DataTable whose columns all
 * hold strings. With headers, the columns are named after the header fields and values are copied
 * by name. Without headers, the columns are named "1", "2" and so on, and values are copied by
 * position.
 */
using System.Data;
using LumenWorks.Framework.IO.Csv;

namespace SolriVia.Extensions
{
    public static class CsvReaderExtensions
    {
        public static DataTable ToDataTable(this CsvReader reader)
        {
            var table = new DataTable(@"SyranexDataAutomation");
            if (reader.HasHeaders)
            {
                var headers = reader.GetFieldHeaders();
                foreach (var header in headers)
                {
                    // Columns are read-only, which permits filling a detached row but blocks
                    // changes to the row once it is in the table.
                    table.Columns.Add(new DataColumn
                    {
                        DataType = typeof(string),
                        ColumnName = header,
                        ReadOnly = true,
                        Unique = false
                    });
                }

                while (reader.ReadNextRecord())
                {
                    var row = table.NewRow();

                    foreach (var header in headers)
                    {
                        row[header] = reader[header];
                    }
                    table.Rows.Add(row);
                }
            }
            else //no headers
            {
                // Column names are one-based while values are copied by zero-based index. For
                // example, with three fields the columns are "1", "2" and "3", and row[0] receives
                // reader[0].
                for (int i = 1; i <= reader.FieldCount; i++)
                {
                    table.Columns.Add(new DataColumn
                    {
                        DataType = typeof(string),
                        ColumnName = i.ToString(),
                        ReadOnly = true,
                        Unique = false
                    });
                }

                while (reader.ReadNextRecord())
                {
                    var row = table.NewRow();

                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row[i] = reader[i];
                    }
                    table.Rows.Add(row);
                }
            }
            return table;
        }
    }
}
