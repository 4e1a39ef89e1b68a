namespace PrintEngine.UDF.LegacyData
{
    /// <summary>
    /// Provides the minimum set of methods/properties required to obtain specified query results from
    /// a data source which supports connection strings to access the underlying data, enabling libraries
    /// to embed data load/view capabilities by only referencing this interface, and calling methods/
    /// properties on it.
    /// </summary>
    [System.Obsolete("Duplicate of file in PE.LabelEditor.Object Creation Helper Classes.Database Datasources.  Used for opening LM 5.0 - LM 5.11 files.")]
    public interface IConnectionStringDataSource : IDataSource
    {
        /// <summary>
        /// Gets the data provider (invariant name) associated with this instance.
        /// </summary>
        string DataProviderInvariantName { get; }
        /// <summary>
        /// Gets the connection string required to connect to the underlying database.
        /// </summary>
        string ConnectionString { get; }
    }
}
