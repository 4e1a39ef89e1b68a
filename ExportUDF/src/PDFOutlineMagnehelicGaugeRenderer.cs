/*
 * Renders a magnehelic gauge group as PDF outline polygons. A property adapter over the group
 * supplies visibility, rotation, bounds and polylines. The page is rotated about the gauge centre
 * when needed, and each polyline is stroked with the thin outline pen in page coordinates.
 */
using System;
using System.Linq;
using System.Windows;
using PdfSharp.Drawing;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace ExportUDF
{
    /// <summary>
    /// Draws every polyline of a magnehelic gauge, each filled white, so later shapes cover earlier
    /// ones.
    /// </summary>
    public class PDFOutlineMagnehelicGaugeRenderer : IPDFOutlineRenderer
    {
        #region Implementation of IPDFOutlineRenderer

        public void Render(XGraphics context, EntityBase labelObject)
        {
            if (context == null)
            {
                throw new ArgumentNullException("XGraphics", "XGraphics cannot be null.");
            }

            // The cast throws InvalidCastException when the entity is not a GroupEntity. A hidden
            // gauge returns before any state is saved or anything is drawn.
            var propertyAdapter = new MagnehelicGaugePropertyAdapter((GroupEntity)labelObject);
            if (!propertyAdapter.CanShowOnScreen) return;
            XGraphicsState state = null;
            if (propertyAdapter.Rotation != 0)
            {
                state = context.Save();
                var center = new Rect(propertyAdapter.Position, new Size(propertyAdapter.Width, propertyAdapter.Height)).GetCenter();
                context.RotateAtTransform(propertyAdapter.Rotation, new Point(center.X, center.Y));
            }
            var adapter = new MagnehelicGaugePropertyAdapter((GroupEntity)labelObject);
            var pen = new XPen(XColors.Black, OutlineConstants.OutlineBorderWidth);
            foreach (PolyLine p in adapter.PolyPolyLine.PolyLines)
            {
                // Points are relative to the gauge position, so a point (5, 5) on a gauge at (10,
                // 20) lands at (15, 25).
                context.DrawPolygon(pen, XBrushes.White, p.Points.Select(lamItem => new Point(adapter.Position.X + lamItem.X, adapter.Position.Y + lamItem.Y)).ToArray(), XFillMode.Winding);
            }
            // Restoring the saved state undoes the rotation before the next entity is drawn.
            if (state != null) context.Restore(state);
        }

        #endregion
    }
}
