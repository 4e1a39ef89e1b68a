using System.Linq;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Text helpers of the rich-text entity.
    /// </summary>
    public static class TextManipulationUtilities
    {
        /// <summary>
        /// Vertical text: every character of the document (line breaks dropped) on its own line,
        /// keeping the document's formatting.
        /// </summary>
        public static RichTextDocument VerticalizeText(this RichTextDocument data)
        {
            var result = data != null ? data.Clone() : new RichTextDocument();
            var characters = (data?.Text ?? string.Empty).Where(c => c != '\r' && c != '\n').Select(c => c.ToString());
            result.Text = string.Join(RichTextDocument.NewLine, characters);
            return result;
        }
    }
}
