namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// Inteface that needs to be implemented in order to provide data from a delimited file source
    /// </summary>
    public interface IDelimitedFileDataProvider : IDataProvider
    {
        /// <summary>
        /// Holds the connection details for the delimited file.
        /// </summary>
        DelimitedFileConnectionInfo ConnectionInfo { get; set; }

        /// <summary>
        /// Creates a provider for a table read from the file.
        /// </summary>
        IDelimitedFileTableProvider CreateDelimitedFileTableProvider();
    }
}
