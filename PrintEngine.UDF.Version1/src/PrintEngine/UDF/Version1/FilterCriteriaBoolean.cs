namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// Describes the boolean linking criteria for a specified filter
    /// </summary>
    public enum FilterCriteriaBoolean
    {
        // NB: The zero enum value is used to indicate none has been chosen
        None,
        And,
        Or
    }
}
