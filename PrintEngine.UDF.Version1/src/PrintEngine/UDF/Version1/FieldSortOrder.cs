namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// Describes what order the specified field will sort data by
    /// </summary>
    public enum FieldSortOrder
    {
        /// <summary>
        /// Ascending is the zero value and so the default.
        /// </summary>
        Ascending,
        Descending
    }
}
