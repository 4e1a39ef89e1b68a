/*
 * Draws a gauge group entity as a PDF outline: a white box with a black border over the entity's
 * bounds, then the first child whose ShapeTypeId matches the fixed Guid, drawn by the rectangle
 * gauge outline renderer. When the entity is rotated, the graphics state is saved, the drawing is
 * rotated about the bounds' center, and the state is restored at the end so later drawing is
 * unaffected.
 */
using System;
using System.Linq;
using System.Windows;
using PdfSharp.Drawing;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace ExportUDF
{
    public class PDFOutlineGradientScaleRenderer : IPDFOutlineRenderer
    {
        public void Render(XGraphics context, EntityBase labelObject)
        {
            if (context == null) { throw new ArgumentNullException("XGraphics", "XGraphics cannot be null."); }

            if (!labelObject.CanShowOnScreen) { return; }

            XGraphicsState graphicsState = null;

            double degrees = labelObject.Rotation;

            if (degrees != 0)
            {
                graphicsState = context.Save();
                Point point = new Rect(labelObject.Position, new Size(labelObject.Width, labelObject.Height)).GetCenter();
                context.RotateAtTransform(degrees, new XPoint(point.X, point.Y));
            }

            // The entity must be a GroupEntity, or this cast throws.
            var gauge = (GroupEntity)labelObject;
            var boundPen = new XPen(XColors.Black, OutlineConstants.OutlineBorderWidth);
            context.DrawRectangle(boundPen, XBrushes.White, gauge.Position.X, gauge.Position.Y, gauge.Width, gauge.Height);
            var rectangle = gauge.EntityList.FirstOrDefault(lamItem => lamItem.ShapeTypeId == new Guid("9DB7AA25-1328-4A05-8873-BAFAC43D1E43"));
            if (rectangle != null)
            {
                var rnd = new PDFOutlineRectangleGaugeRenderer();
                rnd.Render(context, rectangle);
            }
            
            if (graphicsState != null)
            {
                context.Restore(graphicsState);
            }
        }
    }
}
