using System.Windows;
using System.Windows.Documents;
using PrintEngine.Renderers.AutoFit;
using PrintEngine.UDF;

namespace PrintEngine.Renderers
{
    /// <summary>
    /// A renderer of text entities: measures a text (or another document in its place) and fits
    /// its font to a size.
    /// </summary>
    public interface ITextRenderer : IRenderer
    {
        /// <summary>
        /// The bounds; the flag says whether the rotation is applied.
        /// </summary>
        new Rect CalculateBounds(EntityBase labelObject, bool suppressTransform);

        Rect CalculateBounds(RichTextEntity labelObject, bool imperalUnits);

        /// <summary>
        /// The bounds the entity would have with the given document as its text.
        /// </summary>
        Rect CalculateBounds(EntityBase labelObject, RichTextDocument document);

        Rect CalculateBounds(EntityBase labelObject, RichTextDocument document, bool includeRotation);

        Size Measure(EntityBase labelObject, RichTextDocument document);

        /// <summary>
        /// The size of the text with its top and bottom whitespace, unless trimVerticalMargins.
        /// </summary>
        Size MeasureWithMargins(EntityBase labelObject, bool trimVerticalMargins);

        /// <summary>
        /// The whitespace around the inked text inside the entity's text box.
        /// </summary>
        Thickness CalculateWhitespace(EntityBase labelObject);

        /// <summary>
        /// Changes the font size so the text fits the size (drawing units).
        /// </summary>
        AutoFitResult AutoFitTextToBounds(EntityBase labelObject, Size bounds);

        /// <summary>
        /// Scales the fonts of the document being edited for the entity so that it fits the size.
        /// </summary>
        AutoFitResult AutoFitTextToBounds(EntityBase labelObject, FlowDocument document, Size bounds);

        /// <summary>
        /// The whitespace; with trimVerticalMargins the font's own space above and below the
        /// inked text is left out of the top and bottom.
        /// </summary>
        Thickness CalculateWhitespace(EntityBase labelObject, bool trimVerticalMargins);

        /// <summary>
        /// The size of the text laid out in lines no wider than the restriction (drawing units).
        /// </summary>
        Size CalculateMultilineRestrictedSize(RichTextEntity labelObject, Size restriction);
    }
}
