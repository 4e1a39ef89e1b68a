using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.UDF
{
    /// <summary>
    /// The text of a rich-text entity: paragraphs of runs, each level with its own font.
    /// FlowDocumentExtensions.Load/Save turn it into a WPF FlowDocument and back.
    /// </summary>
    /// <summary>
    /// A part of rich text that carries a font: the document, a paragraph or a run.
    /// </summary>
    [Serializable]
    public abstract class RichTextElement
    {
        public UdfFont Font { get; set; }
    }

    [Serializable]
    public class RichTextDocument : RichTextElement
    {
        public const string NewLine = "\r\n";

        public RichTextDocument()
        {
            Font = new UdfFont();
            Paragraphs = new List<RichTextParagraph>();
            TextAlignment = TextAlignment.Left;
        }

        public RichTextDocument(string text)
            : this()
        {
            Text = text;
        }

        public List<RichTextParagraph> Paragraphs { get; private set; }

        public TextAlignment TextAlignment { get; set; }

        /// <summary>Size change applied by auto-sizing; handed to the FlowDocument's Tag.</summary>
        public double AutoSizeDelta { get; set; }

        /// <summary>
        /// The plain text: the paragraphs joined by CR LF. Setting it keeps the font of the
        /// first run and writes one paragraph per line.
        /// </summary>
        public string Text
        {
            get
            {
                return string.Join(NewLine, Paragraphs.Select(p => p.Text));
            }
            set
            {
                var templateParagraph = Paragraphs.FirstOrDefault();
                var templateRun = templateParagraph?.Runs.FirstOrDefault();
                Paragraphs.Clear();

                var lines = (value ?? string.Empty).Replace(NewLine, "\n").Replace('\r', '\n').Split('\n');
                foreach (var line in lines)
                {
                    var paragraph = templateParagraph != null ? templateParagraph.CloneWithoutRuns() : new RichTextParagraph { Font = (UdfFont)Font.Clone(), TextAlignment = TextAlignment };
                    var run = templateRun != null ? templateRun.Clone() : new RichTextRun { Font = (UdfFont)paragraph.Font.Clone() };
                    run.Text = line;
                    paragraph.Runs.Add(run);
                    Paragraphs.Add(paragraph);
                }
            }
        }

        public int Length
        {
            get { return Text.Length; }
        }

        public bool IsEmpty
        {
            get { return Paragraphs.All(p => p.Runs.All(r => string.IsNullOrEmpty(r.Text) || r.Text == RichTextRun.ZeroWidthSpace)); }
        }

        /// <summary>The position before the first character of <see cref="Text"/>.</summary>
        public RichTextPosition DocumentStart
        {
            get { return new RichTextPosition(this, 0); }
        }

        /// <summary>The position after the last character of <see cref="Text"/>.</summary>
        public RichTextPosition DocumentEnd
        {
            get { return new RichTextPosition(this, Length); }
        }

        /// <summary>
        /// Gives the characters of <see cref="Text"/> from start, length of them, the font: the runs
        /// that the range cuts are split at its ends. A range over the whole text sets the document's
        /// and the paragraphs' font too.
        /// </summary>
        public void SetFont(UdfFont font, int start, int length)
        {
            int end = start + length;
            int offset = 0;
            bool whole = start <= 0 && end >= Length;
            foreach (var paragraph in Paragraphs)
            {
                var runs = new List<RichTextRun>();
                foreach (var run in paragraph.Runs)
                {
                    string text = run.Text ?? string.Empty;
                    int from = Math.Max(start - offset, 0);
                    int to = Math.Min(end - offset, text.Length);
                    offset += text.Length;
                    if (from >= to)
                    {
                        runs.Add(run);
                        continue;
                    }

                    foreach (var piece in new[] { Tuple.Create(0, from, false), Tuple.Create(from, to, true), Tuple.Create(to, text.Length, false) })
                    {
                        if (piece.Item1 < piece.Item2)
                        {
                            var part = run.Clone();
                            part.Text = text.Substring(piece.Item1, piece.Item2 - piece.Item1);
                            if (piece.Item3)
                                part.Font = (UdfFont)font.Clone();
                            runs.Add(part);
                        }
                    }
                }

                paragraph.Runs.Clear();
                paragraph.Runs.AddRange(runs);
                if (whole)
                    paragraph.Font = (UdfFont)font.Clone();
                offset += NewLine.Length;
            }

            if (whole)
                Font = (UdfFont)font.Clone();
        }

        /// <summary>A new WPF FlowDocument holding this document.</summary>
        public FlowDocument ToFlowDocument()
        {
            var flowDocument = new FlowDocument();
            flowDocument.Load(this);
            return flowDocument;
        }

        /// <summary>
        /// Rounds each paragraph's line spacing to the half points the printer takes: a fraction
        /// up to .25 goes down, one below .75 goes to .5, and a larger one up to the next point.
        /// </summary>
        public void CoerceLineSpacings()
        {
            foreach (var paragraph in Paragraphs)
            {
                double points = paragraph.LineSpacing / 96 * 72;
                double floor = Math.Floor(points);
                double fraction = points - floor;
                points = fraction <= .25 ? floor : fraction < .75 ? floor + .5 : floor + 1;
                paragraph.LineSpacing = points / 72 * 96;
            }
        }

        public RichTextDocument Clone()
        {
            var clone = new RichTextDocument
            {
                Font = (UdfFont)Font.Clone(),
                TextAlignment = TextAlignment,
                AutoSizeDelta = AutoSizeDelta
            };
            foreach (var paragraph in Paragraphs)
                clone.Paragraphs.Add(paragraph.Clone());
            return clone;
        }

        /// <summary>Sets the document-wide values on a FlowDocument.</summary>
        public void CopyTo(FlowDocument doc)
        {
            Font.CopyTo(doc);
            doc.TextAlignment = TextAlignment;
        }

        public void CopyFrom(FlowDocument doc)
        {
            Font.CopyFrom(doc);
            TextAlignment = doc.TextAlignment;
            if (doc.Tag is double)
                AutoSizeDelta = (double)doc.Tag;
        }

        /// <summary>
        /// Gives the target this document's formatting: document font and alignment, and for
        /// each of its paragraphs the format of the paragraph (and first run) at the same place
        /// here, or of the last one. The target keeps its text.
        /// </summary>
        public void RestoreFormatingTo(RichTextDocument target)
        {
            if (target == null)
                return;

            target.Font = (UdfFont)Font.Clone();
            target.TextAlignment = TextAlignment;
            if (Paragraphs.Count == 0)
                return;

            for (int i = 0; i < target.Paragraphs.Count; i++)
            {
                var template = Paragraphs[Math.Min(i, Paragraphs.Count - 1)];
                var paragraph = target.Paragraphs[i];
                paragraph.Font = (UdfFont)template.Font.Clone();
                paragraph.TextAlignment = template.TextAlignment;
                paragraph.LineSpacing = template.LineSpacing;
                var templateRun = template.Runs.FirstOrDefault();
                if (templateRun == null)
                    continue;
                foreach (var run in paragraph.Runs)
                    run.Font = (UdfFont)templateRun.Font.Clone();
            }
        }

        public bool IsVisuallyEquivalent(RichTextDocument other)
        {
            if (other == null || other.Paragraphs.Count != Paragraphs.Count || other.TextAlignment != TextAlignment || !Font.IsVisuallyEquivalent(other.Font))
                return false;
            for (int i = 0; i < Paragraphs.Count; i++)
            {
                if (!Paragraphs[i].IsVisuallyEquivalent(other.Paragraphs[i]))
                    return false;
            }
            return true;
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            Font.Serialize(writer, context);
            writer.Write((int)TextAlignment);
            writer.Write(AutoSizeDelta);
            writer.Write(Paragraphs.Count);
            foreach (var paragraph in Paragraphs)
                paragraph.Serialize(writer, context);
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            Font = new UdfFont();
            Font.Deserialize(reader, context);
            TextAlignment = (TextAlignment)reader.ReadInt32();
            AutoSizeDelta = reader.ReadDouble();
            Paragraphs.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var paragraph = new RichTextParagraph();
                paragraph.Deserialize(reader, context);
                Paragraphs.Add(paragraph);
            }
        }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// One paragraph of a RichTextDocument.
    /// </summary>
    [Serializable]
    public class RichTextParagraph : RichTextElement
    {
        public RichTextParagraph()
        {
            Font = new UdfFont();
            Runs = new List<RichTextRun>();
            TextAlignment = TextAlignment.Left;
        }

        public List<RichTextRun> Runs { get; private set; }
        public TextAlignment TextAlignment { get; set; }

        /// <summary>Line spacing factor; 0 keeps the default.</summary>
        public double LineSpacing { get; set; }

        public string Text
        {
            get
            {
                var builder = new StringBuilder();
                foreach (var run in Runs)
                    builder.Append(run.Text);
                return builder.ToString();
            }
            set
            {
                // One run holds the new text, in the font of the first run.
                var templateRun = Runs.FirstOrDefault();
                var run = templateRun != null ? templateRun.Clone() : new RichTextRun { Font = (UdfFont)Font.Clone() };
                run.Text = value ?? string.Empty;
                Runs.Clear();
                Runs.Add(run);
            }
        }

        public RichTextParagraph Clone()
        {
            var clone = CloneWithoutRuns();
            foreach (var run in Runs)
                clone.Runs.Add(run.Clone());
            return clone;
        }

        internal RichTextParagraph CloneWithoutRuns()
        {
            return new RichTextParagraph
            {
                Font = (UdfFont)Font.Clone(),
                TextAlignment = TextAlignment,
                LineSpacing = LineSpacing
            };
        }

        public void CopyTo(Paragraph paragraph)
        {
            Font.CopyTo(paragraph);
            paragraph.TextAlignment = TextAlignment;
            if (LineSpacing > 0)
                paragraph.LineHeight = LineSpacing;
        }

        public void CopyFrom(Paragraph paragraph)
        {
            Font.CopyFrom(paragraph);
            TextAlignment = paragraph.TextAlignment;
            LineSpacing = double.IsNaN(paragraph.LineHeight) ? 0 : paragraph.LineHeight;
        }

        public bool IsVisuallyEquivalent(RichTextParagraph other)
        {
            if (other == null || other.Runs.Count != Runs.Count || other.TextAlignment != TextAlignment || !other.LineSpacing.Equals(LineSpacing))
                return false;
            for (int i = 0; i < Runs.Count; i++)
            {
                if (Runs[i].Text != other.Runs[i].Text || !Runs[i].Font.IsVisuallyEquivalent(other.Runs[i].Font))
                    return false;
            }
            return true;
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            Font.Serialize(writer, context);
            writer.Write((int)TextAlignment);
            writer.Write(LineSpacing);
            writer.Write(Runs.Count);
            foreach (var run in Runs)
            {
                writer.Write(run is BaseLineRun);
                run.Serialize(writer, context);
            }
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            Font = new UdfFont();
            Font.Deserialize(reader, context);
            TextAlignment = (TextAlignment)reader.ReadInt32();
            LineSpacing = reader.ReadDouble();
            Runs.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var run = reader.ReadBoolean() ? new BaseLineRun() : new RichTextRun();
                run.Deserialize(reader, context);
                Runs.Add(run);
            }
        }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// A piece of text with one font.
    /// </summary>
    [Serializable]
    public class RichTextRun : RichTextElement
    {
        /// <summary>Placeholder text that keeps an otherwise empty line (U+200B).</summary>
        public const string ZeroWidthSpace = "\u200B";

        public RichTextRun()
        {
            Font = new UdfFont();
            Text = string.Empty;
        }

        public string Text { get; set; }

        public RichTextRun Clone()
        {
            var clone = (RichTextRun)MemberwiseClone();
            clone.Font = Font != null ? (UdfFont)Font.Clone() : null;
            return clone;
        }

        public void CopyTo(Run run)
        {
            run.Text = Text;
            Font.CopyTo(run);
        }

        public void CopyFrom(Run run)
        {
            Text = run.Text;
            Font.CopyFrom(run);
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(Text ?? string.Empty);
            Font.Serialize(writer, context);
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            Text = reader.ReadString();
            Font = new UdfFont();
            Font.Deserialize(reader, context);
        }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// The empty run at the end of a paragraph that carries the baseline (TextBaselineTools).
    /// </summary>
    [Serializable]
    public class BaseLineRun : RichTextRun
    {
    }

    /// <summary>A character offset into the <see cref="RichTextDocument.Text"/> of a document.</summary>
    public class RichTextPosition
    {
        public RichTextPosition(RichTextDocument document, int offset)
        {
            Document = document;
            Offset = offset;
        }

        public RichTextDocument Document { get; private set; }

        public int Offset { get; private set; }
    }

    /// <summary>The text of a document between two of its positions.</summary>
    public class RichTextRange
    {
        public RichTextRange(RichTextPosition start, RichTextPosition end)
        {
            Start = start;
            End = end;
        }

        public RichTextPosition Start { get; private set; }

        public RichTextPosition End { get; private set; }

        public string Text
        {
            get { return Start.Document.Text.Substring(Start.Offset, End.Offset - Start.Offset); }
        }
    }
}
