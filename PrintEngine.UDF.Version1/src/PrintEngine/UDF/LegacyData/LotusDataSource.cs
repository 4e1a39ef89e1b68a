/*
 * Lotus spreadsheet source that implements IConnectionStringDataSource by itself, through Jet OLE
 * DB with "Lotus WK3" extended properties. The constructors set the file path and then load the
 * tables. Loading opens a connection, lists the schema tables of type TABLE and runs a select on
 * each one to read column names and types from the reader schema. GetDataSet fills and caches a
 * DataSet for the requested table, sets filter and sort on its default view and returns a copy.
 * Unlike BaseDataSource, it keeps every column, byte-array columns included, and an exception on
 * any table propagates out of the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using PrintEngine.UDF.LinkedData;
using PrintEngine.UDF.LinkedData.SchemeObjects;
using PrintEngine.UDF.DataAdapters;

namespace PrintEngine.UDF.LegacyData
{
    [System.Obsolete("Duplicate of file in PE.LabelEditor.Object Creation Helper Classes.Database Datasources.  Used for opening LM 5.0 - LM 5.11 files.")]

    public class LotusDataSource : IConnectionStringDataSource
    {
        const string s_DataProviderInvariantName = "System.Data.OleDb";

        /// <summary>
        /// store path of file that the datasource was opened at
        /// </summary>
        private string m_FilePath;

        /// <summary>
        /// List of available tables available with data source
        /// </summary>
        private readonly List<Table> m_Tables;

        /// <summary>
        /// Gets list of available tables
        /// </summary>
        public System.Collections.Generic.IList<Table> Tables
        {
            // Returns the list built by LoadTables directly, not the read-only wrapper that
            // BaseDataSource.Tables returns.
            get { return m_Tables; }
        }

        /// <summary>
        /// DataSet Table Data
        /// </summary>
        public System.Data.DataSet Table
        {
            // The cached query result; its first table is renamed to the requested table's name so
            // later calls can detect a cache hit.
            get;
            set;
        }

        /// <summary>
        /// Clears the local table.
        /// </summary>
        public void ClearLocalTable()
        {
            // Forces the next GetDataSet call to query the file again.
            this.Table = null;
        }

        public DataSet GetDataSet(Table table, QueryDefinition queryDefinition)
        {
            if (Table == null || Table.Tables.Count == 0 || Table.Tables[0].TableName != table.Name)
            {
                Table = new DataSet();
                // The SELECT text comes from the query definition, using a driver adapter over the
                // same connection string. Fill opens and closes the connection itself.
                using (OleDbDataAdapter dataAdapter = new OleDbDataAdapter(queryDefinition.GetSqlSelectStatement(table.Name, table.Schema, null, new OleDbDriverAdapter(this.ConnectionString)), ConnectionString))
                {
                    dataAdapter.Fill(Table);
                }
                // Fill names the table generically, so renaming it is what makes the cache check
                // above match.
                Table.Tables[0].TableName = table.Name;
            }

            // No try/catch here, so an invalid filter expression throws straight to the caller.
            // Null criteria clear any earlier filter or sort on the cached view.
            if (queryDefinition.FilterCriteria != null)
                Table.Tables[0].DefaultView.RowFilter = queryDefinition.FilterCriteriaString;
            else
                Table.Tables[0].DefaultView.RowFilter = string.Empty;

            if (queryDefinition.SortCriteria != null)
                Table.Tables[0].DefaultView.Sort = queryDefinition.SortCriteriaString;
            else
                Table.Tables[0].DefaultView.Sort = string.Empty;

            DataSet returningTable = new DataSet();
            // The copy keeps only the filtered rows, in sort order, limited to table.ColumnNames
            // and made distinct when IsDistinct is set.
            returningTable.Tables.Add(Table.Tables[0].DefaultView.ToTable(table.Name, queryDefinition.IsDistinct, table.ColumnNames.ToArray()));
            return returningTable;
        }

        /// <summary>
        /// Gets the invariant name of the data provider that should be used
        /// for connecting to the source
        /// </summary>
        public string DataProviderInvariantName
        {
            get { return s_DataProviderInvariantName; }
        }

        /// <summary>
        /// Rebuilt on each access from m_FilePath, so it must be set before anything reads this
        /// property.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                OleDbConnectionStringBuilder connectionStringBuilder = new OleDbConnectionStringBuilder();
                connectionStringBuilder.Provider = "Microsoft.Jet.OleDB.4.0";
                connectionStringBuilder.DataSource = m_FilePath;
                connectionStringBuilder.Add("Extended Properties", "Lotus WK3");
                return connectionStringBuilder.ToString();
            }

        }

        /// <summary>
        /// Gets the file path location of the data source
        /// </summary>
        public string FilePath
        {
            get
            {
                return m_FilePath;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LotusDataSource"/> class.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public LotusDataSource(string filePath)
        {
            try
            {
                // The path is assigned first because LoadTables connects through ConnectionString,
                // which reads it.
                this.m_FilePath = filePath;
                Table = null;
                m_Tables = LoadTables();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public LotusDataSource(ConnectionInfo connectionInfo)
        {
            // Keeps only the DataSource of the given connection string; provider and properties
            // are rebuilt by ConnectionString.
            OleDbConnectionStringBuilder dbConnectionStringBuilder = new OleDbConnectionStringBuilder(connectionInfo.ConnectionString);
            m_FilePath = dbConnectionStringBuilder.DataSource;
            Table = null;
            m_Tables = LoadTables();
        }

        /// <summary>
        /// Method for retrieving a collection of all available tables
        /// </summary>
        /// <returns>
        /// Collection of available tables for the source
        /// </returns>
        private List<Table> LoadTables()
        {
            const string AppData_TablesTable = "Tables";
            const string AppDataTablesTypeFilter = "Table_Type = 'TABLE'";
            const string AppData_TableNameColumn = "Table_Name";
            const string AppData_DataTypeColumn = "DataType";
            const string AppData_ColumnNameColumn = "ColumnName";


            List<Table> tables = new List<Table>();
            string tableName = string.Empty;
            try
            {
                using (OleDbConnection newConnection = new OleDbConnection(ConnectionString))
                {
                    newConnection.Open();
                    DataTable metaData = newConnection.GetSchema(AppData_TablesTable);

                    // Keeps only the schema rows whose Table_Type is TABLE.
                    DataView tableView = new DataView(metaData) { RowFilter = AppDataTablesTypeFilter };

                    foreach (DataRowView tableData in tableView)
                    {
                        List<ColumnInfo> columnCollection = new List<ColumnInfo>();

                        tableName = tableData.Row[AppData_TableNameColumn].ToString();

                        columnCollection.Clear();
                        // The query is run only to obtain the reader's schema; no rows are read
                        // from it.
                        using (OleDbCommand cmd = new OleDbCommand("Select * from [" + tableName + "]", newConnection))
                        {
                            // GetSchemaTable has one row per result column. DataType holds a Type,
                            // whose ToString gives its full name, such as System.Double.
                            using (OleDbDataReader reader = cmd.ExecuteReader())
                            foreach (DataRow data in reader.GetSchemaTable().Rows)
                            {
                                ColumnInfo colData = new ColumnInfo();
                                colData.ColumnName = data[AppData_ColumnNameColumn].ToString();
                                colData.ColumnDataType = data[AppData_DataTypeColumn].ToString();
                                columnCollection.Add(colData);
                            }
                        }

                        // The schema is left empty, and GetDataSet later passes it to
                        // GetSqlSelectStatement.
                        tables.Add(new Table(tableName, string.Empty, columnCollection));
                    }
                    return tables;
                }
            }
            catch (InvalidOperationException)
            {
                // The partial list is discarded and the exception rethrown, so the constructor
                // fails and no instance is created; exception types not caught here propagate as
                // well.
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
    }
}
