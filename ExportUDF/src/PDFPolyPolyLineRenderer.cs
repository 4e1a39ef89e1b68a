/*
 * Draws a poly-polyline entity into a PDF graphics context one polyline at a time, with point
 * coordinates relative to the entity's position. Closed or filled polylines become polygons and
 * open ones become connected line segments. The entity's rotation about its box center applies to
 * all of them. PDFGridRenderer also calls this renderer directly for grid outlines and borders.
 */
using PdfSharp.Drawing;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace ExportUDF
{
    /// <summary>
    /// This method is responsible for the pollypolyline print/export. 
    /// </summary>
    public class PDFPolyPolyLineRenderer : IPDFRenderer
    {

        /// <summary>
        /// Renders the specified pollypolyline object in the graphics
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="labelObject">The entity.</param>
        /// <exception cref="System.ArgumentNullException">
        /// XGraphics;XGraphics cannot be null.
        /// or
        /// polyPolylineObject;polyPolylineObject cannot be null.
        /// </exception>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods"), SuppressMessage("ReSharper", "PossibleInvalidCastException"), SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        public void Render(XGraphics context, EntityBase labelObject)
        {
            if (context == null)
            {
                throw new ArgumentNullException("XGraphics", "XGraphics cannot be null.");
            }
            // A null or non-PolyPolyLineEntity argument throws ArgumentNullException here.
            var polyPolylineObject = labelObject as PolyPolyLineEntity;
            if (polyPolylineObject == null)
            {
                throw new ArgumentNullException("polyPolylineObject", "polyPolylineObject cannot be null.");
            }
            if (polyPolylineObject.CanShowOnScreen == false)
            {
                return;
            }
            // An entity with no polylines returns before any graphics state is saved.
            if (polyPolylineObject.PolyLines.Count == 0)
            {
                return;
            }
            // An entity that can be cut but cannot be printed is skipped entirely.
            if (polyPolylineObject.CanCut && polyPolylineObject.CanPrint == false)
            {
                return;
            }
            
            Size actSize = new Size(polyPolylineObject.Width, polyPolylineObject.Height);
            var entityPos = polyPolylineObject.Position;

            XGraphicsState xGraphicsState = null;
            if (polyPolylineObject.Rotation != 0)
            {
                xGraphicsState = context.Save();

                var center = new System.Windows.Rect(entityPos, actSize).GetCenter();
                context.RotateAtTransform(polyPolylineObject.Rotation, center);
            }
            
            foreach (PolyLine line in polyPolylineObject.PolyLines)
            {
                // Each point is shifted by the entity position, e.g. point (2,3) on an entity at
                // (10,5) becomes (12,8).
                var points = (line.Points.ConvertAll(lamItem =>
                    new Point(entityPos.X + lamItem.X, entityPos.Y + lamItem.Y))).ToArray();
                if (line.Closed || line.Filled)
                {
                    // With Thickness 0 the pen falls back to the fill color at width 0; a
                    // thickness of 1.5 uses StrokeColor at width 1.5.
                    XPen pen = new XPen((line.Thickness > 0 ? line.StrokeColor : line.FillColor).ToXColor(), line.Thickness)
                    {
                        LineJoin = line.IsLineRounded ? XLineJoin.Round : XLineJoin.Miter
                    };

                    if (line.Filled)
                    {
                        context.DrawPolygon(pen, new XSolidBrush(line.FillColor.ToXColor()), points, XFillMode.Winding);
                    }
                    else
                    {
                        // A closed but unfilled polyline is stroked as a polygon, so the last
                        // point is joined back to the first.
                        context.DrawPolygon(pen, points);
                    }
                }
                else if (line.Thickness > 0)
                {
                    // Open polylines are drawn only when Thickness is above zero, so an open line
                    // of thickness 0 produces nothing.
                    XPen pen = new XPen(line.StrokeColor.ToXColor(), line.Thickness)
                    {
                        LineJoin = line.IsLineRounded ? XLineJoin.Round : XLineJoin.Miter
                    };

                    context.DrawLines(pen, points);
                }
            }

            if (xGraphicsState != null)
            {
                context.Restore(xGraphicsState);
            }
        }
    }
}
