/*
 * Draws an arrow group entity for outline export as a black-bordered, white-filled polygon. The
 * shape is the first poly-line of the group's poly-polyline, offset by the group position. When
 * the group is rotated, the graphics state is saved, rotated about the centre of the group's box
 * and restored after drawing.
 */
using System;
using System.Linq;
using System.Windows;
using PdfSharp.Drawing;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace ExportUDF
{
    public class PDFOutlineArrowRenderer : IPDFOutlineRenderer
    {
        #region Implementation of IPDFOutlineRenderer

        public void Render(XGraphics context, EntityBase labelObject)
        {
            if (context == null)
            {
                throw new ArgumentNullException("XGraphics", "XGraphics cannot be null.");
            }

            // The entity must be a GroupEntity for this cast. If the adapter reports it cannot
            // show on screen, nothing is drawn and no state is saved.
            var propertyAdapter = new BaseArrowPropertyAdapter((GroupEntity)labelObject);
            if (!propertyAdapter.CanShowOnScreen) return;
            XGraphicsState state = null;
            if (propertyAdapter.Rotation != 0)
            {
                state = context.Save();
                var center = new Rect(propertyAdapter.Position, new Size(propertyAdapter.Width, propertyAdapter.Height)).GetCenter();
                context.RotateAtTransform(propertyAdapter.Rotation, center);
            }
            // Points are relative to the entity. For example, a point (0.5, 0.2) with position (1,
            // 1) is drawn at (1.5, 1.2).
            var points = propertyAdapter.PolyPolyLine.PolyLines[0].Points.ConvertAll(lamItem => new Point(propertyAdapter.Position.X + lamItem.X, propertyAdapter.Position.Y + lamItem.Y)).ToArray();
            context.DrawPolygon(new XPen(XColors.Black, OutlineConstants.OutlineBorderWidth), XBrushes.White, points, XFillMode.Winding);
            if (state != null) context.Restore(state);
        }

        #endregion
    }
}
