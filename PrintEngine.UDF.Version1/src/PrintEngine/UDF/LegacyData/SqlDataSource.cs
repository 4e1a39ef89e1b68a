using PrintEngine.UDF.LinkedData;
using PrintEngine.UDF.LinkedData.SchemeObjects;
using System;

namespace PrintEngine.UDF.LegacyData
{
    /// <summary>
    /// Database source built from ConnectionInfo. ODBC strings are turned into OLE DB strings
    /// whenever ConnectionString is read.
    /// </summary>
    [System.Obsolete("Duplicate of file in PE.LabelEditor.Object Creation Helper Classes.Database Datasources.  Used for opening LM 5.0 - LM 5.11 files.")]

    public class SqlDataSource : BaseDataSource
    {

        /// <summary>
        /// Gets value that indicates the underlying data source type and corresponding implementation to be used to build SQL queries
        /// </summary>
        public FieldSQLQueryNotation SqlQueryNotation { get; private set; }

        /// <summary>
        /// Initializes a new instance of <see cref="SqlDataSource"/> class.
        /// </summary>
        /// <param name="connectionInfo"></param>
        public SqlDataSource(ConnectionInfo connectionInfo)
            : base(connectionInfo)
        {
            //When using Oracle database we need to build SQL queries using oracle based notation
            if (IsOracleDatabase())
                SqlQueryNotation = FieldSQLQueryNotation.Oracle;
        }


        protected override bool IsTableNameValid(string tableName)
        {
            //we need to skip tables that have dollar (e.g. SYN$, WMSYS$) in their table names in case of oracle database
            if (IsOracleDatabase() && tableName.Contains("$"))
                return false;
            else
                return true;
        }

        /// <summary>
        /// Gets the query string that should be used to retrieve all columns of a given table
        /// </summary>
        /// <param name="tableName">name of the table</param>
        /// <param name="tableSchema">schema of the table</param>
        /// <returns>SQL query string</returns>
        protected override string GetQueryToRetrieveAllColumns(string tableName, string tableSchema)
        {
            //For Oracle database we need different select statement since it supports retrieval by table schema (e.g. HR.EMPLOYEES, SH.SALES etc.)
            if (IsOracleDatabase())
                return string.Format("Select * from {0}.{1}", tableSchema, tableName);
            else
                return base.GetQueryToRetrieveAllColumns(tableName, tableSchema);
        }

        public override string ConnectionString
        {
            get
            {
                // Each read converts again, and the conversion opens an ODBC connection. That
                // happens during table loading and on every GetDataSet call.
                if (IsOdbcConnection())
                {
                    return DatabaseDataSourcesHelper.GetOleDBFromOdbcConnectionString(ConnectionInformation.ConnectionString);
                }
                else
                    return ConnectionInformation.ConnectionString;
            }
        }

        private bool IsOdbcConnection()
        {
            // Case-sensitive substring test: any string containing MSDASQL counts as ODBC.
            return ConnectionInformation.ConnectionString.Contains("MSDASQL");
        }

        /// <summary>
        /// Determines whether oracle database is loaded using this data source when overriden
        /// </summary>
        /// <returns></returns>
        private bool IsOracleDatabase()
        {
            // Only the MSDAORA.1 provider text, matched by case, marks a source as Oracle.
            return ConnectionInformation.ConnectionString.Contains("MSDAORA.1");
        }
    }
}
