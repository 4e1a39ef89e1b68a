using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PrintEngine.UDF;

namespace PrintEngine.Renderers
{
    /// <summary>
    /// One laid-out line of a paragraph: where it starts in the paragraph's text, how many
    /// characters it holds, its width and whether it was cut short (ellipsis).
    /// </summary>
    public class RichTextLineMetrics
    {
        public int Position { get; set; }
        public int Length { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        /// <summary>
        /// Distance from the top of the line to its baseline.
        /// </summary>
        public double BaseLine { get; set; }

        public bool HasCollapsed { get; set; }
    }

    /// <summary>
    /// Lays out rich text with WPF text formatting (96 units per inch; font sizes are points).
    /// </summary>
    public static class CommonTextHelper
    {
        /// <summary>
        /// Drawing units per inch; entity sizes and positions in inches are multiplied by this
        /// throughout.
        /// </summary>
        public const double DotsPerInch = 96.0;
        private const double PointsPerInch = 72.0;

        /// <summary>
        /// A formatted text of one paragraph, with the font of each run.
        /// </summary>
        public static FormattedText CreateFormattedText(RichTextParagraph paragraph, TextWrapping wrapping, double? layoutWidth, Brush overrideBrush = null)
        {
            // An empty paragraph is laid out as a single zero-width space, so it still yields one
            // line with the base font's height and baseline.
            string text = paragraph.Text;
            if (string.IsNullOrEmpty(text))
                text = RichTextRun.ZeroWidthSpace;
            // Base font: the paragraph's own, else the first run that has one, else a default
            // font. It covers any text that no run below reaches.
            var baseFont = paragraph.Font ?? paragraph.Runs.Select(r => r.Font).FirstOrDefault(f => f != null) ?? new UdfFont();
            var formatted = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, CreateTypeface(baseFont),
                                              ToEmSize(baseFont.Size), overrideBrush ?? new SolidColorBrush(baseFont.Color), 1.0);
            formatted.TextAlignment = paragraph.TextAlignment;
            // Wrapping needs a positive width. NoWrap, no width or a zero width leave MaxTextWidth
            // unset, so lines break only at explicit breaks.
            if (wrapping != TextWrapping.NoWrap && layoutWidth.HasValue && layoutWidth.Value > 0)
            {
                formatted.MaxTextWidth = layoutWidth.Value;
                if (wrapping == TextWrapping.WrapWithOverflow)
                    formatted.Trimming = TextTrimming.CharacterEllipsis;
            }
            // Zero or negative spacing keeps the line height the fonts give.
            if (paragraph.LineSpacing > 0)
                formatted.LineHeight = paragraph.LineSpacing;

            // start is the offset of the current run in text, the sum of the earlier runs'
            // lengths.
            int start = 0;
            foreach (var run in paragraph.Runs)
            {
                int length = run.Text?.Length ?? 0;
                // A run reaching past the end of text is left in the base font, but start still
                // advances so the runs after it keep their offsets.
                if (length == 0 || start + length > text.Length)
                {
                    start += length;
                    continue;
                }
                var font = run.Font ?? baseFont;
                formatted.SetFontFamily(font.FontFamily ?? UdfFont.DefaultFontFamily, start, length);
                formatted.SetFontSize(ToEmSize(font.Size), start, length);
                formatted.SetFontWeight(font.Bold ? FontWeights.Bold : FontWeights.Normal, start, length);
                formatted.SetFontStyle(font.Italic ? FontStyles.Italic : FontStyles.Normal, start, length);
                // Each run gets a fresh collection, so a run with neither flag has its decorations
                // cleared rather than inherited from the base.
                var decorations = new TextDecorationCollection();
                if (font.Underline) decorations.Add(TextDecorations.Underline);
                if (font.StrikeOut) decorations.Add(TextDecorations.Strikethrough);
                formatted.SetTextDecorations(decorations, start, length);
                // An override brush replaces every run's own colour.
                formatted.SetForegroundBrush(overrideBrush ?? new SolidColorBrush(font.Color), start, length);
                start += length;
            }
            return formatted;
        }

        public static Typeface CreateTypeface(UdfFont font)
        {
            return new Typeface(new FontFamily(font?.FontFamily ?? UdfFont.DefaultFontFamily),
                                font != null && font.Italic ? FontStyles.Italic : FontStyles.Normal,
                                font != null && font.Bold ? FontWeights.Bold : FontWeights.Normal,
                                FontStretches.Normal);
        }

        /// <summary>
        /// Points to drawing units: 12 pt is 16.
        /// </summary>
        public static double ToEmSize(double points)
        {
            // Sizes below 0.1 pt are raised to 0.1, so zero or negative sizes still give a
            // positive em size (0 pt becomes about 0.133).
            return Math.Max(points, 0.1) * DotsPerInch / PointsPerInch;
        }

        /// <summary>
        /// The size of the laid-out document and the whitespace above and below its ink.
        /// </summary>
        public static TextMetrics CalculateTextMetrics(RichTextDocument document, TextWrapping wrapping, double? layoutWidth)
        {
            var metrics = new TextMetrics();
            if (document == null)
                return metrics;
            // start begins at double.MaxValue to mean no paragraph yet, and is reset to 0 below if
            // it stays there.
            double height = 0, width = 0, start = double.MaxValue;
            double top = 0, bottom = 0;
            bool first = true;
            // A document without paragraphs is measured as one empty paragraph in the document
            // font, so it still has one line of height.
            var paragraphs = document.Paragraphs.Count > 0 ? document.Paragraphs : new List<RichTextParagraph> { new RichTextParagraph { Font = document.Font } };
            foreach (var paragraph in paragraphs)
            {
                var formatted = CreateFormattedText(paragraph, wrapping, layoutWidth);
                // An alignment offset exists only when a wrap width was set; without one the text
                // starts at 0.
                double lineStart = formatted.MaxTextWidth > 0 && formatted.MaxTextWidth < double.MaxValue
                    ? AlignmentOffset(paragraph.TextAlignment, formatted.MaxTextWidth, formatted.WidthIncludingTrailingWhitespace)
                    : 0;
                if (first)
                {
                    // Ink top below the line top: the ink ends OverhangAfter below the line box.
                    top = Math.Max(0, formatted.Height + formatted.OverhangAfter - formatted.Extent);
                    first = false;
                }
                // This is overwritten for each paragraph, so only the last paragraph's ink gap
                // below counts, just as only the first's counts above.
                bottom = Math.Max(0, -formatted.OverhangAfter);
                width = Math.Max(width, formatted.WidthIncludingTrailingWhitespace);
                start = Math.Min(start, lineStart);
                // Paragraphs stack directly by their heights, as they are drawn, with no spacing
                // between them.
                height += formatted.Height;
            }
            metrics.Width = width;
            // Without a layout width, the wrap width is the widest paragraph.
            metrics.WrapWidth = layoutWidth ?? width;
            metrics.Height = height;
            metrics.Start = start == double.MaxValue ? 0 : start;
            metrics.TopWhitespace = top;
            metrics.BottomWhitespace = bottom;
            return metrics;
        }

        private static double AlignmentOffset(TextAlignment alignment, double box, double width)
        {
            switch (alignment)
            {
                // Text wider than the box gets offset 0, not a negative one; a 60-wide line in a
                // 100 box centres at 20.
                case TextAlignment.Center: return Math.Max(0, (box - width) / 2);
                case TextAlignment.Right: return Math.Max(0, box - width);
                default: return 0;
            }
        }

        /// <summary>
        /// Keeps the text metrics of the entity in step with its text and width.
        /// </summary>
        public static void UpdateTextEntityMetrics(this RichTextEntity entity)
        {
            if (entity == null)
                return;
            // Uses the same preparation, wrapping and width as measuring and drawing, so the
            // stored metrics match what is drawn.
            entity.TextMetrics = CalculateTextMetrics(PrepareDocument(entity), GetWrapping(entity), GetLayoutWidth(entity));
        }

        /// <summary>
        /// The lines of each paragraph as they are laid out.
        /// </summary>
        public static Dictionary<RichTextParagraph, List<RichTextLineMetrics>> CalculateLines(IEnumerable<RichTextParagraph> paragraphs, TextWrapping wrapping, double? layoutWidth)
        {
            // Assignment is by key, so a paragraph listed twice keeps only its last set of lines.
            var result = new Dictionary<RichTextParagraph, List<RichTextLineMetrics>>();
            foreach (var paragraph in paragraphs)
            {
                var lines = new List<RichTextLineMetrics>();
                string text = paragraph.Text ?? string.Empty;
                // Without wrapping or a width, the whole paragraph is one line.
                if (wrapping == TextWrapping.NoWrap || !layoutWidth.HasValue)
                {
                    var formatted = CreateFormattedText(paragraph, TextWrapping.NoWrap, null);
                    lines.Add(new RichTextLineMetrics { Position = 0, Length = text.Length, Width = formatted.WidthIncludingTrailingWhitespace, Height = formatted.Height, BaseLine = formatted.Baseline });
                }
                else
                {
                    int position = 0;
                    // Runs once for an empty text, giving one empty line; the break below ends
                    // that pass, since position does not move.
                    while (position < text.Length || (position == 0 && text.Length == 0))
                    {
                        int length = FitLine(paragraph, position, layoutWidth.Value, out double lineWidth, out double lineHeight, out double baseLine);
                        bool collapsed = false;
                        if (length == 0 && text.Length > 0)
                        {
                            length = 1;
                            collapsed = wrapping == TextWrapping.WrapWithOverflow;
                        }
                        // FitLine returns at least one character for non-empty text, so a
                        // character wider than the width still takes a line, which is then flagged
                        // as collapsed.
                        lines.Add(new RichTextLineMetrics { Position = position, Length = length, Width = lineWidth, Height = lineHeight, BaseLine = baseLine, HasCollapsed = collapsed || lineWidth > layoutWidth.Value });
                        // position moves at least one character each pass, so the loop ends.
                        position += length;
                        if (text.Length == 0)
                            break;
                    }
                }
                result[paragraph] = lines;
            }
            return result;
        }

        /// <summary>
        /// The number of characters from position that fit the width, broken after a space when
        /// one is there.
        /// </summary>
        private static int FitLine(RichTextParagraph paragraph, int position, double width, out double lineWidth, out double lineHeight, out double baseLine)
        {
            string text = paragraph.Text;
            int best = 0;
            lineWidth = 0;
            lineHeight = 0;
            baseLine = 0;
            // Lays out each longer prefix in turn, so cost grows with the square of the line
            // length.
            for (int length = 1; position + length <= text.Length; length++)
            {
                var part = SubParagraph(paragraph, position, length);
                var formatted = CreateFormattedText(part, TextWrapping.NoWrap, null);
                // Width leaves out trailing whitespace, so spaces at the end never push a line
                // over. The first prefix that is too wide is dropped, unless it is a single
                // character.
                if (formatted.Width > width && best > 0)
                    break;
                best = length;
                lineWidth = formatted.WidthIncludingTrailingWhitespace;
                lineHeight = formatted.Height;
                baseLine = formatted.Baseline;
                if (formatted.Width > width)
                    break;
            }
            // When text remains, the line is cut back to end just after the last space inside it.
            // A space at the line start does not count, so the line is never that space alone. "ab
            // cd" fitting "ab c" becomes "ab ", and the next line starts at "cd".
            if (position + best < text.Length)
            {
                int space = text.LastIndexOf(' ', position + best - 1, best);
                if (space > position)
                {
                    best = space - position + 1;
                    var formatted = CreateFormattedText(SubParagraph(paragraph, position, best), TextWrapping.NoWrap, null);
                    lineWidth = formatted.WidthIncludingTrailingWhitespace;
                    lineHeight = formatted.Height;
                }
            }
            return best;
        }

        private static RichTextParagraph SubParagraph(RichTextParagraph paragraph, int position, int length)
        {
            // The clone's runs are cleared while the source runs are read afterwards, so the two
            // must not share one list.
            var part = paragraph.Clone();
            part.Runs.Clear();
            int start = 0;
            foreach (var run in paragraph.Runs)
            {
                string runText = run.Text ?? string.Empty;
                // Keeps the overlap of each run with [position, position + length). Runs "ab" and
                // "cde" at position 1, length 3 give "b" and "cd". Null run text counts as empty.
                int from = Math.Max(position, start);
                int to = Math.Min(position + length, start + runText.Length);
                if (to > from)
                {
                    var piece = run.Clone();
                    piece.Text = runText.Substring(from - start, to - from);
                    part.Runs.Add(piece);
                }
                start += runText.Length;
            }
            return part;
        }

        /// <summary>
        /// Underlines every 6 and 9 standing alone, so the two can be told apart when turned.
        /// </summary>
        public static void Underline6And9(RichTextDocument document)
        {
            foreach (var paragraph in document.Paragraphs)
            {
                // Every 6 and 9 becomes its own one-character underlined run, whatever stands next
                // to it; the text between keeps the run's formatting. "1969" gives "1", then
                // underlined "9", "6" and "9".
                var runs = new List<RichTextRun>();
                foreach (var run in paragraph.Runs)
                {
                    string text = run.Text ?? string.Empty;
                    int start = 0;
                    for (int i = 0; i < text.Length; i++)
                    {
                        if (text[i] != '6' && text[i] != '9')
                            continue;
                        if (i > start)
                            runs.Add(CopyRun(run, text.Substring(start, i - start), false));
                        runs.Add(CopyRun(run, text.Substring(i, 1), true));
                        start = i + 1;
                    }
                    // The tail after the last digit is kept, and an empty run stays as an empty
                    // run.
                    if (start < text.Length || text.Length == 0)
                        runs.Add(CopyRun(run, text.Substring(start), false));
                }
                paragraph.Runs.Clear();
                paragraph.Runs.AddRange(runs);
            }
        }

        private static RichTextRun CopyRun(RichTextRun run, string text, bool underline)
        {
            var copy = run.Clone();
            copy.Text = text;
            // The font is cloned before underlining, so other runs sharing the same font object
            // stay as they are. A run without its own font gets no underline.
            if (underline && copy.Font != null)
            {
                copy.Font = (UdfFont)copy.Font.Clone();
                copy.Font.Underline = true;
            }
            return copy;
        }

        /// <summary>
        /// The outlines of the entity's text laid out in the rectangle (drawing units).
        /// </summary>
        public static PathGeometry GetTextOutlinesGeometry(RichTextEntity entity, TextWrapping wrapping, TextMetrics metrics, Rect layoutRect, bool applyVerticalAlignment)
        {
            // Nonzero fill keeps overlapping glyph outlines filled.
            var group = new PathGeometry { FillRule = FillRule.Nonzero };
            var document = PrepareDocument(entity);
            double expansion = GetExpansion(entity);
            double y = layoutRect.Y;
            if (applyVerticalAlignment && metrics != null)
                y += VerticalOffset(entity.VerticalTextAlignment, layoutRect.Height, metrics.Height);
            foreach (var paragraph in document.Paragraphs)
            {
                // Laid out at the unscaled width, as drawing does; the expand/condense scale is
                // not applied to these outlines.
                var formatted = CreateFormattedText(paragraph, wrapping, layoutRect.Width / expansion);
                group.AddGeometry(formatted.BuildGeometry(new Point(layoutRect.X, y)));
                y += formatted.Height;
            }
            return group;
        }

        /// <summary>
        /// Negative when the text is taller than the box, so the text starts above it; 60 high in a
        /// 100 box centres at 20.
        /// </summary>
        public static double VerticalOffset(VerticalAlignment alignment, double boxHeight, double textHeight)
        {
            switch (alignment)
            {
                case VerticalAlignment.Center: return (boxHeight - textHeight) / 2.0;
                case VerticalAlignment.Bottom: return boxHeight - textHeight;
                default: return 0;
            }
        }

        /// <summary>
        /// The entity's text as it is drawn: one paragraph when multi-line is off, 6 and 9
        /// underlined when asked.
        /// </summary>
        public static RichTextDocument PrepareDocument(RichTextEntity entity, RichTextDocument document = null)
        {
            // A given document wins over the entity's own. The steps below change paragraphs and
            // runs in place, so they work on a clone.
            var result = (document ?? entity.Value ?? new RichTextDocument()).Clone();
            if (entity.DisableMultiLine)
                result.CollapseDownToOneParagraph();
            if (entity.Underline6And9)
                Underline6And9(result);
            return result;
        }

        public static TextWrapping GetWrapping(RichTextEntity entity)
        {
            // Collapse matters only when the text wraps.
            return entity.IsWrapText ? (entity.Collapse ? TextWrapping.WrapWithOverflow : TextWrapping.Wrap) : TextWrapping.NoWrap;
        }

        /// <summary>
        /// Expand/condense as a factor: 80 percent is 0.8 (0 counts as 100).
        /// </summary>
        public static double GetExpansion(RichTextEntity entity)
        {
            // 120 percent is 1.2; zero or negative counts as 100.
            return entity.ExpandCondensePercentage > 0 ? entity.ExpandCondensePercentage / 100.0 : 1.0;
        }

        public static double? GetLayoutWidth(RichTextEntity entity)
        {
            if (!entity.IsWrapText)
                return null;
            // Divided by the expansion because drawing scales the text horizontally by it: 2
            // inches at 80 percent is 192 / 0.8 = 240 units of layout.
            return entity.Width * DotsPerInch / GetExpansion(entity);
        }
    }

    public static class RichTextDocumentExtensions
    {
        /// <summary>
        /// Joins all paragraphs into the first one, the line breaks becoming spaces.
        /// </summary>
        public static void CollapseDownToOneParagraph(this RichTextDocument document)
        {
            // Zero or one paragraph needs nothing.
            if (document.Paragraphs.Count <= 1)
                return;
            var first = document.Paragraphs[0];
            // ToList takes a copy because the loop removes from Paragraphs.
            foreach (var paragraph in document.Paragraphs.Skip(1).ToList())
            {
                // The separating space copies the next paragraph's first run, and so its font. It
                // is added only when both sides have runs, so empty paragraphs add no spaces. Only
                // the first paragraph's own settings, such as alignment, remain.
                if (first.Runs.Count > 0 && paragraph.Runs.Count > 0)
                {
                    var space = paragraph.Runs[0].Clone();
                    space.Text = " ";
                    first.Runs.Add(space);
                }
                // The run objects are moved, not copied.
                first.Runs.AddRange(paragraph.Runs);
                document.Paragraphs.Remove(paragraph);
            }
        }
    }
}
