using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using PrintEngine.Logging;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Properties;

namespace PrintEngine.UDF.DataAdapters;

/// <summary>
/// Text file adapter.
/// </summary>
[Serializable]
public class DelimitedTextFileAdapter : DatabaseAdapterBase
{
    /// <summary>
    /// Plain text files start with date/time inference turned off, so every column loads as string
    /// unless a caller opts in.
    /// </summary>
    public DelimitedTextFileAdapter()
        : base(DataBindingConstants.DelimitedTextFileAdapterTypeId, DatabaseType.Text)
    {
        PreProcessFile = null;
        DisableDateTimeFormatting = true;
    }

    #region public delegates

    /// <summary>
    /// Gets the reader after the file is opened and before any content is read, so it can consume
    /// leading lines such as a preamble.
    /// </summary>
    public delegate void PreProcessFileDelegate(StreamReader fs);

    #endregion public delegates

    #region public properties

    /// <summary>
    /// Gets a value indicating whether [support first row as header].
    /// </summary>
    /// <value>
    /// <c>true</c> if [support first row as header]; otherwise, <c>false</c>.
    /// </value>
    public override bool SupportFirstRowAsHeader
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Gets a value indicating whether [support data delimiter].
    /// </summary>
    /// <value>
    /// <c>true</c> if [support data delimiter]; otherwise, <c>false</c>.
    /// </value>
    public override bool SupportDataDelimiter
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance supports tables.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance supports tables; otherwise, <c>false</c>.
    /// </value>
    public override bool SupportTables
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance supports custom sql.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance supports custom sql; otherwise, <c>false</c>.
    /// </value>
    public override bool SupportCustomSql
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Gets or sets the encapsulator.
    /// </summary>
    /// <value>
    /// The encapsulator.
    /// </value>
    public char? Encapsulator { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether this instance disables parsing date time columns.
    /// TRUE to disable; otherwise FALSE.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance [disable do string conversion]; otherwise, <c>false</c>.
    /// </value>
    public bool DisableDateTimeFormatting { get; set; }

    #endregion public properties

    /// <summary>
    /// Invoked by both column discovery and data loading, so whatever it consumes is skipped
    /// consistently in both passes.
    /// </summary>
    public PreProcessFileDelegate PreProcessFile;

    /// <summary>
    /// Gets the table metadata.
    /// </summary>
    /// <returns></returns>
    public override IEnumerable<DataSourceTableMetadata> GetTablesInformation(UdfDataScheme scheme)
    {
        // A text file is exposed as exactly one table named after the file, with an empty schema.
        DataSourceTableMetadata table;

        // Because this method is an iterator, the file is read and any exception is raised only
        // when the caller starts enumerating.
        try
        {
            //only one table
            table = new DataSourceTableMetadata(Path.GetFileName(DatabaseFile), string.Empty, LoadColumns());
        }
        catch (Exception ex)
        {
            throw new DataAdapterException("Can not get tables information", this, ex);
        }

        yield return table;
    }

    /// <summary>
    /// Gets the column metadata.
    /// </summary>
    /// <returns></returns>
    private List<DataSourceColumnMetadata> LoadColumns()
    {
        List<DataSourceColumnMetadata> result = new List<DataSourceColumnMetadata>();

        try
        {
            using (FileStream fs = new FileStream(DatabaseFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // This reader detects a byte order mark, while the one in GetDataTable does not,
                // so the two passes can decode a non-UTF-8 file differently.
                using (StreamReader sr = new StreamReader(fs, true))
                {
                    if (PreProcessFile != null) PreProcessFile(sr);

                    // The whole file is read into memory, so memory use grows with file size.
                    string fileText = sr.ReadToEnd();
                    // If any CRLF is present, only CRLF counts as a line break; otherwise a lone
                    // CR and a lone LF each end a line.
                    string[] lineBreaks =
                                        fileText.Contains(
                                            "\r\n")
                                            ? new[] { "\r\n" }
                                            : new[] { "\r", "\n" };

                    List<string> lines = fileText.Split(lineBreaks, StringSplitOptions.None).ToList();

                    // Split always returns at least one element, so this never returns for an
                    // empty file; an empty file yields one column named from the empty first line.
                    if (lines.Count == 0)
                    {
                        return result;
                    }

                    //first line have the column names
                    string first = lines[0];
                    // Only spaces are trimmed; tabs stay, since a tab may itself be a delimiter.
                    first = first.Trim(new[] { ' ' });
                    // The first line decides the column count even when it is data rather than a
                    // header.
                    string[] firstLine = TextFileDataParser.SplitDelimitedData(first, Delimiters, Encapsulator).ToArray();

                    // used to store the fist and second token of each column for evaluating the possible type of column later.
                    string[,] firstSecondToken = new string[firstLine.Length, 2];

                    //if the first lines is the header then remove if from the list
                    if (IsFirstRowHeader)
                    {
                        lines.RemoveAt(0);
                    }

                    // Type sampling needs at least two lines after the header; with fewer, every
                    // column stays string.
                    if (lines.Count >= 2)
                    {
                        int tokenCount = 0;

                        // Rows whose token count differs from the first line are skipped, so the
                        // two samples can come from any later lines in the file.
                        foreach (string l in lines)
                        {
                            //list up to the first 2 lines after the header
                            if (tokenCount == 2)
                            {
                                break;
                            }

                            string line = l.Trim(new[] { ' ' });
                            string[] rawTokens = TextFileDataParser.SplitDelimitedData(line, Delimiters, Encapsulator).ToArray();

                            if (rawTokens.Length != firstLine.Length)
                            {
                                //inconsistent column delimiters for this row
                                continue;
                            }

                            //consistent columns through 3 rows - store tokens for later look ahead
                            for (int i = 0; i < firstLine.Length; i++)
                            {
                                firstSecondToken[i, tokenCount] = rawTokens[i];
                            }

                            tokenCount++;
                        }
                    }

                    for (int i = 0; i < firstLine.Length; i++)
                    {
                        DataSourceColumnMetadata infoCols = new DataSourceColumnMetadata();

                        string cn = firstLine[i];

                        // Header names are deduplicated case-insensitively by appending a counter,
                        // e.g. "Name", "name", "NAME" become "Name", "name1", "NAME2".
                        if (IsFirstRowHeader && !string.IsNullOrEmpty(cn))
                        {
                            //column name exists, no trailing or leading white space characters, no clash
                            if (ColumnExists(result, cn))
                            {
                                int newindex = 1;
                                string generatedName;

                                do
                                {
                                    generatedName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", cn, newindex);
                                    newindex++;
                                }
                                while (ColumnExists(result, generatedName));

                                cn = generatedName;
                            }
                        }
                        else
                        {
                            // With no header, or an empty header cell, the column is named by its
                            // 1-based position, e.g. the third column is "F3".
                            cn = "F" + (i + 1).ToString(CultureInfo.InvariantCulture);
                        }

                        infoCols.Name = cn;

                        bool infertoDateTime = false;

                        if (!DisableDateTimeFormatting)
                        {
                            // The column is DateTime only if every sampled token parses; a missing
                            // second sample makes it string.
                            for (int j = 0; j <= 1; j++)
                            {
                                string token = firstSecondToken[i, j];
                                if (token != null)
                                {
                                    //Skip date conversion if only three-digit numbers in current cell
                                    if (new Regex(@"\d+")
                                        .Matches(token.ToString())
                                        .OfType<Match>()
                                        .Any(x => x.Value.Length == 3))
                                    {
                                        infertoDateTime = false;
                                    }
                                    else
                                    {
                                        DateTime outDateTime;
                                        // Parsing uses the current culture, so the same file can
                                        // be typed differently on machines with different regional
                                        // settings.
                                        infertoDateTime = DateTime.TryParse(token.ToString(), out outDateTime);
                                    }
                                }
                                else
                                {
                                    infertoDateTime = false;
                                }

                                if (!infertoDateTime) break;
                            }
                        }

                        if (infertoDateTime)
                            infoCols.DataType = typeof(DateTime).FullName;
                        else
                            infoCols.DataType = typeof(string).FullName;

                        result.Add(infoCols);
                    }
                }
            }
        }
        catch (DirectoryNotFoundException ex)
        {
            // Every file access failure is rethrown as InvalidOperationException with the original
            // kept as inner exception; other exceptions pass through unchanged.
            throw new InvalidOperationException(ex.Message, ex);
        }
        catch (FileNotFoundException ex)
        {
            throw new InvalidOperationException(ex.Message, ex);
        }
        catch (PathTooLongException ex)
        {
            throw new InvalidOperationException(ex.Message, ex);
        }
        catch (IOException ex)
        {
            throw new InvalidOperationException(ex.Message, ex);
        }
        catch (System.Security.SecurityException ex)
        {
            throw new InvalidOperationException(ex.Message, ex);
        }
        catch (NotSupportedException ex)
        {
            throw new InvalidOperationException(ex.Message, ex);
        }
        catch (UnauthorizedAccessException ex)
        {
            throw new InvalidOperationException(ex.Message, ex);
        }
        catch (ArgumentOutOfRangeException ex)
        {
            throw new InvalidOperationException(ex.Message, ex);
        }

        return result;
    }

    /// <summary>
    /// Check whether the specified list of columns already contains a column with the given name.
    /// </summary>
    /// <param name="columsn">The columsn.</param>
    /// <param name="name">The name to search for sans case.</param>
    /// <returns>True if a column in the list matches the given name.</returns>
    private static bool ColumnExists(IEnumerable<DataSourceColumnMetadata> columsn, string name)
    {
        return columsn.Any(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Gets the data table.
    /// </summary>
    /// <returns></returns>
    public override UdfDataTable GetDataTable(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
    {
        //load each data type no matter what it is a string
        DataTable tempTable = new DataTable(tableInfo.Name);
        List<DataSourceColumnMetadata> cols = tableInfo.Columns.ToList();
        foreach (DataSourceColumnMetadata c in cols)
        {
            DataColumn col = new DataColumn();
            col.ColumnName = c.Name;
            // Type names come from LoadColumns or saved metadata; a name Type.GetType cannot
            // resolve returns null here.
            col.DataType = Type.GetType(c.DataType);
            tempTable.Columns.Add(col);
        }

        try
        {
            //try open the file and load data
            using (FileStream fs = new FileStream(DatabaseFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // No byte order mark detection here, unlike in LoadColumns.
                using (StreamReader sr = new StreamReader(fs))
                {
                    if (PreProcessFile != null) PreProcessFile(sr);

                    //build data table from file stream
                    this.ReadDataTableFromTextFile(tempTable, sr);
                }
            }
        }
        catch (Exception ex)
        {
            throw new DataAdapterException("Can not get data table", this, ex);
        }

        if (Query.FilterCriteria != null)
        {
            try
            {
                // Filter syntax follows DataView.RowFilter expressions and is checked against the
                // loaded column names.
                tempTable.DefaultView.RowFilter = Query.FilterCriteriaString;
            }
            catch (EvaluateException ex)
            {
                // The filter is cleared before the exception propagates so the view is not left
                // half-configured.
                tempTable.DefaultView.RowFilter = null; // reset filter

                throw ex;
            }
        }

        if (Query.SortCriteria != null)
        {
            tempTable.DefaultView.Sort = Query.SortCriteriaString;
        }

        // All columns are passed to ToTable so that IsDistinct compares whole rows.
        List<string> columnList = new List<string>();
        foreach (DataColumn c in tempTable.Columns)
        {
            columnList.Add(c.ColumnName);
        }

        //sort and distinct
        return CreatUdfDataTable(tableInfo, tempTable.DefaultView.ToTable(tableInfo.Name, Query.IsDistinct, columnList.ToArray()));
    }

    /// <summary>
	/// Reads the data table from text file.
	/// </summary>
	/// <param name="tempTable">Destination table.</param>
	/// <param name="fs">The text file.</param>
	private void ReadDataTableFromTextFile(DataTable tempTable, StreamReader fs)
    {
        string line;
        //get all the text content first
        string fileContents = fs.ReadToEnd();

        //determine possible line breaks: "\r\n" OR "\r or \n"
        string[] lineBreaks =
                            fileContents.Contains(
                                "\r\n")
                                ? new[] { "\r\n" }
                                : new[] { "\r", "\n" };

        //get all text data per line
        string[] fileContentsPerLine = fileContents.Split(lineBreaks, StringSplitOptions.None);

        //load each line*data and convert to the chosen data type
        //!! but only when they are the same number as the schema requires
        var lines = fileContentsPerLine.Where(l => !string.IsNullOrWhiteSpace(l));

        // Blank lines are removed before the header is skipped, so a leading blank line does not
        // take the header's place.
        if (this.IsFirstRowHeader)
            lines = lines.Skip(1);

        foreach (string l in lines)
        {
            line = l.Trim(new[] { ' ' });
            var dataSplit = TextFileDataParser.SplitDelimitedData(line, this.Delimiters, this.Encapsulator);

            //add missing tokens (InvalidOperationException -> Input data has less tokens than columns in file
            for (int i = dataSplit.Count; i < tempTable.Columns.Count; i++)
            {
                // Short rows are padded with empty strings, which later become nulls.
                dataSplit.Add(string.Empty);
            }

            //remove excess tokens (InvalidCastException: Input data has more tokens than columns in file-> add to error log
            int ColumnCount = tempTable.Columns.Count;
            if (dataSplit.Count > ColumnCount)
            {
                // Tokens beyond the column count are dropped from the end, e.g. 5 tokens in a
                // 3-column table keep the first 3.
                for (int i = dataSplit.Count; i > ColumnCount; i--)
                    dataSplit.RemoveAt(ColumnCount);
            }

            if (dataSplit.Count < ColumnCount)
            {
                int firstMissing = dataSplit.Count;
                for (int i = firstMissing; i < ColumnCount; i++)
                    tempTable.Columns.RemoveAt(firstMissing);
            }

            //validate data type
            for (int i = 0; i < tempTable.Columns.Count; i++)
            {
                // Empty tokens, including padded ones, are stored as null rather than as an empty
                // string.
                string value = dataSplit[i];

                //add empty string not allow
                if (value == String.Empty)
                {
                    dataSplit[i] = null;
                    continue;
                }

                Type colType = tempTable.Columns[i].DataType;
                object result;
                try
                {
                    // Conversion only checks the value; the untouched string in dataSplit is what
                    // goes into the row, and DataTable converts it again on Rows.Add.
                    result = System.ComponentModel.TypeDescriptor.GetConverter(colType).ConvertFromString(value);
                }
                catch (FormatException e)
                {
                    if (!String.IsNullOrWhiteSpace(value))
                        ProxyLogger.Instance.Error(string.Format("Type:{0}| Token:{1} failed.", colType.FullName, value), e);
                    else
                        ProxyLogger.Instance.Error(e);
                    // A value that fails conversion is logged and stored as null, so one bad cell
                    // does not reject the whole row.
                    dataSplit[i] = null;
                    continue;
                }
            }

            //populate rows
            tempTable.Rows.Add(dataSplit.ToArray());
        }
    }

    /// <summary>
    /// Checks whether a certain table has data
    /// </summary>
    /// <returns>True if it has data.</returns>
    public override bool TableHasData(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
    {
        try
        {
            using (FileStream fs = new FileStream(DatabaseFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    // An empty file, or a file that holds only a header line, counts as having no
                    // data.
                    if (sr.EndOfStream)
                    {
                        return false;
                    }

                    if (this.IsFirstRowHeader)
                    {
                        // A blank line after the header still counts as data here, although
                        // GetDataTable would skip it.
                        sr.ReadLine();
                        return !sr.EndOfStream;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            throw new DataAdapterException("Can not define whether table has data", this, ex);
        }
    }

    /// <summary>
    /// Creates the driver adapter.
    /// </summary>
    /// <returns></returns>
    public override DriverAdapter CreateDriverAdapter()
    {
        throw new System.NotSupportedException();
    }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        return DatabaseFile;
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns></returns>
    public override DatabaseAdapterBase Clone()
    {
        DelimitedTextFileAdapter clone = new DelimitedTextFileAdapter();
        clone.ConnectionString = ConnectionString;
        clone.DatabaseFile = DatabaseFile;
        clone.Encapsulator = Encapsulator;
        clone.DisableDateTimeFormatting = DisableDateTimeFormatting;
        clone.PreProcessFile = PreProcessFile;
        clone.Delimiters = Delimiters;
        clone.IsFirstRowHeader = IsFirstRowHeader;
        clone.Query = this.Query.Clone();

        return clone;
    }

    /// <summary>
    /// Deserializes the specified reader.
    /// </summary>
    /// <param name="reader">The reader.</param>
    /// <param name="context">Additional information about the serialization context.</param>
    public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
    {
        base.Deserialize(reader, context);
        // The read order must match Serialize: base fields, then Delimiters, then
        // IsFirstRowHeader, then (schema 62 on) Encapsulator and DisableDateTimeFormatting.
        Delimiters = reader.ReadString();
        IsFirstRowHeader = reader.ReadBoolean();
        if (context.UdfSchemaVersion >= 62)
        {
            string encapsulator = reader.ReadString();
            Encapsulator = encapsulator.Length > 0 ? encapsulator[0] : (char?)null;
            DisableDateTimeFormatting = reader.ReadBoolean();
        }
    }

    /// <summary>
    /// Serializes the specified writer.
    /// </summary>
    /// <param name="writer">The writer.</param>
    /// <param name="context">Additional information about the serialization context.</param>
    public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
    {
        base.Serialize(writer, context);
        writer.Write(this.Delimiters);
        writer.Write(this.IsFirstRowHeader);
        // An empty string stands for no encapsulator (schema 62).
        writer.Write(this.Encapsulator.HasValue ? this.Encapsulator.Value.ToString() : string.Empty);
        writer.Write(this.DisableDateTimeFormatting);
    }
}
