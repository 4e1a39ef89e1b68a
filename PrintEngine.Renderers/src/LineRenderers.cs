using System;
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.UDF;

namespace PrintEngine.Renderers
{
    /// <summary>
    /// Draws a straight line from Point1 to Point2 in the entity's fore colour, its thickness in
    /// inches; the OverridePen of the overrides strokes it instead (selection outline).
    /// </summary>
    public class LineRenderer : RendererBase
    {
        protected override void RenderEntity(SyranexDrawingContext drawingContext, EntityBase labelObject, Rect box, DrawMode drawMode, IRenderOverrides overrides)
        {
            var line = labelObject as LineEntity;
            if (line == null)
                return;
            var pen = overrides.OverridePen;
            if (pen == null)
            {
                var color = DrawColor(line.ForeColor, overrides);
                if (line.LineThickness <= 0 || color.A == 0)
                    return;
                pen = new Pen(Freeze(new SolidColorBrush(color)), line.LineThickness * DotsPerInch);
            }
            drawingContext.DrawLine(pen, ToBox(line.Point1, line, box), ToBox(line.Point2, line, box));
        }

        private static Point ToBox(Point point, EntityBase line, Rect box)
        {
            return new Point(box.X + (point.X - line.Position.X) * DotsPerInch, box.Y + (point.Y - line.Position.Y) * DotsPerInch);
        }
    }

    /// <summary>
    /// Draws a rectangle: filled with the fore colour when IsFilled, else over its back colour,
    /// outlined in the fore colour inside the entity's box (thickness in inches).
    /// </summary>
    public class RectangleRenderer : RendererBase
    {
        protected override void RenderEntity(SyranexDrawingContext drawingContext, EntityBase labelObject, Rect box, DrawMode drawMode, IRenderOverrides overrides)
        {
            var rectangle = labelObject as RectangleEntity;
            if (rectangle == null)
                return;
            var color = DrawColor(rectangle.ForeColor, overrides);
            if (rectangle.IsFilled)
            {
                if (color.A > 0)
                    drawingContext.DrawRectangle(Freeze(new SolidColorBrush(color)), overrides.OverridePen, box);
                return;
            }
            DrawBackground(drawingContext, rectangle, box, overrides);
            var pen = overrides.OverridePen;
            double thickness = rectangle.LineThickness * DotsPerInch;
            if (pen == null)
            {
                if (thickness <= 0 || color.A == 0)
                    return;
                pen = new Pen(Freeze(new SolidColorBrush(color)), thickness);
            }
            // The outline stays inside the box: the stroke is centred half its width in.
            double inset = Math.Min(pen.Thickness / 2, Math.Min(box.Width, box.Height) / 2);
            var outline = new Rect(box.X + inset, box.Y + inset, Math.Max(0, box.Width - 2 * inset), Math.Max(0, box.Height - 2 * inset));
            drawingContext.DrawRectangle(null, pen, outline);
        }
    }
}
