using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media;
using PrintEngine.UDF;

namespace PrintEngine.BarcodeLibrary.Renderer
{
    /// <summary>
    /// The human-readable text of a barcode: its mask (see BarcodeProperties), typeface and size.
    /// </summary>
    public class TextRenderer
    {
        public TextRenderer(string textMask, Typeface typeface, PositionPoint location, double offset, double fontSize)
        {
            TextMask = textMask ?? string.Empty;
            Typeface = typeface;
            Location = location;
            Offset = offset;
            FontSize = fontSize;
        }

        public TextRenderer(string textMask, Typeface typeface, double height, double offset, double fontSize)
            : this(textMask, typeface, PositionPoint.BottomMiddle, offset, fontSize)
        {
            Height = height;
        }

        public string TextMask { get; set; }
        public Typeface Typeface { get; private set; }
        public PositionPoint Location { get; private set; }
        public double Offset { get; private set; }
        public double Height { get; private set; }
        public double FontSize { get; private set; }

        /// <summary>
        /// The text with the mask applied, groups separated by a space.
        /// </summary>
        public string MaskText(string text, string checkDigit)
        {
            return string.Join(" ", MaskAndSplitText(text, checkDigit));
        }

        /// <summary>
        /// The groups of the masked text. Characters the mask does not take are added to the
        /// last group; the check digit is added when the text does not end with it.
        /// </summary>
        public string[] MaskAndSplitText(string text, string checkDigit)
        {
            string source = text ?? string.Empty;
            if (!string.IsNullOrEmpty(checkDigit) && !source.EndsWith(checkDigit, System.StringComparison.Ordinal))
                source += checkDigit;
            if (string.IsNullOrEmpty(TextMask))
                return new[] { source };

            var groups = new List<string>();
            var current = new StringBuilder();
            int next = 0;
            foreach (char c in TextMask)
            {
                if (c == '|')
                {
                    groups.Add(current.ToString());
                    current.Clear();
                }
                else if (c == '#')
                {
                    if (next < source.Length)
                        current.Append(source[next++]);
                }
                else
                {
                    current.Append(c);
                }
            }
            if (next < source.Length)
                current.Append(source.Substring(next));
            groups.Add(current.ToString());
            return groups.Where(g => g.Length > 0).ToArray();
        }
    }
}
