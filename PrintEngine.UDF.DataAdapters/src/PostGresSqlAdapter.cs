/*
 * Adapts a PostgreSQL source that arrives as an OLE DB connection string but is reached through
 * ODBC. The constructor rewrites the string into ODBC form, CreateConnection wraps it in a
 * PostGresDatabaseConnectionWrapper, and QuoteIdentifier unwraps that wrapper's ODBC connection
 * for an OdbcCommandBuilder. Column schema rows are read the same way as in the OLE DB adapter,
 * but DATA_TYPE is treated as an ODBC SQL type code and mapped through the nested SqlDataType
 * table. ParseConnectionString is a separate helper that splits any connection string into a
 * case-insensitive key/value map.
 */
using PrintEngine.UDF.Databinding;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Globalization;
using System.Linq;


namespace PrintEngine.UDF.DataAdapters
{
    public class PostGresSqlAdapter : DriverAdapter
    {
        /// <summary>
        /// The base receives the converted ODBC string, so ConnectionString holds ODBC syntax from
        /// here on.
        /// </summary>
        public PostGresSqlAdapter(string oleDbConnectionString)
            : base(GetOdbcConnectionString(oleDbConnectionString))
        {
        }

        public override DbConnection CreateConnection()
        {
            return new PostGresDatabaseConnectionWrapper(ConnectionString);
        }

        public override void ExtractColumnTableData(DataRow columnMetadata, out string tableName, out string schema, out int columnPosition)
        {
            tableName = Convert.ToString(columnMetadata["TABLE_NAME"]);
            schema = Convert.ToString(columnMetadata["TABLE_SCHEMA"]);
            columnPosition = Convert.ToInt32(columnMetadata["ORDINAL_POSITION"]);
        }

        /// <summary>
        /// Follows the same flow as the OLE DB adapter: it returns null when the base
        /// SupportedDbType check rejects DATA_TYPE, and otherwise the code picks a .NET type name.
        /// Here TINYINT maps to byte rather than long, and any unlisted code, for example 12, is
        /// kept as its number text "12".
        /// </summary>
        public override DataSourceColumnMetadata CreateColumnInfo(DataRow columnMetadata)
        {
            object dataType = columnMetadata["DATA_TYPE"];
            if (!SupportedDbType(dataType))
                return null;
            DataSourceColumnMetadata columnMeta = new DataSourceColumnMetadata();
            columnMeta.Name = columnMetadata["COLUMN_NAME"].ToString();
            int iDataType;
            if (Int32.TryParse(dataType.ToString(), out iDataType))
            {
                switch (iDataType)
                {
                    case SqlDataType.TYPE_DATE:
                    case SqlDataType.TYPE_TIME:
                    case SqlDataType.TYPE_TIMESTAMP:
                        columnMeta.DataType = typeof(DateTime).FullName;
                        break;
                    case SqlDataType.LONGVARCHAR:
                    case SqlDataType.WLONGVARCHAR:
                    case SqlDataType.WCHAR:
                    case SqlDataType.CHAR:
                    case SqlDataType.WVARCHAR:
                        columnMeta.DataType = typeof(string).FullName;
                        break;
                    case SqlDataType.SMALLINT:
                    case SqlDataType.INTEGER:
                    case SqlDataType.BIGINT:
                        columnMeta.DataType = typeof(long).FullName;
                        break;
                    case SqlDataType.BIT:
                        columnMeta.DataType = typeof(bool).FullName;
                        break;
                    case SqlDataType.NUMERIC:
                    case SqlDataType.DECIMAL:
                        columnMeta.DataType = typeof(decimal).FullName;
                        break;
                    case SqlDataType.DOUBLE:
                        columnMeta.DataType = typeof(double).FullName;
                        break;
                    case SqlDataType.REAL:
                        columnMeta.DataType = typeof(float).FullName;
                        break;
                    case SqlDataType.GUID:
                        columnMeta.DataType = typeof(Guid).FullName;
                        break;
                    case SqlDataType.TINYINT:
                        columnMeta.DataType = typeof(byte).FullName;
                        break;
                    default:
                        columnMeta.DataType = dataType.ToString();
                        break;
                }
            }
            else
            {
                columnMeta.DataType = dataType.ToString();
            }
            return columnMeta;
        }

        public override string QuoteIdentifier(string identifier, DbConnection connection)
        {
            // Quoting goes through the raw ODBC connection held by the wrapper, so the connection
            // passed in must be one made by CreateConnection. Any other DbConnection fails the
            // cast.
            return ((OdbcCommandBuilder)CommandBuilder).QuoteIdentifier(identifier, ((PostGresDatabaseConnectionWrapper)connection).odbcConnection);
        }

        /// <summary>
        /// This driver derives no user name, so every caller gets NotSupportedException.
        /// </summary>
        public override string GetUserName()
        {
            throw new NotSupportedException();
        }

        protected override DbCommandBuilder CreateCommandBuilder()
        {
            return new OdbcCommandBuilder();
        }

        /// <summary>
        /// An extended properties entry takes priority, and its value is used as the whole ODBC
        /// string. Otherwise Data Source becomes a DSN, so "Provider=MSDASQL;Data Source=pg" yields
        /// "DSN=pg". Keyword lookup in the builder ignores case, which lets the lowercase constant
        /// match.
        /// </summary>
        private static string GetOdbcConnectionString(string oleDbConnectionString)
        {
            OleDbConnectionStringBuilder connectionStringBuilder = new OleDbConnectionStringBuilder(oleDbConnectionString);
            if (connectionStringBuilder.ContainsKey(ExtendedProperties))
                return Convert.ToString(connectionStringBuilder[ExtendedProperties]);
            return string.Format(CultureInfo.InvariantCulture, "DSN={0}",
                                 connectionStringBuilder["Data Source"]);
        }


        /// <summary>
        /// Splits on ';' and then splits each piece on its first '=' only, so "DSN=pg; Pwd=a=b"
        /// gives DSN→"pg" and Pwd→"a=b". Pieces without '=' are dropped, keys and values are
        /// trimmed, and keys compare without regard to case. A repeated key, even in different
        /// case, makes ToDictionary throw ArgumentException, and a ';' inside a value splits that
        /// value.
        /// </summary>
        public static Dictionary<string, string> ParseConnectionString(string connString)
        {
            Dictionary<string, string> providerParameters =
                connString.Split(';').
                Select(t => t.Split(new char[] { '=' }, 2)).
                Where(t => t.Length == 2).
                ToDictionary(t => t[0].Trim(), t => t[1].Trim(), StringComparer.InvariantCultureIgnoreCase);
            return providerParameters;
        }

        private const string ExtendedProperties = "extended properties";

        /// <summary>
        /// Holds the ODBC SQL type codes found in DATA_TYPE. The values follow the ODBC standard's
        /// SQL_* constants, which is why several are negative.
        /// </summary>
        private static class SqlDataType
        {
            public const int TYPE_DATE = 91;
            public const int TYPE_TIME = 92;
            public const int TYPE_TIMESTAMP = 93;
            public const int CHAR = 1;
            public const int WCHAR = -8;
            public const int WLONGVARCHAR = -10;
            public const int WVARCHAR = -9;
            public const int LONGVARCHAR = -1;
            public const int BIGINT = -5;
            public const int INTEGER = 4;
            public const int SMALLINT = 5;
            public const int BIT = -7;
            public const int DECIMAL = 3;
            public const int NUMERIC = 2;
            public const int DOUBLE = 8;
            public const int REAL = 7;
            public const int GUID = -11;
            public const int TINYINT = -6;
        }
    }
}
