namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// Provides an abstraction for variable legth data from several sources.  Not limited to tabular data
    /// </summary>
    public interface IDataProvider : IDataEntity
    {
        /// <summary>
        /// Called after the provider has been loaded.
        /// </summary>
        void PostLoad();
    }
}
