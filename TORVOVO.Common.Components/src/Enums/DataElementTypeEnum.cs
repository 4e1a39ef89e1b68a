namespace TORVOVO.Common.Components.Enums
{
    /// <summary>
    /// The kind of label object that imported data is placed into (a data import scheme's target).
    /// </summary>
    public enum DataElementTypeEnum
    {
        Text,
        RichTextBox,
        Barcode,
        Graphic
    }
}
