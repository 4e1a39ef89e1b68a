using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using System.Collections.Generic;
using System.Data;

/// <summary>
/// DO NOT REMOVE - This class is used for supporting LM 5.0 - 5.11 template entity definitions.
/// </summary>
namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Obsolete: This is a deprecated interface used for reading 5.0-5.11 files.
    /// </summary>
    [System.Obsolete("DO NOT REMOVE !!! Used for opening LM 5.0 - LM 5.11 files.")]
    public interface IConnectionStringDataSource : IDataSource
    {
        /// <summary>
        /// Provider invariant name together with a connection string, as read from older files.
        /// </summary>
        string DataProviderInvariantName { get; }
        string ConnectionString { get; }
    }

    /// <summary>
    /// Obsolete: This is a deprecated interface used for reading 5.0-5.11 files.
    /// </summary>
    [System.Obsolete("DO NOT REMOVE !!! Used for opening LM 5.0 - LM 5.11 files.")]
    public interface IDataSource
    {
        /// <summary>
        /// Tables exposed by a data source stored in an older file.
        /// </summary>
        IList<PrintEngine.UDF.LinkedData.SchemeObjects.Table>  Tables { get; }

        /// <summary>
        /// Returns the rows of the given table that match the query definition.
        /// </summary>
        DataSet GetDataSet( PrintEngine.UDF.LinkedData.SchemeObjects.Table table,
                            QueryDefinition queryDefinition);

        /// <summary>
        /// Clears the table data held locally.
        /// </summary>
        void ClearLocalTable();
    }
}
