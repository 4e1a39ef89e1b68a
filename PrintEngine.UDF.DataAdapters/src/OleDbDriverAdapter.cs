/*
 * Supplies the OLE DB version of the driver adapter. It opens OleDbConnection objects from the
 * stored connection string and reads the table, schema and ordinal position out of OLE DB column
 * schema rows. It turns each row's DATA_TYPE code into a .NET type name and quotes identifiers
 * through an OleDbCommandBuilder. QuoteIdentifier casts the base CommandBuilder to
 * OleDbCommandBuilder, the type CreateCommandBuilder returns, and casts the connection to
 * OleDbConnection, such as one from CreateConnection.
 */
using PrintEngine.UDF.Databinding;
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;

namespace PrintEngine.UDF.DataAdapters
{
    /// <summary>
    /// Provider metadata for issues due to provider specific implementation
    /// </summary>
    public class OleDbDriverAdapter : DriverAdapter
    {
        public OleDbDriverAdapter(string oleDbConnectionString)
            : base(oleDbConnectionString)
        {
        }

        public override DbConnection CreateConnection()
        {
            return new OleDbConnection(ConnectionString);
        }

        /// <summary>
        /// Reads the three values by OLE DB schema column name. Convert.ToString turns a DBNull
        /// schema value into empty text, while Convert.ToInt32 on a DBNull ORDINAL_POSITION throws.
        /// </summary>
        public override void ExtractColumnTableData(DataRow columnMetadata, out string tableName, out string schema, out int columnPosition)
        {
            tableName = Convert.ToString(columnMetadata["TABLE_NAME"]);
            schema = Convert.ToString(columnMetadata["TABLE_SCHEMA"]);
            columnPosition = Convert.ToInt32(columnMetadata["ORDINAL_POSITION"]);
        }

        /// <summary>
        /// Returns null for a row whose DATA_TYPE fails the base SupportedDbType check, so callers
        /// must skip null results. Otherwise it copies the column name, reads DATA_TYPE as an
        /// OleDbType code and stores the matching .NET type name in DataType.
        /// </summary>
        public override DataSourceColumnMetadata CreateColumnInfo(DataRow columnMetadata)
        {
            object dataType = columnMetadata["DATA_TYPE"];
            if (!SupportedDbType(dataType))
                return null;
            DataSourceColumnMetadata columnMeta = new DataSourceColumnMetadata();
            columnMeta.Name = columnMetadata["COLUMN_NAME"].ToString();
            int iDataType;
            // DATA_TYPE is converted through its text. A numeric code such as 3 parses and is cast
            // to OleDbType.Integer, which gives System.Int64. Text that isn't an integer goes to
            // the else branch and is stored unchanged.
            if (Int32.TryParse(dataType.ToString(), out iDataType))
            {
                switch ((OleDbType)iDataType)
                {
                    case OleDbType.Date:
                    case OleDbType.Filetime:
                    case OleDbType.DBDate:
                    case OleDbType.DBTime:
                    case OleDbType.DBTimeStamp:
                        columnMeta.DataType = typeof(DateTime).FullName;
                        break;
                    case OleDbType.BSTR:
                    case OleDbType.Char:
                    case OleDbType.WChar:
                    case OleDbType.VarChar:
                    case OleDbType.LongVarChar:
                    case OleDbType.VarWChar:
                    case OleDbType.LongVarWChar:
                        columnMeta.DataType = typeof(string).FullName;
                        break;
                    // Every signed integer width, including TinyInt, widens to long, so one type
                    // covers each size.
                    case OleDbType.SmallInt:
                    case OleDbType.Integer:
                    case OleDbType.TinyInt:
                    case OleDbType.BigInt:
                        columnMeta.DataType = typeof(long).FullName;
                        break;
                    // Unsigned codes map to ulong instead, which keeps their full unsigned range.
                    case OleDbType.UnsignedTinyInt:
                    case OleDbType.UnsignedSmallInt:
                    case OleDbType.UnsignedInt:
                    case OleDbType.UnsignedBigInt:
                        columnMeta.DataType = typeof(ulong).FullName;
                        break;
                    case OleDbType.Boolean:
                        columnMeta.DataType = typeof(bool).FullName;
                        break;
                    case OleDbType.Guid:
                        columnMeta.DataType = typeof(Guid).FullName;
                        break;
                    case OleDbType.Single:
                        columnMeta.DataType = typeof(float).FullName;
                        break;
                    case OleDbType.Currency:
                    case OleDbType.Decimal:
                    case OleDbType.Numeric:
                    case OleDbType.VarNumeric:
                        columnMeta.DataType = typeof(decimal).FullName;
                        break;
                    case OleDbType.Double:
                        columnMeta.DataType = typeof(double).FullName;
                        break;
                    // A code outside these cases is stored as its number text, so DataType then
                    // holds digits rather than a .NET type name.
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
            return ((OleDbCommandBuilder)CommandBuilder).QuoteIdentifier(identifier, (OleDbConnection)connection);
        }

        /// <summary>
        /// Parses the stored connection string and returns its User ID entry as text.
        /// </summary>
        public override string GetUserName()
        {
            var connectionObj = new OleDbConnectionStringBuilder(ConnectionString);
            return Convert.ToString(connectionObj["User ID"]);
        }

        protected override DbCommandBuilder CreateCommandBuilder()
        {
            return new OleDbCommandBuilder();
        }

        private const Int64 AuthenticationExceptionErrorCode = -2147217843;
    }
}
