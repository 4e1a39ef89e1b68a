using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    ///   Custom interface for rich text shapes.
    /// </summary>
    public interface IRichTextShape : IShape, ISupportText
    {
        /// <summary>
        /// The UDF entity behind the shape; Value is its document.
        /// </summary>
        RichTextEntity UdfRichText { get; }

        RichTextDocument Value { get; set; }

        /// <summary>
        /// The editor box used while the shape is open for editing.
        /// </summary>
        RichTextEditBox RichTextEditBox { get; }
        /// <summary>
        ///   Recalculate the maximum height of all the lines in the RTF.
        /// </summary>
        double CalculateLineHeight();

        /// <summary>
        /// Makes the edit box position be recalculated after the shape moves or resizes.
        /// </summary>
        void InvalidateRichTextEditBoxPosition();
    }
}
