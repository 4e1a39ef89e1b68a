using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using PrintEngine.Logging;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Properties;

#pragma warning disable 0809 // class is obsolete but this is on purpose since it needs to be deserialized.

namespace PrintEngine.UDF.DataAdapters;

/// <summary>
/// Excel adapter.
/// </summary>
[Serializable]
[Obsolete("This Class is obsolete but must be kept for deserialization reasons.  Please use ExcelDataReaderAdapter for simple cases or AdvancedExcelDataReaderAdapter for more complicated scenarios.  Both located in TORVOVO.CommonData.")]
public class ExcelAdapter : DatabaseAdapterBase
{
    /// <summary>
    /// Key to retrieve the InvalidCharacters from the data of an InvalidFileFormat-Exception
    /// </summary>
    public const string InvalidCharactersKey = "InvalidCharacters";
    /// <summary>
    /// Regex pattern for sheet names that contains invalid special characters
    /// </summary>
    private const string ValidCharacters = @"\p{L}0-9\s#$'_-";
    /// <summary>
    /// Detects invalid sheet names
    /// </summary>
    private static readonly Regex _sheetNameCheck = new Regex(string.Format("[^{0}]+", ValidCharacters));

    /// <summary>
    /// Initializes a new instance of the <see cref="ExcelAdapter"/> class.
    /// </summary>
    public ExcelAdapter()
        : base(DataBindingConstants.ExcelAdapterTypeId, DatabaseType.Excel)
    {
        // Excel sources treat the first row as header by default, unlike the base default.
        this.IsFirstRowHeader = true;
    }

    /// <summary>
    /// Gets a value indicating whether [support first row as header].
    /// </summary>
    /// <value>
    /// <c>true</c> if [support first row as header]; otherwise, <c>false</c>.
    /// </value>
    public override bool SupportFirstRowAsHeader
    {
        get
        {
            return true;
        }
    }

    #region Overrides of DatabaseAdapterBase

    /// <summary>
    /// Checks if a given table name is valid
    /// </summary>
    /// <param name="tableName"></param>
    /// <returns></returns>
    public override bool IsTableNameValid(string tableName)
    {
        //check invalid table characters... in an excel view this indicates invalid table and is not usable.
        //as we don't have problems with excel and print area or print.  do some validation.

        if (string.IsNullOrWhiteSpace(tableName))
        {
            return false;
        }

        // Names ending in Print_Titles or Print_Area and built-in names containing _xlnm are
        // defined names, not data ranges, and are skipped.
        if (tableName.EndsWith("Print_Titles") || tableName.EndsWith("Print_Area"))
        {
            return false;
        }

        // A trailing underscore is rejected as well, since such entries are not listed as usable
        // tables.
        if (tableName.EndsWith("_"))
        {
            return false;
        }

        if (tableName.Contains("_xlnm.") || tableName.Contains("_xlnm#"))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Creates the driver adapter.
    /// </summary>
    /// <returns></returns>
    public override DriverAdapter CreateDriverAdapter()
    {
        return new OleDbDriverAdapter(this.GetOleDbConnectionString());
    }

    /// <summary>
    /// Gets the table metadata.
    /// </summary>
    /// <returns></returns>
    public override IEnumerable<DataSourceTableMetadata> GetTablesInformation(UdfDataScheme scheme)
    {
        //a table can contains multiple data sheets
        Dictionary<string, DataSourceTableMetadata> tables = new Dictionary<string, DataSourceTableMetadata>();

        try
        {
            DriverAdapter driverAdapter = this.CreateDriverAdapter();

            List<ColumnCashedData> infoCols = new List<ColumnCashedData>();

            using (DbConnection connection = driverAdapter.CreateConnection())
            {
                connection.Open();

                DataTable dtTables = connection.GetSchema(DatabaseSchema_Tables);
                foreach (DataRow dr in dtTables.Rows)
                {
                    string tableName = Convert.ToString(dr["TABLE_NAME"]);
                    // Checked twice: once on the schema table name and again on the name resolved
                    // from each column row.
                    if (this.IsTableNameValid(tableName) == false)
                    {
                        ProxyLogger.Instance.DebugFormat("{0} removed invalid sheet name {1}", new object[]
                                                                        {
                                                                            "ExcelAdapter",
                                                                            tableName
                                                                        });
                        continue;
                    }

                    // Restricts the column schema query to a single table by the third restriction
                    // value, the table name.
                    DataTable dt = connection.GetSchema(DatabaseSchema_TablesColumns, new string[] { null, null, tableName, null });
                    foreach (DataRow dr2 in dt.Rows)
                    {
                        try
                        {
                            string resolvedTableName;
                            string schema;
                            int index;
                            driverAdapter.ExtractColumnTableData(dr2, out resolvedTableName, out schema, out index);

                            if (this.IsTableNameValid(resolvedTableName) == false)
                            {
                                ProxyLogger.Instance.DebugFormat("{0} removed invalid table name {1}",
                                                                 new object[] { "ExcelAdapter", resolvedTableName });
                                continue;
                            }


                            // The trailing "$" that marks a worksheet is removed after validation,
                            // so the stored name differs from the raw schema name.
                            resolvedTableName = resolvedTableName.TrimEnd(new char[] { '$' });

                            // Columns are grouped per schema and table name, so rows from the same
                            // sheet reuse one metadata object.
                            string key = string.Format("{0}-{1}", schema, resolvedTableName);

                            DataSourceTableMetadata infoTable;
                            if (tables.TryGetValue(key, out infoTable) == false)
                            {
                                infoTable = new DataSourceTableMetadata(resolvedTableName, schema, new List<DataSourceColumnMetadata>());
                                tables.Add(key, infoTable);
                            }

                            DataSourceColumnMetadata infoCol = driverAdapter.CreateColumnInfo(dr2);

                            if (infoCol != null)
                            {
                                // Unsupported columns come back as null and are left out of the
                                // table.
                                infoCols.Add(new ColumnCashedData(infoTable, infoCol, index));
                            }
                        }
                        catch (Exception ex)
                        {
                            // A bad column row is logged and skipped so the rest of the sheet
                            // still loads.
                            ProxyLogger.Instance.Error(ex);
                        }
                    }
                }
            }

            // Columns are added only after all rows are read, sorted by ordinal position, because
            // the schema rows may arrive in any order.
            foreach (IGrouping<DataSourceTableMetadata, ColumnCashedData> cachedSheetData in infoCols.GroupBy(x => x.TableInfo))
            {
                var tableInfo = cachedSheetData.Key;
                foreach (var cachedColumnData in cachedSheetData.OrderBy(x => x.ColumnPosition))
                {
                    tableInfo.Columns.Add(cachedColumnData.ColumnInfo);
                }
            }
        }
        //allow the caller to handle a missing database engine rather than bail
        catch (AccessDataBaseEngineNotInstalledException ex)
        {
            // These two exceptions are rethrown without wrapping so callers can tell a missing
            // engine or bad file from other failures.
            throw ex;
        }
        //catch this specific exception that we want to handle quitely.
        catch (InvalidFileFormatException ex)
        {
            throw ex;
        }
        catch (Exception ex)
        {
            throw new DataAdapterException("Can not get tables information", this, ex);
        }

        // Tables whose columns were all unsupported still appear, with an empty column list.
        return tables.Values.ToArray();
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns></returns>
    public override DatabaseAdapterBase Clone()
    {
        ExcelAdapter clone = new ExcelAdapter();
        clone.DatabaseFile = DatabaseFile;
        clone.IsFirstRowHeader = IsFirstRowHeader;
        clone.Query = this.Query.Clone();

        return clone;
    }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        return DatabaseFile;
    }
    #endregion Overrides of DatabaseAdapterBase

    /// <summary>
    /// Gets the OLE database connection string.
    /// </summary>
    /// <returns></returns>
    private string GetOleDbConnectionString()
    {
        OleDbConnectionStringBuilder oleDbConnectionString = new OleDbConnectionStringBuilder();

        // HDR tells the provider whether the first row holds column names; IMEX=1 makes it read
        // mixed columns as text.
        string h = this.IsFirstRowHeader ? "; HDR=YES" : "; HDR=NO";

        // The older Jet provider is used only for .xls files and only when registered; everything
        // else needs ACE.
        if (Path.GetExtension(DatabaseFile).Equals(".xls", StringComparison.OrdinalIgnoreCase) && IsComClassRegistered("Microsoft.Jet.OleDB.4.0"))
        {
            oleDbConnectionString.Provider = "Microsoft.Jet.OleDB.4.0";
            oleDbConnectionString.Add("Extended Properties", "Excel 8.0;IMEX=1" + h);
        }
        else if (IsComClassRegistered("Microsoft.ACE.OLEDB.12.0"))
        {
            oleDbConnectionString.Provider = "Microsoft.ACE.OLEDB.12.0";
            oleDbConnectionString.Add("Extended Properties", "Excel 12.0 Xml;IMEX=1" + h);
        }
        else
        {
            // Without either provider no connection string can be built, so this specific
            // exception is raised for the caller to handle.
            throw new AccessDataBaseEngineNotInstalledException(Resources.MicrosoftACE_NotInstalled);
        }

        oleDbConnectionString.DataSource = DatabaseFile;

        return oleDbConnectionString.ToString();
    }

    /// <summary>
    /// When called it throws a InvalidFileFormatException when the sheet name is no allowed
    /// </summary>
    /// <param name="rawSheetName">sheetname WITH $ symbols</param>
    private void TableNameCheck(string rawSheetName)
    {
        // Any run of characters outside letters, digits, whitespace and # $ ' _ - counts as
        // invalid.
        MatchCollection invalidCharacters = _sheetNameCheck.Matches(rawSheetName);
        if (invalidCharacters.Count > 0)
        {
            var invalids = new List<string>();

            for (int i = 0; i < invalidCharacters.Count; i++)
            {
                foreach (char character in invalidCharacters[i].Value.ToArray())
                    invalids.Add(new string(character, 1));
            }

            // The invalid characters are listed once each, separated by spaces, in the message and
            // in Data under InvalidCharactersKey.
            InvalidFileFormatException exception = new InvalidFileFormatException(String.Format("The sheet {0} contains invalid characters: [ {1} ]", rawSheetName, String.Join(" ", invalids.Distinct())));

            exception.Data.Add(InvalidCharactersKey, string.Join(" ", invalids.Distinct()));

            throw exception;
        }
    }


}
