/*
 * Drag-to-draw tool that creates a shape from a rectangle dragged on the current label.
 * OnMouseDown fetches a preview from ShapePreviewFactory for HotShapeToolGuid at the snapped point
 * and records AnchorPoint. OnMouseMove resizes the preview between the anchor and the cursor,
 * creating its label entity on the first move. OnMouseUp either turns a non-empty preview into a
 * real shape or removes it, and then switches back to the pointer tool. Preview coordinates are in
 * dots and are converted to inches before shape creation. AllowCurrentLabelToChange stays false
 * from a successful mouse down until mouse up.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using PrintEngine.LabelEditor;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;
using System.Windows.Media;
using System.Linq;

namespace LabelEditor.EquipmentVisuals
{
    public class LeanShapeToolBase : ToolBase
    {
        /// <summary>
        /// Set on mouse down and reset to null on mouse up. OnMouseMove and OnMouseUp do nothing
        /// while it is null.
        /// </summary>
        protected IShapePreview ShapePreview { get; set; }
        /// <summary>
        /// One key for ShapePreviewFactory, ShapeFactory and EntityFactory. It is virtual so
        /// subclasses can supply their own.
        /// </summary>
        protected virtual Guid HotShapeToolGuid { get; private set; }

        public LeanShapeToolBase()
        {
        }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            Point pt = e.GetPosition(CurrentLabel);
            pt = CurrentLabel.SnapPointToGrid(pt);
            // A drag starts only inside the label zone, or anywhere when the label does not
            // constrain objects. Otherwise ShapePreview keeps its current value.
            if (CurrentLabel.ZoneContains(pt) || !CurrentLabel.ConstrainObjectsOnLabel)
            {
                CurrentEditorSurface.CloseOpenShapes();
                CurrentEditorSurface.DeselectAllShapes();

                ShapePreview = ShapePreviewFactory.GetShape(HotShapeToolGuid);
            }

            if (ShapePreview != null)
            {
                ShapePreview.Position = pt;
                // Starts with zero size, so a click without dragging fails IsShapeValid and the
                // preview is removed on mouse up.
                ShapePreview.Width = 0;
                ShapePreview.Height = 0;

                AdjustShapeForLabelViewRotation(ShapePreview);

                CurrentLabel.AddPreviewShape(ShapePreview);

                // Locks the current label for the drag; OnMouseUp releases it.
                AllowCurrentLabelToChange = false;
                this.AnchorPoint = pt;
            }
        }

        /// <summary>
        /// Counter-rotates the preview so it lines up with the rotated label view, using (360 -
        /// view angle) % 360. A view angle of 90 gives 270, and 0 or 360 gives 0, which is skipped.
        /// Only the first RotateTransform in a TransformGroup is used.
        /// </summary>
        private static void AdjustShapeForLabelViewRotation(IShapePreview shape)
        {
            var transformGroup = CurrentLabel.LayoutTransform as TransformGroup;

            if (transformGroup != null)
            {
                RotateTransform rotateTransform = transformGroup.Children.OfType<RotateTransform>().FirstOrDefault();

                if (rotateTransform != null)
                {
                    Double angle = (360 - rotateTransform.Angle) % 360;
                    if (angle != 0)
                    {
                        shape.Rotation = angle;
                    }
                }
            }
        }

        /// <summary>
        /// Same angle rule as the preview overload, applied to a finished shape through Rotate.
        /// </summary>
        protected static void AdjustShapeForLabelViewRotation(IShape shape)
        {
            var transformGroup = CurrentLabel.LayoutTransform as TransformGroup;

            if (transformGroup != null)
            {
                RotateTransform rotateTransform = transformGroup.Children.OfType<RotateTransform>().FirstOrDefault();

                if (rotateTransform != null)
                {
                    Double angle = (360 - rotateTransform.Angle) % 360;
                    if (angle != 0)
                    {
                        shape.Rotate(angle);
                    }
                }
            }
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            Point pt = e.GetPosition(CurrentLabel);
            if (e.LeftButton == MouseButtonState.Pressed && ShapePreview != null)
            {
                pt = CurrentLabel.SnapPointToGrid(pt);
                // Shift makes the drag square: the larger offset wins and the other axis copies
                // its size, keeping its own sign. For example, anchor (0,0) and point (30,-10)
                // give (30,-30), and a zero offset counts as positive.
                if (IsShiftButtonPressed)
                {
                    double diffX = pt.X - this.AnchorPoint.X;
                    double diffY = pt.Y - this.AnchorPoint.Y;
                    if (Math.Abs(diffX) > Math.Abs(diffY))
                        pt.Y = this.AnchorPoint.Y + (diffY < 0 ? -1 : 1) * Math.Abs(diffX);
                    else
                        pt.X = this.AnchorPoint.X + (diffX < 0 ? -1 : 1) * Math.Abs(diffY);
                }

                // Constrains to the label first and then applies the subclass hook. Rect(anchor,
                // pt) normalizes corners, so dragging left or up still yields a positive width and
                // height.
                pt = CurrentLabel.ConstrainPointToLabel(pt);
                pt = ContsrainPointForShape(pt);
                Rect bounds = new Rect(this.AnchorPoint, pt);

                ShapePreview.Position = bounds.TopLeft;
                ShapePreview.Width = bounds.Width;
                ShapePreview.Height = bounds.Height;

                // The entity is created once, on the first move. CreateLabelEntity takes these dot
                // bounds and converts them to inches itself.
                if (ShapePreview.LabelEntity == null)
                {
                    ShapePreview.LabelEntity = CreateLabelEntity(CurrentLabel, bounds);
                    AdjustShapeForLabelViewRotation(ShapePreview);
                }
                else if (ShapePreview.LabelEntity is GroupEntity)
                {
                    AdjustShapeForLabelViewRotation(ShapePreview);
                   
                    var rotatedBounds = ShapePreview.RotatedBounds;

                    ShapePreview.Position = rotatedBounds.TopLeft;
                    ShapePreview.Width = rotatedBounds.Width;
                    ShapePreview.Height = rotatedBounds.Height;

                    rotatedBounds = rotatedBounds.DotsToInches();
                }

                ShapePreview.Draw();

                // Sends the preview bounds to the rulers. OnMouseUp clears them with Rect.Empty
                // and false.
                CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, ShapePreview.Bounds, true));
            }
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            Point end = e.GetPosition(CurrentLabel);
            // Without a preview this returns before unlocking the label or switching tools.
            if (ShapePreview == null) return; 
            if (IsShapeValid())
            {
                // Preview bounds in dots become inches here. CreateShapeFromPreview converts only
                // the position back to dots.
                Rect bounds = new Rect(ShapePreview.Position, new Size(ShapePreview.Width, ShapePreview.Height));
                bounds = bounds.DotsToInches();
                CreateShapeFromPreview(CurrentLabel, bounds);
            }
            else
            {
                // remove the invalid shape
                CurrentLabel.RemoveVisualFromLabel(ShapePreview as UIElement);
            }
            ShapePreview = null;

            AllowCurrentLabelToChange = true;
            CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, Rect.Empty, false));

            // Every completed drag returns the editor to the pointer tool.
            Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
            CurrentEditorSurface.Cursor = Label.CurrentTool.GetToolCursor(e);
        }

        protected override bool IsShapeValid()
        {
            // Both sides must be non-zero, so a purely horizontal or vertical drag is rejected.
            return base.IsShapeValid() && ShapePreview.Height != 0 && ShapePreview.Width != 0;
        }

        public override bool IsDrawTool()
        {
            return true;
        }

        /// <summary>
        /// Takes bounds in inches and gives CreateLabelEntity dots. A shape is returned only when
        /// the entity is a PolyPolyLineEntity, and null otherwise.
        /// </summary>
        public override IShape CreateShapeFromRect(Label label, Rect bounds)
        {
            EntityBase entity = CreateLabelEntity(label, bounds.InchesToDots());
            PolyPolyLineEntity polyEntity = entity as PolyPolyLineEntity;
            IShape hotShape = null;
            if (polyEntity != null)
            {
                hotShape = ShapeFactory.GetShape(HotShapeToolGuid, entity, label.LabelNumber);
                hotShape.MoveShape(bounds.TopLeft.InchesToDots(), false);
                hotShape.SetShapeSize(new Size(bounds.Width, bounds.Height));

                label.FinishShapePreview(ShapePreview, hotShape);
            }

            return hotShape;
        }

        /// <summary>
        /// Reuses the entity built during the drag. It returns null unless that entity is a
        /// GroupEntity.
        /// </summary>
        public virtual IShape CreateShapeFromPreview(Label label, Rect bounds)
        {
            EntityBase entityEntity = ShapePreview.LabelEntity;
            GroupEntity entity = entityEntity as GroupEntity;

            IShape hotShape = null;
            if (entity != null)
            {
                hotShape = ShapeFactory.GetShape(HotShapeToolGuid, entityEntity, label.LabelNumber);
                hotShape.MoveShape(bounds.TopLeft.InchesToDots(), false);
                hotShape.SetShapeSize(new Size(bounds.Width, bounds.Height));

                label.FinishShapePreview(ShapePreview, hotShape);
            }
            
            return hotShape;
        }

        /// <summary>
        /// Only the first two points are used, as opposite corners; any further points are ignored.
        /// </summary>
        public override IShape CreateShapeFromPoints(Label label, IList<Point> points)
        {
            if (points.Count < 2)
                throw new ArgumentException("Argument 'points' must contain at least 2 Point objects", nameof(points));

            Rect bounds = new Rect(points[0], points[1]);
            return CreateShapeFromRect(label, bounds);
        }

        public override Cursor GetToolCursor()
        {
            return Cursors.Cross;
        }

        /// <summary>
        /// Closed outline of five points in the order top-left, top-right, bottom-right,
        /// bottom-left, and then top-left again.
        /// </summary>
        public virtual PolyLine CreatePolyLineFromRect(Rect bounds)
        {
            PolyLine polyLine = new PolyLine();
            polyLine.Points = new List<Point>();
            polyLine.Points.Add(new Point(bounds.Left, bounds.Top));
            polyLine.Points.Add(new Point(bounds.Right, bounds.Top));
            polyLine.Points.Add(new Point(bounds.Right, bounds.Bottom));
            polyLine.Points.Add(new Point(bounds.Left, bounds.Bottom));
            polyLine.Points.Add(new Point(bounds.Left, bounds.Top));
            polyLine.Filled = false;
            polyLine.Closed = true;
            polyLine.Thickness = 0.01;
            return polyLine;
        }

        /// <summary>
        /// Hook for subclasses to restrict drag points; by default the point is returned unchanged.
        /// </summary>
        public virtual Point ContsrainPointForShape(Point point)
        {
            return point;
        }

        /// <summary>
        /// Expects bounds in dots and uses only their top-left corner as Position; the size is not
        /// applied here. A registered object that is not a GroupEntity fails the cast before the
        /// null check. BackColor is copied from ForeColor after the defaults are applied.
        /// </summary>
        public virtual EntityBase CreateLabelEntity(Label label, Rect bounds)
        {
            GroupEntity entity = (GroupEntity)EntityFactory.GetLabelObject(this.HotShapeToolGuid);
            if (entity == null)
            {
                throw new System.NotSupportedException("Entity is not registered.");
            }
            entity.ParentRegion = label.Region;
            entity.Initialize();
            bounds = bounds.DotsToInches();
            entity.Position = bounds.TopLeft;
            CurrentEditorSurface.DefaultProperties.Apply(entity);
            entity.BackColor = entity.ForeColor;
            return entity;
        }
    }
}
