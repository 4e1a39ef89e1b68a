/*
 * Excel workbook source that reuses BaseDataSource's OLE DB schema reading and querying. It picks
 * the provider and extended properties from the file extension and skips schema table names by
 * their suffixes and markers.
 */
using System;
using System.Data.OleDb;
using System.IO;
using PrintEngine.UDF.LinkedData;

namespace PrintEngine.UDF.LegacyData
{
    /// <summary>
    ///  Data source that represents an excel data source
    /// </summary>
    [System.Obsolete("Duplicate of file in PE.LabelEditor.Object Creation Helper Classes.Database Datasources.  Used for opening LM 5.0 - LM 5.11 files.")]

    public class ExcelDataSource : BaseDataSource
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelDataSource"/> class.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public ExcelDataSource(string filePath)
            : base(filePath, null)
        {
        }

        /// <summary>
        /// Only the DataSource of the given connection string survives, as FilePath;
        /// ConnectionString rebuilds everything else from the extension.
        /// </summary>
        public ExcelDataSource(ConnectionInfo connectionInfo)
            : base(connectionInfo)
        {
        }

        public override string ConnectionString
        {
            get
            {
                OleDbConnectionStringBuilder connectionStringBuilder = new OleDbConnectionStringBuilder();
                // "Book.xlsx" uses the ACE 12.0 provider with HDR=YES; any other extension, ".xls"
                // included, uses Jet 4.0 with Excel 8.0 properties.
                if (Path.GetExtension(FilePath).Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
                {
                    connectionStringBuilder.Provider = "Microsoft.ACE.OLEDB.12.0";
                    connectionStringBuilder.Add("Extended Properties", "Excel 12.0 Xml;HDR=YES;IMEX=1");
                }
                else
                {
                    connectionStringBuilder.Provider = "Microsoft.Jet.OleDB.4.0";
                    connectionStringBuilder.Add("Extended Properties", "Excel 8.0;IMEX=1");
                }
                connectionStringBuilder.DataSource = FilePath;
                return connectionStringBuilder.ToString();
            }

        }
        protected override bool IsTableNameValid(string tableName)
        {
            // Called for each schema table name during LoadTables. Names ending in Print_Titles,
            // Print_Area or an underscore, or containing _xlnm. or _xlnm#, are left out of Tables.
            if (tableName.EndsWith("Print_Titles") || tableName.EndsWith("Print_Area"))
                return false;
            else if (tableName.EndsWith("_"))
                return false;
            else if (tableName.Contains("_xlnm.") || tableName.Contains("_xlnm#"))
                return false;
            else
                return base.IsTableNameValid(tableName);
        }
    }
}
