namespace PrintEngine.UDF.Version1.LinkedData.SchemeObjects
{
    /// <summary>
    /// The character sequence a version-1 counter counts in. The values are those of the current
    /// PrintEngine.UDF.Enumerations.BaseSequenceType, since UdfCounter writes them as ints into the store
    /// layout that the current reader reads.
    /// </summary>
    public enum BaseSequenceType
    {
        None = 0,
        Numbers = 1,
        Letters = 2,
        Alphanumeric = 3,
        Hexa = 4,
        Octal = 5,
        Binary = 6,
        Custom = 8
    }
}
