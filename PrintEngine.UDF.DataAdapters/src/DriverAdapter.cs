using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;

using PrintEngine.Logging;
using PrintEngine.UDF.Databinding;

namespace PrintEngine.UDF.DataAdapters;

/// <summary>
/// Provides a base abstraction on Datasource interactions
/// E.g. Access, Excel, ODBC etc.
/// </summary>
public abstract class DriverAdapter
{
    /// <summary>
    /// Created on first use by CommandBuilder and reused for the life of the instance.
    /// </summary>
    private DbCommandBuilder commandBuilder;

    /// <summary>
    /// Initializes a new instance of the <see cref="DriverAdapter"/> class.
    /// </summary>
    /// <param name="oleDbConnectionString">The OLE database connection string.</param>
    public DriverAdapter(string oleDbConnectionString)
    {
        // Subclasses may pass a converted string here, e.g. OdbcDriverAdapter turns an OLE DB
        // string into an ODBC one before it is stored.
        this.ConnectionString = oleDbConnectionString;
    }

    private static readonly string NameOfByteArrayType = typeof(byte[]).FullName;

    /// <summary>
    /// Gets the connection string.
    /// </summary>
    /// <value>
    /// The connection string.
    /// </value>
    public string ConnectionString { get; private set; }

    /// <summary>
    /// Gets the command builder.
    /// </summary>
    /// <value>
    /// The command builder.
    /// </value>
    protected DbCommandBuilder CommandBuilder
    {
        get
        {
            if (this.commandBuilder == null)
            {
                this.commandBuilder = this.CreateCommandBuilder();
            }

            return this.commandBuilder;
        }
    }

    /// <summary>
    /// Creates an instance of <see cref="DriverAdapter"/> by using the specifed connection string.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    /// <returns></returns>
    public static DriverAdapter CreateBasedOnConnectionString(string connectionString)
    {
        // PostgreSQL is tested first because its strings also contain MSDASQL and would otherwise
        // select the plain ODBC adapter.
        if (IsPostGresSqlAdapter(connectionString))
        {
            return new PostGresSqlAdapter(connectionString);
        }
        else if (IsOdbcConnection(connectionString))
        {
            // Any other string containing MSDASQL goes to ODBC; everything else, including
            // null-free strings without it, goes to OLE DB.
            return new OdbcDriverAdapter(connectionString);
        }
        else
            return new OleDbDriverAdapter(connectionString);
    }

    /// <summary>
    /// Check the connection to specified datasource.
    /// </summary>
    /// <returns></returns>
    public virtual bool HasAccess()
    {
        // Succeeds only if the connection opens and the table schema can be read; failures surface
        // as exceptions, never as false.
        using (DbConnection connection = this.CreateConnection())
        {
            connection.Open();
            connection.GetSchema("Tables");
        }

        return true;
    }

    /// <summary>
    /// Creates the connection.
    /// </summary>
    /// <returns></returns>
    public abstract DbConnection CreateConnection();

    /// <summary>
    /// Extracts the Table related data of a Column.
    /// </summary>
    /// <param name="columnMetadata">The column metadata.</param>
    /// <param name="tableName">Name of the table.</param>
    /// <param name="schema">The schema.</param>
    /// <param name="columnPosition">The column position.</param>
    public abstract void ExtractColumnTableData(DataRow columnMetadata, out string tableName, out string schema, out int columnPosition);

    /// <summary>
    /// Creates the column info.
    /// </summary>
    /// <param name="columnMetadata">The column metadata.</param>
    /// <returns></returns>
    public abstract DataSourceColumnMetadata CreateColumnInfo(DataRow columnMetadata);

    /// <summary>
    /// Quotes the identifier.
    /// </summary>
    /// <param name="identifier">The identifier.</param>
    /// <returns></returns>
    public abstract string QuoteIdentifier(string identifier, DbConnection connection);

    /// <summary>
    /// Gets the name to the user on the current datasource.
    /// </summary>
    /// <returns></returns>
    public abstract string GetUserName();

    /// <summary>
    /// Creates the command builder.
    /// </summary>
    /// <returns></returns>
    protected abstract DbCommandBuilder CreateCommandBuilder();

    /// <summary>
    /// Determines whether [is postgreSQL adapter].
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    /// <returns>
    ///   <c>true</c> if [is postgreSQL adapter] [the specified connection string]; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsPostGresSqlAdapter(string connectionString)
    {
        // Both checks are case-sensitive substring matches; a null string throws.
        return connectionString.Contains("MSDASQL") && connectionString.Contains("PostgreSQL");
    }

    /// <summary>
    /// Determines the connectionstring is ODBC connectionstring.
    /// </summary>
    /// <param name="connectionString"></param>
    /// <returns>True if contains "MSDASQL" else False.</returns>
    private static bool IsOdbcConnection(string connectionString)
    {
        return connectionString.Contains("MSDASQL");
    }

    /// <summary>
    /// Checks whether the type of the specified column is supported
    /// e.g. unsupported ODBC specific types
    /// </summary>
    /// <param name="dataTypeName">The value to check.</param>
    /// <returns>True if is supported otherwise False</returns>
    protected virtual bool SupportedDbType(object dataTypeName)
    {
        // DBNull and byte[] column types are rejected, so binary columns never appear in metadata.
        return (dataTypeName != DBNull.Value) && !NameOfByteArrayType.Equals(dataTypeName.ToString(), StringComparison.Ordinal);
    }
}
