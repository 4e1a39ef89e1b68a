/*
 * Draws a circle gauge group entity in outline form. A white-filled, black-bordered circle built
 * from an arc polygon is drawn first. Then every poly-line of the group's first poly-polyline
 * child is drawn on top as an unfilled polygon. Any rotation is applied about the centre of the
 * entity's box, between a save and a restore of the graphics state.
 */
using System;
using System.Linq;
using System.Windows;
using PdfSharp.Drawing;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace ExportUDF
{
    public class PDFOutlineCircleGaugeRenderer : IPDFOutlineRenderer
    {
        #region Implementation of IPDFOutlineRenderer

        public void Render(XGraphics context, EntityBase labelObject)
        {
            if (context == null)
            {
                throw new ArgumentNullException("XGraphics", "XGraphics cannot be null.");
            }

            if (!labelObject.CanShowOnScreen) return;

            var center = new Rect(labelObject.Position, new Size(labelObject.Width, labelObject.Height)).GetCenter();
            XGraphicsState state = null;
            if (labelObject.Rotation != 0)
            {
                state = context.Save();
                context.RotateAtTransform(labelObject.Rotation, new Point(center.X, center.Y));
            }

            var pen = new XPen(XColors.Black, OutlineConstants.OutlineBorderWidth);
            // The radius is half the entity's width, so the entity's height does not affect the
            // circle.
            var points = PolyLineHelper.MakeArc(center, labelObject.Width / 2, 0, 359, 1, 1).ToArray();
            context.DrawPolygon(pen, XBrushes.White, points, XFillMode.Winding);

            // Only the first poly-polyline child is drawn. Its points are offset by that child's
            // own position, not the group's, and the transparent brush leaves the white circle
            // showing through.
            var polyPoly = ((GroupEntity)labelObject).EntityList.FirstOrDefault(x => x is PolyPolyLineEntity) as PolyPolyLineEntity;
            if (polyPoly != null)
            {
                polyPoly.PolyLines.ForEach(x =>
                    context.DrawPolygon(pen, XBrushes.Transparent, x.Points.Select(lamItem => new Point(polyPoly.Position.X + lamItem.X, polyPoly.Position.Y + lamItem.Y)).ToArray(), XFillMode.Winding));
            }
            if (state != null) context.Restore(state);
        }

        #endregion
    }
}
