/*
 * Lists two preview kinds as a plain enum: Standard and Chiclet.
 */
namespace LabelPreview
{
    public enum PrintPreviewType
    {
        Standard,
        Chiclet
    }
}
