/*
 * Reads Excel workbooks as a plain data adapter that also serializes its own settings.
 * GetDataTable uses the same formatted, blank-row-skipping conversion as the advanced adapter,
 * then copies the named sheet into RichTextDocument cells and, for descending order, reverses the
 * rows. There is no query, filtering or SQL path. TableHasData instead reads through
 * ExcelDataReader's own AsDataSet, so its column names and blank-row handling come from that
 * library. Serialize and Deserialize write and read the three settings in one fixed order.
 */
using ExcelDataReader;
using log4net;
using TORVOVO.Core;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;


namespace TORVOVO.CommonData
{
    /// <summary>
    /// Workbook adapter configured by a file path, a header-row flag and a row order.
    /// </summary>
    public class ExcelDataReaderAdapter : IUdfDataAdapter, ICloneable, IUdfSerializable
    {
        public string FileLocation { get; set; }
        public bool FirstRowIsColumnHeader { get; set; }
        public FieldSortOrder Order { get; set; }
        public bool FileExists { get; set; }

        private readonly ILog _logger = BWServiceLocator.Current.GetLogger<ExcelDataReaderAdapter>();

        public Guid TypeId => DataBindingConstants.ExcelDataReaderAdapterTypeId;

        /// <summary>
        /// Returns a copy carrying the path, header flag and order.
        /// </summary>
        public object Clone()
        {
            var copy = new ExcelDataReaderAdapter
            {
                FileLocation = FileLocation,
                FirstRowIsColumnHeader = FirstRowIsColumnHeader,
                Order = Order
            };
            return copy;
        }

        /// <summary>
        /// Returns the rows of the sheet named by tableInfo, reversed for descending order, or null
        /// when any step throws.
        /// </summary>
        public UdfDataTable GetDataTable(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            var dataTable = new UdfDataTable();

            try
            {
                dataTable.TableInfo = tableInfo;
                using (var stream = File.Open(FileLocation, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var reader = ExcelReaderFactory.CreateReader(stream))
                    {
                        var dataSetFormattedValues = DataAdaptersCommonHelper.GetFormattedDataSetFromReader(reader, FirstRowIsColumnHeader);

                        foreach (DataTable dt in dataSetFormattedValues.Tables)
                        {
                            int index = 0;
                            foreach (DataColumn col in dt.Columns)
                            {
                                if (!FirstRowIsColumnHeader)
                                {
                                    // Without a header row, columns are renamed by position to F1,
                                    // F2, …, matching GetTablesInformation.
                                    col.ColumnName = "F" + (index + 1);
                                }

                                index++;
                            }

                            // "'Sheet1$'" trims to "Sheet1", so OLE DB style names still match the
                            // sheet.
                            if (dt.TableName == tableInfo.Name.Trim('\'').TrimEnd('$'))
                            {
                                var columnCount = dataTable.TableInfo.Columns.Count;

                                if (columnCount == 1)
                                {
                                   // A single requested column is found by name, falling back to
                                   // the first column when the name is absent.
                                   int columnIndex = dt.Columns.IndexOf(dataTable.TableInfo.ColumnNames.First());
                                    if (columnIndex == -1)
                                    {
                                        columnIndex = 0;
                                    }
                                    foreach (DataRow row in dt.Rows)
                                    {
                                        var nextRow = dataTable.AddNewRow();

                                        var document = new RichTextDocument { Text =row.ItemArray[columnIndex].ToString() ?? string.Empty};
                                        nextRow.SetData(0, document);
                                    }
                                }
                                else
                                {
                                    // With several columns, the sheet's columns are copied by
                                    // position up to the requested count.
                                    foreach (DataRow row in dt.Rows)
                                    {
                                        var nextRow = dataTable.AddNewRow();

                                        for (var i = 0; i < columnCount; i++)
                                        {
                                            var document = new RichTextDocument { Text = row.ItemArray[i].ToString() ?? string.Empty };
                                            nextRow.SetData(i, document);
                                        }
                                    }
                                }
                            }

                        }
                    }
                }

                // Descending order reverses the sheet's row order; no values are compared.
                if (Order == FieldSortOrder.Descending)
                {
                    var newDataTable = new UdfDataTable { TableInfo = dataTable.TableInfo };
                    // Rows are copied into a new table because the original is filled in reading
                    // order; rows 1, 2, 3 come out as 3, 2, 1.
                    foreach (UdfDataRow row in Enumerable.Reverse(dataTable.RowData))
                    {
                        var nextRow = newDataTable.AddNewRow();
                        for (var i = 0; i < row.ColumnData.Count(); i++)
                            nextRow.SetData(i, row.GetData(i));
                    }
                    dataTable = newDataTable;
                }
            }
            catch (Exception exception)
            {
                _logger.Error("An error occurred while parsing Excel data.", exception);
                dataTable = null;
            }

            return dataTable;
        }

        /// <summary>
        /// Lists every sheet and its columns, all typed as strings, named from the header row or as
        /// F1, F2, ….
        /// </summary>
        public IEnumerable<DataSourceTableMetadata> GetTablesInformation(UdfDataScheme scheme)
        {
            var tables = new List<DataSourceTableMetadata>();

            try
            {
                using (var stream = File.Open(FileLocation, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var reader = ExcelReaderFactory.CreateReader(stream))
                    {
                        var dataset = DataAdaptersCommonHelper.GetFormattedDataSetFromReader(reader, FirstRowIsColumnHeader);
                        int tablesIndex = 0;
                        foreach (DataTable dt in dataset.Tables)
                        {
                            tables.Add(new DataSourceTableMetadata(dt.TableName, string.Empty));
                            var columnnIndex = 0;
                            foreach (DataColumn col in dt.Columns)
                            {
                                var columnMetadata = new DataSourceColumnMetadata { DataType = "System.String" };
                                if (FirstRowIsColumnHeader)
                                {
                                    columnMetadata.Name = col.ColumnName;
                                }
                                else
                                {
                                    columnMetadata.Name = "F" + (columnnIndex + 1);
                                }
                                tables[tablesIndex].Columns.Add(columnMetadata);
                                columnnIndex++;
                            }
                            tablesIndex++;
                        }
                    }
                }
                return tables;
            }
            catch (Exception e)
            {
                // Every failure, IO errors included, reaches the caller as
                // InvalidOperationException.
                throw new InvalidOperationException(e.Message, e);
            }
        }

        /// <summary>
        /// Writes path, header flag and order name; Deserialize reads them back in exactly this
        /// order.
        /// </summary>
        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(FileLocation);
            writer.Write(FirstRowIsColumnHeader);
            writer.Write(Order.ToString());
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            FileLocation = reader.ReadString();
            FirstRowIsColumnHeader = reader.ReadBoolean();
            // The order is stored by name, so an unknown name makes Enum.Parse throw.
            Order = (FieldSortOrder)Enum.Parse(typeof(FieldSortOrder), reader.ReadString());
        }


        /// <summary>
        /// Reports whether the named sheet has a non-empty cell in its first N requested columns
        /// or, in header mode, any non-empty column name; errors are logged and give false.
        /// </summary>
        public bool TableHasData(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            var dataTable = new UdfDataTable();
            try
            {
                dataTable.TableInfo = tableInfo;
                using (var stream = File.Open(FileLocation, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var reader = ExcelReaderFactory.CreateReader(stream))
                    {
                        // Unlike GetDataTable, this path lets ExcelDataReader take names from the
                        // header row, and blank rows are not skipped.
                        var excelConfig = new ExcelDataSetConfiguration
                        {
                            ConfigureDataTable = tableReader => new ExcelDataTableConfiguration
                            {
                                UseHeaderRow = FirstRowIsColumnHeader
                            }
                        };

                        foreach (DataTable dt in reader.AsDataSet(excelConfig).Tables)
                        {
                            if (dt.TableName == tableInfo.Name.Trim('\'').TrimEnd('$'))
                            {
                                foreach (DataRow row in dt.Rows)
                                {
                                    var columnCount = dataTable.TableInfo.Columns.Count;
                                    for (var i = 0; i < columnCount; i++)
                                    {
                                        // Empty cells come through as DBNull, whose text is empty,
                                        // so they do not count as data.
                                        if (!string.IsNullOrEmpty(row.ItemArray[i].ToString()))
                                        {
                                            return true;
                                        }

                                    }
                                }
                                
                                foreach (DataColumn col in dt.Columns)
                                {
                                    if (FirstRowIsColumnHeader && !string.IsNullOrEmpty(col.ColumnName))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error("An error occurred while parsing Excel data.", exception);
            }

            return false;
        }
    }
}
