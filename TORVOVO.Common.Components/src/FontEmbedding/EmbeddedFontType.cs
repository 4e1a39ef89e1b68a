namespace TORVOVO.Common.Components.FontEmbedding
{
    /// <summary>
    /// What a font's embedding rights allow once it is stored in a label design.
    /// </summary>
    public enum EmbeddedFontType
    {
        Installable,
        Editable,
        PrintAndPreview,
        Restricted
    }
}
