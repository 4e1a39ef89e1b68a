/*
 * Draws the outline of a rectangle gauge by reading its poly-polyline through a
 * RectangleGaugePropertyAdapter. Each filled polyline is drawn as a white polygon with a black
 * border of OutlineConstants.OutlineBorderWidth; unfilled polylines are not drawn.
 */
using LabelEditor.EquipmentVisuals;
using PdfSharp.Drawing;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using System;
using System.Linq;
using System.Windows;

namespace ExportUDF
{
    public class PDFOutlineRectangleGaugeRenderer : IPDFOutlineRenderer
    {
        public void Render(XGraphics context, EntityBase labelObject)
        {
            if (context == null)
            {
                throw new ArgumentNullException("XGraphics", "XGraphics cannot be null.");
            }

            if (labelObject.CanShowOnScreen == false)
            {
                return;
            }
            // Rotation is about the center of the entity's Position, Width and Height box.
            XGraphicsState xGraphicsState = null;
            if (labelObject.Rotation != 0)
            {
                xGraphicsState = context.Save();
                var center = new System.Windows.Rect(labelObject.Position, new System.Windows.Size(labelObject.Width, labelObject.Height)).GetCenter();
                context.RotateAtTransform(labelObject.Rotation, center);
            }

            // The entity must be a GroupEntity, or this cast throws InvalidCastException.
            RectangleGaugePropertyAdapter adapter =
                new RectangleGaugePropertyAdapter((GroupEntity)labelObject);

            XPen pen = new XPen(XColors.Black, OutlineConstants.OutlineBorderWidth);

            foreach (var polyLine in adapter.PolyPolyLine.PolyLines)
            {
                if (polyLine.Filled)
                {
                    // Points are offset by the adapter's Position, e.g. a point (2,3) with
                    // position (10,5) is drawn at (12,8).
                    context.DrawPolygon(pen, XBrushes.White, polyLine.Points.Select(lamItem => new Point((adapter.Position.X + lamItem.X), (adapter.Position.Y + lamItem.Y))).ToArray(), XFillMode.Winding);
                }
            }

            if (xGraphicsState != null)
            {
                context.Restore(xGraphicsState);
            }
        }
    }
}
