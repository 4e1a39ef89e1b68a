/*
 * Provides the shared logic for database-backed data adapters, where a subclass supplies only
 * CreateDriverAdapter and Clone. Methods that touch the database each create a fresh driver
 * adapter and connection, which is disposed before they return. GetTablesInformation reads the
 * column schema to list tables with ordered columns. GetResultTableInfo describes either a custom
 * SQL result or the scheme's chosen table. GetDataTable loads rows, applies Query's filter, sort
 * and distinct settings in memory, and converts the result into a UdfDataTable of rich-text cells.
 * Failures are logged or wrapped in DataAdapterException with this adapter attached, and settings
 * persist through Serialize and Deserialize in a fixed field order.
 */
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.DateTimeData;
using PrintEngine.UDF.Properties;
using PrintEngine.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace PrintEngine.UDF.DataAdapters
{
    [Serializable]
    public abstract class DatabaseAdapterBase : IUdfDataAdapter, ICloneable, IUdfSerializable, IDatabaseAdapter
    {
        #region Consatant fields
        /// <summary>
        /// Database Schema for one fo the tables in the database
        /// </summary>
        protected const string DatabaseSchema_Tables = "Tables";

        /// <summary>
        /// Database Schema for the columns in the table
        /// </summary>
        protected const string DatabaseSchema_TablesColumns = "Columns";

        #endregion


        /// <summary>
        /// Called anew by each database method. The result supplies connections, parses schema
        /// rows, and is passed to Query when SQL text is built.
        /// </summary>
        public abstract DriverAdapter CreateDriverAdapter();

        public abstract DatabaseAdapterBase Clone();


        /// <summary>
        /// Capability defaults for a table-based SQL source; subclasses override the ones that
        /// differ.
        /// </summary>
        public virtual bool SupportFirstRowAsHeader => false;


        public virtual bool SupportDataDelimiter => false;


        public virtual bool SupportTables => true;


        public virtual bool SupportCustomSql => true;

        /// <summary>
        /// Returns true only when progId maps to a COM class whose registered server file exists on
        /// disk. It resolves the ProgID to a CLSID, opens CLSID\{guid} under HKEY_CLASSES_ROOT, and
        /// checks LocalServer32 and then InprocServer32. A missing key, an empty path or an absent
        /// file leads to false.
        /// </summary>
        public static Boolean IsComClassRegistered(String progId)
        {
            // Null when the ProgID is not registered, which skips straight to the final false.
            Type type = Type.GetTypeFromProgID(progId);

            String[] libExtentions = new String[] { ".dll", ".ocx", ".exe" };

            if (type != null)
            {
                Guid guid = type.GUID;

                using (var clsidKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("CLSID"))
                {
                    // The "B" format gives the braced GUID form used as the subkey name under
                    // CLSID.
                    using (var guidKey = clsidKey.OpenSubKey(guid.ToString("B")))
                    {
                        if (guidKey != null)
                        {
                            String[] serverTypes = new String[] { "LocalServer32", "InprocServer32" };

                            foreach (var serverType in serverTypes)
                            {
                                using (var serverKey = guidKey.OpenSubKey(serverType))
                                {
                                    if (serverKey != null)
                                    {
                                        // The key's default value holds the server path, which may
                                        // be followed by arguments.
                                        String path = serverKey.GetValue(String.Empty) as String;
                                        if (!String.IsNullOrEmpty(path))
                                        {
                                            foreach (var libExt in libExtentions)
                                            {
                                                // The path is cut just after the first .dll, .ocx or
                                                // .exe it contains, tried in that order. For
                                                // example, "C:\lib\srv.exe /automation" becomes
                                                // "C:\lib\srv.exe" before File.Exists. Because path
                                                // is reassigned, later extensions are searched in
                                                // the already shortened string.
                                                Int32 extInd = path.IndexOf(libExt, StringComparison.OrdinalIgnoreCase);
                                                if (extInd != -1)
                                                {
                                                    path = path.Substring(0, extInd + libExt.Length);
                                                    if (!String.IsNullOrEmpty(path) && File.Exists(path))
                                                    {
                                                        return true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        #region IUdfDataAdapter members
        /// <summary>
        /// Initializes a new instance of the DatabaseAdapterBase class with specified data base type to support
        /// </summary>
        /// <param name="dbType">A database type to support</param>
        public DatabaseAdapterBase(Guid typeId, DatabaseType dbType)
        {
            TypeId = typeId;
            SupportedDatabase = dbType;
            // Defaults to a comma; Deserialize overwrites it along with the other persisted
            // settings.
            Delimiters = ",";
            // Query must exist before Deserialize, which reads into this instance rather than
            // replacing it.
            Query = new QueryDefinition();
        }

        /// <summary>
        /// Gets a code of the database provider adapter type
        /// </summary>
        public virtual Guid TypeId { get; private set; }

        /// <summary>
        /// Gets the database type supported by the adapter.
        /// </summary>
        public virtual DatabaseType SupportedDatabase { get; private set; }

        /// <summary>
        /// Gets or sets a database connection string.
        /// </summary>
        public virtual string ConnectionString { get; set; }

        /// <summary>
        /// Gets or sets a database file where data is stored.
        /// </summary>
        public virtual string DatabaseFile { get; set; }

        /// <summary>
        /// Gets or sets a database query.
        /// </summary>
        public virtual QueryDefinition Query { get; set; }

        /// <summary>
        /// Gets a Delimiters character sequence
        /// </summary>
        public virtual string Delimiters { get; set; }

        /// <summary>
        /// Gets or sets information about whether first row is header.
        /// </summary>
        public virtual bool IsFirstRowHeader { get; set; }

        /// <summary>
        /// Hook used by GetTablesInformation to drop tables by name; the base accepts every name.
        /// </summary>
        public virtual bool IsTableNameValid(string tableName)
        {
            return true;
        }


        /// <summary>
        /// Gets a list of tables information in the database for data source.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="DataAdapterException"></exception>
        public virtual IEnumerable<DataSourceTableMetadata> GetTablesInformation(UdfDataScheme scheme)
        {
            // Keyed by "schema-name", so schema dbo and table Orders give "dbo-Orders", and
            // same-named tables in different schemas stay separate.
            var dictTables = new Dictionary<string, DataSourceTableMetadata>();

            try
            {
                DriverAdapter driverAdapter = CreateDriverAdapter();

                // Columns are buffered with their ordinal and attached to their tables only after
                // the loop. This way each table's columns end up sorted by position, whatever
                // order the schema rows come in.
                List<ColumnCashedData> columns = new List<ColumnCashedData>();
                using (DbConnection connection = driverAdapter.CreateConnection())
                {
                    connection.Open();

                    // Returns one row per column across all tables; the driver adapter extracts
                    // the table, schema and ordinal from each row.
                    DataTable dataSchemaTable = connection.GetSchema(DatabaseSchema_TablesColumns);

                    foreach (DataRow schemaRow in dataSchemaTable.Rows)
                    {
                        // A bad schema row is logged and skipped, so one unreadable column does
                        // not fail the whole listing.
                        try
                        {
                            string tableName;
                            string tableSchema;
                            int position;
                            driverAdapter.ExtractColumnTableData(schemaRow, out tableName, out tableSchema, out position);

                            if (!IsTableNameValid(tableName))
                            {
                                ProxyLogger.Instance.DebugFormat("{0} removed invalid table name {1}", nameof(DatabaseAdapterBase), tableName);
                                continue;
                            }

                            var tableKey = $"{tableSchema}-{tableName}";
                            DataSourceTableMetadata udfTableInfo;
                            // A table is registered on its first column row, even if
                            // CreateColumnInfo later returns null for all its columns, so a table
                            // may be listed with no columns.
                            if (!dictTables.TryGetValue(tableKey, out udfTableInfo))
                            {
                                udfTableInfo = new DataSourceTableMetadata(tableName, tableSchema, new List<DataSourceColumnMetadata>());
                                dictTables.Add(tableKey, udfTableInfo);
                            }

                            DataSourceColumnMetadata udfColumn = driverAdapter.CreateColumnInfo(schemaRow);
                            if (udfColumn != null)
                            {
                                columns.Add(new ColumnCashedData(udfTableInfo, udfColumn, position));
                            }
                        }
                        catch (Exception ex)
                        {
                            ProxyLogger.Instance.Error(ex);
                        }
                    }
                }

                // Grouping is by the metadata object stored in dictTables. Within a table, columns
                // at positions 3, 1, 2 are added as 1, 2, 3.
                foreach (var item in columns.GroupBy(x => x.TableInfo))
                {
                    var udfTableInfo = item.Key;

                    foreach (var column in item.OrderBy(x => x.ColumnPosition))
                    {
                        udfTableInfo.Columns.Add(column.ColumnInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure outside the per-row catch, such as creating the driver adapter or
                // opening the connection, is wrapped with this adapter attached.
                throw new DataAdapterException("Can not get tables information", this, ex);
            }

            // Tables are returned in dictionary enumeration order, not sorted by name.
            return dictTables.Values.ToArray();
        }
       
        /// <summary>
        /// Gets a data table extended information for specified data source table.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="DataAdapterException"></exception>
        public virtual DataSourceTableMetadata GetResultTableInfo(UdfDataScheme scheme)
        {
            try
            {
                // For custom SQL the result shape is unknown, so the statement runs with
                // SchemaOnly to read column names and types without fetching rows. Otherwise the
                // table already chosen in the scheme is returned as is.
                if (Query.IsCustomSql)
                {
                    DataSourceTableMetadata retVal = null;
                    DriverAdapter driverAdapter = CreateDriverAdapter();

                    using (DbConnection connection = driverAdapter.CreateConnection())
                    {
                        connection.Open();
                        using (DbCommand command = connection.CreateCommand())
                        {
                            command.CommandText = Query.CustomSql;
                            using (DbDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
                            {
                                DataTable dataSchemaTable = reader.GetSchemaTable();
                                // The schema is empty because a custom query result belongs to no
                                // schema; the name comes from the reader's schema table.
                                retVal = new DataSourceTableMetadata(dataSchemaTable.TableName, string.Empty);
                                foreach (DataRow schemaRow in dataSchemaTable.Rows)
                                {
                                    // DataType is stored as the CLR type's full name, such as
                                    // "System.DateTime", which CreatUdfDataTable compares against
                                    // to decide on date formatting.
                                    retVal.Columns.Add(new DataSourceColumnMetadata()
                                    {
                                        Name = (string)schemaRow["ColumnName"],
                                        DataType = ((Type)schemaRow[dataSchemaTable.Columns["DataType"]]).FullName,
                                    });
                                }
                            }
                        }
                    }

                    return retVal;
                }
                else
                {
                    return scheme.TableToUse;
                }
            }
            catch (Exception ex)
            {
                throw new DataAdapterException("Can not get data table", this, ex);
            }
        }

        /// <summary>
        /// Gets a data table extended information for specified data source table.
        /// </summary>
        /// <param name="tableInfo">A table info to retrieve the data from the database table.</param>
        /// <returns>A data table object which contains data.</returns>
        /// <exception cref="DataAdapterException"></exception>
        public virtual UdfDataTable GetDataTable(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            try
            {
                // Named after the source table, and ToTable below reuses the same name.
                DataTable retVal = new DataTable(tableInfo.Name);

                DriverAdapter driverAdapter = CreateDriverAdapter();

                using (DbConnection connection = driverAdapter.CreateConnection())
                {
                    connection.Open();
                    using (DbCommand command = connection.CreateCommand())
                    {
                        // Query builds the statement from the table name, the schema, its selected
                        // column names and the driver adapter.
                        command.CommandText = Query.GetSqlSelectStatement(tableInfo.Name, tableInfo.Schema, Query.ColumnNames, driverAdapter);
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            // All returned rows are read into memory; filtering, sorting and
                            // distinct are applied afterwards on the DataView, not in SQL.
                            retVal.Load(reader);
                        }
                    }
                }

                // Filter the rows if any criteria defined 
                if (Query.FilterCriteria != null && Query.FilterCriteria.Count > 0)
                {
                    try
                    {
                        // FilterCriteriaString must be a DataColumn expression. If it is invalid,
                        // the error is logged and the filter is cleared, so every loaded row is
                        // returned instead of the call failing.
                        retVal.DefaultView.RowFilter = Query.FilterCriteriaString;
                    }
                    catch (InvalidExpressionException ex)
                    {
                        ProxyLogger.Instance.Error(ex);
                        retVal.DefaultView.RowFilter = null;
                    }
                }
                // Sort rows if any criteria defined
                if (Query.SortCriteria != null && Query.SortCriteria.Count > 0)
                    retVal.DefaultView.Sort = Query.SortCriteriaString;

                DataSet dataSet = new DataSet();
                // With distinct set, ToTable keeps one row per unique combination of all loaded
                // columns, after filtering and sorting. For example, rows (A,1), (A,1), (B,2)
                // become two rows.
                bool isDistinctQuery = Query.IsDistinct;
                List<string> columnNames = new List<string>();
                foreach (DataColumn column in retVal.Columns)
                {
                    columnNames.Add(column.ColumnName);
                }

                // Passing every column name keeps the full column set while producing a detached
                // copy of the filtered, sorted view.
                UdfDataTable udfTable = this.CreatUdfDataTable(tableInfo, retVal.DefaultView.ToTable(tableInfo.Name, isDistinctQuery, columnNames.ToArray()));

                return udfTable;
            }
            catch (AccessDataBaseEngineNotInstalledException ex)
            {
                // The missing-engine exception passes through unwrapped so callers can handle it
                // separately; every other failure becomes a DataAdapterException.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new DataAdapterException("Can not get data table", this, ex);
            }
        }

        /// <summary>
        /// Retrieve a boolean value indicating whether specified table has data
        /// </summary>
        /// <param name="tableInfo">A table info to retrieve the data from the database table.</param>
        /// <returns></returns>
        /// <exception cref="DataAdapterException"></exception>
        public virtual bool TableHasData(DataSourceTableMetadata tableInfo, UdfDataScheme scheme)
        {
            try
            {
                DriverAdapter driverAdapter = CreateDriverAdapter();

                using (DbConnection connection = driverAdapter.CreateConnection())
                {
                    connection.Open();
                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = Query.GetSqlCountStatement(tableInfo.Name, tableInfo.Schema, driverAdapter);
                        // ExecuteScalar returns null when the query yields no rows;
                        // Convert.ToInt32 turns that into 0, so the table counts as empty.
                        int count = Convert.ToInt32(command.ExecuteScalar());

                        return count > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new DataAdapterException("Can not define whether table has data", this, ex);
            }
        }

        /// <summary>
        /// Gets SQL statement for specified data table
        /// </summary>
        /// <param name="tableName">A table name</param>
        /// <param name="schema">A schema name for the table name.</param>
        /// <returns>A string that represents the SQL statement.</returns>
        public virtual string GetSqlSelectStatement(string tableName, string schema)
        {
            try
            {
                // A new driver adapter is created only to build the statement; no connection is
                // opened.
                return Query.GetSqlSelectStatement(tableName, schema, Query.ColumnNames, CreateDriverAdapter());
            }
            catch (Exception ex)
            {
                throw new DataAdapterException("Can not get SQL statement", this, ex);
            }
        }

        /// <summary>
        /// Gets SQL count statement for specified data table
        /// </summary>
        /// <param name="tableName">A table name</param>
        /// <param name="schema">A schema name for the table name.</param>
        /// <returns>A string that represents the SQL statement.</returns>
        public virtual string GetSqlCountStatement(string tableName, string schema)
        {
            try
            {
                return Query.GetSqlCountStatement(tableName, schema, CreateDriverAdapter());
            }
            catch (Exception ex)
            {
                throw new DataAdapterException("Can not get SQL count statement", this, ex);
            }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// The non-generic ICloneable call routes to the typed abstract Clone, so both paths return
        /// the subclass's own copy.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion


        #region IUdfSerializable members
        /// <summary>
        /// Deserializes the adapter instance from a stream using the specific context.
        /// </summary>
        /// <param name="reader">A IUdfBinaryReader interface wraps a stream with specific methods to read.</param>
        /// <param name="context">A context describing source of the UDF template file.</param>
        public virtual void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            // Fields are read in exactly the order Serialize writes them; changing either side
            // alone breaks previously stored data.
            DatabaseFile = reader.ReadString();
            ConnectionString = reader.ReadString();
            Delimiters = reader.ReadString();
            IsFirstRowHeader = reader.ReadBoolean();
            Query.Deserialize(reader, context);
        }

        /// <summary>
        /// Serializes the adapter instance into a stream using the specific context.
        /// </summary>
        /// <param name="writer">A IUdfBinaryWriter interface wraps a stream with specific methods to write.</param>
        /// <param name="context">A context describing source of the UDF template file.</param>
        public virtual void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            // This write order defines the stored layout, and Query's own fields follow the
            // adapter's four values.
            writer.Write(DatabaseFile);
            writer.Write(ConnectionString);
            writer.Write(Delimiters);
            writer.Write(IsFirstRowHeader);
            Query.Serialize(writer, context);
        }
        #endregion

        #region Privates
        /// <summary>
        /// Creates UdfDataTable from DataTable and clones columns attributes from UdfTableInfo
        /// </summary>
        /// <param name="udfTableInfo">UDF specific information about data</param>
        /// <param name="dataTable">System DataTable class instance used as a paramentr to create UdfDataTable</param>
        /// <returns>UDF specific data table containing data and cloned from UdfTableInfo parameter</returns>
        /// <exception cref="DataSourceColumnMismatchException" />
        protected UdfDataTable CreatUdfDataTable(DataSourceTableMetadata udfTableInfo, DataTable dataTable)
        {
            // Every loaded column must appear in the table metadata; a single unknown column name
            // aborts the whole conversion.
            foreach (var column in dataTable.Columns)
            {
                if (!udfTableInfo.ColumnNames.Contains(column.ToString()))
                {
                    throw new DataSourceColumnMismatchException(Resources.DatabaseAdapterBase_CreatUdfDataTableException);
                }
            }

            // Metadata columns keep udfTableInfo's order, are filtered to those present in the
            // loaded data, and are cloned before use. Cell index i below therefore refers to
            // newColumns[i].
            DataSourceColumnMetadata[] newColumns = udfTableInfo.Columns.Where(x => dataTable.Columns.Contains(x.Name)).Select(x => x.Clone()).ToArray();
            DataSourceTableMetadata newUdfTableInfo = new DataSourceTableMetadata(udfTableInfo.Name, udfTableInfo.Schema, newColumns);

            UdfDataTable udf = new UdfDataTable();
            udf.TableInfo = newUdfTableInfo;

            // Values are fetched by column name, so the DataTable's own column order does not
            // matter; only the metadata order fixes each cell index.
            int columnCount = dataTable.Columns.Count;

            foreach (DataRow dataRow in dataTable.Rows)
            {
                UdfDataRow udfRow = udf.AddNewRow();
                for (int i = 0; i < columnCount; i++)
                {
                    // Each cell gets its own RichTextDocument holding the formatted text.
                    var newDoc = new RichTextDocument(); 
                    var column = newUdfTableInfo.Columns[i];
                    // Date columns are recognised by their stored type name matching
                    // typeof(DateTime).FullName, ignoring case.
                    if (column.DataType.Equals(typeof(DateTime).FullName, StringComparison.OrdinalIgnoreCase))
                    {
                        string dateTimeData = string.Empty;
                        try
                        {
                            DateTimeExpression dateTimeExpression = column.DateTimeFormatExpression;
                            if (dateTimeExpression != null)
                            {
                                // Each CommandToken is given this row's value and told not to use
                                // the current system time; the expression's Value then renders the
                                // formatted text.
                                foreach (DateTimeToken token in dateTimeExpression)
                                {
                                    if (token is CommandToken)
                                    {
                                        CommandToken commandToken = (CommandToken)token;
                                        commandToken.Date = Convert.ToDateTime(dataRow[column.Name]);
                                        commandToken.UseSystemDateTime = false;
                                    }
                                }
                                dateTimeData = dateTimeExpression.Value;
                            }
                            else
                            {
                                // Without a format expression, the date is rendered with
                                // DateTime.ToString in the current culture.
                                dateTimeData = Convert.ToDateTime(dataRow[column.Name]).ToString();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A value that cannot convert, such as DBNull from a null field, is
                            // logged and shown as its raw ToString text instead.
                            ProxyLogger.Instance.Error(ex);
                            dateTimeData = dataRow[column.Name].ToString();
                        }

                        newDoc.Text = dateTimeData; 
                    }
                    else
                    {
                        // Non-date values go through ReplaceUnicodeRepresentation, which turns
                        // _xHHHH_ escapes into characters.
                        var data = ReplaceUnicodeRepresentation(dataRow[column.Name].ToString());
                        newDoc.Text = data; 

                    }

                    udfRow.SetData(i, newDoc); 
                }
            }

            return udf;
        }

        /// <summary>
        /// Replaces each _xHHHH_ sequence with the character whose code is the four hex digits, so
        /// "Unit_x0020_Price" becomes "Unit Price". Null or empty input is returned unchanged. If
        /// any match holds non-hex characters, Convert throws before data is reassigned. The catch
        /// then logs the problem and returns the input with none of its escapes replaced.
        /// </summary>
        private string ReplaceUnicodeRepresentation(string data)
        {
            string regExPattern = "_x(.{4})_";
            try
            {
                if (!string.IsNullOrEmpty(data))
                {
                    var matches = Regex.IsMatch(data, regExPattern);
                    if (matches)
                    {
                        data = Regex.Replace(data, regExPattern, match =>
                        {
                            var unicodeValue = Convert.ToUInt32(match.Groups[1].Value, 16);
                            return Convert.ToChar(unicodeValue).ToString();
                        });
                    }
                }

                return data;
            }
            catch
            {
                ProxyLogger.Instance.ErrorFormat("Could not apply the RegEx '{0}' to the data '{1}' on source '{2}'.", regExPattern, data, DatabaseFile ?? ConnectionString);
                return data;
            }
        }
        #endregion
    }

    /// <summary>
    /// Holds a column with its owning table and ordinal until GetTablesInformation sorts the
    /// columns and attaches them after reading the schema.
    /// </summary>
    internal struct ColumnCashedData
    {
        internal ColumnCashedData(DataSourceTableMetadata tableInfo, DataSourceColumnMetadata columnInfo, int columnPosition)
        {
            TableInfo = tableInfo;
            ColumnInfo = columnInfo;
            ColumnPosition = columnPosition;
        }

        internal DataSourceTableMetadata TableInfo { get; set; }

        internal DataSourceColumnMetadata ColumnInfo { get; set; }

        internal int ColumnPosition { get; set; }
    }

}
