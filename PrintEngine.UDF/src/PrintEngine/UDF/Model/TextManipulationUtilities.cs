using System.Linq;
using System.Windows.Documents;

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

        /// <summary>
        /// Undoes <see cref="VerticalizeText"/>: the characters that stood one to a line joined on
        /// one line, keeping the document's formatting.
        /// </summary>
        public static RichTextDocument HorizontalizeText(this RichTextDocument data)
        {
            var result = data != null ? data.Clone() : new RichTextDocument();
            result.Text = new string((data?.Text ?? string.Empty).Where(c => c != '\r' && c != '\n').ToArray());
            return result;
        }

        /// <summary>
        /// Whether the characters on each side of the position stand on different lines (or
        /// there is no character on one side), as vertical text wants them.
        /// </summary>
        public static bool AreAdjacentCharactersSeparatedByNewLine(FlowDocument document, TextPointer position)
        {
            if (document == null || position == null)
                return true;
            var previous = position.GetNextInsertionPosition(LogicalDirection.Backward);
            var next = position.GetNextInsertionPosition(LogicalDirection.Forward);
            if (previous == null || next == null)
                return true;
            var text = new TextRange(previous, next).Text;
            return text.IndexOf('\r') >= 0 || text.IndexOf('\n') >= 0 || text.Length < 2;
        }
    }
}
