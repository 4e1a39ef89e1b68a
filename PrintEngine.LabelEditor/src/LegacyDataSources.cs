/*
 * Legacy data sources that read table and column metadata from an OLE DB connection or a delimited
 * text file, and return filtered, sorted copies of a chosen table. BaseDataSource builds its table
 * list in its constructors by calling the virtual LoadTables. Subclasses steer it through
 * IsTableNameValid, GetQueryToRetrieveAllColumns and ConnectionString, which run during base
 * construction and so may rely only on state the base constructor has already set. GetDataSet
 * caches one whole table, refills it only when a different table name is asked for, then applies
 * the query's filter and sort to the cached DefaultView and copies columns out. LotusDataSource
 * implements the same interface on its own, and DatabaseDataSourcesHelper converts ODBC connection
 * strings and trims a table's columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Globalization;

using PrintEngine.Common;
using PrintEngine.Common.Framework.Properties;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.LinkedData.SchemeObjects;
using PrintEngine.Logging;
using PrintEngine.DataProviders;
using TextFileDataParser = PrintEngine.DataProviders.TextFileDataParser;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Holds a file path or connection info, the table list loaded once at construction, and a
    /// one-table cache that GetDataSet fills and ClearLocalTable empties.
    /// </summary>
    [Obsolete("DO NOT REMOVE !!! Used for opening LM 5.0 - LM 5.11 files.")]
    public abstract class BaseDataSource : IConnectionStringDataSource
    {
        #region Fields
        /// <summary>
        /// Names of the OLE DB schema collection and its columns that LoadTables reads, plus the
        /// row filter that keeps only schema rows whose Table_Type is TABLE, which leaves views
        /// out.
        /// </summary>
        private const string DatabaseSchema_TablesTable = "Tables";
        private const string DatabaseSchema_TablesTypeFilter = "Table_Type = 'TABLE'";
        private const string DatabaseSchema_TableNameColumn = "Table_Name";
        private const string DatabaseSchema_TableSchemaColumn = "Table_Schema";
        private const string DatabaseSchema_DataTypeColumn = "DataType";
        private const string DatabaseSchema_ColumnNameColumn = "ColumnName";

        // Source path on the file system
        private readonly string m_SourcePath;
        /// <summary>
        /// Only the path constructor sets these; the connection-info constructor leaves the header
        /// flag false and the delimiters null.
        /// </summary>
        private readonly bool m_isFirstRowHeader;
        private readonly IEnumerable<char> m_delimiters;

        /// <summary>
        /// Filled once during construction and only exposed through a read-only wrapper.
        /// </summary>
        private readonly List<Table> m_Tables;
        /// <summary>
        /// Holds at most the single table last fetched by GetDataSet; null means nothing is cached
        /// and the next call reloads.
        /// </summary>
        private DataSet m_InternalTable;

        private const string m_DataProviderInvariantName = "System.Data.OleDb";

        // The variable couldn't be readonly because we have deserialization
        // for this class, from elder Label Editors.
        private PrintEngine.UDF.ConnectionInfo connectionInfo;
        #endregion

        #region Constructor
        /// <summary>
        /// Throws on a null or empty path. The fields are assigned before LoadTables runs because
        /// overrides read FilePath, Delimiters and ConnectionString from inside that call.
        /// </summary>
        public BaseDataSource(string filePath, char[] delimiters, bool isFirstRowHeader = false)
        {
            ExceptionHelper.EnsureArgumentNotNullOrEmpty(filePath, "filePath", Resources.Global_Error_StringIsEmpty);

            m_isFirstRowHeader = isFirstRowHeader;
            m_SourcePath = filePath;
            m_delimiters = delimiters;
            m_InternalTable = null;
            m_Tables = LoadTables().ToList();
        }

        /// <summary>
        /// FilePath is taken from the Data Source key of the OLE DB connection string, and the
        /// connection info is kept so ConnectionString overrides can return it.
        /// </summary>
        public BaseDataSource(PrintEngine.UDF.ConnectionInfo connectionInfo)
        {
            ExceptionHelper.EnsureArgumentNotNull(connectionInfo, "connectionInfo");

            this.connectionInfo = connectionInfo;
            var connectionStringBuilder = new OleDbConnectionStringBuilder(connectionInfo.ConnectionString);
            m_SourcePath = connectionStringBuilder.DataSource;
            m_InternalTable = null;
            m_Tables = LoadTables().ToList();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Lets subclasses replace the cache with a table they build themselves, as the
        /// delimited-file source does.
        /// </summary>
        protected DataSet TableInMemory
        {
            get { return m_InternalTable; }
            set { m_InternalTable = value; }
        }

        public bool IsFirstRowHeader
        {
            get
            {
                return m_isFirstRowHeader;
            }
        }

        public IEnumerable<char> Delimiters
        {
            get
            {
                return m_delimiters;
            }
        }

        public string FilePath
        {
            get
            {
                return m_SourcePath;
            }
        }

        public PrintEngine.UDF.ConnectionInfo ConnectionInformation
        {
            get
            {
                return connectionInfo;
            }
        }
        #endregion

        #region IDataSource Members
        /// <summary>
        /// A new wrapper is created on each read; callers cannot add or remove tables, but the
        /// Table objects are the same instances held in the list.
        /// </summary>
        public IList<Table> Tables
        {
            get
            {
                return new System.Collections.ObjectModel.ReadOnlyCollection<Table>(m_Tables);
            }
        }

        public string DataProviderInvariantName
        {
            get
            {
                return m_DataProviderInvariantName;
            }
        }
        #endregion

        #region IConnectionStringDataSource Members

        /// <summary>
        /// The base returns an empty string; every OLE DB subclass overrides it, and LoadTables and
        /// GetDataSet open their connections with whatever this returns.
        /// </summary>
        public virtual string ConnectionString
        {
            get
            {
                return string.Empty;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reuses the cache when its first table has the requested name, so two calls for the same
        /// table query the source once, while a call for another table replaces the cache. Filter
        /// and sort are then set on the cached table's DefaultView, and the selected columns are
        /// copied into a new DataSet.
        /// </summary>
        public virtual DataSet GetDataSet(Table tableInfo, QueryDefinition queryDefinition)
        {
            ExceptionHelper.EnsureArgumentNotNull(tableInfo, "tableInfo");
            ExceptionHelper.EnsureArgumentNotNull(queryDefinition, "queryDefinition");

            if (m_InternalTable == null ||
                m_InternalTable.Tables.Count == 0 ||
                m_InternalTable.Tables[0].TableName != tableInfo.Name)
            {
                m_InternalTable = new DataSet();

                // The select text comes from the query definition, given the table name, schema
                // and a driver adapter built on the same connection string; the adapter opens and
                // closes its own connection.
                using (OleDbDataAdapter adapter = new OleDbDataAdapter(queryDefinition.GetSqlSelectStatement(tableInfo.Name, tableInfo.Schema, null, new OleDbDriverAdapter(ConnectionString)), ConnectionString))
                {
                    adapter.Fill(m_InternalTable);
                }
                // Renaming the filled table to the requested name is what lets the cache check
                // above match on the next call.
                m_InternalTable.Tables[0].TableName = tableInfo.Name;
            }

            // Criteria are applied only when the list is non-empty; otherwise the filter is
            // cleared so one left by an earlier call does not carry over to the shared cached
            // view.
            if (queryDefinition.FilterCriteria != null &&
                queryDefinition.FilterCriteria.Count > 0)
            {
                try
                {
                    // An invalid expression raises EvaluateException; the filter is reset before
                    // rethrowing so the cached view is left unfiltered for later calls.
                    m_InternalTable.Tables[0].DefaultView.RowFilter = queryDefinition.FilterCriteriaString;
                }
                catch (EvaluateException ex)
                {
                    ProxyLogger.Instance.Debug(ex);
                    m_InternalTable.Tables[0].DefaultView.RowFilter = null;
                    throw;
                }
            }
            else
            {
                m_InternalTable.Tables[0].DefaultView.RowFilter = string.Empty;
            }

            // Same rule as the filter: a null or empty sort list clears any sort left on the
            // cached view.
            if (queryDefinition.SortCriteria != null &&
                queryDefinition.SortCriteria.Count > 0)
            {
                m_InternalTable.Tables[0].DefaultView.Sort = queryDefinition.SortCriteriaString;
            }
            else
            {
                m_InternalTable.Tables[0].DefaultView.Sort = string.Empty;
            }

            // The result holds a copy made by ToTable, so changes made by callers do not reach the
            // cache.
            DataSet dataset = new DataSet();

            // If we are dealing with custom sql definition, we don't use the 
            // tableInfo because it's fake, we use all the columns that exist
            // in the management studio query
            if (queryDefinition.IsCustomSql)
            {
                // For custom SQL the table info carries no usable column list, so every column of
                // the filled table is copied, and the distinct flag is never applied.
                var columns = new List<string>();
                foreach (DataColumn item in m_InternalTable.Tables[0].Columns)
                {
                    columns.Add(item.ColumnName);
                }

                bool isDistinct = false;
                dataset.Tables.Add(m_InternalTable.Tables[0].DefaultView.ToTable(tableInfo.Name, isDistinct, columns.ToArray()));
            }
            else
            {
                // Only the table info's columns are copied, in that order, and duplicate rows are
                // removed when the query asks for distinct results.
                dataset.Tables.Add(
                   m_InternalTable.Tables[0].DefaultView.ToTable(tableInfo.Name, queryDefinition.IsDistinct, tableInfo.ColumnNames.ToArray()));
            }
            return dataset;
        }

        /// <summary>
        /// Forces the next GetDataSet to reload from the source even for the same table, for
        /// example after the data has changed.
        /// </summary>
        public void ClearLocalTable()
        {
            m_InternalTable = null;
        }
        #endregion

        #region Protected Inherited methods

        /// <summary>
        /// Opens one connection, lists the tables, and for each name the subclass accepts runs a
        /// select of all columns just to read the result's schema. A table that fails to query is
        /// logged and left out, while a failure to open the connection propagates out of the
        /// constructor.
        /// </summary>
        protected virtual IEnumerable<Table> LoadTables()
        {
            List<Table> tables = new List<Table>();

            using (OleDbConnection connection = new OleDbConnection(ConnectionString))
            {
                connection.Open();

                DataView dataView = new DataView(connection.GetSchema(DatabaseSchema_TablesTable));
                dataView.RowFilter = DatabaseSchema_TablesTypeFilter;

                foreach (DataRowView dataRowView in dataView)
                {
                    List<ColumnInfo> columns = new List<ColumnInfo>();

                    string tablename = dataRowView.Row[DatabaseSchema_TableNameColumn].ToString();

                    if (IsTableNameValid(tablename))
                    {
                        string tableSchema = dataRowView.Row[DatabaseSchema_TableSchemaColumn].ToString();
                        // The command is disposed by the using block inside the try, so a failed
                        // query still releases it.
                        OleDbCommand command = new OleDbCommand(GetQueryToRetrieveAllColumns(tablename, tableSchema), connection);

                        try
                        {
                            using (command)
                            {
                                using (OleDbDataReader reader = command.ExecuteReader())
                                {
                                    // Columns are read only when the table has rows, so an empty
                                    // table is listed with no columns.
                                    if (reader.HasRows)
                                    {
                                        foreach (DataRow schemaRow in reader.GetSchemaTable().Rows)
                                        {
                                            var column = CreateColumnInfo(schemaRow);
                                            if (column != null)
                                            {
                                                columns.Add(column);
                                            }
                                        }
                                    }
                                }
                            }

                            Table tbl = new Table(tablename, tableSchema, columns);
                            tables.Add(tbl);
                        }
                        catch (Exception ex)
                        {
                            ProxyLogger.Instance.Error(String.Format("Couldn't query table name {0}.{1}", tablename, Environment.NewLine), ex);
                        }
                    }
                }
            }

            return tables;
        }

        /// <summary>
        /// Full name of the byte-array type, compared with the text of each schema row's DataType
        /// value.
        /// </summary>
        private static readonly string nameOfByteArrayType = typeof(Byte[]).FullName;
        /// <summary>
        /// Returns null for byte-array columns so LoadTables leaves binary columns out; any other
        /// column keeps its name and the text form of its DataType.
        /// </summary>
        private static ColumnInfo CreateColumnInfo(System.Data.DataRow dataRow)
        {
            object dataType = dataRow[DatabaseSchema_DataTypeColumn];

            if (dataType != DBNull.Value && nameOfByteArrayType.Equals(dataType.ToString(), StringComparison.Ordinal))
            {
                return null;
            }
            else
            {
                return new ColumnInfo()
                {
                    ColumnName = dataRow[DatabaseSchema_ColumnNameColumn].ToString(),
                    ColumnDataType = dataType.ToString()
                };
            }
        }

        /// <summary>
        /// Hook for subclasses to hide schema entries; the base accepts every name.
        /// </summary>
        protected virtual bool IsTableNameValid(string tableName)
        {
            return true;
        }

        /// <summary>
        /// Wraps names in brackets and doubles any closing bracket inside them; for example schema
        /// dbo and table a]b give Select * from [dbo].[a]]b], and with no schema only [a]]b] is
        /// used.
        /// </summary>
        protected virtual string GetQueryToRetrieveAllColumns(string tableName, string tableSchema)
        {
            if (string.IsNullOrEmpty(tableSchema))
            {
                return string.Format("Select * from [{1}]", tableSchema, tableName.Replace("]", "]]"));
            }
            else
            {
                return string.Format("Select * from [{0}].[{1}]", tableSchema.Replace("]", "]]"), tableName.Replace("]", "]]"));
            }
        }
        #endregion
    }

    /// <summary>
    /// Reads a database file through OLE DB, using the connection string from connection info when
    /// one is given and otherwise building one from the file path.
    /// </summary>
    [Obsolete("DO NOT REMOVE !!! Used for opening LM 5.0 - LM 5.11 files.")]
    public class AccessDataSource : BaseDataSource
    {
        #region Constructor
        public AccessDataSource(string filePath)
            : base(filePath, null)
        {
        }

        public AccessDataSource(PrintEngine.UDF.ConnectionInfo connectionInfo)
            : base(connectionInfo)
        {
        }
        #endregion

        #region properties
        /// <summary>
        /// Called during base construction: for the path constructor ConnectionInformation is still
        /// null, so the string is built from FilePath, which is already set.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                // Case the connection string was fetched from a connection
                // manager, this takes a priority over building it
                if (base.ConnectionInformation != null && !string.IsNullOrEmpty(base.ConnectionInformation.ConnectionString))
                {
                    return base.ConnectionInformation.ConnectionString;
                }

                OleDbConnectionStringBuilder stringbuilder = new OleDbConnectionStringBuilder();
                // A case-insensitive .accdb extension selects the ACE 12.0 provider; every other
                // extension, including .mdb, selects Jet 4.0.
                stringbuilder.Provider = ".accdb".Equals(Path.GetExtension(base.FilePath), StringComparison.OrdinalIgnoreCase)
                    ? "Microsoft.ACE.OLEDB.12.0"
                    : "Microsoft.Jet.OleDB.4.0";
                stringbuilder.DataSource = FilePath;

                return stringbuilder.ToString();
            }
        }
        #endregion
    }

    /// <summary>
    /// Static helpers for turning an ODBC connection string into an OLE DB one and for pruning a
    /// table's columns to match another table.
    /// </summary>
    [Obsolete("DO NOT REMOVE !!! Used for opening LM 5.0 - LM 5.11 files.")]
    public static class DatabaseDataSourcesHelper
    {
        /// <summary>
        /// If the ODBC string has a fil key, a file-based OLE DB string is built from its dbq
        /// value. Otherwise an ODBC string is assembled from the extended properties, uid and pwd,
        /// a connection is opened to learn the server name, and a SQLOLEDB.1 string with matching
        /// credentials is returned. Reaching that server is therefore required.
        /// </summary>
        public static string GetOleDBFromOdbcConnectionString(String connectionString)
        {
            // The final character is always dropped before parsing; an empty input makes Substring
            // throw.
            connectionString = connectionString.Substring(0, connectionString.Length - 1);
            OdbcConnectionStringBuilder connectionStringBuilder = new OdbcConnectionStringBuilder(connectionString);
            StringBuilder odbcConnectionString = new StringBuilder();
            OleDbConnectionStringBuilder microsoftConnStr = new OleDbConnectionStringBuilder();

            String fil = GetValueByKey(connectionStringBuilder, "fil");

            if (!String.IsNullOrEmpty(fil))
            {
                String dbq = GetValueByKey(connectionStringBuilder, "dbq");
                microsoftConnStr.DataSource = dbq;

                // Only these two fil values set a provider; any other value returns a string with
                // a Data Source and no provider.
                if (fil.Equals("Excel 8.0", StringComparison.OrdinalIgnoreCase))
                {
                    microsoftConnStr.Provider = "Microsoft.Jet.OleDB.4.0";
                    microsoftConnStr.Add("Extended Properties", "Excel 8.0;IMEX=1");
                }

                if (fil.Equals("MS Access", StringComparison.OrdinalIgnoreCase))
                {
                    microsoftConnStr.Provider = "Microsoft.Jet.OleDB.4.0";
                }
            }
            else
            {
                // Anything but DSN in its first three characters, in any case, loses its first
                // character, so a value of xABC becomes ABC; a value shorter than three characters
                // makes Substring throw.
                String extendedProperties = GetValueByKey(connectionStringBuilder, "extended properties");

                if (!String.IsNullOrEmpty(extendedProperties))
                {

                    if (!extendedProperties.Substring(0, 3).Equals("DSN", StringComparison.OrdinalIgnoreCase))
                    {
                        extendedProperties = extendedProperties.Substring(1, extendedProperties.Length - 1);
                    }
                    odbcConnectionString.AppendFormat("{0};", extendedProperties);
                }

                // User and password go into both strings: the ODBC one only to open the probe
                // connection, the OLE DB one for the returned result.
                String uid = GetValueByKey(connectionStringBuilder, "uid");
                if (!String.IsNullOrEmpty(uid))
                {
                    odbcConnectionString.AppendFormat("UID={0};", uid);
                    microsoftConnStr.Add("User ID", uid);
                }
                String pwd = GetValueByKey(connectionStringBuilder, "pwd");
                if (!String.IsNullOrEmpty(pwd))
                {
                    odbcConnectionString.AppendFormat("PWD={0};", pwd);
                    microsoftConnStr.Add("Password", pwd);
                }
                String persistent = GetValueByKey(connectionStringBuilder, "persist security info");
                if (!String.IsNullOrEmpty(persistent))
                {
                    // Convert.ToBoolean accepts only true or false text and throws FormatException
                    // for other values.
                    microsoftConnStr.PersistSecurityInfo = Convert.ToBoolean(persistent);
                }
                String App = GetValueByKey(connectionStringBuilder, "app");
                if (!String.IsNullOrEmpty(App))
                {
                    microsoftConnStr.Add("Application Name", App);
                }

                // The data source is read from the opened ODBC connection and not from the input,
                // and the connection is closed as soon as it has been read.
                microsoftConnStr.Provider = "SQLOLEDB.1";
                using (OdbcConnection connection = new OdbcConnection(odbcConnectionString.ToString()))
                {
                    connection.Open();

                    microsoftConnStr.DataSource = connection.DataSource;
                }
            }

            return microsoftConnStr.ToString();
        }

        /// <summary>
        /// Returns the trimmed value, or an empty string when the key is missing or its value is
        /// empty, so callers test with IsNullOrEmpty alone.
        /// </summary>
        private static string GetValueByKey(OdbcConnectionStringBuilder source, string key)
        {
            if (source.ContainsKey(key) && !string.IsNullOrEmpty(source[key].ToString()))
            {
                return source[key].ToString().Trim();
            }
            return string.Empty;
        }

        /// <summary>
        /// Removes from tableToRestore every column whose name, ignoring case, is not found in
        /// tableToRestoreFrom; it never adds or reorders columns. For example, restoring A, B, C
        /// from a, c leaves A and C. Removals are collected first so Columns is not changed while
        /// being enumerated.
        /// </summary>
        public static void RestoreTableStructure(Table tableToRestore,
                                                      Table tableToRestoreFrom)
        {
            var originalColumns = tableToRestoreFrom.Columns.ToList();
            var columnsToDelete = new List<ColumnInfo>();

            foreach (var column in tableToRestore.Columns)
            {
                if (originalColumns.Find(c => (c.ColumnName.Equals(column.ColumnName, StringComparison.OrdinalIgnoreCase))) == null)
                {
                    columnsToDelete.Add(column);
                }
            }

            columnsToDelete.ForEach(c => tableToRestore.Columns.Remove(c));
        }
    }

    /// <summary>
    /// Reads a delimited text file directly, with no OLE DB: one table named after the file, with
    /// columns inferred from the first lines and values parsed on every GetDataSet cache miss.
    /// </summary>
    [Obsolete("DO NOT REMOVE !!! Used for opening LM 5.0 - LM 5.11 files.")]
    public class DelimitedTextFileDataSource : BaseDataSource
    {
        #region Constructor
        public DelimitedTextFileDataSource(string filePath, char[] delimiters)
            : this(filePath, delimiters, false)
        {
        }

        public DelimitedTextFileDataSource(string filePath, char[] delimiters, bool isFirstRowHeader)
            : base(filePath, delimiters, isFirstRowHeader)
        {
        }

        /// <summary>
        /// Copies path, delimiters and header flag from the connection info into the path-based
        /// constructor.
        /// </summary>
        public DelimitedTextFileDataSource(DelimitedFileConnectionInfo connectionInfo)
            : this(connectionInfo.FilePath, connectionInfo.Delimiters, connectionInfo.IsFirstRowHeader)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// On a cache miss the file is read twice, once by LoadColumns for the column layout and
        /// once here for the rows. The table is then filtered, sorted and copied out as in the base
        /// class.
        /// </summary>
        public override DataSet GetDataSet(Table table, QueryDefinition queryDefinition)
        {
            if (TableInMemory == null ||
                TableInMemory.Tables.Count == 0 ||
                TableInMemory.Tables[0].TableName != table.Name)
            {
                TableInMemory = new DataSet();
                // The table first takes the name of the single listed table and is renamed to the
                // requested name before caching.
                DataTable dataTable = new DataTable(Tables.FirstOrDefault().Name);
                foreach (var columnInfo in LoadColumns())
                {
                    #region creating table columns

                    DataColumn column = new DataColumn();
                    column.ColumnName = columnInfo.ColumnName;
                    // LoadColumns only produces full names of DateTime or String, so Type.GetType
                    // resolves both.
                    column.DataType = Type.GetType(columnInfo.ColumnDataType);

                    dataTable.Columns.Add(column);

                    #endregion
                }

                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader reader = new StreamReader(fs))
                    {
                        // Lines are split only on CR LF, so a file using bare LF endings is read
                        // as a single row.
                        string[] rows = reader.ReadToEnd().Split(new string[] { "\r\n" }, StringSplitOptions.None);

                        // A header row is skipped once; empty rows are always skipped.
                        bool skipHeader = IsFirstRowHeader;
                        foreach (var row in rows)
                        {
                            // The first row is skipped when it is a header, and empty rows,
                            // including the one left after a final line break, are skipped
                            // everywhere.
                            if (skipHeader || String.IsNullOrEmpty(row))
                            {
                                skipHeader = false;
                                continue;
                            }
                            else
                            {
                                // Short rows are padded with empty strings up to the column count,
                                // so every later index into tokens stays in range.
                                var tokens = TextFileDataParser.SplitDelimitedData(row.Trim(' '), Delimiters);

                                for (int i = tokens.Count; i < dataTable.Columns.Count; i++)
                                {
                                    tokens.Add(string.Empty);
                                }

                                // if the row contain more items then we should delete them
                                var minimumRows = dataTable.Columns.Count;
                                // Removing at the same index drops the surplus from the end; for
                                // example 5 tokens and 3 columns take two removals and keep the
                                // first three.
                                if (tokens.Count > minimumRows)
                                {
                                    int tokensCount = tokens.Count;
                                    for (int i = minimumRows; i < tokensCount; i++)
                                    {
                                        tokens.RemoveAt(minimumRows);
                                    }
                                }

                                // if the row contain les items then we should delete columns
                                if (tokens.Count < minimumRows)
                                {
                                    var tokensCount = tokens.Count;
                                    for (int i = tokensCount; i < minimumRows; i++)
                                    {
                                        dataTable.Columns.RemoveAt(tokensCount);
                                    }
                                }

                                #region modifying the data from tokens

                                // Empty tokens become null. Non-empty tokens are tried with the
                                // type converter of the column's type; one it rejects with
                                // FormatException is logged and nulled, while an accepted one is
                                // kept as text for Rows.Add. Other exception types are not caught
                                // here.
                                for (int i = 0; i < dataTable.Columns.Count; i++)
                                {
                                    string token = tokens[i];
                                    if (token == string.Empty)
                                    {
                                        tokens[i] = null;
                                    }
                                    else
                                    {
                                        var typ = dataTable.Columns[i].DataType;
                                        try
                                        {
                                            var convertedValue = TypeDescriptor.GetConverter(typ).ConvertFromString(token);
                                        }
                                        catch (FormatException formatEx)
                                        {
                                            // A token of only whitespace is logged without the
                                            // type-and-token message.
                                            if (!String.IsNullOrWhiteSpace(token))
                                            {
                                                ProxyLogger.Instance.Error(String.Format("Type: {0}| Token: {1} failed.", typ.FullName, token), formatEx);
                                            }
                                            else
                                            {
                                                ProxyLogger.Instance.Error(formatEx);
                                            }

                                            tokens[i] = null;
                                        }

                                    }
                                }

                                #endregion

                                // Values are added positionally, in column order.
                                dataTable.Rows.Add(tokens.ToArray());
                            }
                        }
                    }
                }

                dataTable.TableName = table.Name;
                TableInMemory.Tables.Add(dataTable);
            }

            // Unlike the base class, a non-null but empty criteria list is still applied; the same
            // holds for the sort below.
            if (queryDefinition.FilterCriteria != null)
            {
                try
                {
                    TableInMemory.Tables[0].DefaultView.RowFilter = queryDefinition.FilterCriteriaString;
                }
                catch (EvaluateException ex)
                {
                    ProxyLogger.Instance.Debug(ex);
                    // The filter is cleared before the exception is rethrown so the cached view is
                    // left unfiltered.
                    TableInMemory.Tables[0].DefaultView.RowFilter = null;
                    throw ex;
                }
            }
            else
            {
                TableInMemory.Tables[0].DefaultView.RowFilter = string.Empty;
            }

            if (queryDefinition.SortCriteria != null)
            {
                TableInMemory.Tables[0].DefaultView.Sort = queryDefinition.SortCriteriaString;
            }
            else
            {
                TableInMemory.Tables[0].DefaultView.Sort = string.Empty;
            }

            var dataSet = new DataSet();
            // There is no custom-SQL branch here: the table's own column names are always used.
            dataSet.Tables.Add(TableInMemory.Tables[0].DefaultView.ToTable(table.Name, queryDefinition.IsDistinct, table.ColumnNames.ToArray()));

            return dataSet;
        }

        #endregion

        #region Protected Inherited methods

        /// <summary>
        /// An iterator, so this body runs only when enumerated, which the base constructor does at
        /// once with ToList; a null delimiter set then throws during construction. The single table
        /// has an empty schema.
        /// </summary>
        protected override IEnumerable<Table> LoadTables()
        {
            ExceptionHelper.EnsureArgumentNotNull(Delimiters, "Delimiters");

            Table tbl = new Table(Path.GetFileName(FilePath), string.Empty, LoadColumns());
            yield return tbl;
        }

        /// <summary>
        /// The first line sets the column count. Names come from it when it is a header, otherwise
        /// F1, F2 and so on. Up to two following lines with the same token count are sampled, and a
        /// column is typed DateTime only when both samples parse as dates in the current culture;
        /// every other column is String.
        /// </summary>
        private List<ColumnInfo> LoadColumns()
        {
            List<ColumnInfo> columns = new List<ColumnInfo>();

            using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader reader = new StreamReader(fs, true))
                {
                    List<string> linesCollection = reader.ReadToEnd().Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
                    if (linesCollection.Count == 0)
                    {
                        return columns;
                    }

                    // The first line fixes the column count even when it holds data instead of a
                    // header.
                    string[] generatedColumns = TextFileDataParser.SplitDelimitedData(linesCollection[0].Trim(' '), Delimiters).ToArray();

                    // Two sample slots per column; slots left null mark samples that were never
                    // found.
                    string[,] columnAndValues = new string[generatedColumns.Length, 2];

                    if (IsFirstRowHeader)
                    {
                        linesCollection.RemoveAt(0);
                    }

                    // Sampling needs at least two lines left after the header, and the empty line
                    // after a final line break counts toward them. Lines whose token count differs
                    // from the column count are passed over, so with fewer than two matching lines
                    // every column ends up String.
                    if (linesCollection.Count >= 2)
                    {
                        int i = 0;

                        foreach (var line in linesCollection)
                        {
                            if (i == 2)
                            {
                                break;
                            }

                            var values = TextFileDataParser.SplitDelimitedData(line.Trim(' '), Delimiters).ToArray();

                            if (values.Length == generatedColumns.Length)
                            {
                                for (int j = 0; j < generatedColumns.Length; j++)
                                {
                                    columnAndValues[j, i] = values[j];
                                }
                                i++;
                            }
                        }
                    }

                    for (int i = 0; i < generatedColumns.Length; i++)
                    {
                        ColumnInfo column = new ColumnInfo();

                        if (IsFirstRowHeader)
                        {
                            column.ColumnName = generatedColumns[i];
                        }
                        else
                        {
                            // Invariant culture keeps the generated names as F1, F2 and so on
                            // whatever the current culture.
                            column.ColumnName = "F" + (i + 1).ToString(CultureInfo.InvariantCulture);
                        }

                        bool isDataColumn = false;
                        // Both sample slots must hold a parseable date; a missing sample or one
                        // failed parse makes the column String.
                        for (int j = 0; j <= 1; j++)
                        {
                            if (columnAndValues[i, j] != null)
                            {
                                DateTime dtDate;
                                if (DateTime.TryParse(columnAndValues[i, j].ToString(), out dtDate))
                                {
                                    isDataColumn = true;
                                }
                                else
                                {
                                    isDataColumn = false;
                                    break;
                                }
                            }
                            else
                            {
                                isDataColumn = false;
                                break;
                            }
                        }

                        if (isDataColumn)
                        {
                            column.ColumnDataType = typeof(DateTime).FullName;
                        }
                        else
                        {
                            column.ColumnDataType = typeof(String).FullName;
                        }

                        columns.Add(column);
                    }
                }
            }
            return columns;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Empty because this source never opens an OLE DB connection; it reads the file itself.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                return string.Empty;
            }
        }
        #endregion
    }

    /// <summary>
    /// Reads a workbook through OLE DB, building the connection string from the file path alone;
    /// connection info is used only to find that path.
    /// </summary>
    [Obsolete("DO NOT REMOVE !!! Used for opening LM 5.0 - LM 5.11 files.")]
    public class ExcelDataSource : BaseDataSource
    {
        #region Constructor
        public ExcelDataSource(string filePath)
            : base(filePath, null)
        {
        }

        public ExcelDataSource(PrintEngine.UDF.ConnectionInfo connectionInfo)
            : base(connectionInfo)
        {
        }
        #endregion

        #region Properties
        public override string ConnectionString
        {
            get
            {
                OleDbConnectionStringBuilder stringbuilder = new OleDbConnectionStringBuilder();
                // A case-insensitive .xlsx extension selects ACE 12.0 with the XML format and
                // HDR=YES; any other extension selects Jet 4.0 with the older format.
                if (Path.GetExtension(FilePath).Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
                {
                    stringbuilder.Provider = "Microsoft.ACE.OLEDB.12.0";
                    stringbuilder.Add("Extended Properties", "Excel 12.0 Xml;HDR=YES;IMEX=1");
                }
                else
                {
                    stringbuilder.Provider = "Microsoft.Jet.OleDB.4.0";
                    stringbuilder.Add("Extended Properties", "Excel 8.0;IMEX=1");
                }
                stringbuilder.DataSource = FilePath;

                return stringbuilder.ToString();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Hides schema entries whose names end in Print_Titles or Print_Area, end with an
        /// underscore, or contain _xlnm. or _xlnm#; everything else goes on to the base check.
        /// EndsWith here uses the current culture and is case-sensitive.
        /// </summary>
        protected override bool IsTableNameValid(string tableName)
        {
            if (tableName.EndsWith("Print_Titles") || tableName.EndsWith("Print_Area"))
            {
                return false;
            }

            if (tableName.EndsWith("_"))
            {
                return false;
            }

            if (tableName.Contains("_xlnm.") || tableName.Contains("_xlnm#"))
            {
                return false;
            }

            return base.IsTableNameValid(tableName);
        }
        #endregion
    }


    /// <summary>
    /// Implements the data-source interface without the base class but follows the same pattern:
    /// tables loaded at construction and a one-table cache. Tables returns the list itself and can
    /// be changed by callers.
    /// </summary>
    [Obsolete("DO NOT REMOVE !!! Used for opening LM 5.0 - LM 5.11 files.")]
    public class LotusDataSource : IConnectionStringDataSource
    {
        #region Fields
        private const string s_DataProviderInvariantName = "System.Data.OleDb";
        private string m_FilePath;
        private readonly List<Table> m_Tables;
        #endregion

        #region Constructor
        /// <summary>
        /// Loads the tables immediately, so any failure to open or read the file reaches the caller
        /// from the constructor.
        /// </summary>
        public LotusDataSource(string filePath)
        {
            try
            {
                m_FilePath = filePath;
                Table = null;
                m_Tables = LoadTables();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Only the Data Source key of the given OLE DB connection string is kept; the rest of that
        /// string is rebuilt by ConnectionString.
        /// </summary>
        public LotusDataSource(PrintEngine.UDF.ConnectionInfo connectionInfo)
        {
            var connectionStringBuilder = new OleDbConnectionStringBuilder(connectionInfo.ConnectionString);
            m_FilePath = connectionStringBuilder.DataSource;

            Table = null;
            m_Tables = LoadTables();
        }
        #endregion

        #region Properties
        public IList<Table> Tables
        {
            get
            {
                return m_Tables;
            }
        }

        /// <summary>
        /// The cached DataSet, public and settable; GetDataSet reuses it while its first table has
        /// the requested name.
        /// </summary>
        public DataSet Table
        {
            get;
            set;
        }

        public void ClearLocalTable()
        {
            Table = null;
        }

        /// <summary>
        /// Same flow as the base GetDataSet, except that non-null criteria are applied even when
        /// empty and an invalid filter expression propagates without resetting the cached view.
        /// </summary>
        public DataSet GetDataSet(Table table, QueryDefinition queryDefinition)
        {
            if (Table == null ||
                Table.Tables.Count == 0 ||
                Table.Tables[0].TableName != table.Name)
            {
                Table = new DataSet();

                using (OleDbDataAdapter adapter = new OleDbDataAdapter(queryDefinition.GetSqlSelectStatement(table.Name, table.Schema, null, new OleDbDriverAdapter(ConnectionString)), ConnectionString))
                {
                    adapter.Fill(Table);
                }
                Table.Tables[0].TableName = table.Name;
            }

            if (queryDefinition.FilterCriteria != null)
            {
                Table.Tables[0].DefaultView.RowFilter = queryDefinition.FilterCriteriaString;
            }
            else
            {
                Table.Tables[0].DefaultView.RowFilter = string.Empty;
            }

            if (queryDefinition.SortCriteria != null)
            {
                Table.Tables[0].DefaultView.Sort = queryDefinition.SortCriteriaString;
            }
            else
            {
                Table.Tables[0].DefaultView.Sort = string.Empty;
            }

            // The collection initializer adds a copy of the filtered view to a new DataSet,
            // leaving the cache unchanged.
            return new DataSet()
            {
                Tables = {Table.Tables[0].DefaultView.ToTable(table.Name,
                                                        queryDefinition.IsDistinct,
                                                        table.ColumnNames.ToArray())
                         }
            };
        }
        #endregion

        #region IConnectionStringDataSource Members

        public string DataProviderInvariantName
        {
            get
            {
                return s_DataProviderInvariantName;
            }
        }

        /// <summary>
        /// Built again on every read: the Jet 4.0 provider, the stored path, and a fixed
        /// extended-properties value for the spreadsheet format.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                var stringbuilder = new OleDbConnectionStringBuilder();
                stringbuilder.Provider = "Microsoft.Jet.OleDB.4.0";
                stringbuilder.DataSource = m_FilePath;
                stringbuilder.Add("Extended Properties", "Lotus WK3");
                return stringbuilder.ToString();
            }
        }

        #endregion

        #region Methods
        public string FilePath
        {
            get
            {
                return m_FilePath;
            }
        }

        /// <summary>
        /// Lists every schema row of type TABLE and reads each table's columns from a select of all
        /// its columns. Unlike the base class, there is no name filter, schema or binary-column
        /// exclusion, and any error stops the whole load and propagates from the constructor.
        /// </summary>
        private List<Table> LoadTables()
        {
            List<Table> tables = new List<Table>();
            string tableName = string.Empty;
            const string DatabaseSchemaTablesTable = "Tables";
            const string DatabaseSchemaColumnNamesColumn = "ColumnName";
            const string DatabaseSchemaDataTypeColumn = "DataType";
            const string DatabaseSchemaTableNameColumn = "Table_Name";
            const string DatabaseSchemaTablesTypeFilter = "Table_Type = 'TABLE'";

            try
            {
                using (OleDbConnection con = new OleDbConnection(ConnectionString))
                {
                    con.Open();
                    DataView datView = new DataView(con.GetSchema(DatabaseSchemaTablesTable));
                    datView.RowFilter = DatabaseSchemaTablesTypeFilter;

                    foreach (DataRowView dtaView in datView)
                    {
                        List<ColumnInfo> columns = new List<ColumnInfo>();

                        tableName = dtaView.Row[DatabaseSchemaTableNameColumn].ToString();
                        columns.Clear();

                        // The name is bracketed and any closing bracket inside it doubled, as in
                        // the base class.
                        using (OleDbCommand cmd = new OleDbCommand("Select * from [" + tableName.Replace("]", "]]") + "]", con))
                        {
                            using (OleDbDataReader reader = cmd.ExecuteReader())
                            foreach (DataRow r in reader.GetSchemaTable().Rows)
                            {
                                ColumnInfo col = new ColumnInfo();

                                col.ColumnName = r[DatabaseSchemaColumnNamesColumn].ToString();
                                col.ColumnDataType = r[DatabaseSchemaDataTypeColumn].ToString();
                                columns.Add(col);
                            }
                        }

                        tables.Add(new Table(tableName, string.Empty, columns));
                    }
                    return tables;
                }
            }
            catch (InvalidOperationException)
            {
                tables.Clear();
                throw;
            }
            catch (OleDbException)
            {
                tables.Clear();
                throw;
            }
            catch (ArgumentException)
            {
                tables.Clear();
                throw;
            }
        }
        #endregion
    }

    /// <summary>
    /// Reads a database named by connection info, converting an ODBC-based string to OLE DB and
    /// adjusting names and queries when the string names the MSDAORA.1 provider.
    /// </summary>
    [Obsolete("DO NOT REMOVE !!! Used for opening LM 5.0 - LM 5.11 files.")]
    public class SqlDataSource : BaseDataSource
    {
        #region Properties
        /// <summary>
        /// Set only when MSDAORA.1 appears in the connection string; otherwise it keeps the enum's
        /// default value.
        /// </summary>
        public FieldSQLQueryNotation SqlQueryNotation { get; private set; }

        #endregion

        #region Constructor
        /// <summary>
        /// The base constructor has already run LoadTables before this body runs, so the overrides
        /// below test the connection string themselves instead of reading SqlQueryNotation.
        /// </summary>
        public SqlDataSource(PrintEngine.UDF.ConnectionInfo connectionInfo)
            : base(connectionInfo)
        {
            if (this.IsOracleDatabase())
            {
                this.SqlQueryNotation = FieldSQLQueryNotation.Oracle;
            }
        }
        #endregion

        #region Protected methods overridden

        /// <summary>
        /// With the MSDAORA.1 provider, table names containing a dollar sign are left out of the
        /// table list.
        /// </summary>
        protected override bool IsTableNameValid(string tableName)
        {
            if (this.IsOracleDatabase())
            {
                if (tableName.Contains("$"))
                {
                    return false;
                }
            }

            return base.IsTableNameValid(tableName);
        }

        /// <summary>
        /// With the MSDAORA.1 provider, the query uses the plain schema.table form without
        /// brackets.
        /// </summary>
        protected override string GetQueryToRetrieveAllColumns(string tableName, string tableSchema)
        {
            if (this.IsOracleDatabase())
            {
                return string.Format("Select * from {0}.{1}", tableSchema, tableName);
            }

            return base.GetQueryToRetrieveAllColumns(tableName, tableSchema);
        }
        #endregion

        #region Properties
        /// <summary>
        /// An ODBC-based string is converted on every read, and that conversion can open an ODBC
        /// connection each time; GetDataSet reads this property twice on a cache miss.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                if (IsOdbcConnection())
                {
                    return DatabaseDataSourcesHelper.GetOleDBFromOdbcConnectionString(ConnectionInformation.ConnectionString);
                }
                else
                {
                    return base.ConnectionInformation.ConnectionString;
                }
            }
        }

        /// <summary>
        /// A case-sensitive substring test for the ODBC bridge provider name anywhere in the stored
        /// string.
        /// </summary>
        private bool IsOdbcConnection()
        {
            return ConnectionInformation.ConnectionString.Contains("MSDASQL");
        }

        /// <summary>
        /// A case-sensitive substring test for MSDAORA.1 anywhere in the stored connection string.
        /// </summary>
        private bool IsOracleDatabase()
        {
            return ConnectionInformation.ConnectionString.Contains("MSDAORA.1");
        }
        #endregion
    }
}
