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
        DefaultBarcodeData,

        /// <summary>A link to another object (text or barcode) of the same label.</summary>
        UdfObject,

        /// <summary>A value taken from a scheme (SchemeId names it).</summary>
        Scheme
    }
}
