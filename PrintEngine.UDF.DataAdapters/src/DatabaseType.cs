namespace PrintEngine.UDF.DataAdapters
{
    /// <summary>
    /// Database type
    /// </summary>
    public enum DatabaseType
    {
        /// <summary>
        /// Text database
        /// </summary>
        Text,

        /// <summary>
        /// Excel database
        /// </summary>
        Excel,

        /// <summary>
        /// Lotus database
        /// </summary>
        Lotus,

        /// <summary>
        /// Access database
        /// </summary>
        Access,

        /// <summary>
        /// SQL database
        /// </summary>
        SQL,

        /// <summary>
        /// Build In Data Adapter
        /// </summary>
        BuildInData,

        /// <summary>
        /// Json Data Adapter
        /// </summary>
        Json,

        /// <summary>
        /// Not a known database (a scheme file naming no known type)
        /// </summary>
        Unknown
    }
}
