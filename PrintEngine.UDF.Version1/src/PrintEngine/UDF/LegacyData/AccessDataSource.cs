using System.Data.OleDb;
using System.IO;

namespace PrintEngine.UDF.LegacyData
{
    /// <summary>
    /// Duplicate of file in PE.LabelEditor.Object Creation Helper Classes.Database Datasources.  Used for opening LM 5.0 - LM 5.11 files.
    /// </summary>
    [System.Obsolete("Duplicate of file in PE.LabelEditor.Object Creation Helper Classes.Database Datasources.  Used for opening LM 5.0 - LM 5.11 files.")]
    public class AccessDataSource : BaseDataSource
    {
        /// <summary>
        /// Gets the connection string to the MS Access database file.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                // An explicit connection string takes precedence, and FilePath is ignored.
                if (!string.IsNullOrEmpty(ConnectionInformation.ConnectionString))
                    return ConnectionInformation.ConnectionString;
                var sqlCommandBuilder = new OleDbConnectionStringBuilder();
                // .accdb files need the ACE provider. Any other extension, including .mdb, gets
                // Jet 4.0. The comparison ignores case, so .ACCDB also selects ACE.
                if (Path.GetExtension(FilePath).Equals(".accdb", System.StringComparison.OrdinalIgnoreCase))
                    sqlCommandBuilder.Provider = "Microsoft.ACE.OLEDB.12.0";
                else
                    sqlCommandBuilder.Provider = "Microsoft.Jet.OleDB.4.0";
                sqlCommandBuilder.DataSource = FilePath;
                // OleDbConnectionStringBuilder quotes the path as needed, so paths with spaces or
                // semicolons survive.
                return sqlCommandBuilder.ToString();
            }
        }

        /// <summary>
        /// Creates a new instance of AccessDataSource class.
        /// </summary>
        /// <param name="filePath">Path to the Access database file.</param>
        public AccessDataSource(string filePath)
            : base(filePath, null)
        {
        }

        /// <summary>
        /// Create a new instance of AccessDataSource class using the provided connection information.
        /// </summary>
        /// <param name="connectionInfo">The <see cref="ConnectionInfo"/> object specifying how to access the data source.</param>
        public AccessDataSource(ConnectionInfo connectionInfo)
                : base(connectionInfo)
        {
        }
    }
}
