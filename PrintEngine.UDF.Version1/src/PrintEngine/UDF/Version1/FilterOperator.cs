namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// Describes the Query Filter operator
    /// </summary>
    public enum FilterOperator
    {
        /// <summary>
        /// Equal is the zero value and so the default.
        /// </summary>
        Equal,
        NotEqual,
        GreaterThan,
        LessThan,
        GreaterThanOrEqual,
        LessThanOrEqual,
        In,
        Like,
    }
}
