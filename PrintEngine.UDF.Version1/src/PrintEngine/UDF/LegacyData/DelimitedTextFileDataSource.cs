/*
 * Reads a delimited text file as a single-table data source without going through OLE DB.
 * Construction runs through BaseDataSource, whose constructor calls the overridden LoadTables.
 * That reads the file once to infer the columns: names come from the header line or are F1, F2 and
 * so on, and each type is DateTime or string, judged from up to two sample rows. GetDataSet reads
 * the whole file again on its first call, or when a different table is asked for, and caches the
 * resulting DataTable in TableInMemory. Each call then sets filter and sort on that cached table's
 * default view and returns a copy holding only the table's listed columns.
 */
using System;
using PrintEngine.Common;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using PrintEngine.UDF.LinkedData;
using PrintEngine.Logging;
using PrintEngine.UDF.LinkedData.SchemeObjects;
using PrintEngine.UDF.DataAdapters;
using System.Diagnostics.Contracts;

namespace PrintEngine.UDF.LegacyData
{
    /// <summary>
    /// Data source that represents an csv or delimited data source
    /// </summary>
    [System.Obsolete("Duplicate of file in PE.LabelEditor.Object Creation Helper Classes.Database Datasources.  Used for opening LM 5.0 - LM 5.11 files.")]
    public class DelimitedTextFileDataSource : BaseDataSource
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DelimitedTextFileDataSource"/> class.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="delimiters">The delimiters.</param>
        public DelimitedTextFileDataSource(string filePath, char[] delimiters)
            : this(filePath, delimiters, false)
        {
        }

        /// <summary>
        /// The base constructor checks that the path is not null or empty, stores the arguments and
        /// then calls LoadTables, so a file that cannot be opened makes construction fail.
        /// </summary>
        public DelimitedTextFileDataSource(string filePath, char[] delimiters, bool isFirstRowHeader)
            : base(filePath, delimiters, isFirstRowHeader)
        {

        }

        /// <summary>
        /// Unpacks the connection info into path, delimiters and header flag, so this path behaves
        /// the same as building the source from a file path.
        /// </summary>
        public DelimitedTextFileDataSource(DelimitedFileConnectionInfo connectionInfo)
            : this(connectionInfo.FilePath, connectionInfo.Delimiters, connectionInfo.IsFirstRowHeader)
        {
        }

        #endregion

        /// <summary>
        /// Method to retreive the data for the table & queryDefinition
        /// </summary>
        /// <param name="table">table</param>
        /// <param name="queryDefinition">queryDefinition</param>
        /// <returns>The underlying data from the datasource</returns>
        public override DataSet GetDataSet(Table table, QueryDefinition queryDefinition)
        {
            // Reloads only when nothing is cached or the cached table has another name; the name
            // is set further down, so repeated calls for the same table reuse the parsed rows
            // until ClearLocalTable drops them.
            if (TableInMemory == null || TableInMemory.Tables.Count == 0 || TableInMemory.Tables[0].TableName != table.Name)
            {
                TableInMemory = new DataSet();

                // Tables holds the single table LoadTables yields; the name given here is replaced
                // by table.Name before the table is cached.
                DataTable localTable = new DataTable(Tables.FirstOrDefault().Name);

                // Runs the same column inference as at construction, rereading the file, so types
                // match the current file contents.
                List<ColumnInfo> columns = LoadColumns();

                foreach (ColumnInfo column in columns)
                {
                    DataColumn newColumn = new DataColumn();
                    newColumn.ColumnName = column.ColumnName;
                    // ColumnDataType is a full type name, either DateTime or String, which
                    // Type.GetType resolves back to the type.
                    newColumn.DataType = Type.GetType(column.ColumnDataType);
                    localTable.Columns.Add(newColumn);
                }

                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                using (FileStream file = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader inputReader = new StreamReader(file))
                    {
                        string line;
                        // Records are separated only by the two-character CRLF sequence, so a bare
                        // LF stays inside a line.
                        string[] lines = inputReader.ReadToEnd().Split(new string[] { "\r\n" }, StringSplitOptions.None);
                        // The header row, which names the columns, is skipped once.
                        bool skipHeader = IsFirstRowHeader;
                        foreach (var readLine in lines)
                        {
                            // The first element is dropped when the header flag is set, even if it
                            // is empty, before the empty-line check runs.
                            if (skipHeader)
                            {
                                skipHeader = false;
                                continue;
                            }
                            // Skips blank lines, including the empty element that Split yields
                            // after a final CRLF.
                            if (string.IsNullOrEmpty(readLine))
                            {
                                continue;
                            }

                            // Only spaces are trimmed; tabs and other whitespace at the ends stay
                            // in the line.
                            line = readLine.Trim(' ');
                            List<string> tokens = TextFileDataParser.SplitDelimitedData(line, Delimiters);
                            // Pads short lines: with 3 columns, the line "a,b" gives tokens a, b
                            // and an empty string, so every column gets a value.
                            for (int i = tokens.Count; i < localTable.Columns.Count; i++)
                            {
                                tokens.Add(String.Empty);
                            }

                            int columnCount = localTable.Columns.Count;
                            // Drops surplus tokens: with 3 columns, "a,b,c,d" loses d, because
                            // removing at index columnCount again and again shifts the later
                            // tokens down into that slot.
                            if (tokens.Count > columnCount)
                            {
                                int endValue = tokens.Count;
                                for (int i = columnCount; i < endValue; i++)
                                    tokens.RemoveAt(columnCount);
                            }
                            if (tokens.Count < columnCount)
                            {
                                int endValue = tokens.Count;
                                for (int i = endValue; i < columnCount; i++)
                                    localTable.Columns.RemoveAt(endValue);
                            }

                            for (int i = 0; i < localTable.Columns.Count; i++)
                            {
                                string token = tokens[i];
                                // Empty tokens become null, so no cell is handed an empty string
                                // that a DateTime column could not hold.
                                if (token == String.Empty)
                                {
                                    tokens[i] = null;
                                }
                                else
                                {
                                    var dataType = localTable.Columns[i].DataType;
                                    try
                                    {
                                        // Trial conversion to the column type. A token that fails
                                        // it, such as "abc" in a DateTime column, is nulled so
                                        // that Rows.Add does not throw on it.
                                        var value = TypeDescriptor.GetConverter(dataType).ConvertFromString(token);
                                    }
                                    catch (FormatException fe)
                                    {
                                        // For a blank token only the exception is logged, without
                                        // the type and token text.
                                        if (!string.IsNullOrWhiteSpace(token))
                                            ProxyLogger.Instance.Error(string.Format("Type: {0}| Token: {1} failed.", dataType.FullName, token), fe);
                                        else
                                            ProxyLogger.Instance.Error(fe);
                                        tokens[i] = null;
                                    }
                                }
                            }
                            // Tokens are positional, so token i fills column i.
                            localTable.Rows.Add(tokens.ToArray());
                        }
                    }
                }
                // Renaming to the requested name is what lets the cache check above match on later
                // calls.
                localTable.TableName = table.Name;

                TableInMemory.Tables.Add(localTable);
            }

            // Any non-null criteria list is applied as the filter. A null list clears the filter,
            // so a filter left on the cached view by an earlier call does not carry over.
            if (queryDefinition.FilterCriteria != null)
            {
                try
                {
                    TableInMemory.Tables[0].DefaultView.RowFilter = queryDefinition.FilterCriteriaString;
                }
                catch (EvaluateException evalEx)
                {
                    ProxyLogger.Instance.Debug(evalEx);
                    // Resets the view's filter before rethrowing, so a bad expression does not
                    // leave an earlier filter in place.
                    TableInMemory.Tables[0].DefaultView.RowFilter = null;
                    throw evalEx;
                }
            }
            else
                TableInMemory.Tables[0].DefaultView.RowFilter = string.Empty;

            if (queryDefinition.SortCriteria != null)
                TableInMemory.Tables[0].DefaultView.Sort = queryDefinition.SortCriteriaString;
            else
                TableInMemory.Tables[0].DefaultView.Sort = string.Empty;

            DataSet returningTable = new DataSet();
            // ToTable copies only the rows that pass the filter, in sort order, restricted to
            // table.ColumnNames, and removes duplicate rows when IsDistinct is set.
            returningTable.Tables.Add(TableInMemory.Tables[0].DefaultView.ToTable(table.Name, queryDefinition.IsDistinct, table.ColumnNames.ToArray()));
            return returningTable;
        }

        /// <summary>
        /// Loads the tables from given data source.
        /// Since, the text file is a single table database return th complete filename as the table name.
        /// </summary>
        /// <returns>
        /// list that contains metadata about the available tables in the datasource
        /// </returns>
        protected override IEnumerable<Table> LoadTables()
        {
            // LoadTables is an iterator, so this check and the column load run when the base
            // constructor enumerates it with ToList.
            ExceptionHelper.EnsureArgumentNotNull(this.Delimiters, "Delimiters");

            // The single table is named after the file name without its folder, for example
            // items.csv, and its schema is empty.
            Table table = new Table(Path.GetFileName(FilePath), string.Empty, LoadColumns());
            yield return table;
        }

        /// <summary>
        /// Load columns from the text file.
        /// </summary>
        /// <returns></returns>
        private List<ColumnInfo> LoadColumns()
        {
            // Infers the columns from the whole file: the count comes from the first line, and the
            // types come from up to two sample lines.
            List<ColumnInfo> columsCollection = new List<ColumnInfo>();

            using (FileStream file = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader inputReader = new StreamReader(file, true))
                {
                    string header = inputReader.ReadToEnd();

                    List<string> lines = header.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
                    if (lines.Count == 0)
                        return columsCollection;

                    // The first line sets the column count whether or not it is a header, so
                    // "Name,Date,Qty" gives 3 columns.
                    string headerLine = lines[0];
                    headerLine = headerLine.Trim(' ');
                    string[] columns = TextFileDataParser.SplitDelimitedData(headerLine, this.Delimiters).ToArray();

                    // Holds up to two sample values per column, indexed by column and then by
                    // sample.
                    string[,] data = new string[columns.Length, 2];

                    // With a header the samples come from the lines after it; without one, the
                    // first line is itself the first sample.
                    if (IsFirstRowHeader)
                        lines.RemoveAt(0);

                    // get first 2 lines to determine the data type
                    if (lines.Count >= 2)
                    {
                        string line;
                        int index = 0;
                        // Sampling needs at least two remaining lines. It skips lines whose token
                        // count differs from the column count and stops after two matching lines.
                        foreach (var current in lines)
                        {
                            if (index == 2)
                            {
                                break;
                            }

                            line = current.Trim(' ');
                            string[] toks = TextFileDataParser.SplitDelimitedData(line, this.Delimiters).ToArray();
                            if (toks.Length != columns.Length)
                            {
                                continue;
                            }

                            //start filling the data array
                            for (int j = 0; j < columns.Length; j++)
                            {
                                data[j, index] = toks[j];
                            }
                            index++;
                        }
                    }

                    //Look for DateTime to get the appropriate data type. If none, use string as the data type
                    for (int i = 0; i < columns.Length; i++)
                    {
                        ColumnInfo col = new ColumnInfo();
                        if (IsFirstRowHeader)
                        {
                            col.ColumnName = columns[i];
                        }
                        else
                        {
                            // Without a header, columns are numbered from 1: F1, F2, F3.
                            col.ColumnName = "F" + (i + 1).ToString(CultureInfo.InvariantCulture);
                        }
                        bool isDate = false;

                        // A column becomes DateTime only when every sample parses; a missing second
                        // sample makes it string. TryParse uses the current culture.
                        for (int j = 0; j <= 1; j++)
                        {
                            if (data[i, j] != null)
                            {
                                DateTime testValue;
                                if (DateTime.TryParse(data[i, j].ToString(), out testValue))
                                {
                                    //we found date, use DateTime as the data type
                                    isDate = true;
                                }
                                else
                                    isDate = false;
                            }
                            else
                                isDate = false;

                            // Stops at the first sample that is not a date, leaving isDate false.
                            if (!isDate) break;
                        }

                        // Only DateTime and String can arise here, and GetDataSet maps these names
                        // back to types.
                        if (isDate)
                            col.ColumnDataType = typeof(DateTime).FullName;
                        else
                            col.ColumnDataType = typeof(string).FullName;

                        columsCollection.Add(col);
                    }


                }
            }
            return columsCollection;
        }

        /// <summary>
        /// Empty because this source never opens an OLE DB connection; both LoadTables and
        /// GetDataSet are overridden to read the file directly.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                return string.Empty;
            }
        }

    }
}
