/*
 * Moves rich text between a WPF FlowDocument and the RichTextDocument model. Load clears the
 * document and rebuilds one Paragraph per model paragraph and one Run per model run. Save walks
 * the top-level Paragraph blocks back into a new model, flattening spans through BreakIntoRuns.
 * LoadRtf parses an RTF string into the whole document, then calls ConvertTableToText when a
 * top-level Table appears, so Save, which skips non-paragraph blocks, still receives the table
 * text. The remaining helpers read the plain text or map a character count to a TextPointer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using PrintEngine.UDF.Version1;

namespace PrintEngine.UDF.Version1.Extensions
{
    public static class FlowDocumentExtensions
    {
        public static void Load(this FlowDocument doc, RichTextDocument rtdoc)
        {
            rtdoc.CopyTo(doc);

            // AutoSizeDelta is carried in Tag, replacing whatever Tag held before.
            doc.Tag = rtdoc.AutoSizeDelta;

            // Cleared so that repeated loads replace the content rather than append to it.
            doc.Blocks.Clear();
            foreach (var p in rtdoc.Paragraphs)
            {
                var fdp = new Paragraph();
                p.CopyTo(fdp);
                foreach (var r in p.Runs)
                {
                    var fdr = new Run();
                    r.CopyTo(fdr);
                    fdp.Inlines.Add(fdr);
                }
                doc.Blocks.Add(fdp);
            }
        }

        public static void LoadRtf(this FlowDocument flowDoc, string rtf)
        {
            // Null and empty strings both throw ArgumentNullException, with no parameter name.
            if (String.IsNullOrEmpty(rtf))
            {
                throw new ArgumentNullException();
            }

            // Set before loading, so the document-level default is Left whatever its earlier
            // value.
            flowDoc.TextAlignment = TextAlignment.Left;
            var textRange = new TextRange(flowDoc.ContentStart, flowDoc.ContentEnd);
            using (var rtfMemoryStream = new MemoryStream())
            {
                using (var rtfStreamWriter = new StreamWriter(rtfMemoryStream))
                {
                    rtfStreamWriter.Write(rtf);
                    rtfStreamWriter.Flush();
                    // Rewound after flushing; without this, TextRange.Load would start at the end
                    // of the stream and read nothing.
                    rtfMemoryStream.Seek(0, SeekOrigin.Begin);

                    textRange.Load(rtfMemoryStream, DataFormats.Rtf);
                }
            }

            // tables cause a problem with the copy/clone behaviors of the document and text ranges so just convert
            // any rich text to text with tab delimeters
            if (flowDoc.Blocks.Where(x => x is Table).Count() > 0)
            {
                // Only tables directly in Blocks are found here; a table nested inside another
                // block is left as it is.
                flowDoc.ConvertTableToText();
            }
        }

        /// <summary>
        /// Only top-level Paragraph blocks are saved, so a Table or List still in the document is
        /// dropped from the model.
        /// </summary>
        public static RichTextDocument Save(this FlowDocument doc)
        {
            var richTextDoc = new RichTextDocument();
            richTextDoc.CopyFrom(doc);
            foreach (var p in doc.Blocks.OfType<Paragraph>())
            {
                var richTextP = new RichTextParagraph();
                richTextP.CopyFrom(p);
                // BreakIntoRuns returns clones, so copying into the model leaves the document's
                // own inlines untouched.
                foreach (var r in p.Inlines.BreakIntoRuns())
                {
                    var richTextR = new RichTextRun();
                    richTextR.CopyFrom(r);
                    richTextP.Runs.Add(richTextR);
                }
                richTextDoc.Paragraphs.Add(richTextP);
            }

            // With no top-level paragraphs, the model's Text is set explicitly to empty.
            if (richTextDoc.Paragraphs.Count == 0) richTextDoc.Text = String.Empty;

            return richTextDoc;
        }

        /// <summary>
        /// Each table row becomes one paragraph. Before each further cell paragraph, a tab is
        /// appended to the row's last run. For example, cells A, an empty paragraph and C yield
        /// runs "A\t\t" and "C", while a leading empty cell adds no tab because the row has no run
        /// yet.
        /// </summary>
        public static void ConvertTableToText(this FlowDocument doc)
        {
            // Replacements are gathered first and Blocks is edited afterwards, because inserting
            // or removing blocks during the foreach over doc.Blocks would break the enumeration.
            var tables = new Dictionary<Table, IList<Paragraph>>();
            foreach (var t in doc.Blocks.OfType<Table>())
            {
                var newRows = new List<Paragraph>();
                tables.Add(t, newRows);
                foreach (var trg in t.RowGroups)
                {
                    foreach (var tr in trg.Rows)
                    {
                        var np = new Paragraph();
                        foreach (var tc in tr.Cells)
                        {
                            foreach (var cp in tc.Blocks.OfType<Paragraph>())
                            {
                                if (np.Inlines.OfType<Run>().Count() > 0)
                                {
                                    // add tab between the value
                                    np.Inlines.OfType<Run>().Last().Text += "\t";
                                }
                                np.Inlines.AddRange(cp.Inlines.BreakIntoRuns());
                            }
                        }
                        newRows.Add(np);
                    }
                }
            }
            foreach (var t in tables)
            {
                Block currentBlock = t.Key;
                foreach (var p in t.Value)
                {
                    // currentBlock advances to each inserted paragraph so the rows keep their
                    // order. The table stays as the first anchor until every row is in, and only
                    // then is it removed.
                    doc.Blocks.InsertAfter(currentBlock, p);
                    currentBlock = p;
                }
                doc.Blocks.Remove(t.Key);
            }
        }

        public static bool IsEmpty(this FlowDocument doc)
        {
            // TextRange.Text includes paragraph line breaks, so Trim is needed for a document of
            // empty paragraphs to count as empty.
            TextRange t = new TextRange(doc.ContentStart, doc.ContentEnd);
            string text = t.Text.Trim();
            return String.IsNullOrEmpty(text);
        }

        /// <summary>
        /// Returns whether the text in the document contains the specified string
        /// </summary>
        /// <param name="value">The string for which to search.</param>
        /// <returns></returns>
        public static bool Contains(this FlowDocument doc, string value)
        {
            TextRange t = new TextRange(doc.ContentStart, doc.ContentEnd);
            // Ordinal, case-sensitive match over the plain text, including paragraph breaks; a
            // null value throws.
            return t.Text.Contains(value);
        }

        /// <summary>
        /// Counts only characters in the direct Run children of top-level paragraphs: no paragraph
        /// breaks and no runs inside spans. It returns null for a negative index or one past the
        /// counted text. Example: runs "ab" and "cd" with charIndex 3 give a pointer one character
        /// into "cd". With charIndex 2, the result is the end of "ab", not the start of "cd".
        /// </summary>
        public static TextPointer GetPointerAtCharacterOffset(this FlowDocument doc, int charIndex)
        {
            int currentIdx = 0;
            foreach (var p in doc.Blocks.OfType<Paragraph>())
            {
                foreach (var r in p.Inlines.OfType<Run>())
                {
                    int runIdx = 0;
                    // This fires only for charIndex 0, because an index that falls on a run
                    // boundary is already matched at the end of the preceding run.
                    if (currentIdx == charIndex)
                    {
                        return r.ContentStart.GetPositionAtOffset(runIdx);
                    }

                    var text = r.Text;
                    foreach (var c in text)
                    {
                        currentIdx++;
                        runIdx++;

                        if (currentIdx == charIndex)
                        {
                            return r.ContentStart.GetPositionAtOffset(runIdx);
                        }
                    }
                }
            }

            return null;
        }
    }
}
