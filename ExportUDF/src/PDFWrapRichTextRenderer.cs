/*
 * Renders a rich text entity into a PDF graphics context, either wrapped and clipped to the
 * entity's box or on unwrapped lines sized to the measured text. Render first builds a map from
 * each paragraph to its lines and the runs drawn on each line, then walks that map to draw line
 * backgrounds, runs and an optional border. ExtractRuns cuts cloned runs down to one line's
 * character range, CollapseRuns trims a collapsed line and appends an ellipsis run, and
 * ExtractFirstEmptyRun supplies a run for a zero-length line. Every scale, rotation and clip goes
 * onto one saved state, which is restored at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace ExportUDF
{
    public class PDFWrapRichTextRenderer : IPDFRenderer
    {
        public void Render(XGraphics context, EntityBase labelObject)
        {
            if (context == null) { throw new ArgumentNullException("XGraphics", "XGraphics cannot be null."); }
            
            var textObject = labelObject as RichTextEntity;
            
            if (textObject == null) { throw new ArgumentNullException("textObject", "textObject cannot be null."); }

            if (!textObject.CanShowOnScreen) { return; }

            var richTextRenderer = new RichTextRenderer();

            XGraphicsState graphicsState = null;
            
            
            // scaleX stays 1.0 unless the percentage differs from 100; for example, 80 gives 0.8.
            // Because x is scaled by the transform, later x positions given in box coordinates are
            // divided by scaleX.
            double scaleX = 1.0;
            if (textObject.ExpandCondensePercentage != 100) 
            {
                if (graphicsState == null)
                {
                    graphicsState = context.Save();
                }
                
                scaleX = textObject.ExpandCondensePercentage / 100.0;
                context.ScaleTransform(scaleX, 1);
            }
            
            Rect r;
            Rect cntR;
            // Maps each paragraph to its line metrics, and each line to the runs drawn on it,
            // filled in paragraph and line order. The drawing loop walks it to stack the lines
            // downward.
            var dict = new Dictionary<RichTextParagraph, Dictionary<RichTextLineMetrics, List<RichTextRun>>>();
            double yPosition;
            
            if (textObject.IsWrapText)
            {
                // In wrap mode r is the entity's own box and cntR has the measured content size.
                // The difference between their heights drives vertical alignment.
                r = new Rect(textObject.Position, new Size(textObject.Width, textObject.Height));
            
                var size = (richTextRenderer.Measure(textObject)).DotsToInches();
                cntR = new Rect(textObject.Position, new Size(size.Width, size.Height));

                var paras = textObject.Value.Clone();
                
                //Remove empty runs if paragraph contains more than one run
                foreach (var para in paras.Paragraphs)
                {
                    if (para.Runs.Count > 1 && !string.IsNullOrEmpty(para.Text))
                    {
                        foreach (var run in para.Runs.ToList())
                        {
                            if (string.IsNullOrEmpty(run.Text))
                            {
                                para.Runs.Remove(run);
                            }
                        }
                    }
                }
                
                // Collapse selects WrapWithOverflow instead of Wrap, and lines are computed
                // against the box width.
                foreach (var paragraph in CommonTextHelper.CalculateLines(paras.Paragraphs, textObject.Collapse ? TextWrapping.WrapWithOverflow : TextWrapping.Wrap, r.Width))
                {
                    var lineDict = new Dictionary<RichTextLineMetrics, List<RichTextRun>>();
                    foreach (var line in paragraph.Value)
                    {
                        List<RichTextRun> lineRuns;
                        if (line.Length > 0)
                        {
                            // The runs are cloned for each line because ExtractRuns overwrites
                            // their Text with the line's slice. Passing the paragraph's own runs
                            // would truncate them before the next line is cut.
                            lineRuns = ExtractRuns(paragraph.Key.Runs.Select(lamItem => lamItem.Clone()).ToList(), line.Position, line.Length);
                            if (line.HasCollapsed)
                            {
                                // CollapseRuns fills a copy of the paragraph that has its runs
                                // cleared.
                                var templateParagraph = paragraph.Key.Clone();
                                templateParagraph.Runs.Clear();
                                lineRuns = CollapseRuns(lineRuns, templateParagraph, r.Width);
                            }
                        }
                        else
                        {
                            // A zero-length line still gets one run, so it has a font when its
                            // empty text is drawn.
                            lineRuns = new List<RichTextRun> { ExtractFirstEmptyRun(paragraph.Key, line.Position) };
                        }

                        lineDict.Add(line, lineRuns);
                    }

                    dict.Add(paragraph.Key, lineDict);
                }
            
                if (textObject.Rotation != 0)
                {
                    if (graphicsState == null)
                    {
                        graphicsState = context.Save();
                    }
                
                    context.RotateAtTransform(textObject.Rotation, r.GetCenter());
                }

                // Wrap mode always has a saved state from this point, so the clip added next is
                // undone by the final Restore.
                if (graphicsState == null)
                {
                    graphicsState = context.Save();
                }

                // The left edge is divided by scaleX because the clip is applied under the scale.
                // For example, Left 2 with scaleX 0.5 becomes 4, which the scale maps back to 2.
                context.IntersectClip(new XRect(r.Left / scaleX, r.Top, r.Width, r.Height));
            }
            else
            {
                var size = (richTextRenderer.Measure(textObject)).DotsToInches();
                r = new Rect(textObject.Position, new Size(size.Width, size.Height));
                cntR = r;
                
                foreach (var paragraph in CommonTextHelper.CalculateLines(textObject.Value.Paragraphs, TextWrapping.NoWrap, null))
                {
                    var lineDict = new Dictionary<RichTextLineMetrics, List<RichTextRun>>();
                    foreach (var line in paragraph.Value)
                    {
                        // Without wrapping, each non-empty line takes the paragraph's runs whole
                        // and uncloned.
                        var lineRuns = line.Length <= 0 ? new List<RichTextRun> { ExtractFirstEmptyRun(paragraph.Key, line.Position) } : paragraph.Key.Runs.ToList();
                        lineDict.Add(line, lineRuns);
                    }

                    dict.Add(paragraph.Key, lineDict);
                }
                
                if (textObject.Rotation != 0)
                {
                    if (graphicsState == null)
                    {
                        graphicsState = context.Save();
                    }
                
                    context.RotateAtTransform(textObject.Rotation, r.GetCenter());
                }
            }
            
            switch (textObject.VerticalTextAlignment)
            {
                case VerticalAlignment.Bottom:
                    // For example, a box height of 2 and a content height of 0.5 put the content's
                    // top at Top + 1.5. Without wrapping, r equals cntR, so the offset is 0.
                    yPosition = r.Top + (r.Height - cntR.Height);
                    break;
                case VerticalAlignment.Center:
                    yPosition = r.Top + (r.Height - cntR.Height) / 2;
                    break;
                case VerticalAlignment.Top:
                    // Position.Y equals r.Top in both branches, because r is built from Position.
                    yPosition = textObject.Position.Y;
                    break;
                default:
                    // Any other alignment, such as Stretch, throws.
                    throw new NotSupportedException();
            }

            foreach (var keyValuePair in dict)
            {
                foreach (var position in keyValuePair.Value)
                {
                    double xPosition;
                    switch (keyValuePair.Key.TextAlignment)
                    {
                        case TextAlignment.Left:
                        case TextAlignment.Justify:
                            // Justify is drawn left-aligned.
                            xPosition = r.Left / scaleX;
                            break;
                        case TextAlignment.Right:
                            // With wrapping, the box width is used unscaled here; without
                            // wrapping, the measured width is divided by scaleX. For example, Left
                            // 1, width 3, line width 1 and scaleX 1 give x = 3.
                            xPosition = r.Left / scaleX + ((textObject.IsWrapText ? r.Width : (r.Width / scaleX)) - position.Key.Width);
                            break;
                        case TextAlignment.Center:
                            xPosition = r.Left / scaleX + ((textObject.IsWrapText ? r.Width : (r.Width / scaleX)) - position.Key.Width) / 2;
                            break;
                        default:
                            throw new NotSupportedException();
                    }

                    // yPosition advances before drawing, so it holds the bottom of the line. The
                    // background and the baseline are measured up from it.
                    yPosition += position.Key.Height;

                    if (textObject.BackColor != Colors.Transparent)
                    {
                        context.DrawRectangle(new XSolidBrush(textObject.BackColor.ToXColor()), new XRect(xPosition, yPosition - position.Key.Height, position.Key.Width, position.Key.Height));
                    }

                    foreach (var run in position.Value)
                    {
                        // A bold underlined run first draws a "1" in a bold font of the run's
                        // family, at (-1, -1), before the run itself.
                        if (run.Font.Bold && run.Font.Underline)
                        {
                            DrawStubString(context, run.Font.FontFamily, run.Font.Italic);
                        }
                        // The run's color is used only when its alpha is non-zero and it differs
                        // from the entity's fore color; otherwise the fore color is used.
                        var foreground = run.Font.Color.A != 0 && textObject.ForeColor != run.Font.Color ? run.Font.Color : textObject.ForeColor;
                        // Baseline y = line bottom - (height - baseline); for example, bottom 1.0,
                        // height 0.3 and baseline 0.24 give 0.94.
                        context.DrawString(run.Text, ConvertFont(run.Font), new XSolidBrush(foreground.ToXColor()), new XPoint(xPosition, yPosition - (position.Key.Height - position.Key.BaseLine)));
                    
                        // After every run except the line's last, x moves right by that run's
                        // width. The width is measured by laying the run out alone in a copy of
                        // the paragraph, without wrapping.
                        if (run != position.Value[position.Value.Count - 1])
                        {
                            var templateParagraph = keyValuePair.Key.Clone();
                            templateParagraph.Runs.Clear();
                            templateParagraph.Runs.Add(run);
                            
                            var dictTemplateLines = CommonTextHelper.CalculateLines(new List<RichTextParagraph> {templateParagraph}, TextWrapping.NoWrap, null);
                            
                            xPosition += dictTemplateLines[templateParagraph].Single().Width;
                        }
                    }
                }
            }

            if (textObject.DrawBorder)
            {
                // The border follows r, which is the entity box in wrap mode and the measured text
                // box otherwise.
                context.DrawRectangle(new XPen(textObject.BorderColor.ToXColor(), textObject.BorderWidth), new XRect(r.TopLeft.ToXPoint(), r.BottomRight.ToXPoint()));
            }

            if (graphicsState != null)
            {
                context.Restore(graphicsState);
            }
        }

        /// <summary>
        /// Returns the runs that cover characters [start, start + length) of the paragraph, cutting
        /// the Text of the first and last run in place. For example, with runs "abc" and "defg",
        /// start 2 and length 3 give prevStart 0 and prevEnd 1, and yield "c" and "de".
        /// </summary>
        private List<RichTextRun> ExtractRuns(List<RichTextRun> source, int start, int length)
        {
            var result = new List<RichTextRun>();
            var prevStart = -1;
            var prevEnd = -1;
            var tempPos = 0;
            
            for (int i = 0; i < source.Count; i++)
            {
                // tempPos is the offset of run i's first character. prevStart marks the run that
                // holds start, prevEnd marks the run that holds the last character, and the scan
                // stops at prevEnd.
                if (start >= tempPos && start < tempPos + source[i].Text.Length)
                {
                    prevStart = i;
                }
                if (start + length > tempPos && start + length <= tempPos + source[i].Text.Length)
                {
                    prevEnd = i;
                    break;
                }

                tempPos += source[i].Text.Length;
            }

            if (prevStart == prevEnd)
            {
                // Single-run case: with runs "abc" and "defg", start 4 and length 2 give prevStart
                // = prevEnd = 1, an offset of 4 - 3 = 1, and the text "ef".
                source[prevStart].Text = source[prevStart].Text.Substring(start - source.Take(prevStart).Sum(lamItem => lamItem.Text.Length), length);
                result.Add(source[prevStart]);
            }
            else
            {
                source[prevStart].Text = source[prevStart].Text.Substring(start - source.Take(prevStart).Sum(lamItem => lamItem.Text.Length));
                result.Add(source[prevStart]);
                for (int i = prevStart + 1; i < prevEnd; i++)
                {
                    result.Add(source[i]);
                }
                // The last run keeps only as many characters as length still needs after the runs
                // already collected.
                source[prevEnd].Text = source[prevEnd].Text.Substring(0, length - result.Sum(lamItem => lamItem.Text.Length));
                result.Add(source[prevEnd]);
            }

            return result;
        }

        /// <summary>
        /// Adds source runs to templateParagraph until the wrapped layout reports a collapse. It
        /// then appends an ellipsis run in the last run's font and removes characters one at a time
        /// until the unwrapped width fits or no text is left.
        /// </summary>
        private List<RichTextRun> CollapseRuns(List<RichTextRun> source, RichTextParagraph templateParagraph, double width)
        {
            //Add runs on Paragraph until line is collapsed
            foreach (var run in source)
            {
                templateParagraph.Runs.Add(run);
                
                var dictTemplateLines = CommonTextHelper.CalculateLines(new List<RichTextParagraph> {templateParagraph}, TextWrapping.WrapWithOverflow, width);
                
                if (dictTemplateLines[templateParagraph].Single().HasCollapsed)
                {
                    break;
                }
            }

            //Add "..." RichTextRun
            templateParagraph.Runs.Add(new RichTextRun { Text = "...", Font = (UdfFont)templateParagraph.Runs.Last().Font.Clone()});
            //Cut last runs until line is in availiable bounds
            while (true)
            {
                var dictTemplateLines = CommonTextHelper.CalculateLines(new List<RichTextParagraph> {templateParagraph}, TextWrapping.NoWrap, null);
                var lineWidth = dictTemplateLines[templateParagraph].Single().Width;
                if (lineWidth > width)
                {
                    if (templateParagraph.Runs.Count > 1)
                    {
                        var rtr = templateParagraph.Runs[templateParagraph.Runs.Count - 2];
                        // Characters come off the run just before the ellipsis. Once that run is
                        // empty it is dropped, and the ellipsis takes the font of the run now
                        // before it.
                        rtr.Text = rtr.Text.Substring(0, rtr.Text.Length - 1);
                        if (rtr.Text.Length == 0)
                        {
                            templateParagraph.Runs.Remove(rtr);
                            
                            if (templateParagraph.Runs.Count > 1)
                            {
                                templateParagraph.Runs[templateParagraph.Runs.Count - 1].Font = templateParagraph.Runs[templateParagraph.Runs.Count - 2].Font;
                            }
                        }
                    }
                    else
                    {
                        // Only the ellipsis remains, so the ellipsis itself is shortened.
                        var lastRun = templateParagraph.Runs[templateParagraph.Runs.Count - 1];
                        lastRun.Text = lastRun.Text.Substring(0, lastRun.Text.Length - 1);
                    }
                }
            
                // lineWidth was measured before this pass's cut, so a trimmed line is measured
                // again on the next pass before the loop can end on width.
                if (lineWidth <= width || templateParagraph.Runs.Sum(lamItem => lamItem.Text.Length) <= 0)
                {
                    break;
                }
            }
            
            return templateParagraph.Runs.ToList();
        }

        /// <summary>
        /// With no runs, returns a new run in the paragraph's font. Otherwise i is 0 on the first
        /// check, so any non-negative start returns the first run; a negative start passes every
        /// check and reaches the throw.
        /// </summary>
        private RichTextRun ExtractFirstEmptyRun(RichTextParagraph source, int start)
        {
            if (source.Runs.Count == 0)
            {
                return new RichTextRun { Font = source.Font};
            }
            
            var i = 0;
            foreach (var richTextRun in source.Runs)
            {
                if (start >= i)
                {
                    return richTextRun;
                }
                i += richTextRun.Text.Length;
            }
            
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Maps the bold, italic and underline flags onto XFontStyleEx bits, converts the size with
        /// DotsToInches, and uses Unicode encoding with default embedding.
        /// </summary>
        private static XFont ConvertFont(UdfFont font)
        {
            XFontStyleEx style = 0;
            if (font.Bold) style |= XFontStyleEx.Bold;
            if (font.Italic) style |= XFontStyleEx.Italic;
            if (font.Underline) style |= XFontStyleEx.Underline;
            return new XFont(font.FontFamily, font.Size.DotsToInches(), style, new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.Default));
        }

        private void DrawStubString(XGraphics context, string fontFamily, bool isItalic)
        {
            context.DrawString("1", new XFont(fontFamily, 12.0.DotsToInches(), XFontStyleEx.Bold | (isItalic ? XFontStyleEx.Italic : 0), new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.Default)), XBrushes.Black, new XPoint(-1, -1));
        }
    }
}
