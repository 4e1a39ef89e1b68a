/*
 * Draws a rectangle entity at its position and size with a border pen and an optional fill,
 * rotated about its center when Rotation is nonzero.
 */
using PdfSharp.Drawing;
using PrintEngine.UDF;
using System;
using System.Diagnostics.CodeAnalysis;
using PrintEngine.UDF.Extensions;
using System.Windows.Media;

namespace ExportUDF
{
    public class PDFRectangleRenderer : IPDFRenderer
    {
        /// <summary>
        /// Renders the specified rect object in the context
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
            
            // The direct cast throws InvalidCastException for any entity that is not a
            // RectangleEntity.
            RectangleEntity rectObject = (RectangleEntity)labelObject;

            if (rectObject.CanShowOnScreen == false)
            {
                return;
            }
            
            XGraphicsState xGraphicsState = null;
            if (rectObject.Rotation != 0)
            {
                xGraphicsState = context.Save();

                var center = new System.Windows.Rect(rectObject.Position, new System.Windows.Size(rectObject.Width, rectObject.Height)).GetCenter();
                context.RotateAtTransform(rectObject.Rotation, center);
            }
           
            // The pen uses BorderColor when DrawBorder is set and ForeColor otherwise, at
            // LineThickness in both cases, so a border is always stroked.
            var rectBorderPen = new XPen((rectObject.DrawBorder ? rectObject.BorderColor : rectObject.ForeColor).ToXColor(), rectObject.LineThickness);

            // This fixed 0.5 by 0.5 black square at (-1,-1) is drawn on every call, before the
            // entity rectangle and inside any rotation applied above.
            context.DrawRectangle(new XPen(XColors.Black, 0.1), new XSolidBrush( Colors.Black.ToXColor()), -1, -1, 0.5, 0.5);   // Offset rectangle

            // An unfilled rectangle still gets a brush, but in a transparent color, so only the
            // border shows.
            var rectColor = rectObject.IsFilled ? rectObject.BackColor : Colors.Transparent;
            
            context.DrawRectangle(rectBorderPen, new XSolidBrush(rectColor.ToXColor()), rectObject.Position.X, rectObject.Position.Y, rectObject.Width, rectObject.Height);

            if (xGraphicsState != null)
            {
                context.Restore(xGraphicsState);
            }
        }
    }
}
