using System;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using PrintEngine.UDF.DataAdapters;
using Xunit;

namespace DataSources.Tests
{
    /// <summary>
    /// Needs a PostgreSQL server with the psqlODBC driver ("PostgreSQL Unicode"); the server is set by
    /// PGHOST, PGPORT, PGDATABASE, PGUSER and PGPASSWORD (defaults: 127.0.0.1, 5432, labeltest,
    /// labeltest, labeltest). Each run works on a table of its own and drops it.
    /// </summary>
    public class PostgreSqlTests : IDisposable
    {
        private readonly string _odbc;
        private readonly string _table = "parts_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public PostgreSqlTests()
        {
            string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) is string v && v.Length > 0 ? v : fallback;
            _odbc = $"DRIVER={{PostgreSQL Unicode}};SERVER={Setting("PGHOST", "127.0.0.1")};PORT={Setting("PGPORT", "5432")};" +
                    $"DATABASE={Setting("PGDATABASE", "labeltest")};UID={Setting("PGUSER", "labeltest")};PWD={Setting("PGPASSWORD", "labeltest")}";
            Execute($"CREATE TABLE {_table} (code varchar(20), quantity integer, shipped date)");
            foreach (var row in new[] { new object[] { "P-2", 7, new DateTime(2021, 5, 6) }, new object[] { "P-1", 5, new DateTime(2021, 3, 4) } })
            {
                Execute($"INSERT INTO {_table} (code, quantity, shipped) VALUES (?, ?, ?)", row);
            }
        }

        public void Dispose()
        {
            Execute($"DROP TABLE IF EXISTS {_table}");
        }

        private void Execute(string sql, params object[] values)
        {
            using (var connection = new OdbcConnection(_odbc))
            using (var command = new OdbcCommand(sql, connection))
            {
                foreach (var value in values)
                {
                    command.Parameters.AddWithValue("?", value);
                }
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// SqlAdapter's PostgreSQL driver turns the OLE DB string into an ODBC one with
        /// OleDbConnectionStringBuilder, which Mono does not implement; from there on the driver works
        /// through PostGresDatabaseConnectionWrapper, which is what runs here.
        /// </summary>
        [Fact]
        public void PostgreSqlIsPickedAndItsColumnsAndRowsAreReadOverOdbc()
        {
            Assert.True(DriverAdapter.IsPostGresSqlAdapter($"Provider=MSDASQL.1;Extended Properties=\"{_odbc}\""));
            Assert.False(DriverAdapter.IsPostGresSqlAdapter("Provider=MSDASQL.1;Data Source=Inventory"));
            Assert.IsType<OleDbDriverAdapter>(DriverAdapter.CreateBasedOnConnectionString("Provider=SQLOLEDB;Data Source=127.0.0.1"));

            using (var connection = new PostGresDatabaseConnectionWrapper(_odbc))
            {
                connection.Open();
                var columns = connection.GetSchema("Columns").Rows.Cast<DataRow>()
                    .Where(r => (string)r["TABLE_NAME"] == _table)
                    .OrderBy(r => Convert.ToInt32(r["ORDINAL_POSITION"]))
                    .Select(r => (string)r["TABLE_SCHEMA"] + "." + r["COLUMN_NAME"]);
                Assert.Equal(new[] { "public.code", "public.quantity", "public.shipped" }, columns);

                using (var command = connection.CreateCommand())
                {
                    command.CommandText = $"SELECT code, quantity FROM \"public\".\"{_table}\" ORDER BY code";
                    var table = new DataTable();
                    using (var reader = command.ExecuteReader())
                    {
                        table.Load(reader);
                    }
                    Assert.Equal(new[] { "P-1:5", "P-2:7" }, table.Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1]));
                }
                connection.Close();
            }
        }
    }
}
