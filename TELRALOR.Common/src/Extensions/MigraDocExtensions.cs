/*
 * Builds a PDF export report table with MigraDoc. The table-building methods return the table, so
 * calls can be chained: logo, blank rows, report header lines, a column header row, and one value
 * row per audit record; the disclaimer method is the only one that returns nothing. Header rows
 * and value rows both put entry i into cell i. The headers and ToValuesArray must therefore stay
 * in the same order, and the table needs at least as many columns as entries. UpdatePageWidth
 * renders the document and returns a renderer for a copy whose page is exactly wide enough for
 * every column.
 */
using TELRALOR.Common.Objects.Calculator;
using TELRALOR.Common.Services;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using System.Collections.Generic;
using System.Linq;

namespace TELRALOR.Common.Extensions
{
    public static class MigraDocExtensions
    {
        /// <summary>
        /// One shared font instance is passed to every AddFormattedText call, so all text uses
        /// Arial Unicode MS. The renderers are created with unicode: true.
        /// </summary>
        private static Font _unicodeFont = new Font("Arial Unicode MS");
        /// <summary>
        /// Builds the typical <see cref="Column"/> objects for the <see cref="Table"/>.
        /// </summary>
        public static List<Column> BuildColumns(this Table table, int count)
        {
            // Returns the new columns so the caller can set their widths; UpdatePageWidth later
            // adds those widths up.
            var list = new List<Column>();

            for (int i = 0; i < count; i++)
            {
                list.Add(table.AddColumn());
            }
            return list;
        }

        /// <summary>
        /// Builds a typical <see cref="Row"/> with the TELRALOR logo.
        /// </summary>
        public static Table BuildLogo(this Table table)
        {
            var row1 = table.AddRow();
            Image image = row1.Cells[0].AddImage(TelralorHelper.LogoPath);
            image.Height = "2cm";
            image.LockAspectRatio = true;
            // MergeRight = 5 stretches the logo cell across six columns, so the table needs at
            // least six.
            row1.Cells[0].MergeRight = 5;
            return table;
        }

        /// <summary>
        /// Builds a typical <see cref="Table"/> with blank <see cref="Row"/> objects.
        /// </summary>
        public static Table AddWhiteSpace(this Table table, int spacesToAdd = 2)
        {
            for (int i = 0; i < spacesToAdd; ++i)
            {
                table.AddRow();
            }
            return table;
        }

        public static Table BuildHeader(this Table table, ExportReport report)
        {
            string[] exportColumns = report.ToPdfHeader();

            foreach (var header in exportColumns)
            {
                // Each header string gets its own row, written in the first cell and merged across
                // three columns.
                Row headerRow1 = table.AddRow();
                Paragraph headerRow1Cell1 = headerRow1.Cells[0].AddParagraph();
                headerRow1Cell1.AddFormattedText(header, _unicodeFont);
                headerRow1.Cells[0].MergeRight = 2;
            }

            return table;
        }

        public static Table BuildTableHeaderRow(this Table table, string[] headers)
        {
            Row headerRow2 = table.AddRow();
            // HeadingFormat makes MigraDoc repeat this row at the top of every page the table
            // continues onto.
            headerRow2.HeadingFormat = true;
            headerRow2.Format.Alignment = ParagraphAlignment.Center;
            headerRow2.Format.Font.Bold = true;

            // Headers get soft hyphens first so long words can wrap in narrow cells. The index
            // picks the cell, so there must be no more headers than columns.
            foreach (var (header, index) in headers.Select((header, index) => (header.WithSoftHyphens(), index)))
            {
                Paragraph para = headerRow2.Cells[index].AddParagraph();
                para.AddFormattedText(header, _unicodeFont);
                headerRow2.Cells[index].VerticalAlignment = VerticalAlignment.Center;
                headerRow2.Borders.Color = Color.Parse("Black");
                headerRow2.Borders.Left.Width = 0.5;
                headerRow2.Borders.Right.Width = 0.5;
            }
            return table;
        }

        public static Table BuildTableValueRows(this Table table, ExportReport report)
        {
            foreach (var audit in report.Audit)
            {
                var valueRow = table.AddRow();
                valueRow.Format.Alignment = ParagraphAlignment.Center;

                foreach (var (entry, index) in audit.ToValuesArray().Select((entry, index) => (entry, index)))
                {
                    Paragraph para = valueRow.Cells[index].AddParagraph();
                    // A null value becomes an empty string, so every column still gets a
                    // paragraph.
                    para.AddFormattedText(entry?.WithSoftHyphens() ?? string.Empty, _unicodeFont);
                    valueRow.Cells[index].VerticalAlignment = VerticalAlignment.Center;
                    valueRow.Borders.Color = Color.Parse("Black");
                    valueRow.Borders.Left.Width = 0.5;
                    valueRow.Borders.Right.Width = 0.5;
                }
            }
            return table;
        }

        public static void BuildLegalDisclaimers(this Table table, int columnCount)
        {
            Row disclaimer1Row = table.AddRow();
            Paragraph disclaimer1 = disclaimer1Row[0].AddParagraph();
            disclaimer1.AddFormattedText(TranslationService.Instance["PrintCalculatorTabLegalDisclaimer1"], _unicodeFont);
            // MergeRight = columnCount - 1 stretches the disclaimer across every column. With 17
            // columns, it merges the 16 cells to the right of the first.
            disclaimer1Row[0].MergeRight = columnCount - 1;
        }

        public static PdfDocumentRenderer UpdatePageWidth(this Document document, List<Column> columns)
        {
            // The copy is taken before rendering and is the only one resized, so the caller's
            // document keeps its original page width.
            var docCopy = document.Clone();
            var section = document.Sections[0];

            var firstRenderer = new PdfDocumentRenderer(unicode: true) { Document = document };
            firstRenderer.RenderDocument();

            double pageMargins = section.PageSetup.LeftMargin.Point + section.PageSetup.RightMargin.Point;

            // Page width is the sum of the column widths in points plus both margins, read from
            // the original section. For example, columns of 100 and 200 pt with 36 pt margins on
            // each side give 372 pt.
            docCopy.Sections[0].PageSetup.PageWidth =
                new Unit(columns.Sum(c => c.Width.Point) + pageMargins);

            var secondRenderer = new PdfDocumentRenderer(unicode: true) { Document = docCopy };
            secondRenderer.RenderDocument();
            // Only the second renderer, built from the resized copy, is returned.
            return secondRenderer;
        }
    }
}
