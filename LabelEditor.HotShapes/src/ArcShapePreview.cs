/*
 * Provides the drag preview for an arc. CloneLabelEntity seeds a three-element Points list from
 * the ArcShape, and each handle drag replaces one of them in UpdatePosition. RebuildArc then turns
 * the three points into the entity's polyline, using a fitted arc or falling back to the bare
 * points, and resets Position to the top-left of what the polyline covers. UpdatePosition writes
 * the rebuilt vertices back to the ArcShape so its handles follow. Draw renders the entity at half
 * opacity.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.LabelEditor;
using PrintRenderers = PrintEngine.Renderers;
using PrintEngine.UDF;
using Extensions = PrintEngine.UDF.Extensions;

namespace LabelEditor.HotShapes
{
    public class ArcShapePreview
		: ShapePreviewBase
	{
		public ArcShapePreview() 
		{
			BorderThickness = 1.0;
		}

		#region IShapePreview Members

		public override void Draw(SyranexDrawingContext drawingContext)
		{
			if ( LabelEntity != null )
			{
				LabelEntity.Position = Position.DotsToInches();
				drawingContext.PushOpacity(0.5);

				var renderer = PrintRenderers.RendererFactory.GetRenderer(LabelEntity.TypeId);
				var renderOverride = new PrintRenderers.RenderOverride {DrawTransparentBackground = true};
				renderer.Render(drawingContext, LabelEntity, PrintRenderers.DrawMode.Label, renderOverride);
				drawingContext.Pop();
			}
			else
				base.Draw(drawingContext);
		}

		/// <summary>
		/// Points must be seeded here, because UpdatePosition and RebuildArc index Points 0 to 2
		/// directly. The cast expects the shape to be an ArcShape.
		/// </summary>
		public override void CloneLabelEntity(IShape shape)
		{
			LabelEntity = shape.LabelEntity;
			OriginalShape = shape;
		    var t = OriginalShape as ArcShape;
		    Points.Clear();
            Points.Add(t.Point1);
            Points.Add(t.Point2);
            Points.Add(t.Point3);
		}


		#endregion

		#region WpfAdorner Overridden Methods

		/// <summary>
		/// Left empty so the base resize never scales the arc; the arc changes only when its three
		/// points move.
		/// </summary>
		public override void Resize(double resizeX, double resizeY, Point anchorPoint)
		{
		}

		#endregion

		public override void UpdatePosition(object handleTag, Point thePoint)
        {
            // An unknown tag leaves Points as they are, but the arc is still rebuilt.
            switch ( (ArcHandleType)handleTag )
            {
                case ArcHandleType.First:
                    Points[0] = thePoint;
                    break;
                case ArcHandleType.Second:
                    Points[1] = thePoint;
                    break;
                case ArcHandleType.Third:
                    Points[2] = thePoint;
                    break;
            }

            RebuildArc();

		    var hotShape = OriginalShape as ArcShape;
		    var  p = LabelEntity as PolyPolyLineEntity;

            // The hot shape's points are read back from the rebuilt polyline so they match what is
            // drawn. They are then ordered and offset by the preview Position, just as ArcShape
            // offsets them by its bounds.
            hotShape.Point1 = p.PolyLines[0].Points[0].InchesToDots();
            hotShape.Point2 = p.PolyLines[0].Points[p.PolyLines[0].Points.Count/2].InchesToDots();
            hotShape.Point3 = p.PolyLines[0].Points[p.PolyLines[0].Points.Count - 1].InchesToDots();

            if (hotShape.Point1.X > hotShape.Point3.X)  //change start and end poit when X value of start point is greater than end point.
            {
                var tx = hotShape.Point1.X;
                var ty = hotShape.Point1.Y;

                hotShape.Point1 = new Point(hotShape.Point3.X, hotShape.Point3.Y);
                hotShape.Point3 = new Point(tx, ty);
            }
            
            hotShape.Point1 = new Point(hotShape.Point1.X + Position.X, hotShape.Point1.Y + Position.Y);
            hotShape.Point2 = new Point(hotShape.Point2.X + Position.X, hotShape.Point2.Y + Position.Y);
            hotShape.Point3 = new Point(hotShape.Point3.X + Position.X, hotShape.Point3.Y + Position.Y);

        }

        public void RebuildArc()
        {
            var p1 = Points[0].DotsToInches();
            var p2 = Points[1].DotsToInches();
            var p3 = Points[2].DotsToInches();

            IList<Point> points;
            double radius;
            Point center = Extensions.RectExtensions.GetCenter(Bounds);
            // The fitted points come back in inches.
            var arcResult = PolyLineHelper.ArcFrom3Points(p1, p2, p3, out center, out radius, out points);
            Console.WriteLine(p1 + " " + p3);
            // A nonzero result falls back to a polyline through the three handle points
            // themselves.
            if (arcResult != 0)
            {
                points = new List<Point>();

                foreach (var point in Points)
                {
                    points.Add(point.DotsToInches());
                }
            }
            var pp = new PolyLine();
            pp.Points.AddRange(points);
            var polyLineEntity = LabelEntity as PolyPolyLineEntity;
            // Every existing polyline is replaced by one open, unfilled polyline 0.010 thick.
            polyLineEntity.PolyLines.Clear();

            pp.Filled = false;
            pp.Closed = false;
            pp.Thickness = 0.010;
            polyLineEntity.AddPolyLine(pp);
            double minX, minY;
            // Position defaults to the smallest X and smallest Y of the three handle points in
            // dots. For example, handles at (50,80), (70,20) and (90,60) give (50,20).
            minX = Points[0].X;
            minY = Points[0].Y;

            if (Points[1].X < minX)
                minX = Points[1].X;
            if (Points[1].Y < minY)
                minY = Points[1].Y;

            if (Points[2].X < minX)
                minX = Points[2].X;
            if (Points[2].Y < minY)
                minY = Points[2].Y;

            Position = new Point(minX, minY);
            // For a fitted arc the minimum is taken over every vertex instead, since the curve can
            // reach past its handles. The result is then converted back to dots.
            if (arcResult == 0)  // for 360 degree curve
            {
                minX = points[0].X;
                minY = points[0].Y;
                for (var i = 1; i < pp.Points.Count; i++)
                {
                    if (points[i].X < minX)
                        minX = points[i].X;
                    if (points[i].Y < minY)
                        minY = points[i].Y;
                }
                Position = new Point(minX.InchesToDots(), minY.InchesToDots());
            }
        }

    }
}
