/*
 * Renders a striped gauge group as a PDF outline. After the visibility check and the optional
 * rotation about the gauge centre, a property adapter over the group gives the frame bounds.
 * StripedGaugeBuilder.CalculateStripes then fills two point lists from the adapter, and the inner
 * list is drawn as polygons over the frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LabelEditor.EquipmentVisuals;
using PdfSharp.Drawing;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace ExportUDF
{
    /// <summary>
    /// Draws a striped gauge as a white frame with white-filled inner stripe polygons; the outer
    /// stripe list is computed but not drawn.
    /// </summary>
    public class PDFOutlineStripedGaugeRenderer : IPDFOutlineRenderer
    {
        #region Implementation of IPDFOutlineRenderer

        public void Render(XGraphics context, EntityBase labelObject)
        {
            if (context == null)
            {
                throw new ArgumentNullException("XGraphics", "XGraphics cannot be null.");
            }

            if (!labelObject.CanShowOnScreen) return;

            XGraphicsState state = null;
            if (labelObject.Rotation != 0)
            {
                state = context.Save();
                var center = new Rect(labelObject.Position, new Size(labelObject.Width, labelObject.Height)).GetCenter();
                context.RotateAtTransform(labelObject.Rotation, new Point(center.X, center.Y));
            }
            // The cast throws InvalidCastException when the entity is not a GroupEntity.
            var adapter = new StripedGaugePropertyAdapter((GroupEntity)labelObject);
            var pen = new XPen(XColors.Black, OutlineConstants.OutlineBorderWidth);
            // The frame is drawn first, so the stripe polygons that follow lie on top of its white
            // fill. Because the pen's join is changed only after this call, the frame keeps the
            // default join.
            context.DrawRectangle(pen, XBrushes.White, adapter.Position.X, adapter.Position.Y, adapter.Width, adapter.Height);
            // A bevel join keeps sharp stripe corners from producing long miter spikes.
            pen.LineJoin = XLineJoin.Bevel;
            List<List<Point>> innerCircularList;
            List<List<Point>> outerCircularList;
            StripedGaugeBuilder.CalculateStripes(adapter, out innerCircularList, out outerCircularList);
            foreach (var points in innerCircularList)
            {
                // Each stripe point is shifted by the gauge position, so (3, 4) on a gauge at
                // (100, 50) draws at (103, 54).
                context.DrawPolygon(pen, XBrushes.White, points.Select(lamItem => new Point(adapter.Position.X + lamItem.X, adapter.Position.Y + lamItem.Y)).ToArray(), XFillMode.Winding);
            }
            // The state exists only when rotation was applied, and restoring it undoes that
            // rotation.
            if (state != null) context.Restore(state);
        }

        #endregion
    }
}
