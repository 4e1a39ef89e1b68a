/*
 * Lets the user draw an arc by clicking three points on a label, then turns those points into a
 * polyline arc shape. Between clicks, a preview stretches to follow the mouse. OnMouseDown records
 * each grid-snapped click in Points and advances PointCount. It creates the preview on the first
 * click and refreshes the preview's entity and arc on every click. OnMouseMove drags the point
 * that has not yet been placed. OnMouseUp, after the third click, builds the shape through
 * CreateShapeFromPoints and switches to the pointer tool; Interrupt clears the shared state to
 * abandon a drawing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using PrintEngine.BuildUDF;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using PrintEngine.Common.Framework.Extensions;
using EntityFactory = PrintEngine.UDF.EntityFactory;

namespace LabelEditor.HotShapes
{
    public class Arc3PtTool : ToolBase, IInterruptableTool
    {
        /// <summary>
        /// Key given to ShapePreviewFactory, EntityFactory and ShapeFactory, so the preview, the
        /// label entity and the finished shape all come from the arc registrations.
        /// </summary>
        public static readonly Guid ToolGuid = new Guid("9995D501-3380-401e-8478-51D97DA015FC");

        private int m_iPointCount;
        private Point[] m_points;

        private IShapePreview ShapePreview { get; set; }

        /// <summary>
        /// Number of clicks placed so far, which is also the index the next click writes in Points;
        /// the setter silently ignores values outside 0 to 3.
        /// </summary>
        private int PointCount
        {
            get { return m_iPointCount; }
            set
            {
                if (value >= 0 && value <= 3)
                {
                    m_iPointCount = value;
                }
            }
        }

        /// <summary>
        /// Click positions in label coordinates after grid snapping; the setter throws for any
        /// array that is not exactly three long, matching the three indexes PointCount addresses.
        /// </summary>
        private Point[] Points
        {
            get { return m_points; }
            set
            {
                if (value.Length != 3)
                {
                    throw new Exception();
                }
                m_points = value;
            }
        }

        public Arc3PtTool()
        {
            Points = new Point[3];
            PointCount = 0;
        }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // The position is relative to the label and is snapped before the zone test, so every
            // stored point is a grid point.
            Point p = e.GetPosition(CurrentLabel);
            p = CurrentLabel.SnapPointToGrid(p);

            // Clicks outside the label's zone record nothing, but the preview block below still
            // runs when a preview already exists.
            if (CurrentLabel.ZoneContains(p))
            {
                CurrentEditorSurface.CloseOpenShapes();
                CurrentEditorSurface.DeselectAllShapes();

                if (PointCount == 0)
                {
                    // A new preview is fetched only on the first click; later clicks keep editing
                    // the same one.
                    ShapePreview = ShapePreviewFactory.GetShape(ToolGuid);
                }

                // Always snap to grid
                if (PointCount == 0)
                {
                    ArcShapePreview arcDrawingShape = ShapePreview as ArcShapePreview;
                    if (arcDrawingShape != null)
                    {
                        // All three preview points start at the first click, so the arc is
                        // degenerate until the mouse moves.
                        arcDrawingShape.Points.Add(new Point(p.X, p.Y));
                        arcDrawingShape.Points.Add(new Point(p.X, p.Y));
                        arcDrawingShape.Points.Add(new Point(p.X, p.Y));
                    }
                }

                if (PointCount == 1)
                {
                    ArcShapePreview arcDrawingShape = ShapePreview as ArcShapePreview;
                    if (arcDrawingShape != null)
                    {
                        // On the second click, the middle and end points both jump to it; after
                        // that, OnMouseMove drags only the end point.
                        arcDrawingShape.Points[1] = new Point(p.X, p.Y);
                    }
                    if (arcDrawingShape != null)
                    {
                        arcDrawingShape.Points[2] = new Point(p.X, p.Y);
                    }
                }

                if (PointCount == 2)
                {
                    ArcShapePreview arcDrawingShape = ShapePreview as ArcShapePreview;
                    if (arcDrawingShape != null)
                    {
                        arcDrawingShape.Points[2] = new Point(p.X, p.Y);
                    }
                }

                // The write happens before the increment, so clicks go to indexes 0, 1 and 2 in
                // turn.
                Points[PointCount] = new Point(p.X, p.Y);
                PointCount++;
            }

            if (ShapePreview != null)
            {
                // The label entity is replaced on every click and attached to the current label's
                // region before the arc is rebuilt.
                ShapePreview.LabelEntity = EntityFactory.GetLabelObject(ToolGuid);
                ShapePreview.LabelEntity.ParentRegion = CurrentLabel.Region;
                ShapePreview.LabelEntity.Initialize();
                ShapePreview.Rotation = 0;

                ArcShapePreview arcDrawingShape = ShapePreview as ArcShapePreview;
                if (arcDrawingShape != null)
                {
                    // This was needed to ensure an accurate preview of what is drawn
                    arcDrawingShape.RebuildArc();
                    CurrentLabel.AddPreviewShape(ShapePreview);
                }

                // Keeps drawing on this label until OnMouseUp finishes the shape.
                AllowCurrentLabelToChange = false;
                AnchorPoint = p;
            }
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            Point p = e.GetPosition(CurrentLabel);
            // Runs only between the first and third clicks; once three points are placed, the
            // preview stops following the mouse.
            if (ShapePreview != null && PointCount < 3)
            {
                p = CurrentLabel.SnapPointToGrid(p);

                // Ensure that the next point fits within the parent region of the label
                p = CurrentLabel.ConstrainPointToLabel(p);

                ArcShapePreview arcDrawingShape = ShapePreview as ArcShapePreview;
                if (arcDrawingShape != null)
                {
                    // Moves the point the next click will fix: the middle point while one click is
                    // placed, and the end point while two are.
                    arcDrawingShape.Points[PointCount] = new Point(p.X, p.Y);
                    // With one click placed, the end point tracks the mouse too, so the middle and
                    // end points coincide until the second click.
                    if (PointCount == 1)
                    {
                        arcDrawingShape.Points[2] = new Point(p.X, p.Y);
                    }

                    arcDrawingShape.RebuildArc();
                    // This allows the preview of rubber banding
                    ShapePreview.Draw();
                }



                // Tells the rulers to track the preview's current bounds on every move.
                CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, ShapePreview.Bounds, true));
            }
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            Point p = e.GetPosition(CurrentLabel);

            // Completes only on the release after the third click; earlier releases leave the
            // drawing open.
            if (PointCount > 2)
            {
                // Must run before ShapePreview is cleared, because CreateShapeFromPoints passes
                // the preview to FinishShapePreview.
                CreateShapeFromPoints(CurrentLabel, Points);
                PointCount = 0;
                ShapePreview = null;
                AllowCurrentLabelToChange = true;
                // An empty rectangle with false clears the ruler tracking started in OnMouseMove.
                CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, Rect.Empty, false));
                Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);

                CurrentEditorSurface.Cursor = Label.CurrentTool.GetToolCursor(e);
            }
        }

        public override Cursor GetToolCursor()
        {
            return Cursors.Cross;
        }

        protected override bool IsShapeValid()
        {
            return true;
        }

        /// <summary>
        /// Indicates whether this tool performs symbol drawing.
        /// </summary>
        /// <returns><c>true</c> if it is a draw tool; otherwise, <c>false</c>.</returns>
        public override bool IsDrawTool()
        {
            return true;
        }


        /// <summary>
        /// Creates a shape from Rect.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <param name="bounds">The bounds.</param>
        /// <returns>IShape.</returns>
        public override IShape CreateShapeFromRect(Label label, Rect bounds)
        {
            // bounds is in inches while CreateShapeFromPoints takes dots; the arc runs from the
            // bottom-left corner through the middle of the top edge to the bottom-right corner.
            bounds = bounds.InchesToDots();
            // Example: dot bounds at (0,0) with size 100 by 50 give the points (0,50), (50,0) and
            // (100,50).
            IList<Point> pointList = new List<Point>(3);
            pointList.Add(bounds.BottomLeft);
            pointList.Add(new Point(bounds.Left + bounds.Width / 2, bounds.Top));
            pointList.Add(bounds.BottomRight);
            return CreateShapeFromPoints(label, pointList);
        }

        /// <summary>
        /// Creates the shape from a group of points.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <param name="points">The points.</param>
        /// <returns>IShape.</returns>
        public override IShape CreateShapeFromPoints(Label label, IList<Point> points)
        {
            // Only the first three points shape the arc; any extra points appear only in the
            // fallback list.
            if (points.Count < 3)
            {
                throw new ArgumentException("Argument 'points' must contain at least 3 Point objects", "points");
            }

            // The input is in dots, but the arc is computed in inches; the center and radius
            // results are not used here.
            Point start = points[0].DotsToInches();
            Point mid = points[1].DotsToInches();
            Point end = points[2].DotsToInches();
            Point center;
            double radius;
            IList<Point> list;

            // A nonzero result leaves no list, and falls back to the input points, converted from
            // dots to inches like a successful result.
            if (PolyLineHelper.ArcFrom3Points(start, mid, end, out center, out radius, out list) != 0)
            {
                list = new List<Point>();
                foreach (Point point in points)
                {
                    list.Add(point.DotsToInches());
                }
            }

            // If the factory entity is not a PolyPolyLineEntity, no shape is built and null is
            // returned.
            EntityBase entity = EntityFactory.GetLabelObject(ToolGuid);
            IShape shape = null;
            PolyLine polyLine = new PolyLine();
            polyLine.Points.AddRange(list);

            PolyPolyLineEntity polyPolyLineEntity = entity as PolyPolyLineEntity;
            if (polyPolyLineEntity != null)
            {
                entity.ParentRegion = label.Region;
                entity.Initialize();
                shape = ShapeFactory.GetShape(ToolGuid, entity, label.LabelNumber);

                ((ArcShape)shape).Point1 = Points[0];
                ((ArcShape)shape).Point2 = Points[1];
                ((ArcShape)shape).Point3 = Points[2];

                // Initially move the shape to the first starting point
                shape.MoveShape(points[0].InchesToDots(), false);

                label.EditorSurfaceProperties.DefaultProperties.Apply(entity);

                polyLine.Filled = false;
                polyLine.Closed = false;
                polyLine.Thickness = 0.01;

                polyPolyLineEntity.AddPolyLine(polyLine);

                // Move the shape based on the entity position
                shape.MoveShape(polyPolyLineEntity.Position.InchesToDots(), false);

                // The size is read from the entity only after the arc polyline has been added to
                // it.
                shape.SetShapeSize(new System.Windows.Size(polyPolyLineEntity.Width, polyPolyLineEntity.Height));

                label.FinishShapePreview(ShapePreview, shape);
            }
            return shape;
        }

        /// <summary>
        /// Interrupts the current operation of this instance.
        /// </summary>
        public void Interrupt()
        {
            // There is nothing to abandon when no drawing is in progress.
            if (ShapePreview == null)
            {
                return;
            }
            // Resets the counter, the click points and the preview, so the next click starts a new
            // arc, and removes the preview from the label.
            PointCount = 0;
            m_points = new Point[3];
            CurrentLabel.RemoveVisualFromLabel(ShapePreview as UIElement);
            ShapePreview = null;
        }
    }
}
