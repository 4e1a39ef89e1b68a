/*
 * Draws an arrow entity's outline as a closed shape with a white fill and a black edge. The shape
 * comes from the points of the entity's first polyline, converted from inches to dots. When the
 * entity has a rotation, the shape is rotated about the center of the entity's bounding box.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace ExportUDF
{
    public class BitmapOutlineArrowRenderer : IBitmapOutlineRenderer
    {
        #region Public Methods

        public void Render(SyranexDrawingContext drawingContext, EntityBase labelObject)
        {
            PolyPolyLineEntity arrow = (PolyPolyLineEntity)labelObject;

            if (!arrow.CanShowOnScreen)
            {
                return;
            }

            // This rectangle is used only to find the rotation center, since the drawn shape comes
            // from the polyline points.
            Rect rect = new Rect(
                arrow.Position,
                new Size(arrow.Width, arrow.Height))
                .InchesToDots();

            if (arrow.Rotation != 0)
            {
                Point center = rect.GetCenter();
                drawingContext.PushTransform(
                    new RotateTransform(
                        arrow.Rotation,
                        center.X,
                        center.Y));
            }
                        
            // Points are offsets from the entity position: an offset of (0.5, 0) at position (1,
            // 2) becomes (1.5, 2) inches before conversion to dots. Any further polylines are
            // ignored.
            List<Point> drawingPoints = arrow.PolyLines[0].Points.ConvertAll((lamItem) => 
            {
                return new Point(arrow.Position.X + lamItem.X, arrow.Position.Y + lamItem.Y).InchesToDots();
            }).ToList();

            PathGeometry arrowGeometry = new PathGeometry();

            // The first point starts the figure and IsClosed adds the edge back to it, so the
            // first polyline must hold at least one point.
            PathFigure arrowFigure = new PathFigure()
            {
                IsClosed = true,
                IsFilled = true,
                StartPoint = drawingPoints[0]
            };
            arrowGeometry.Figures.Add(arrowFigure);

            for (var idx = 1; idx < drawingPoints.Count; idx++)
            {
                arrowFigure.Segments.Add(new LineSegment() { Point = drawingPoints[idx] });
            }

            drawingContext.DrawGeometry(
                Brushes.White,
                new System.Windows.Media.Pen(
                    Brushes.Black,
                    OutlineConstants.OutlineBorderWidth.InchesToDots()),
                arrowGeometry);


            // Pops only when the matching rotation was pushed above, which keeps the context's
            // transform stack balanced.
            if (arrow.Rotation != 0)
            {
                drawingContext.Pop();
            }
        }

        #endregion
    }
}
