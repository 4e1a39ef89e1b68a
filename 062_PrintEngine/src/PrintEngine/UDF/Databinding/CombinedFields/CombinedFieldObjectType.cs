namespace PrintEngine.UDF.Databinding.CombinedFields
{
    /// <summary>
    /// Kinds of parts that make up a combined field.
    /// </summary>
    public enum CombinedFieldObjectType
    {
        Field,
        Separator,
        NewSeparator,
        LineBreak,
        DateTimeField,
        SpecialChar,
        BatchNumber,
        DefaultBarcodeData
    }
}
