namespace PrintEngine.UDF.Enumerations
{
    /// <summary>
    /// Direction for searching through labels or values.
    /// </summary>
    public enum SearchDirection
    {
        Forward = 0,
        Backward = 1,
        /// <summary>No search in progress.</summary>
        None = 2
    }
}
