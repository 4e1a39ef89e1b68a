namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// Inteface that needs to be implemented in order to provide data from a Database source
    /// </summary>
    public interface IDatabaseDataProvider : IDataProvider
    {
        /// <summary>
        /// Holds the database connection details for this provider.
        /// </summary>
        ConnectionInfo ConnectionInfo { get; set; }

        /// <summary>
        /// Creates a provider for a table on the same source.
        /// </summary>
        IDatabaseTableProvider CreateDatabaseTableProvider();
    }
}
