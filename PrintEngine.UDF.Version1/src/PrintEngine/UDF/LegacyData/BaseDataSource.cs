using PrintEngine.Logging;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.LinkedData;
using PrintEngine.UDF.LinkedData.SchemeObjects;
using System;
using PrintEngine.Common;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace PrintEngine.UDF.LegacyData
{
    /// <summary>
    /// Base class for data sources
    /// </summary>
    [System.Obsolete("Duplicate of file in PE.LabelEditor.Object Creation Helper Classes.Database Datasources.  Used for opening LM 5.0 - LM 5.11 files.")]

    public abstract class BaseDataSource : IConnectionStringDataSource
    {
        /// <summary>
        /// Reprsents the schema name of the repseents the physical layout of the ole db tables
        /// </summary>
        private const string DatabaseSchema_TablesTable = "Tables";
        /// <summary>
        /// Reprsents the schema name of the column that represents the filter criteria
        /// </summary>
        private const string DatabaseSchema_TablesTypeFilter = "Table_Type = 'TABLE'";
        /// <summary>
        /// Reprsents the schema name of the column that represents the schema schema name of the table
        /// </summary>
        private const string DatabaseSchema_TableNameColumn = "Table_Name";
        /// <summary>
        /// Reprsents the schema name of the column that represents the schema schema name of the table
        /// </summary>
        private const string DatabaseSchema_TableSchemaColumn = "Table_Schema";
        /// <summary>
        /// Reprsents the schema name of the column that represents the schema data type of the column
        /// </summary>
        private const string DatabaseSchema_DataTypeColumn = "DataType";
        /// <summary>
        /// Reprsents the schema name of the column that represents the name of the column
        /// </summary>
        private const string DatabaseSchema_ColumnNameColumn = "ColumnName";

        /// <summary>
        /// Value to idenitfy wheteher the first row of table is header
        /// </summary>
        private readonly bool m_isFirstRowHeader;
        /// <summary>
        /// Field value to identify delimitres for data files
        /// </summary>
        private readonly IEnumerable<char> m_delimiters;

        /// <summary>
        /// Constant string represents the invariant name of provider that should be used
        /// to read the underlying data
        /// </summary>
        const string m_DataProviderInvariantName = "System.Data.OleDb";
        /// <summary>
        /// Field to save the file location
        /// </summary>
        private readonly string m_SourcePath;
        /// <summary>
        /// List of avaialble tables inside the data field
        /// </summary>
        private readonly List<Table> m_Tables;
        /// <summary>
        /// field maintainsthe datatable object of the source data
        /// </summary>
        private DataSet m_InternalTable;
        /// <summary>
        /// Connection string to access Database source files
        /// </summary>
        ConnectionInfo connectionInfo;
        #region Constructors
        /// <summary>
        /// Initializes a new instance of <see cref="BaseDataSource"/> class.
        /// </summary>
        /// <param name="filePath">file location path of the datasource</param>
        /// <param name="delimiters">character collection when using text delimited files</param>
        /// <param name="isFirstRowHeader">whether the first row of a text file names the columns</param>
        public BaseDataSource(string filePath, char[] delimiters, bool isFirstRowHeader = false)
        {
            // The constructor loads the table list at once through virtual members, so overrides
            // of ConnectionString, LoadTables, IsTableNameValid and GetQueryToRetrieveAllColumns
            // run before any derived constructor body. They must not rely on state set there.
            ExceptionHelper.EnsureArgumentNotNullOrEmpty(filePath, "filePath");

            m_isFirstRowHeader = isFirstRowHeader;
            m_SourcePath = filePath;
            m_delimiters = delimiters;
            m_InternalTable = null;
            // Opens the source once to read every table's columns. A failure opening the
            // connection escapes the constructor, while a failure on one table is only logged.
            m_Tables = LoadTables().ToList();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="BaseDataSource"/> class.
        /// </summary>
        /// <param name="connectionInfo">connection information the data connection to use for opening the datasource</param>
        public BaseDataSource(ConnectionInfo connectionInfo)
        {
            ExceptionHelper.EnsureArgumentNotNull(connectionInfo, "connectionInfo");

            // Must be assigned before LoadTables, because derived ConnectionString and
            // IsTableNameValid overrides read ConnectionInformation while the tables load.
            this.connectionInfo = connectionInfo;
            OleDbConnectionStringBuilder dbConnectionStringBuilder = new OleDbConnectionStringBuilder(connectionInfo.ConnectionString);
            // FilePath takes whatever the Data Source key names, so for a database connection it
            // is not a file.
            m_SourcePath = dbConnectionStringBuilder.DataSource;
            m_InternalTable = null;
            m_Tables = LoadTables().ToList();
        }
        #endregion

        /// <summary>
        /// Cache of the last loaded table, shared with derived classes. GetDataSet keys it only by
        /// the name of its first table.
        /// </summary>
        protected DataSet TableInMemory
        {
            get
            {
                return m_InternalTable;
            }
            set
            {
                m_InternalTable = value;
            }
        }

        /// <summary>
        /// Gets value that indicates whether the first row of the source is a header
        /// </summary>
        public bool IsFirstRowHeader
        {
            get
            {
                return m_isFirstRowHeader;
            }
        }

        /// <summary>
        /// Gets collection of delimiters characters used when using a Textfile
        /// </summary>
        public IEnumerable<char> Delimiters
        {
            get
            {
                return m_delimiters;
            }
        }

        /// <summary>
        /// Gets the file path location of the data source
        /// </summary>
        public string FilePath
        {
            get
            {
                return m_SourcePath;
            }
        }

        /// <summary>
        /// Gets connection information of the data source
        /// </summary>
        public ConnectionInfo ConnectionInformation
        {
            get { return connectionInfo; }
        }

        /// <summary>
        /// Method for retrieving a collection of all available tables
        /// </summary>
        /// <returns>
        /// Collection of available tables for the source
        /// </returns>
        public IList<Table> Tables
        {
            get
            {
                return new ReadOnlyCollection<Table>(m_Tables);
            }
        }

        /// <summary>
        /// Gets the invariant name of the data provider that should be used
        /// for connecting to the source
        /// </summary>
        public string DataProviderInvariantName
        {
            get { return m_DataProviderInvariantName; }
        }


        public virtual string ConnectionString
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Method for retrieving the data for the table & query definition
        /// </summary>
        /// <param name="tableInfo">table</param>
        /// <param name="queryDefinition">query definition</param>
        /// <returns>The underlying data from the datasource</returns>
        public virtual DataSet GetDataSet(Table tableInfo, QueryDefinition queryDefinition)
        {
            ExceptionHelper.EnsureArgumentNotNull(tableInfo, "tableInfo");
            ExceptionHelper.EnsureArgumentNotNull(queryDefinition, "queryDefinition");


            // Data is read from the source only when nothing is cached or the cached table has
            // another name. A later call for the same table reuses the cached rows, and only
            // filter, sort and column choice change.
            if (m_InternalTable == null || m_InternalTable.Tables.Count == 0 || m_InternalTable.Tables[0].TableName != tableInfo.Name)
            {
                m_InternalTable = new DataSet();
                using (OleDbDataAdapter adapter = new OleDbDataAdapter(queryDefinition.GetSqlSelectStatement(tableInfo.Name, tableInfo.Schema, null, new OleDbDriverAdapter(this.ConnectionString)), ConnectionString))
                {
                    adapter.Fill(m_InternalTable);
                }
                // The adapter names the filled table itself, so it is renamed to the requested
                // name for the cache check on the next call.
                m_InternalTable.Tables[0].TableName = tableInfo.Name;
            }

            // When criteria are null or empty, the RowFilter left on the cached view by an earlier
            // call is cleared.
            if (queryDefinition.FilterCriteria != null && queryDefinition.FilterCriteria.Count > 0)
            {
                try
                {
                    m_InternalTable.Tables[0].DefaultView.RowFilter = queryDefinition.FilterCriteriaString;
                }
                catch (EvaluateException evalEx)
                {
                    ProxyLogger.Instance.Debug(evalEx);
                    // Clears the bad expression so the cached view is usable on the next call. The
                    // EvaluateException still reaches the caller.
                    m_InternalTable.Tables[0].DefaultView.RowFilter = null;
                    throw;
                }
            }
            else
                m_InternalTable.Tables[0].DefaultView.RowFilter = string.Empty;

            if (queryDefinition.SortCriteria != null && queryDefinition.SortCriteria.Count > 0)
                m_InternalTable.Tables[0].DefaultView.Sort = queryDefinition.SortCriteriaString;
            else
                m_InternalTable.Tables[0].DefaultView.Sort = string.Empty;

            DataSet returningTable = new DataSet();
            // Custom SQL decides its own column set, so every loaded column is returned and
            // distinct is not applied.
            if (queryDefinition.IsCustomSql)
            {
                List<string> colNames = new List<string>();
                foreach (DataColumn col in m_InternalTable.Tables[0].Columns)
                {
                    colNames.Add(col.ColumnName);
                }
                bool distinct = false;
                returningTable.Tables.Add(m_InternalTable.Tables[0].DefaultView.ToTable(tableInfo.Name, distinct, colNames.ToArray()));
            }
            else
            {
                // Only tableInfo.ColumnNames are returned, in that order, with IsDistinct applied.
                // Each name must exist in the loaded table.
                returningTable.Tables.Add(m_InternalTable.Tables[0].DefaultView.ToTable(tableInfo.Name, queryDefinition.IsDistinct, tableInfo.ColumnNames.ToArray()));
            }
            return returningTable;
        }

        /// <summary>
        /// Clears out the local table.
        /// </summary>
        public void ClearLocalTable()
        {
            // The next GetDataSet call reads from the source again.
            m_InternalTable = null;
        }

        /// <summary>
        /// Loads the tables from given data source.
        /// </summary>
        /// <returns>
        /// list that contains metadata about the available tables in the datasource
        /// </returns>
        protected virtual IEnumerable<Table> LoadTables()
        {
            List<Table> tables = new List<Table>();
            using (OleDbConnection newConnection = new OleDbConnection(this.ConnectionString))
            {
                newConnection.Open();
                DataTable metaData = newConnection.GetSchema(DatabaseSchema_TablesTable);

                // Keeps only rows whose Table_Type is TABLE, so views and system tables are not
                // listed.
                DataView tableView = new DataView(metaData) { RowFilter = DatabaseSchema_TablesTypeFilter };

                foreach (DataRowView tableData in tableView)
                {
                    List<ColumnInfo> columnCollection = new List<ColumnInfo>();

                    string tableName = tableData.Row[DatabaseSchema_TableNameColumn].ToString();

                    if (!IsTableNameValid(tableName))
                        continue;

                    string tableSchema = tableData.Row[DatabaseSchema_TableSchemaColumn].ToString();
                    // The query runs only so the reader's schema table can describe the columns.
                    OleDbCommand cmd = new OleDbCommand(GetQueryToRetrieveAllColumns(tableName, tableSchema), newConnection);

                    try
                    {
                        using (cmd)
                        {
                            using (var dataReader = cmd.ExecuteReader())
                            {
                                // A table with no rows gets no columns but is still added to the
                                // list.
                                if (dataReader.HasRows)
                                {
                                    foreach (DataRow data in dataReader.GetSchemaTable().Rows)
                                    {
                                        var colData = CreateColumnInfo(data);
                                        if (colData != null)
                                            columnCollection.Add(colData);
                                    }
                                }
                            }
                        }

                        tables.Add(new Table(tableName, tableSchema, columnCollection));
                    }
                    catch (Exception ex)
                    {
                        ProxyLogger.Instance.Error(String.Format("Couldn't query table name {0}.{1}", tableName, Environment.NewLine), ex);
                    }
                }
            }
            return tables;
        }

        /// <summary>
        /// Columns whose type is byte[] are dropped from the column lists.
        /// </summary>
        private static readonly string nameOfByteArrayType = typeof(byte[]).FullName;

        /// <summary>
        /// Create a new Column Info object
        /// </summary>
        private static ColumnInfo CreateColumnInfo(DataRow dataRow)
        {
            object dataType = dataRow[DatabaseSchema_DataTypeColumn];
            // A column with no DataType value is kept.
            if (dataType != DBNull.Value && nameOfByteArrayType.Equals(dataType.ToString(), StringComparison.Ordinal))
                return null;
            return new ColumnInfo()
            {
                ColumnName = dataRow[DatabaseSchema_ColumnNameColumn].ToString(),
                ColumnDataType = dataType.ToString()
            };
        }

        /// <summary>
        /// Determines whether the given table name is valid.
        /// Used internally when building schema table list.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns>
        /// 	<c>true</c> if the given table name valid; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool IsTableNameValid(string tableName)
        {
            // The base accepts every name, and derived sources reject names of their own.
            return true;
        }

        protected virtual string GetQueryToRetrieveAllColumns(string tableName, string tableSchema)
        {
            // Closing brackets are doubled inside the quoted names. For example, schema dbo and
            // table a]b give "Select * from [dbo].[a]]b]", and an empty schema gives "Select *
            // from [a]]b]".
            if (string.IsNullOrEmpty(tableSchema))
                return string.Format("Select * from [{1}]", tableSchema, tableName.Replace("]", "]]"));
            else
                return string.Format("Select * from [{0}].[{1}]", tableSchema.Replace("]", "]]"), tableName.Replace("]", "]]"));
        }
    }
}
