using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using PrintEngine.UDF.Properties;

namespace PrintEngine.UDF.Extensions
{
    public static class FlowDocumentExtensions
    {
        public static void Load(this FlowDocument doc, RichTextDocument rtdoc)
        {
            rtdoc.CopyTo(doc);
            doc.Tag = rtdoc.AutoSizeDelta;
            
            doc.Blocks.Clear();

            foreach (RichTextParagraph paragraph in rtdoc.Paragraphs)
            {
                Paragraph p = new Paragraph();
                paragraph.CopyTo(p);
                foreach (RichTextRun run in paragraph.Runs)
                {
                    Run r = new Run();
                    run.CopyTo(r);
                    if (run is BaseLineRun)
                    {
                        TextBaselineTools.SetIsBaselineRun(r, true);
                    }
                    p.Inlines.Add(r);
                }
                doc.Blocks.Add(p);
            }
        }

        public static void LoadRtf(this FlowDocument flowDoc, string rtf)
        {
            if(string.IsNullOrEmpty(rtf))
            {
                throw new ArgumentNullException();
            }
            //Loading the RTF to flowDocument with alignment set to center and text() inside textbox wiht Auto Size off, shows text not aligned in the middle
            //SolutionL- Need to set alignment to Left in flowDocument prior load to make allignment work propery
            flowDoc.TextAlignment = TextAlignment.Left;
            TextRange textRange = new TextRange(flowDoc.ContentStart, flowDoc.ContentEnd);
            using (MemoryStream ms = new MemoryStream())
            {
                using (StreamWriter writer = new StreamWriter(ms))
                {
                    writer.Write(rtf);
                    writer.Flush();
                    ms.Seek(0, SeekOrigin.Begin);
                    textRange.Load(ms, System.Windows.DataFormats.Rtf);
                }
            }

            //this would happen with strings "row0\tcol0" "row0\tcol1" "row1\tcol0" "row1\tcol1" 
            //Microsoft Word automattically detects this scenario and converts into MS Word <table>(table having 2 rows and 2 columns)
            if (flowDoc.Blocks.Where(x => x is Table).Count() > 0)
            {
                flowDoc.ConvertTableToText();
            }
        }

#if !EXPRESSION_BLEND
        public static RichTextDocument Save(this FlowDocument doc)
        {
            RichTextDocument rtdoc = new RichTextDocument();
            rtdoc.CopyFrom(doc);

            foreach (Paragraph paragraph in doc.Blocks.OfType<Paragraph>())
            {
                RichTextParagraph p = new RichTextParagraph();
                p.CopyFrom(paragraph);
                foreach (Run run in paragraph.Inlines.BreakIntoRuns())
                {
                    RichTextRun rtr = TextBaselineTools.GetIsBaselineRun(run) ? new BaseLineRun() : new RichTextRun();
                    rtr.CopyFrom(run);
                    p.Runs.Add(rtr);
                }
                rtdoc.Paragraphs.Add(p);
            }
            if (rtdoc.Paragraphs.Count == 0) rtdoc.Text = string.Empty;
            return rtdoc;
        }

#endif
        public static void ConvertTableToText(this FlowDocument doc)
        {
            Dictionary<Table, IList<Paragraph>> results = new Dictionary<Table, IList<Paragraph>>();
            // go through element list and grep all table Elements
            foreach (Table table in doc.Blocks.OfType<Table>())
            {
                List<Paragraph> paragraphs = new List<Paragraph>();
                results.Add(table, paragraphs);
                //Implicit loop through table
                foreach (TableRowGroup rowgroup in table.RowGroups)
                {
                    foreach (TableRow row in rowgroup.Rows)
                    {
                        Paragraph paragraph = new Paragraph();
                        foreach (TableCell cell in row.Cells)
                        {
                            foreach (Paragraph paragraphFromTablecell in cell.Blocks.OfType<Paragraph>())
                            {
                                if (paragraph.Inlines.OfType<Run>().Count() > 0)
                                {
                                    paragraph.Inlines.OfType<Run>().Last().Text += "\t";
                                }
                                paragraph.Inlines.AddRange(paragraphFromTablecell.Inlines.BreakIntoRuns());
                            }
                        }
                        paragraphs.Add(paragraph);
                    }
                }
            }

            // replace table elements with paragraphs
            foreach (KeyValuePair<Table, IList<Paragraph>> pair in results)
            {
                Block b = pair.Key;
                foreach (Paragraph paragraph in pair.Value)
                {
                    doc.Blocks.InsertAfter(b, paragraph);
                    b = paragraph;
                }
                doc.Blocks.Remove(pair.Key);
            }
        }

        public static bool IsEmpty(this FlowDocument doc)
        {
            TextRange range = new TextRange(doc.ContentStart, doc.ContentEnd);
            string tempRichText = range.Text.Trim();
            return (string.IsNullOrEmpty(tempRichText));
        }

        /// <summary>
        /// Determine if the flow document contains a string that has been searched.
        /// </summary>
        /// <param name="doc"> A FlowDocument that contains content that a user intends to display.</param>
        /// <param name="value"> A string that has been searched.</param>
        /// <returns> A bool that is returned by the check of value</returns>
        public static bool Contains(this FlowDocument doc, string value)
        {
            TextRange range = new TextRange(doc.ContentStart, doc.ContentEnd);
            return range.Text.Contains(value);
        }

        /// <summary>
        /// Return a TextPointer that indicates the location of a specified logical character in the FlowDocument.
        /// </summary>
        /// <param name="doc"> A FlowDocumentcontains content that user intends to display.</param>
        /// <param name="charIndex"> A specified index of a character in the flow document.</param>
        /// <returns> A pointer of a perticular length of a FlowDocument.</returns>
        public static TextPointer GetPointerAtCharacterOffset(this FlowDocument doc, int charIndex)
        {
            int characterCount = 0;
            foreach (Paragraph paragraph in doc.Blocks.OfType<Paragraph>())
            {
                foreach (Run run in paragraph.Inlines.OfType<Run>())
                {
                    int countinRun = 0;
                    if (characterCount == charIndex)
                        return run.ContentStart.GetPositionAtOffset(countinRun);

                    var characters = run.Text;
                    foreach (var c in characters)
                    {
                        characterCount++;
                        countinRun++;
                        if (characterCount == charIndex)
                        {
                            return run.ContentStart.GetPositionAtOffset(countinRun);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Return an index of a character within a length object of the FlowDocument.
        /// </summary>
        /// <param name="doc"> A FlowDocument that contains content that the user intends to display.</param>
        /// <param name="lenght"> A length object specified the length . </param>
        /// <returns> A specified character index.</returns>
        public static int GetCharacterOffsetAtLength(this FlowDocument doc, int lenght)
        {
            int length = 0;
            int characterCount = 0;

            foreach (Paragraph paragraph in doc.Blocks.OfType<Paragraph>())
            {
                foreach (Run run in paragraph.Inlines.OfType<Run>())
                {
                    int countinRun = 0;
                    if (length == lenght)
                        return characterCount;
                    var characters = run.Text;
                    foreach (var c in characters)
                    {
                        length++;
                        countinRun++;
                        if (length == lenght)
                        {
                            return characterCount + countinRun;
                        }
                    }
                    characterCount += countinRun;
                }
                // The paragraph start and end count
                length += Environment.NewLine.Length;
            }
            return characterCount;
        }

        /// <summary>
        /// Remove zero width spaces from a FlowDocument.
        /// </summary>
        /// <param name="doc">A FlowDocument that contains content that the user intends to display.</param>
        /// <returns>True if any zero width space was removed.</returns>
        public static bool RemoveZeroWidthSpace(this FlowDocument doc)
        {
            // Lets introduce a flag that reports if ZeroWidthSpace was actually removed or not
            bool zwsRemoved = false;

            // Iterate through each paragraph
            foreach (Paragraph paragraph in doc.Blocks.OfType<Paragraph>().ToArray())
            {
                //if paragraph._inlines type does not contain any inlines return
                if (!paragraph.Inlines.Any())
                {
                    continue;
                }

                Run runToRemoveSymbols;
                do
                {
                    // Wide, null and small zero width spaces are treated differently for some reason when BaselineAlignment is set to anything except Baseline. Prefer making run usign ZeroWidthSpace symbol.
                    bool baselineNeeded = paragraph.Inlines.OfType<Run>().Any(x => x.BaselineAlignment != BaselineAlignment.Baseline);

                    // Keep in mind that the last symbol in a paragraph CANNOT be removed otherwise the paragraph adopts the behavior of next paragraph.
                    Inline last = paragraph.Inlines.LastOrDefault();

                    runToRemoveSymbols = paragraph.Inlines.OfType<Run>().Where(x => x.Text.Contains(RichTextRun.ZeroWidthSpace) && !(baselineNeeded && x.BaselineAlignment == BaselineAlignment.Baseline && x.Text == RichTextRun.ZeroWidthSpace && x == last)).FirstOrDefault();
                    if (runToRemoveSymbols != null)
                    {
                        zwsRemoved = true;

                        TextPointer from = runToRemoveSymbols.ContentStart;
                        TextPointer to = from.GetNextInsertionPosition(LogicalDirection.Forward);
                        while (to != null && runToRemoveSymbols.Parent != null && (to.GetOffsetToPosition(runToRemoveSymbols.ContentEnd) >= 0))
                        {
                            TextRange range = new TextRange(from, to);
                            if (range.Text == RichTextRun.ZeroWidthSpace)
                            {
                                range.Text = string.Empty;
                            }
                            from = to;
                            to = from.GetNextInsertionPosition(LogicalDirection.Forward);
                        }
                    }
                } while (runToRemoveSymbols != null);
            }

            return zwsRemoved;
        }
    }
}
