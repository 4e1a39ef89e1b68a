using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.UDF;

namespace PrintEngine.Renderers
{
    /// <summary>
    /// Draws shapes made of polylines: points in inches relative to the entity's position,
    /// stroke thickness in inches.
    /// </summary>
    public class PolyPolyLineRenderer : RendererBase
    {
        /// <summary>
        /// Only a PolyPolyLineEntity is drawn; any other entity type is ignored.
        /// </summary>
        protected override void RenderEntity(SyranexDrawingContext drawingContext, EntityBase labelObject, Rect box, DrawMode drawMode, IRenderOverrides overrides)
        {
            var shape = labelObject as PolyPolyLineEntity;
            if (shape == null)
                return;
            // Lines with no points are skipped, because CreateGeometry reads points[0] and would
            // throw on an empty list.
            foreach (var line in shape.PolyLines.Where(l => l.Points.Count > 0))
            {
                var geometry = CreateGeometry(line, box.TopLeft);
                var stroke = DrawColor(line.StrokeColor, overrides);
                // There is no pen when the thickness is zero or the stroke is fully transparent.
                // Thickness is in inches and is scaled by DotsPerInch; for example, 0.02 in at 300
                // dots per inch gives a width of 6.
                Pen pen = line.Thickness > 0 && stroke.A > 0
                    ? new Pen(Freeze(new SolidColorBrush(stroke)), line.Thickness * DotsPerInch)
                    : null;
                // An override pen replaces the line's pen as it is. Round caps and joins are set
                // only on a pen created here, so a shared override pen is never changed.
                if (overrides.OverridePen != null)
                    pen = overrides.OverridePen;
                else if (pen != null && line.IsLineRounded)
                {
                    pen.StartLineCap = pen.EndLineCap = PenLineCap.Round;
                    pen.LineJoin = PenLineJoin.Round;
                }
                Brush fill = null;
                if (line.Filled && line.FillColor.A > 0)
                    fill = Freeze(new SolidColorBrush(overrides.OverrideForeColor.HasValue && line.FillColor == line.StrokeColor ? stroke : line.FillColor));
                // A line with neither a visible stroke nor a fill draws nothing.
                if (pen != null || fill != null)
                    drawingContext.DrawGeometry(fill, pen, geometry);
            }
        }

        /// <summary>
        /// Precondition: the line has at least one point.
        /// </summary>
        public static Geometry CreateGeometry(PolyLine line, Point origin)
        {
            // With EvenOdd, overlapping or self-crossing regions alternate between filled and
            // unfilled.
            var geometry = new StreamGeometry { FillRule = FillRule.EvenOdd };
            using (var context = geometry.Open())
            {
                // Points are inch offsets from origin. For example, (0.5, 1) at origin (10, 20)
                // with 96 dots per inch maps to (58, 116).
                var points = line.Points.Select(p => new Point(origin.X + p.X * DotsPerInch, origin.Y + p.Y * DotsPerInch)).ToList();
                context.BeginFigure(points[0], line.Filled, line.Closed);
                // A single-point line gives an empty segment list, which is only a start point.
                context.PolyLineTo(points.Skip(1).ToList(), true, true);
            }
            // A frozen geometry is read-only, so it can be handed to the drawing context and
            // reused.
            geometry.Freeze();
            return geometry;
        }
    }

    /// <summary>
    /// Draws a group: each member with its own renderer (members keep label positions).
    /// </summary>
    public class GroupEntityRenderer : RendererBase
    {
        protected override void RenderEntity(SyranexDrawingContext drawingContext, EntityBase labelObject, Rect box, DrawMode drawMode, IRenderOverrides overrides)
        {
            var group = labelObject as GroupEntity;
            if (group == null)
                return;
            foreach (var member in group.EntityList)
                RendererFactory.GetRenderer(member.TypeId)?.Render(drawingContext, member, drawMode, overrides);
        }
    }

    /// <summary>
    /// Draws a zone container (stacked text): its text lines with the text renderer.
    /// </summary>
    public class ZoneContainerRenderer : RendererBase
    {
        protected override void RenderEntity(SyranexDrawingContext drawingContext, EntityBase labelObject, Rect box, DrawMode drawMode, IRenderOverrides overrides)
        {
            var zone = labelObject as ZoneContainerEntity;
            if (zone == null)
                return;
            // The background goes first so the text lines are painted over it.
            DrawBackground(drawingContext, zone, box, overrides);
            // The loop runs over a copy, so a change to LabelEntities while rendering does not
            // break it.
            foreach (var member in zone.LabelEntities.ToList())
                RendererFactory.GetRenderer(member.TypeId)?.Render(drawingContext, member, drawMode, overrides);
        }
    }

    /// <summary>
    /// Draws an image stretched to the entity's box, or the placeholder of an empty image.
    /// </summary>
    public class ImageRenderer : RendererBase
    {
        protected override void RenderEntity(SyranexDrawingContext drawingContext, EntityBase labelObject, Rect box, DrawMode drawMode, IRenderOverrides overrides)
        {
            var image = labelObject as ImageEntity;
            if (image == null)
                return;
            DrawBackground(drawingContext, image, box, overrides);
            ImageSource source = null;
            if (!image.IsEmpty)
                source = image.MonochormizeImage ? (ImageSource)image.GetMonochromizedImage() : image.GetBitmapImage();
            if (source != null)
            {
                drawingContext.DrawImage(source, box);
                // A real image never gets a placeholder.
                return;
            }
            // The placeholder modes are flags and can be combined. They are drawn in this order,
            // so later ones end up on top.
            if ((overrides.ImagePlaceholderMode & ImagePlaceholderMode.Image) != 0 && overrides.ImagePlaceholderSource != null)
                drawingContext.DrawImage(overrides.ImagePlaceholderSource, box);
            if ((overrides.ImagePlaceholderMode & ImagePlaceholderMode.HintText) != 0 && !string.IsNullOrEmpty(overrides.ImageHintText?.Text))
            {
                // The font size is a quarter of the box height, for example 10 for a 40-unit box.
                // Max(1, …) keeps the size and width positive for zero-size boxes.
                var text = new FormattedText(overrides.ImageHintText.Text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface("Arial"), Math.Max(1, box.Height / 4), Brushes.Gray) { MaxTextWidth = Math.Max(1, box.Width), TextAlignment = TextAlignment.Center };
                // The text is centered vertically; for example, 12-unit-high text in a 40-unit box
                // starts 14 units down.
                drawingContext.DrawText(text, new Point(box.X, box.Y + (box.Height - text.Height) / 2));
            }
            if ((overrides.ImagePlaceholderMode & ImagePlaceholderMode.DottedRedSquare) != 0)
            {
                var pen = new Pen(Brushes.Red, 1) { DashStyle = DashStyles.Dot };
                drawingContext.DrawRectangle(null, pen, box);
            }
        }
    }
}
