/*
 * Draws a straight two-point line by dragging the mouse. Mouse down snaps and stores the start
 * point, closes open shapes, clears the selection, and adds a preview that holds a zero-length
 * line entity. Each move with the left button held moves the entity's second vertex, expressed
 * relative to the preview's position. Mouse up builds the real shape from the start and end points
 * converted to inches. It finishes it inside a change block and switches back to the pointer tool.
 * _startPoint, _endPoint, ShapePreview and AllowCurrentLabelToChange carry state between these
 * three handlers.
 */
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace PrintEngine.LabelEditor
{
    public class MonoLineTool : ToolBaseWithShapePreview
    {
        public static readonly Guid ToolGuid = new Guid("494F4483-C461-42DB-8E0E-29FAEB8DF3E9");

        /// <summary>
        /// Start point in label dots, snapped to the grid on mouse down.
        /// </summary>
        private Point _startPoint;
        /// <summary>
        /// During moves this holds the point relative to the preview's position; mouse up replaces
        /// it with the snapped, constrained absolute position.
        /// </summary>
        private Point _endPoint;

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            if (CurrentLabel == null)
                return;

            Point p = e.GetPosition(CurrentLabel);

            p = CurrentLabel.SnapPointToGrid(p);

            // A press outside the label zone is ignored only when objects are constrained to the
            // label.
            if (!CurrentLabel.ZoneContains(p) && CurrentLabel.ConstrainObjectsOnLabel)
                return;

            _startPoint = p;

            // Close any open shapes.
            CurrentEditorSurface.CloseOpenShapes();

            // Deselect any selected objects.
            CurrentEditorSurface.DeselectAllShapes();

            // If the factory returns no preview for this tool, nothing further is set up and the
            // later move and up handlers do nothing.
            ShapePreview = ShapePreviewFactory.GetShape(ToolGuid);

            if (ShapePreview != null)
            {
                ShapePreview.Position = p;
                ShapePreview.Width = 0.0;
                ShapePreview.Height = 0.0;
                ShapePreview.Rotation = 0;

                // Both vertices start at the press point, giving a zero-length line.
                ShapePreview.LabelEntity = CreateLineEntityFromPoints(CurrentLabel, _startPoint.DotsToInches(), _startPoint.DotsToInches());

                CurrentLabel.AddPreviewShape(ShapePreview);

                // Keeps the current label fixed while dragging; mouse up allows changes again.
                AllowCurrentLabelToChange = false;

                AnchorPoint = p;
            }
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            Point p = e.GetPosition(CurrentLabel);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (ShapePreview != null)
                {
                    p = CurrentLabel.SnapPointToGrid(p);

                    if (CurrentLabel.ConstrainObjectsOnLabel)
                        p = CurrentLabel.ConstrainPointToLabel(p);

                    // Makes the point relative to the preview origin. For example, a start at
                    // (100, 50) and a mouse at (160, 90) give (60, 40) before conversion to
                    // inches.
                    p.Offset(-ShapePreview.Position.X, -ShapePreview.Position.Y);

                    if (ShapePreview.LabelEntity == null)
                    {
                        ShapePreview.LabelEntity = CreateLineEntityFromPoints(CurrentLabel, _startPoint.DotsToInches(), p.DotsToInches());
                    }
                    else
                    {
                        PolyPolyLineEntity lineEntity = ShapePreview.LabelEntity as PolyPolyLineEntity;
                        if (lineEntity != null)
                        {
                            // Only the second vertex of the first polyline follows the mouse; the
                            // first vertex stays at the start.
                            lineEntity.PolyLines[0].Points[1] = p.DotsToInches();
                        }
                    }

                    _endPoint = p;

                    ShapePreview.Draw();

                    // Shows the ruler track lines for the preview's rotated bounds while dragging.
                    CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, ShapePreview.RotatedBounds, true));
                }
            }
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (ShapePreview == null)
                return;

            // IsShapeValid returns true in this class, so this removal path is taken only when a
            // subclass overrides it.
            if (!IsShapeValid())
            {
                CurrentLabel.RemoveVisualFromLabel(ShapePreview as UIElement);
                return;
            }

            _endPoint = e.GetPosition(CurrentLabel);
            _endPoint = CurrentLabel.SnapPointToGrid(_endPoint);
            if (CurrentLabel.ConstrainObjectsOnLabel)
                _endPoint = CurrentLabel.ConstrainPointToLabel(_endPoint);

            // Both points are converted from dots to inches, matching what CreateShapeFromPoints
            // expects.
            IList<Point> boundingPoints = new List<Point>(2);
            boundingPoints.Add(_startPoint.DotsToInches());
            boundingPoints.Add(_endPoint.DotsToInches());

            var shape = CreateShapeFromPoints(CurrentLabel, boundingPoints);

            using (CurrentLabel.EditorSurfaceProperties.DeclareChangeBlock())
            {
                FinishMouseUp(ShapePreview, shape, CurrentLabel);
            }

            // Clears the preview, unlocks the label, hides the ruler track line with an empty
            // rect, and hands control back to the pointer tool with its cursor.
            ShapePreview = null;

            AllowCurrentLabelToChange = true;

            CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, Rect.Empty, false));

            Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);

            CurrentEditorSurfaceView.Cursor = Label.CurrentTool.GetToolCursor(e);
        }

        public override Cursor GetToolCursor() => Cursors.Cross;

        protected override bool IsShapeValid() => true;

        public override bool IsDrawTool() => true;

        /// <summary>
        /// The rectangle's diagonal, from top-left to bottom-right, becomes the line.
        /// </summary>
        public override IShape CreateShapeFromRect(Label label, Rect bounds)
        {
            IList<Point> points = new List<Point>(2)
            {
                bounds.TopLeft,
                bounds.BottomRight
            };

            return CreateShapeFromPoints(label, points);
        }

        public override IShape CreateShapeFromPoints(Label label, IList<Point> points)
        {
            // Only the first two points are used; any extra points are ignored.
            if (points.Count < 2)
            {
                throw new ArgumentException("Argument 'points' must contain at least 2 Point objects", nameof(points));
            }

            EntityBase entity = CreateLineEntityFromPoints(label, points[0], points[1]);

            return ShapeFactory.GetShape(ToolGuid, entity, label.LabelNumber);
        }

        /// <summary>
        /// Builds an open, single-segment polyline entity from two points, which are stored as
        /// given. It throws NotSupportedException when no entity is registered for this tool. Its
        /// position is read from ShapePreview.Bounds, so a preview must be present. Editor default
        /// properties are applied last.
        /// </summary>
        public EntityBase CreateLineEntityFromPoints(Label label, Point point1, Point point2)
        {
            PolyPolyLineEntity lineEntity = (PolyPolyLineEntity)EntityFactory.GetLabelObject(ToolGuid);

            if (lineEntity == null)
                throw new NotSupportedException("Entity does not registered.");

            lineEntity.ParentRegion = label.Region;
            lineEntity.Initialize();
            lineEntity.Position = ShapePreview.Bounds.TopLeft;

            PolyLine line = new PolyLine();
            line.Points.Add(point1);
            line.Points.Add(point2);

            line.Closed = false;

            lineEntity.AddPolyLine(line);

            lineEntity.IsClosed = false;

            CurrentEditorSurface.DefaultProperties.Apply(lineEntity);

            return lineEntity;
        }
    }
}
