/*
 * Reads Excel workbooks as print-engine data sources in two modes. Without custom SQL, each read
 * opens the file for shared reading and turns every sheet into a DataTable of display-formatted
 * strings through DataAdaptersCommonHelper. It then copies the rows of the sheet named in the
 * table metadata into a UdfDataTable of RichTextDocument cells. With custom SQL, reading goes to
 * the base class, and this adapter supplies an OLE DB connection string and a "$"-suffixed sheet
 * name. No workbook state is kept: each call reopens DatabaseFile. The helper also holds JSON
 * utilities that load a "data" object and map its properties into DataRow values.
 */
using ExcelDataReader;
using log4net;
using TORVOVO.Core;
using Newtonsoft.Json.Linq;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace TORVOVO.CommonData
{
    /// <summary>
    /// Adapter over one workbook file whose sheets are exposed as tables; column names come from
    /// the first row when IsFirstRowHeader is set and are F1, F2, … otherwise.
    /// </summary>
    public class AdvancedExcelDataReaderAdapter : DatabaseAdapterBase
    {
        private readonly ILog _logger = BWServiceLocator.Current.GetLogger<AdvancedExcelDataReaderAdapter>();

        public override string DatabaseFile { get; set; }

        public override bool IsFirstRowHeader { get; set; }

        public override bool SupportFirstRowAsHeader => true;

        public override bool SupportCustomSql => true;

        public bool FileExists { get; set; }

        public override Guid TypeId => DataBindingConstants.AdvancedExcelDataReaderAdapterTypeId;

        public AdvancedExcelDataReaderAdapter()
            : base(DataBindingConstants.AdvancedExcelDataReaderAdapterTypeId, DatabaseType.Excel)
        {
        }
        /// <summary>
        /// The copy gets the file path, the header flag and a Query built by Query.Clone(), so
        /// later query edits on the copy go to its own Query object.
        /// </summary>
        public override DatabaseAdapterBase Clone()
        {
            var copy = new AdvancedExcelDataReaderAdapter
            {
                DatabaseFile = DatabaseFile,
                IsFirstRowHeader = IsFirstRowHeader,
                Query = Query.Clone()
            };

            return copy;
        }

        /// <summary>
        /// Returns the rows of the sheet named by tableInfo, filtered, sorted and optionally made
        /// distinct by Query, or null if anything throws.
        /// </summary>
        public override UdfDataTable GetDataTable(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            var dataTable = new UdfDataTable();

            try
            {
                // Custom SQL skips all of the in-memory reading below.
                if (Query.IsCustomSql)
                {
                    return base.GetDataTable(tableInfo, scheme);
                }

                dataTable.TableInfo = tableInfo;

                // FileShare.ReadWrite lets the workbook be read while another process still holds
                // it open for writing.
                using (var stream = File.Open(DatabaseFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var reader = ExcelReaderFactory.CreateReader(stream))
                    {
                        // Every sheet in the workbook is converted here, not only the requested
                        // one.
                        var dataSetFormattedValues = DataAdaptersCommonHelper.GetFormattedDataSetFromReader(reader, IsFirstRowHeader);

                        foreach (DataTable dt in dataSetFormattedValues.Tables)
                        {
                            int index = 0;
                            foreach (DataColumn col in dt.Columns)
                            {
                                // Without a header row, the first row's text was used as a column
                                // name by the helper, so columns are renamed by position: the
                                // third column becomes "F3", matching the names
                                // GetTablesInformation reports.
                                if (!IsFirstRowHeader)
                                {
                                    col.ColumnName = "F" + (index + 1);
                                }

                                index++;
                            }

                            #region Filtering and Sorting

                            // The filter string goes to DataView.RowFilter, so it must be valid
                            // DataColumn expression syntax against the column names set above.
                            if ((Query.FilterCriteria != null) && (Query.FilterCriteria.Count > 0))
                            {
                                try
                                {
                                    var filterCriteria = Query.FilterCriteriaString;
                                    dt.DefaultView.RowFilter = filterCriteria;
                                }
                                catch (EvaluateException)
                                {
                                    // A filter that cannot be evaluated against this sheet is
                                    // dropped, so every row is kept instead of the whole read
                                    // failing.
                                    dt.DefaultView.RowFilter = null;
                                }
                            }

                            // Unlike the row-copy check below, this compares with tableInfo.Name
                            // as given, without trimming quotes or '$'.
                            if ((Query.SortCriteria != null) && (Query.SortCriteria.Count > 0) && (dt.TableName == tableInfo.Name))
                            {
                                dt.DefaultView.Sort = Query.SortCriteriaString;
                            }

                            var currentTableColumnNames = new List<string>();
                            foreach (DataColumn col in dt.Columns)
                            {
                                currentTableColumnNames.Add(col.ColumnName);
                            }

                            // ToTable keeps every column but applies the view's filter and sort
                            // order; when Query.IsDistinct is set, rows whose values all match
                            // collapse into one.
                            var generatedTable = dt.DefaultView.ToTable(dt.TableName, Query.IsDistinct, currentTableColumnNames.ToArray());
                            #endregion

                            // Metadata names may be OLE DB style, so "'Sheet1$'" trims to "Sheet1"
                            // and then matches the sheet named Sheet1.
                            if (generatedTable.TableName == tableInfo.Name.Trim('\'').TrimEnd('$'))
                            {
                                var columnCount = dataTable.TableInfo.Columns.Count;

                                // With one requested column, the value is looked up by that
                                // column's name instead of by position.
                                if (columnCount == 1)
                                {
                                    int columnIndex = generatedTable.Columns.IndexOf(dataTable.TableInfo.ColumnNames.First());
                                    if (columnIndex == -1)
                                    {
                                        // A name that is not among the sheet's columns falls back
                                        // to the first column.
                                        columnIndex = 0;
                                    }
                                    foreach (DataRow row in generatedTable.Rows)
                                    {
                                        var nextRow = dataTable.AddNewRow();

                                        var document = new RichTextDocument { Text = row.ItemArray[columnIndex].ToString() ?? string.Empty };
                                        nextRow.SetData(0, document);
                                    }
                                }
                                else
                                {
                                    // With several columns, values are copied by position:
                                    // requested column i takes the sheet's i-th column, whatever
                                    // the names are.
                                    foreach (DataRow row in generatedTable.Rows)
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
            }
            catch (Exception exception)
            {
                _logger.Error("An error occurred while parsing Excel data.", exception);
                // Callers get null rather than a partially filled table on any failure.
                dataTable = null;
            }

            return dataTable;
        }

        /// <summary>
        /// Lists every sheet as a table with its columns, all typed as strings because the helper
        /// stores formatted text.
        /// </summary>
        public override IEnumerable<DataSourceTableMetadata> GetTablesInformation(UdfDataScheme scheme)
        {
            var tables = new List<DataSourceTableMetadata>();

            if (string.IsNullOrWhiteSpace(DatabaseFile))
            {
                // With no file set, an empty list is returned without touching the file system.
                return tables;
            }

            try
            {
                using (var stream = File.Open(DatabaseFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var reader = ExcelReaderFactory.CreateReader(stream))
                    {
                        var dataset = DataAdaptersCommonHelper.GetFormattedDataSetFromReader(reader, IsFirstRowHeader);
                        int tablesIndex = 0;
                        foreach (DataTable dt in dataset.Tables)
                        {
                            tables.Add(new DataSourceTableMetadata(dt.TableName, string.Empty));
                            var columnnIndex = 0;
                            foreach (DataColumn col in dt.Columns)
                            {
                                var columnMetadata = new DataSourceColumnMetadata { DataType = "System.String" };
                                if (IsFirstRowHeader)
                                {
                                    columnMetadata.Name = col.ColumnName;
                                }
                                else
                                {
                                    columnMetadata.Name = "F" + (columnnIndex + 1);
                                }
                                // tablesIndex follows the entry just added, so tables[tablesIndex]
                                // is the current sheet's metadata.
                                tables[tablesIndex].Columns.Add(columnMetadata);
                                columnnIndex++;
                            }
                            tablesIndex++;
                        }
                    }
                }
                return tables;
            }
            catch (IOException)
            {
                // IO failures such as a missing or locked file reach the caller with their own
                // type.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure, such as an unreadable workbook format, is wrapped in
                // InvalidOperationException with the same message.
                throw new InvalidOperationException(e.Message, e);
            }
        }

        /// <summary>
        /// Reports whether the named sheet has any non-empty cell in its first N columns, where N
        /// is the requested column count, or, in header mode, a non-empty column name.
        /// </summary>
        public override bool TableHasData(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            var dataTable = new UdfDataTable();
            try
            {
                dataTable.TableInfo = tableInfo;
                using (var stream = File.Open(DatabaseFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var reader = ExcelReaderFactory.CreateReader(stream))
                    {
                        foreach (DataTable dt in DataAdaptersCommonHelper.GetFormattedDataSetFromReader(reader, IsFirstRowHeader).Tables)
                        {
                            // Same quote and '$' trimming as GetDataTable.
                            if (dt.TableName == tableInfo.Name.Trim('\'').TrimEnd('$'))
                            {
                                foreach (DataRow row in dt.Rows)
                                {
                                    var columnCount = dataTable.TableInfo.Columns.Count;
                                    for (var i = 0; i < columnCount; i++)
                                    {
                                        // A cell counts as filled when its formatted text is
                                        // non-empty.
                                        if (!string.IsNullOrEmpty(row.ItemArray[i].ToString()))
                                        {
                                            return true;
                                        }
                                    }
                                }

                                // Reached only when every data cell was empty, so a sheet with
                                // nothing but a header row still counts as having data.
                                foreach (DataColumn col in dt.Columns)
                                {
                                    if (IsFirstRowHeader && !string.IsNullOrEmpty(col.ColumnName))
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
                // Any failure is logged and reported as no data rather than thrown.
                _logger.Error("An error occurred while parsing Excel data.", exception);
            }

            return false;
        }

        public override string GetSqlSelectStatement(string tableName, string schema)
        {
            // The OLE DB Excel providers address a worksheet as "Name$", so "Sheet1" becomes
            // "Sheet1$".
            return Query.GetSqlSelectStatement(tableName + @"$");
        }

        public override DriverAdapter CreateDriverAdapter()
        {
            // Building the connection string can throw AccessDataBaseEngineNotInstalledException
            // when no usable provider is registered.
            var connectionString = GetOleDbConnectionString();

            return new OleDbDriverAdapter(connectionString);
        }

        public override DataSourceTableMetadata GetResultTableInfo(UdfDataScheme scheme)
        {
            return base.GetResultTableInfo(scheme);
        }

        /// <summary>
        /// Builds the OLE DB connection string for DatabaseFile, choosing the provider from the
        /// file extension and which providers are registered.
        /// </summary>
        private string GetOleDbConnectionString()
        {
            var csBuilder = new OleDbConnectionStringBuilder();

            // HDR tells the provider whether the first row holds column names; IMEX=1 makes it
            // read mixed-type columns as text.
            var hdrYesNo = IsFirstRowHeader ? "; HDR=YES" : "; HDR=NO";
            // Only ".xls" files can use Jet, and only when Jet is registered; "book.xls" without
            // Jet, and any ".xlsx" or other extension, go to ACE.
            if (Path.GetExtension(DatabaseFile).Equals(".xls", StringComparison.OrdinalIgnoreCase) &&
                IsComClassRegistered("Microsoft.Jet.OleDB.4.0"))
            {
                csBuilder.Provider = "Microsoft.Jet.OleDB.4.0";
                csBuilder.Add("Extended Properties", @"Excel 8.0;IMEX=1" + hdrYesNo);
            }
            else
            {
                // ACE is the only remaining provider, so its absence ends the call with an
                // exception carrying the localized message.
                if (!IsComClassRegistered("Microsoft.ACE.OLEDB.12.0"))
                {
                    throw new AccessDataBaseEngineNotInstalledException(Resources.MicrosoftACE_NotInstalled);
                }

                csBuilder.Provider = "Microsoft.ACE.OLEDB.12.0";
                csBuilder.Add("Extended Properties", @"Excel 12.0 Xml;IMEX=1" + hdrYesNo);
            }

            csBuilder.DataSource = DatabaseFile;

            return csBuilder.ToString();
        }
    }

    /// <summary>
    /// Shared helpers: Excel-to-DataSet conversion used by both Excel adapters, plus JSON loading
    /// and conversion for DataRows.
    /// </summary>
    public static class DataAdaptersCommonHelper
    {
        /// <summary>
        /// Reading a sheet stops after this many consecutive blank rows.
        /// </summary>
        private const int _maxNumOfConsecutiveEmptyRows = 1000;
        #region Static methods
        /// <summary>
        /// Produces one DataTable per result set of the reader, in reader order; the do-while
        /// converts the current sheet before NextResult advances to the next one.
        /// </summary>
        public static DataSet GetFormattedDataSetFromReader(IExcelDataReader reader, bool isFirstRowHeader)
        {
            var dataSet = new DataSet();
            do
            {
                var dataTable = AsDataTable(reader, isFirstRowHeader);
                dataSet.Tables.Add(dataTable);
            } while (reader.NextResult());

            return dataSet;
        }

        /// <summary>
        /// Converts the reader's current sheet into a table of formatted strings with object-typed
        /// columns named from the first non-blank row.
        /// </summary>
        private static DataTable AsDataTable(this IExcelDataReader reader, bool isFirstRowHeader)
        {
            var dataTable = new DataTable { TableName = reader.Name };
            var rowIndex = 0;
            var emptyRowsCounter = 0;

            // Reading ends at the sheet's end or once 1000 blank rows in a row have been read; a
            // trailing blank run shorter than that is simply skipped.
            while (reader.Read() && emptyRowsCounter < _maxNumOfConsecutiveEmptyRows)
            {
                var rowValues = new object[reader.FieldCount];
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    // rowIndex only advances on non-blank rows. Leading blank rows therefore
                    // rebuild the columns, so the first non-blank row ends up naming them.
                    if (rowIndex == 0)
                    {
                        if (i == 0)
                        {
                            // Each row read while no row is stored yet rebuilds the column set
                            // from scratch.
                            dataTable.Columns.Clear();
                        }
                        var columnName = GetFormattedName(reader, i);
                        // Duplicate header texts get suffixes; the caption keeps the unsuffixed
                        // text.
                        var dataColumn = new DataColumn(GetUniqueColumnName(dataTable, columnName), typeof(object))
                        {
                            Caption = columnName
                        };
                        dataTable.Columns.Add(dataColumn);
                    }

                    // Every stored value is the cell's display text, not its typed value.
                    rowValues[i] = GetFormattedName(reader, i);
                }

                // A row whose cells all format to empty text is skipped and counted, never stored.
                if (rowValues.All(x => string.IsNullOrEmpty(x.ToString())))
                {
                    emptyRowsCounter++;
                    continue;
                }

                rowIndex++;
                dataTable.Rows.Add(rowValues);
                emptyRowsCounter = 0;
            }

            if (isFirstRowHeader && dataTable.Rows.Count > 0)
            {
                // In header mode the first stored row is the one that named the columns, so it is
                // removed from the data.
                dataTable.Rows.Remove(dataTable.Rows[0]);
            }

            return dataTable;
        }

        /// <summary>
        /// Formats cell i as Excel would show it, using its number format and the current culture.
        /// </summary>
        private static string GetFormattedName(IExcelDataReader reader, int i)
        {
            var value = reader.GetValue(i);
            var format = reader.GetNumberFormatString(i);
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            if (format == "d/m/yyyy")
            {
                // This one format is replaced by the current culture's short date pattern, so such
                // dates show in the local order.
                format = culture.DateTimeFormat.ShortDatePattern;
            }
            var name = format != null
                ? new ExcelNumberFormat.NumberFormat(format).Format(value, culture)
                : Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture);
            return name;
        }

        /// <summary>
        /// Appends _1, _2, … until the name is free: a third "Qty" column becomes "Qty_2".
        /// </summary>
        private static string GetUniqueColumnName(DataTable table, string name)
        {
            var uniqueName = name;
            var i = 1;
            while (table.Columns[uniqueName] != null)
            {
                uniqueName = string.Format("{0}_{1}", name, i);
                i++;
            }

            return uniqueName;
        }
        #endregion
        /// <summary>
        /// Returns the top-level "data" object from a JSON file; a missing or non-object "data"
        /// raises InvalidDataException.
        /// </summary>
        public static JObject LoadJsonDataElement(string filePath)
        {
            JObject root = JObject.Parse(File.ReadAllText(filePath));
            if (root["data"] is JObject data)
                return data;

            throw new InvalidDataException("JSON does not contain a valid 'data' object.");
        }
        /// <summary>
        /// Same as the file variant but parses a string and throws InvalidOperationException
        /// instead.
        /// </summary>
        public static JObject LoadJsonDataElementFromString(string eplanJsonData)
        {
            JObject root = JObject.Parse(eplanJsonData);

            if (root["data"] is JObject data)
                return data;

            throw new InvalidOperationException("JSON does not contain a valid 'data' object.");
        }
        /// <summary>
        /// Builds a row for table without adding it to the table, filling each column from
        /// dataObject converted to the column's DataType.
        /// </summary>
        public static DataRow CreateDataRowFromJson(JObject dataObject, DataTable table, Dictionary<string, string> propertyNameMap)
        {
            DataRow row = table.NewRow();

            foreach (DataColumn column in table.Columns)
            {
                // propertyNameMap maps a column name to a JSON property name; unmapped columns
                // read the property of the same name.
                string sourceName = propertyNameMap.TryGetValue(column.ColumnName, out string mapped)
                    ? mapped
                    : column.ColumnName;

                if (dataObject.TryGetValue(sourceName, out var token))
                {
                    row[column.ColumnName] = ConvertJsonTokenToClr(token, column.DataType);
                }
                else
                {
                    // A property absent from the JSON leaves the column as DBNull.
                    row[column.ColumnName] = DBNull.Value;
                }
            }

            return row;
        }
        /// <summary>
        /// Splits camel-case segments of a '/'-separated path into capitalized words:
        /// "partNumber/mainFunction" becomes "Part Number/Main Function".
        /// </summary>
        public static string EplanDataCamelCaseToNormal(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return input;

            string[] parts = input.Split('/');

            for (int i = 0; i < parts.Length; i++)
            {
                // A space goes before every capital except at the segment's start, so "ABC"
                // becomes "A B C".
                var temp = Regex.Replace(parts[i], "(?<!^)([A-Z])", " $1");
                if (!string.IsNullOrEmpty(temp))
                    parts[i] = char.ToUpper(temp[0]) + temp.Substring(1);
            }

            return string.Join("/", parts);
        }

        /// <summary>
        /// Converts a JSON token to the CLR type of a DataColumn, returning DBNull for JSON null,
        /// empty text, unparsable values or any thrown error.
        /// </summary>
        public static object ConvertJsonTokenToClr(JToken token, Type targetType)
        {
            try
            {
                // Handle null or JSON null/undefined
                if (token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
                    return DBNull.Value;

                // Strings
                if (targetType == typeof(string))
                    return token.ToString() is string s && !string.IsNullOrEmpty(s) ? (object)s : DBNull.Value;

                // Integers
                if (targetType == typeof(int) || targetType == typeof(long))
                {
                    // Parsing uses the current culture; a whole number converts directly.
                    if (long.TryParse(token.ToString(), out var longVal))
                        return Convert.ChangeType(longVal, targetType);
                    // Fractional text goes through Convert.ChangeType, which rounds to the nearest
                    // integer with ties to even: "3.7" gives 4 and "2.5" gives 2.
                    if (double.TryParse(token.ToString(), out var dblVal))
                        return Convert.ChangeType(dblVal, targetType);
                    return DBNull.Value;
                }

                // Floating point
                if (targetType == typeof(double))
                {
                    if (double.TryParse(token.ToString(), out var val))
                        return val;
                    return DBNull.Value;
                }

                // Boolean
                if (targetType == typeof(bool))
                {
                    if (bool.TryParse(token.ToString(), out var val))
                        return val;
                    return DBNull.Value;
                }

                // DateTime
                if (targetType == typeof(DateTime))
                {
                    if (DateTime.TryParse(token.ToString(), out var val))
                        return val;
                    return DBNull.Value;
                }

                // fallback: return string or DBNull.Value if empty
                var str = token.ToString();
                return !string.IsNullOrEmpty(str) ? (object)str : DBNull.Value;
            }
            catch
            {
                // Overflow in Convert.ChangeType, or a null token, also ends here as DBNull.
                return DBNull.Value;
            }
        }
    }
}
