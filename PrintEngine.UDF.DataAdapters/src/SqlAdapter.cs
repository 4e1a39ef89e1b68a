/*
 * Acts as the SQL database adapter. It chooses a driver adapter from the connection string and
 * reads facts out of that string: whether it targets Oracle, and the database name.
 */
using System;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using PrintEngine.UDF.Databinding;
using PrintEngine.Logging;



namespace PrintEngine.UDF.DataAdapters
{
    [Serializable]
    public class SqlAdapter : DatabaseAdapterBase
    {
        public SqlAdapter()
            : base(DataBindingConstants.SqlAdapterTypeId, DatabaseType.SQL)
        {
        }
        /// <summary>
        /// Table names containing '$' are rejected only for Oracle connections, which are detected
        /// by the MSDAORA.1 provider name in the connection string. Every other name passes.
        /// </summary>
        public override bool IsTableNameValid(string tableName)
        {
            if (IsOracleDatabase() && tableName.Contains("$"))
                return false;

            return true;
        }
        /// <summary>
        /// Sets the Query's notation as a side effect before the driver adapter is built, so SQL
        /// generated from Query afterwards uses bare identifiers.
        /// </summary>
        public override DriverAdapter CreateDriverAdapter()
        {
            // PostgreSQL takes bare identifiers, as Oracle does, not [bracketed] ones.
            if (DriverAdapter.IsPostGresSqlAdapter(ConnectionString))
                Query.QueryNotation = FieldSQLQueryNotation.Oracle;
            return DriverAdapter.CreateBasedOnConnectionString(ConnectionString);
        }

        /// <summary>
        /// Copies only ConnectionString into a fresh instance.
        /// </summary>
        public override DatabaseAdapterBase Clone()
        {
            SqlAdapter sqlAdapter = new SqlAdapter();
            sqlAdapter.ConnectionString = this.ConnectionString;
            return sqlAdapter;
        }

        public override string ToString()
        {
          return ConnectionString;
        }

        private bool IsOracleDatabase()
        {
            return ConnectionString.Contains("MSDAORA.1");
        }

        /// <summary>
        /// For MSDASQL strings the last character is dropped before ODBC parsing, and Database is
        /// read. Any other string is parsed as OLE DB, and Initial Catalog is read. A missing key
        /// gives empty text, and a malformed string's ArgumentException is logged before empty text
        /// is returned.
        /// </summary>
        public static string ExtractDbNameFromConnectionStr(string connectionString)
        {
            string dbName = string.Empty;
            try
            {
                DbConnectionStringBuilder connectionStrBuilder;
                if (connectionString.Contains("MSDASQL.1") || connectionString.Contains("MSDASQL"))
                {
                    connectionString = connectionString.Substring(0, (connectionString.Length - 1));
                    connectionStrBuilder = new OdbcConnectionStringBuilder(connectionString);

                    if (connectionStrBuilder.ContainsKey("Database") && connectionStrBuilder["Database"] != null)
                        dbName = connectionStrBuilder["Database"].ToString();
                }
                else
                {
                    connectionStrBuilder = new OleDbConnectionStringBuilder(connectionString);

                    if (connectionStrBuilder.ContainsKey("Initial Catalog") && connectionStrBuilder["Initial Catalog"] != null)
                        dbName = connectionStrBuilder["Initial Catalog"].ToString();
                }
            }
            catch (ArgumentException arg)
            {
                ProxyLogger.Instance.Error(arg);

                return dbName;
            }
            return dbName;
        }
    }
}
