/*
 * Draws a line entity as one straight segment between its two points, using a pen of its border
 * color and line thickness. The line is rotated about the center of its bounding box when Rotation
 * is nonzero.
 */
using PdfSharp.Drawing;
using PrintEngine.UDF;
using System;
using System.Diagnostics.CodeAnalysis;
using PrintEngine.UDF.Extensions;


namespace ExportUDF
{
    public class PDFLineRenderer : IPDFRenderer
    {
        /// <summary>
        /// Renders the specified line object in the context
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="labelObject">The entity.</param>
        /// <exception cref="System.ArgumentNullException">
        /// XGraphics;XGraphics cannot be null.
        /// </exception>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public void Render(XGraphics context, EntityBase labelObject)
        {
            if (context == null)
            {
                throw new ArgumentNullException("XGraphics", "XGraphics cannot be null.");
            }
            
            // The direct cast throws InvalidCastException for any entity that is not a LineEntity.
            LineEntity lineObject = (LineEntity)labelObject;

            if (lineObject.CanShowOnScreen == false)
            {
                return;
            }
            
            XGraphicsState xGraphicsState = null;
            if (lineObject.Rotation != 0)
            {
                xGraphicsState = context.Save();
                // The center comes from Position, Width and Height, not from Point1 and Point2,
                // e.g. position (0,0) and size 20x4 rotates around (10,2).
                var center = new System.Windows.Rect(lineObject.Position, new System.Windows.Size(lineObject.Width, lineObject.Height)).GetCenter();
                context.RotateAtTransform(lineObject.Rotation, center);
            }
            
            XPen linePen = new XPen(lineObject.BorderColor.ToXColor(), lineObject.LineThickness);
            context.DrawLine(linePen, lineObject.Point1, lineObject.Point2);
           
            // Restore undoes the rotation so later drawing on the shared context is unaffected.
            if (xGraphicsState != null)
            {
                context.Restore(xGraphicsState);
            }
        }   
    }
}
