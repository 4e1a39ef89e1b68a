/*
 * Lets the shared database adapter code reach PostgreSQL over ODBC by wrapping an OdbcConnection
 * in the DbConnection API. The wrapper builds the ODBC connection from the given connection string
 * and owns it until disposal. Each supported member forwards straight to that connection. Open
 * must run before GetSchema or any command, since both use the wrapped connection. GetSchema logs
 * most failures and returns a table instead of throwing.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using PrintEngine.Logging;

namespace PrintEngine.UDF.DataAdapters
{
    /// <summary>
    /// Adapts an ODBC connection for PostgreSQL to DbConnection; connection string, database, data
    /// source, version and state members throw NotImplementedException, so only open, close,
    /// schema, commands and transactions can be used.
    /// </summary>
    public class PostGresDatabaseConnectionWrapper : DbConnection
    {
        /// <summary>
        /// Created once in the constructor; every forwarding member reads it.
        /// </summary>
        internal OdbcConnection odbcConnection { get; set; }

        public override string ConnectionString { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public override string Database => throw new NotImplementedException();

        public override string DataSource => throw new NotImplementedException();

        public override string ServerVersion => throw new NotImplementedException();

        public override ConnectionState State => throw new NotImplementedException();

        public PostGresDatabaseConnectionWrapper(string connectionString)
        {
            this.odbcConnection = new OdbcConnection(connectionString);
        }
        public override void ChangeDatabase(string databaseName)
        {
            this.odbcConnection.ChangeDatabase(databaseName);
        }

        public override void Close()
        {
            this.odbcConnection.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the wrapper also disposes the ODBC connection it owns, so a using
                // block around the wrapper closes the link.
                this.odbcConnection?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The collection name argument is ignored; it always returns column rows from
        /// information_schema.columns, leaving out "pg_" system schemas and information_schema
        /// itself.
        /// </summary>
        public override DataTable GetSchema(string columns)
        {
            DataTable dataTable = new DataTable();
            try
            {
                string sql = "SELECT * FROM information_schema.columns WHERE table_schema  NOT LIKE 'pg_%'AND table_schema  NOT LIKE 'information_schema'";
                using (OdbcCommand command = this.odbcConnection.CreateCommand())
                {
                    command.CommandText = sql;
                    using (OdbcDataReader dataReader = command.ExecuteReader())
                    {
                        // Load builds the table's columns from the result set, so they carry
                        // information_schema.columns names such as table_name and
                        // ordinal_position.
                        dataTable.Load(dataReader);
                    }
                }
            }
            catch (AccessDataBaseEngineNotInstalledException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {

                // Other errors are only logged, so the caller gets the table as it stands,
                // possibly with no rows.
                ProxyLogger.Instance.Error(ex);

            }
            return dataTable;
        }

        public override void Open()
        {
            odbcConnection.Open();
        }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return this.odbcConnection.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            // The command is an OdbcCommand bound to the inner connection, not to this wrapper.
            return odbcConnection.CreateCommand();
        }
    }
}
