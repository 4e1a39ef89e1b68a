using System;
using System.Collections.Generic;
using PrintEngine.UDF.LinkedData.SchemeObjects;
using PrintEngine.UDF.DataAdapters;
using System.Data;

namespace PrintEngine.UDF.LegacyData
{
    /// <summary>
    /// Provides the minimum set of methods/properties required to obtain specified query results from
    /// a data source, enabling libraries to embed data load/view capabilities by only referencing this
    /// interface and calling methods/properties on it.
    /// </summary>
    [System.Obsolete("Duplicate of file in PE.LabelEditor.Object Creation Helper Classes.Database Datasources.  Used for opening LM 5.0 - LM 5.11 files.")]
    public interface IDataSource
    {
        /// <summary>
        /// Gets the available Tables in this data source.
        /// </summary>
        IList<Table> Tables { get; }

        /// <summary>
        /// Executes the specified query against the underlying data source, and returns
        /// a DataSet containing the results.
        /// </summary>
        /// <param name="table">The table to query. This provides name, schema, etc., to auto-generate a query statement.</param>
        /// <param name="queryDefinition">The definition of the query to execute.</param>
        /// <returns>A DataSet containing results of the query.</returns>
        DataSet GetDataSet(Table table, QueryDefinition queryDefinition);

        /// <summary>
        /// Purges any local table and it's cache for the datasource.
        /// </summary>
        void ClearLocalTable();
    }
}
