using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.Renderers.AutoFit;
using PrintEngine.UDF;

namespace PrintEngine.Renderers
{
    /// <summary>
    /// Draws and measures rich text entities: paragraphs laid out in the entity's box (wrapped
    /// when the entity wraps), expanded or condensed horizontally and aligned vertically.
    /// </summary>
    public class RichTextRenderer : RendererBase, ITextRenderer
    {
        protected override void RenderEntity(SyranexDrawingContext drawingContext, EntityBase labelObject, Rect box, DrawMode drawMode, IRenderOverrides overrides)
        {
            var entity = (RichTextEntity)labelObject;
            var document = entity.Value;
            // Empty means no document or no text. The editor then shows the hint, but empty stays
            // true, so the dashed outline is still drawn.
            bool empty = document == null || string.IsNullOrEmpty(document.Text);
            if (empty && entity.HintText != null && drawMode.IsEditorMode())
                document = entity.HintText;

            // The rich text colour override comes first. The fore colour override counts only when
            // it differs from the entity's colour, so an equal one keeps per-run colours.
            Color? textColor = overrides.OverrideRichTextColor;
            if (!textColor.HasValue && overrides.OverrideForeColor.HasValue && overrides.OverrideForeColor.Value != entity.ForeColor)
                textColor = overrides.OverrideForeColor;

            // Reverse colour fills the box in the text colour and draws the text in the back
            // colour, or white when that is transparent; the normal background is not drawn.
            if (entity.IsReverseColor)
            {
                drawingContext.DrawRectangle(Freeze(new SolidColorBrush(textColor ?? entity.ForeColor)), null, box);
                textColor = entity.BackColor.A == 0 ? Colors.White : entity.BackColor;
            }
            else
            {
                DrawBackground(drawingContext, entity, box, overrides);
            }

            if (empty && overrides.DrawEmptyTextRectangle)
            {
                var pen = new Pen(Brushes.Gray, 1) { DashStyle = DashStyles.Dash };
                drawingContext.DrawRectangle(null, pen, box);
            }
            if (entity.IsTemplate && drawMode.IsEditorMode() && !overrides.bDontDrawBorderAroundtemplateRichTextShape)
            {
                var pen = new Pen(Brushes.LightGray, 1) { DashStyle = DashStyles.Dot };
                drawingContext.DrawRectangle(null, pen, box);
            }
            // Background and outlines are drawn even when there is no text.
            if (document == null)
                return;

            var prepared = CommonTextHelper.PrepareDocument(entity, document);
            var wrapping = CommonTextHelper.GetWrapping(entity);
            double expansion = CommonTextHelper.GetExpansion(entity);
            // Laid out at the box width divided by the expansion, which the scale below widens
            // back: a 200 box at 80 percent lays out at 250.
            double? layoutWidth = wrapping == TextWrapping.NoWrap ? (double?)null : box.Width / expansion;
            var metrics = CommonTextHelper.CalculateTextMetrics(prepared, wrapping, layoutWidth);

            // Scales about the box's left edge, so the text stays anchored there. Only x is
            // scaled, so heights and vertical offsets stay unscaled. The transform is popped in
            // finally.
            drawingContext.PushTransform(new ScaleTransform(expansion, 1.0, box.X, box.Y));
            try
            {
                double y = box.Y + CommonTextHelper.VerticalOffset(entity.VerticalTextAlignment, box.Height, metrics.Height);
                double width = box.Width / expansion;
                // A null brush keeps each run's own colour.
                Brush brush = textColor.HasValue ? Freeze(new SolidColorBrush(textColor.Value)) : null;
                foreach (var paragraph in prepared.Paragraphs)
                {
                    var formatted = CommonTextHelper.CreateFormattedText(paragraph, wrapping, layoutWidth, brush);
                    double x = box.X;
                    // Without a layout width FormattedText has no box to align in, so alignment is
                    // applied here against the unscaled width; a 50-wide line in 250 centres at
                    // 100. Text wider than the box gets a negative offset.
                    if (wrapping == TextWrapping.NoWrap)
                    {
                        // Without a layout width the alignment is applied within the box here.
                        formatted.TextAlignment = TextAlignment.Left;
                        if (paragraph.TextAlignment == TextAlignment.Center) x += (width - formatted.WidthIncludingTrailingWhitespace) / 2;
                        else if (paragraph.TextAlignment == TextAlignment.Right) x += width - formatted.WidthIncludingTrailingWhitespace;
                    }
                    // Geometry is filled in one colour: the override, else the first run's font
                    // colour, else the paragraph's, else the default. Other run colours are lost.
                    if (overrides.bDrawTextAsGeometry)
                        drawingContext.DrawGeometry(brush ?? Freeze(new SolidColorBrush((paragraph.Runs.FirstOrDefault()?.Font ?? paragraph.Font ?? new UdfFont()).Color)), null, formatted.BuildGeometry(new Point(x, y)));
                    else
                        drawingContext.DrawText(formatted, new Point(x, y));
                    // Paragraphs stack by height, just as CalculateTextMetrics sums them.
                    y += formatted.Height;
                }
            }
            finally
            {
                drawingContext.Pop();
            }
        }

        /// <summary>
        /// The size of the text as laid out: the box width when it wraps, the text height.
        /// </summary>
        public override Size Measure(EntityBase labelObject)
        {
            var entity = labelObject as RichTextEntity;
            if (entity == null)
                return base.Measure(labelObject);
            return Measure(entity, entity.Value);
        }

        /// <summary>
        /// A document given as the variable data is measured in place of the entity's text.
        /// </summary>
        public override Size Measure(EntityBase labelObject, object variableData)
        {
            var document = variableData as RichTextDocument;
            return document != null ? Measure(labelObject, document) : Measure(labelObject);
        }

        public override Rect CalculateBounds(EntityBase labelObject, object variableData, bool includeRotation)
        {
            var document = variableData as RichTextDocument;
            return document != null ? CalculateBounds(labelObject, document, includeRotation) : CalculateBounds(labelObject, includeRotation);
        }

        public Size Measure(EntityBase labelObject, RichTextDocument document)
        {
            var entity = labelObject as RichTextEntity;
            if (entity == null)
                return base.Measure(labelObject);
            var prepared = CommonTextHelper.PrepareDocument(entity, document);
            var metrics = CommonTextHelper.CalculateTextMetrics(prepared, CommonTextHelper.GetWrapping(entity), CommonTextHelper.GetLayoutWidth(entity));
            // Wrapped text is as wide as the box; other text is its laid-out width times the
            // expansion. Height is never scaled.
            double width = entity.IsWrapText ? entity.Width * DotsPerInch : metrics.Width * CommonTextHelper.GetExpansion(entity);
            return new Size(width, metrics.Height);
        }

        public Size MeasureWithMargins(EntityBase labelObject, bool trimVerticalMargins)
        {
            var size = Measure(labelObject);
            if (!trimVerticalMargins || !(labelObject is RichTextEntity entity))
                return size;
            var whitespace = CalculateWhitespace(entity);
            // Removes the ink whitespace above and below, never going below zero.
            return new Size(size.Width, Math.Max(0, size.Height - whitespace.Top - whitespace.Bottom));
        }

        public Thickness CalculateWhitespace(EntityBase labelObject)
        {
            return CalculateWhitespace(labelObject, false);
        }

        public Thickness CalculateWhitespace(EntityBase labelObject, bool trimVerticalMargins)
        {
            var entity = labelObject as RichTextEntity;
            if (entity == null)
                return new Thickness();
            var prepared = CommonTextHelper.PrepareDocument(entity);
            var metrics = CommonTextHelper.CalculateTextMetrics(prepared, CommonTextHelper.GetWrapping(entity), CommonTextHelper.GetLayoutWidth(entity));
            double expansion = CommonTextHelper.GetExpansion(entity);
            double boxWidth = entity.Width * DotsPerInch;
            double boxHeight = entity.Height * DotsPerInch;
            // With trimVerticalMargins the ink whitespace is not counted, so the top is just the
            // alignment offset. Top-aligned text 40 high in a 100 box, with whitespace 5 above and
            // 3 below, untrimmed, gives top 5 and bottom 100 - 5 - 32 = 63.
            double inner = trimVerticalMargins ? 0 : metrics.TopWhitespace + metrics.BottomWhitespace;
            double top = CommonTextHelper.VerticalOffset(entity.VerticalTextAlignment, boxHeight, metrics.Height) + (trimVerticalMargins ? 0 : metrics.TopWhitespace);
            // The alignment start is in unscaled units, so it is scaled by the expansion.
            double left = metrics.Start * expansion;
            return new Thickness(left, top, Math.Max(0, boxWidth - left - metrics.Width * expansion),
                                 Math.Max(0, boxHeight - top - (metrics.Height - inner)));
        }

        /// <summary>
        /// Auto fit and fixed-size text fills its box; wrapped text takes the box width; other
        /// text is as large as its layout.
        /// </summary>
        public override Rect CalculateBounds(EntityBase labelObject, bool includeRotation)
        {
            var entity = labelObject as RichTextEntity;
            if (entity == null)
                return base.CalculateBounds(labelObject, includeRotation);
            return CalculateBounds(entity, entity.Value, includeRotation);
        }

        /// <summary>
        /// The flag is passed on as includeRotation.
        /// </summary>
        public Rect CalculateBounds(RichTextEntity labelObject, bool imperalUnits)
        {
            return CalculateBounds((EntityBase)labelObject, imperalUnits);
        }

        public Rect CalculateBounds(EntityBase labelObject, RichTextDocument document)
        {
            return CalculateBounds(labelObject, document, true);
        }

        public Rect CalculateBounds(EntityBase labelObject, RichTextDocument document, bool includeRotation)
        {
            var entity = labelObject as RichTextEntity;
            if (entity == null)
                return base.CalculateBounds(labelObject, includeRotation);
            Size size;
            // Auto fit and fixed-size entities take their stored box, whatever the text.
            if (entity.AutoFit || entity.IsFixedSize)
                size = new Size(entity.Width * DotsPerInch, entity.Height * DotsPerInch);
            else
                size = Measure(entity, document);
            var bounds = new Rect(entity.Position.X * DotsPerInch, entity.Position.Y * DotsPerInch, size.Width, size.Height);
            return includeRotation ? Rotate(bounds, entity.Rotation) : bounds;
        }

        public AutoFitResult AutoFitTextToBounds(EntityBase labelObject, Size bounds)
        {
            return AutoFitEngine.Instance.FitTextToSize(labelObject as RichTextEntity, bounds);
        }

        public AutoFitResult AutoFitTextToBounds(EntityBase labelObject, FlowDocument document, Size bounds)
        {
            return AutoFitEngine.Instance.FitFlowDocumentToSize(labelObject as RichTextEntity, document, bounds);
        }

        public Size CalculateMultilineRestrictedSize(RichTextEntity labelObject, Size restriction)
        {
            if (labelObject == null)
                return Size.Empty;
            double expansion = CommonTextHelper.GetExpansion(labelObject);
            // The wrap width is at least 1, so a zero or negative restriction still lays out; the
            // width returned never exceeds the restriction.
            var metrics = CommonTextHelper.CalculateTextMetrics(CommonTextHelper.PrepareDocument(labelObject), TextWrapping.Wrap, Math.Max(1, restriction.Width / expansion));
            return new Size(Math.Min(metrics.Width * expansion, restriction.Width), metrics.Height);
        }

        /// <summary>
        /// The outlines of the entity's text as filled polylines in inches, at its place on the label. The
        /// rotation and the expand/condense scale are not applied: the caller (the SVG export) writes them
        /// as transforms of the outline.
        /// </summary>
        public static PolyPolyLineEntity ConvertToVector(RichTextEntity entity)
        {
            // Same box as drawing, but without any position offset.
            var box = new Rect(entity.Position.X * DotsPerInch, entity.Position.Y * DotsPerInch, entity.Width * DotsPerInch, entity.Height * DotsPerInch);
            var wrapping = CommonTextHelper.GetWrapping(entity);
            var metrics = CommonTextHelper.CalculateTextMetrics(CommonTextHelper.PrepareDocument(entity), wrapping, CommonTextHelper.GetLayoutWidth(entity));
            // Vertical alignment is applied so the outline sits where the text is drawn.
            var geometry = CommonTextHelper.GetTextOutlinesGeometry(entity, wrapping, metrics, box, true);

            var outline = new PolyPolyLineEntity();
            // Flattening turns the glyph curves into line segments.
            foreach (PathFigure figure in geometry.GetFlattenedPathGeometry().Figures)
            {
                // Every figure is closed and filled in the fore colour; run colours are not kept.
                var polyLine = new PolyLine { Closed = true, Filled = true, FillColor = entity.ForeColor, StrokeColor = entity.ForeColor };
                // Points go from drawing units back to inches.
                polyLine.Points.Add(new Point(figure.StartPoint.X / DotsPerInch, figure.StartPoint.Y / DotsPerInch));
                foreach (PathSegment segment in figure.Segments)
                {
                    // After flattening, only line and polyline segments are expected; any other
                    // kind adds no points.
                    var points = segment is LineSegment ? new[] { ((LineSegment)segment).Point } : (segment as PolyLineSegment)?.Points.ToArray() ?? new Point[0];
                    foreach (var point in points)
                        polyLine.Points.Add(new Point(point.X / DotsPerInch, point.Y / DotsPerInch));
                }
                outline.AddPolyLine(polyLine);
            }
            return outline;
        }
    }
}
