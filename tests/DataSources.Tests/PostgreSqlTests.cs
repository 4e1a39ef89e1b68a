using System;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Runtime.Serialization;
using PrintEngine.UDF;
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

        /// <summary>
        /// A filter and sort as SqlAdapter builds them for its PostgreSQL driver: with bare column names,
        /// which PostgreSQL takes ([bracketed] names are a syntax error there).
        /// </summary>
        [Fact]
        public void SqlAdapterFiltersAndSortsPostgreSqlRows()
        {
            Execute($"INSERT INTO {_table} (code, quantity, shipped) VALUES ('P-3', 9, '2021-07-08')");
            var source = new SqlAdapter { ConnectionString = $"Provider=MSDASQL.1;Extended Properties=\"{_odbc}\"" };
            source.Query.FilterCriteria.Add(new FilterCriteria { Field = "quantity", FieldType = typeof(long), Operator = FilterOperator.GreaterThan, Value = "6" });
            source.Query.SortCriteria.Add(new SortCriteria { Field = "code", SortOrder = FieldSortOrder.Descending });

            DriverAdapter driver;
            try
            {
                driver = source.CreateDriverAdapter();
            }
            catch (NotImplementedException)
            {
                // Mono has no OleDbConnectionStringBuilder (see above): the same driver over the ODBC string it would make.
                driver = (PostGresSqlAdapter)FormatterServices.GetUninitializedObject(typeof(PostGresSqlAdapter));
                typeof(DriverAdapter).GetProperty(nameof(DriverAdapter.ConnectionString)).SetValue(driver, _odbc);
            }

            var table = new DataTable();
            using (var connection = driver.CreateConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = source.Query.GetSqlSelectStatement(_table, "public", new[] { "code" }, driver);
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    table.Load(reader);
                }
            }
            Assert.Equal(new[] { "P-3", "P-2" }, table.Rows.Cast<DataRow>().Select(r => (string)r[0]));
        }

        [Fact]
        public void ConnectionStringEndingInSemicolonIsParsed()
        {
            var parameters = PostGresSqlAdapter.ParseConnectionString("Provider=MSDASQL.1;Data Source=Inventory;Extended Properties=\"DSN=Inventory;\"");
            Assert.Equal("Inventory", parameters["Data Source"]);
            Assert.Equal("MSDASQL.1", parameters["provider"]);
        }
    }
}
