namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// Enumerates the possible visual element types used for representing data in block scheme coordinate system
    /// </summary>
    public enum VisualElementType
    {
        /// <summary>
        /// Used for displaying a text value visual element
        /// </summary>
        Text = 0,

        /// <summary>
        /// Used for displaying a barcode visual element
        /// </summary>
        Barcode
    }
}
