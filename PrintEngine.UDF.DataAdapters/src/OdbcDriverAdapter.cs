/*
 * Turns an OLE DB style connection string into an ODBC one and maps ODBC column schema rows onto
 * the engine's column metadata. The constructor converts the string before the base class stores
 * it, and CreateConnection opens an OdbcConnection on the result. ExtractColumnTableData reads the
 * table, schema and position of a column row, and CreateColumnInfo maps numeric DATA_TYPE codes to
 * .NET type names. It returns null for types the base class rejects. QuoteIdentifier goes through
 * the base class's lazily created builder, cast to OdbcCommandBuilder, and GetUserName is not
 * supported.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Globalization;

using PrintEngine.UDF.Databinding;

namespace PrintEngine.UDF.DataAdapters;

/// <summary>
/// Provides ODBC specific abstraction the underlaying datasource.
/// </summary>
public class OdbcDriverAdapter : DriverAdapter
{
    #region Constants

    /// <summary>
    /// When this key is present in the OLE DB string, its value becomes the entire ODBC connection
    /// string.
    /// </summary>
    private const string ExtendedProperties = "extended properties";

    /// <summary>
    /// ODBC SQL type codes as reported in the DATA_TYPE column of the column schema;
    /// CreateColumnInfo switches on these values.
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

        public const int VARCHAR = 12;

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

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="OdbcDriverAdapter"/> class.
    /// </summary>
    /// <param name="oleDbConnectionString">The OLE database connection string.</param>
    public OdbcDriverAdapter(string oleDbConnectionString)
        : base(GetOdbcConnectionString(oleDbConnectionString))
    {
    }

    /// <summary>
    /// Creates the connection.
    /// </summary>
    /// <returns></returns>
    public override DbConnection CreateConnection()
    {
        // Each call returns a new, unopened connection; the caller opens and disposes it.
        return new OdbcConnection(this.ConnectionString);
    }

    /// <summary>
    /// Extracts the Table related data of a Column.
    /// </summary>
    /// <param name="columnMetadata">The column metadata.</param>
    /// <param name="tableName">Name of the table.</param>
    /// <param name="schema">The schema.</param>
    /// <param name="columnPosition">The column position.</param>
    public override void ExtractColumnTableData(DataRow columnMetadata, out string tableName, out string schema, out int columnPosition)
    {
        // Convert.ToString turns a DBNull value into an empty string, so a missing table name or
        // schema comes back as "".
        tableName = Convert.ToString(columnMetadata["TABLE_NAME"]);
        schema = Convert.ToString(columnMetadata["TABLE_SCHEM"]);
        // Callers such as the Excel adapter sort columns by this position, so it must be numeric;
        // a DBNull here makes Convert.ToInt32 throw.
        columnPosition = Convert.ToInt32(columnMetadata["ORDINAL_POSITION"]);
    }

    /// <summary>
    /// Creates the column info.
    /// </summary>
    /// <param name="columnMetadata">The column metadata.</param>
    /// <returns></returns>
    public override DataSourceColumnMetadata CreateColumnInfo(DataRow columnMetadata)
    {
        object dataTypeName = columnMetadata["DATA_TYPE"];
        // The base check rejects DBNull and the byte array type name; callers treat the null
        // result as a column to skip.
        if (this.SupportedDbType(dataTypeName) == false)
        {
            return null;
        }

        DataSourceColumnMetadata tempCol = new DataSourceColumnMetadata();
        tempCol.Name = columnMetadata["COLUMN_NAME"].ToString();

        int parsedDataTypeName;
        // Codes that parse as integers are mapped to .NET types; a non-numeric value is kept as
        // its own text. For example, code 4 (INTEGER) gives "System.Int64" and code -6 (TINYINT)
        // gives "System.Byte".
        if (int.TryParse(dataTypeName.ToString(), out parsedDataTypeName))
        {
            //map the int value to be in sync with com type from excel and access
            switch (parsedDataTypeName)
            {
                case SqlDataType.CHAR:
                case SqlDataType.WCHAR:
                case SqlDataType.WLONGVARCHAR:
                case SqlDataType.WVARCHAR:
                case SqlDataType.LONGVARCHAR:
                case SqlDataType.VARCHAR:
                    tempCol.DataType = typeof(string).FullName;
                    break;

                case SqlDataType.TYPE_DATE:
                case SqlDataType.TYPE_TIME:
                case SqlDataType.TYPE_TIMESTAMP:
                    tempCol.DataType = typeof(DateTime).FullName;
                    break;

                case SqlDataType.BIGINT:
                case SqlDataType.INTEGER:
                case SqlDataType.SMALLINT:
                    // BIGINT, INTEGER and SMALLINT all widen to long, so a single type holds
                    // values of every width.
                    tempCol.DataType = typeof(long).FullName;
                    break;

                case SqlDataType.BIT:
                    tempCol.DataType = typeof(bool).FullName;
                    break;

                case SqlDataType.DECIMAL:
                case SqlDataType.NUMERIC:
                    tempCol.DataType = typeof(decimal).FullName;
                    break;

                case SqlDataType.DOUBLE:
                    tempCol.DataType = typeof(double).FullName;
                    break;

                case SqlDataType.REAL:
                    tempCol.DataType = typeof(float).FullName;
                    break;

                case SqlDataType.GUID:
                    tempCol.DataType = typeof(Guid).FullName;
                    break;

                case SqlDataType.TINYINT:
                    tempCol.DataType = typeof(byte).FullName;
                    break;

                default:
                    // An unlisted code is stored as its numeric text; for example, 99 becomes
                    // "99".
                    tempCol.DataType = dataTypeName.ToString();
                    break;
            }
        }
        else
        {
            tempCol.DataType = dataTypeName.ToString();
        }

        return tempCol;
    }

    /// <summary>
    /// Quotes the identifier.
    /// </summary>
    /// <param name="identifier">The identifier.</param>
    /// <param name="connection"></param>
    /// <returns></returns>
    public override string QuoteIdentifier(string identifier, DbConnection connection)
    {
        // Both casts assume ODBC types; a connection of any other type throws
        // InvalidCastException.
        return ((OdbcCommandBuilder)this.CommandBuilder).QuoteIdentifier(identifier, (OdbcConnection)connection);
    }

    /// <summary>
    /// Creates the command builder.
    /// </summary>
    /// <returns></returns>
    protected override DbCommandBuilder CreateCommandBuilder()
    {
        return new OdbcCommandBuilder();
    }

    /// <summary>
    /// Gets the ODBC connection string.
    /// </summary>
    /// <param name="oleDbConnectionString">The OLE database connection string.</param>
    /// <returns></returns>
    private static string GetOdbcConnectionString(string oleDbConnectionString)
    {
        // Parses the input with OLE DB syntax, so a malformed string throws here. For example,
        // "Provider=MSDASQL;Data Source=Sales" has no extended properties and yields "DSN=Sales".
        OleDbConnectionStringBuilder oleDbBuilder = new OleDbConnectionStringBuilder(oleDbConnectionString);

        if (oleDbBuilder.ContainsKey(ExtendedProperties))
        {
            return Convert.ToString(oleDbBuilder[ExtendedProperties]);
        }
        else
            return string.Format(CultureInfo.InvariantCulture, "DSN={0}", oleDbBuilder["Data Source"]);
    }

    public override string GetUserName()
    {
        // Always throws, so callers must not rely on a user name from an ODBC source.
        throw new NotSupportedException();
    }
}
