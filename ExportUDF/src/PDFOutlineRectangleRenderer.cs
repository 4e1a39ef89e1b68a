/*
 * Renders any EntityBase as a white-filled box stroked with the thin outline pen. It uses the
 * entity's own position and size, so no adapter or cast is involved.
 */
using System;
using System.Windows;
using PdfSharp.Drawing;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace ExportUDF
{
    /// <summary>
    /// Draws a plain rectangle outline with a white fill, rotated about its centre when needed.
    /// </summary>
    public class PDFOutlineRectangleRenderer : IPDFOutlineRenderer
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
            // Rotation turns about the box centre, so a 40 by 20 box at (0, 0) turns about (20,
            // 10). The saved state keeps that transform from reaching later entities on the page.
            if (labelObject.Rotation != 0)
            {
                state = context.Save();
                var center = new Rect(labelObject.Position, new Size(labelObject.Width, labelObject.Height)).GetCenter();
                context.RotateAtTransform(labelObject.Rotation, new Point(center.X, center.Y));
            }
            var pen = new XPen(XColors.Black, OutlineConstants.OutlineBorderWidth);
            // Position, width and height map directly to the rectangle, in page units.
            context.DrawRectangle(pen, XBrushes.White, labelObject.Position.X, labelObject.Position.Y, labelObject.Width, labelObject.Height);
            if (state != null) context.Restore(state);
        }

        #endregion
    }
}
