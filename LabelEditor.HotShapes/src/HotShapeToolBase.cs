/*
 * Implements click-and-drag drawing of a closed polyline shape on the current label. A mouse press
 * places a zero-size preview at the grid-snapped pointer and records that point as the anchor.
 * Each move with the left button held resizes the preview to the rectangle between anchor and
 * pointer and rebuilds its entity outline. Release turns a non-empty preview into a real shape and
 * switches back to the pointer tool. Derived tools choose the shape through HotShapeToolGuid and
 * its outline through CreatePolyLineFromRect, and may limit the drag through
 * ContsrainPointForShape; preview geometry is in dots, entity geometry in inches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;

namespace LabelEditor.HotShapes
{
    public class HotShapeToolBase : ToolBase
    {
        #region Properties

        /// <summary>
        /// Set by OnMouseDown, resized by OnMouseMove and cleared by OnMouseUp; while it is null,
        /// OnMouseMove and OnMouseUp return early, so no drag is in progress.
        /// </summary>
        protected IShapePreview ShapePreview { get; set; }

        /// <summary>
        /// Key handed to the preview, entity and shape factories; each derived tool overrides it to
        /// return its own ToolGuid.
        /// </summary>
        protected virtual Guid HotShapeToolGuid { get; private set; }

        #endregion

        #region Methods

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            var pointerPoint = e.GetPosition(CurrentLabel);
            // Snapping happens before the zone test, so the tested point and the stored anchor are
            // the same grid point.
            pointerPoint = CurrentLabel.SnapPointToGrid(pointerPoint);

            // A new preview is fetched only when the press lands inside the label zone or objects
            // may sit outside the label; otherwise ShapePreview keeps whatever value it already
            // had.
            if (CurrentLabel.ZoneContains(pointerPoint) || !CurrentLabel.ConstrainObjectsOnLabel)
            {
                // Close any open shapes.
                CurrentEditorSurface.CloseOpenShapes();

                // Deselect any selected shapes.
                CurrentEditorSurface.DeselectAllShapes();

                ShapePreview = ShapePreviewFactory.GetShape(HotShapeToolGuid);
            }

            // If no preview is available, nothing is placed and the label stays free to change.
            if (ShapePreview != null)
            {
                ShapePreview.Position = pointerPoint;
                // Starting at zero size means a click without a drag fails IsShapeValid on
                // release.
                ShapePreview.Width = 0;
                ShapePreview.Height = 0;

                AdjustShapeForLabelViewRotation(ShapePreview);

                CurrentLabel.AddPreviewShape(ShapePreview);

                // When drawing, don't allow the user to move the object.
                AllowCurrentLabelToChange = false;
                // OnMouseMove measures every drag from this point.
                AnchorPoint = pointerPoint;
            }
        }

        /// <summary>
        /// Counter-rotates a preview by the label view's rotation so the shape appears upright on
        /// screen: a RotateTransform of 90 gives (360 - 90) % 360 = 270, while 0 or 360 gives 0 and
        /// leaves the shape as is; without a TransformGroup or RotateTransform nothing changes.
        /// </summary>
        private static void AdjustShapeForLabelViewRotation(IShapePreview shape)
        {
            var transform = CurrentLabel.LayoutTransform as TransformGroup;
            if (transform == null)
                return;

            var rotateTransform = transform.Children.OfType<RotateTransform>().FirstOrDefault();
            if (rotateTransform == null)
                return;

            var angle = (360 - rotateTransform.Angle) % 360;
            if (angle != 0)
            {
                shape.Rotation = angle;
            }
        }

        /// <summary>
        /// Same counter-rotation as the preview overload, applied to a finished shape through
        /// IShape.Rotate.
        /// </summary>
        protected static void AdjustShapeForLabelViewRotation(IShape shape)
        {
            var transform = CurrentLabel.LayoutTransform as TransformGroup;
            if (transform == null)
                return;

            var rotateTransform = transform.Children.OfType<RotateTransform>().FirstOrDefault();
            if (rotateTransform == null)
                return;

            var angle = (360 - rotateTransform.Angle) % 360;
            if (angle != 0)
            {
                shape.Rotate(angle);
            }
        }
        
        public override void OnMouseMove(MouseEventArgs e)
        {
            var pointerPoint = e.GetPosition(CurrentLabel);

            // Moves with the button up, or with no preview from OnMouseDown, change nothing.
            if (e.LeftButton != MouseButtonState.Pressed || ShapePreview == null) 
                return;

            // Snap the pointer point to the grid.
            pointerPoint = CurrentLabel.SnapPointToGrid(pointerPoint);

            // Example: anchor (10,10) and pointer (40,20) give offsets 30 and 10, so Y becomes 10
            // + 30 = 40 and the pointer moves to (40,40); a pointer at (40,0) would instead give Y
            // = 10 - 30 = -20.
            if (ToolBase.IsShiftButtonPressed)
            {
                // Ensure that we are drawing a square.
                double newWidth = pointerPoint.X - AnchorPoint.X;
                double newHeight = pointerPoint.Y - AnchorPoint.Y;

                // Shift forces equal sides using the larger offset, on the side of the anchor
                // the pointer is on.
                if (Math.Abs(newWidth) > Math.Abs(newHeight))
                    pointerPoint.Y = AnchorPoint.Y + (newHeight < 0 ? -1 : 1) * Math.Abs(newWidth);
                else
                    pointerPoint.X = AnchorPoint.X + (newWidth < 0 ? -1 : 1) * Math.Abs(newHeight);
            }

            // Ensure that the point is contained within the label.
            pointerPoint = CurrentLabel.ConstrainPointToLabel(pointerPoint);
            // Runs after the label clamp, so a derived constraint works on a point already inside
            // the label and makes the last adjustment.
            pointerPoint = ContsrainPointForShape(pointerPoint);
            // Rect orders the two corners, so dragging up or left of the anchor still gives a
            // positive width and height.
            Rect bounds = new Rect(AnchorPoint, pointerPoint);

            ShapePreview.Position = bounds.TopLeft;
            ShapePreview.Width = bounds.Width;
            ShapePreview.Height = bounds.Height;

			// The first move builds the entity from the current dot bounds; later moves keep that
			// entity and only replace its outline.
			if (ShapePreview.LabelEntity == null)
			{
				ShapePreview.LabelEntity = CreateLabelEntity(CurrentLabel, bounds);
				AdjustShapeForLabelViewRotation(ShapePreview);
			}
			else
			{
				var polyPolyLine = ShapePreview.LabelEntity as PolyPolyLineEntity;
				if (polyPolyLine != null)
				{
                    // Old outlines are cleared first, otherwise each move would add another
                    // polyline to the entity.
                    polyPolyLine.PolyLines.Clear();

                    AdjustShapeForLabelViewRotation(ShapePreview);
                    // Rotation is applied before RotatedBounds is read, and the preview then takes
                    // those bounds so its box covers the rotated shape.
                    Rect boundsRotated = ShapePreview.RotatedBounds;

                    ShapePreview.Position = boundsRotated.TopLeft;
                    ShapePreview.Width = boundsRotated.Width;
                    ShapePreview.Height = boundsRotated.Height;

                    // Entity outlines are stored in inches while the preview works in dots.
                    boundsRotated = boundsRotated.DotsToInches();

                    var polyLineForPpl = CreatePolyLineFromRect(boundsRotated);

                    // An outline with fewer than two points is not added, leaving the entity
                    // without a polyline for this move.
                    if (polyLineForPpl.Points.Count >= 2)
                    {
                        polyPolyLine.AddPolyLineByPoints(polyLineForPpl.Points);
                    }
				}
			}

			ShapePreview.Draw();

            // Notifies to update the visual ruler's object track line.
            CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, ShapePreview.Bounds, true));
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            e.GetPosition(CurrentLabel);

            // A release with no drag in progress does nothing more.
            if (ShapePreview == null)
                return;

            if (IsShapeValid())
            {
                // Ensure that the point is contained within the label.
                var shapeBounds = new Rect(ShapePreview.Position, new Size(ShapePreview.Width, ShapePreview.Height));
                // CreateShapeFromPreview takes its bounds in inches.
                shapeBounds = shapeBounds.DotsToInches();

                CreateShapeFromPreview(CurrentLabel, shapeBounds);
            }
            else
            {
                // Remove preview.
                CurrentLabel.RemoveVisualFromLabel(ShapePreview as UIElement);
            }

            // Clearing the preview ends the drag, so later moves are ignored.
            ShapePreview = null;

            // Enable changes to the currently selected label
            AllowCurrentLabelToChange = true;

            // Notifies to show invisible ruler object tracks line.
            CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, Rect.Empty, false));

            // Set the current tool to be the pointer tool.
            Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
            // The tool switches back to the pointer after every release that had a preview,
            // whether the shape was kept or discarded.
            CurrentEditorSurface.Cursor = Label.CurrentTool.GetToolCursor(e);
        }

        /// <summary>
        /// A zero width or height, such as from a click with no drag, makes the release discard the
        /// preview.
        /// </summary>
        protected override bool IsShapeValid()
        {
            return base.IsShapeValid() && (ShapePreview.Height != 0 && ShapePreview.Width != 0);
        }

        public override bool IsDrawTool()
        {
            return true;
        }

        /// <summary>
        /// Builds a shape from inch bounds without a drag; the bounds go to CreateLabelEntity in
        /// dots because that method converts them back to inches.
        /// </summary>
        public override IShape CreateShapeFromRect(Label label, Rect bounds)
        {
            var entity = CreateLabelEntity(label, bounds.InchesToDots());
            var polyPolyLineEntity = entity as PolyPolyLineEntity;

            IShape shape = null;

            if (polyPolyLineEntity != null)
            {
                shape = ShapeFactory.GetShape(HotShapeToolGuid, entity, label.LabelNumber);
                shape.MoveShape(bounds.TopLeft.InchesToDots(), false);
                shape.SetShapeSize(new Size(bounds.Width, bounds.Height));

                label.FinishShapePreview(ShapePreview, shape);
            }

            return shape;
        }

        /// <summary>
        /// Wraps the entity that the drag already built rather than creating a new one, and moves
        /// the shape to the bounds' top-left converted to dots.
        /// </summary>
        public virtual IShape CreateShapeFromPreview(Label label, Rect bounds)
        {
            EntityBase entity = ShapePreview.LabelEntity;
            var polyPolyLineEntity = entity as PolyPolyLineEntity;

            IShape shape = null;

            if (polyPolyLineEntity != null)
            {
                shape = ShapeFactory.GetShape(HotShapeToolGuid, entity, label.LabelNumber);

                // Ellipses, circles and rounded triangles cannot be entered for editing.
                if (HotShapeToolGuid == EllipseTool.ToolGuid || HotShapeToolGuid == CircleTool.ToolGuid || HotShapeToolGuid == RoundedTriangleTool.ToolGuid)
                    shape.CanOpenForEditing = false;

                shape.MoveShape(bounds.TopLeft.InchesToDots(), false);
                shape.SetShapeSize(new Size(bounds.Width, bounds.Height));

                label.FinishShapePreview(ShapePreview, shape);
            }

            return shape;
        }

        public override IShape CreateShapeFromPoints(Label label, IList<Point> points)
        {
            // Only the first two points are used, as opposite corners in either order: (2,1) and
            // (0,0) give a 2 by 1 rectangle at the origin.
            if (points.Count < 2)
                throw new ArgumentException("Argument 'points' must contain at least 2 Point objects", "points");

            var bounds = new Rect(points[0], points[1]);
            return CreateShapeFromRect(label, bounds);
        }

        public override Cursor GetToolCursor()
        {
            return Cursors.Cross;
        }

        /// <summary>
        /// A rectangle at (0,0) of size 2 by 1 gives (0,0), (2,0), (2,1), (0,1), (0,0); the
        /// repeated first point closes the outline.
        /// </summary>
        public virtual PolyLine CreatePolyLineFromRect(Rect bounds)
        {
            var polyLine = new PolyLine();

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
        /// Constrains the point, must be called when dragging into the final position.
        /// </summary>
        /// <param name="point">The point to manipulate</param>
        /// <returns>The moified Point</returns>
        public virtual Point ContsrainPointForShape(Point point)
        {
            return point; // Do not contrain by default.
        }

		/// <summary>
		/// Bounds arrive in dots and are converted to inches here, so callers must not convert them
		/// first; a missing factory registration throws NotSupportedException, and the cast
		/// requires the registered object to be a PolyPolyLineEntity.
		/// </summary>
		public virtual EntityBase CreateLabelEntity(Label label, Rect bounds)
		{
			var entity = (PolyPolyLineEntity)EntityFactory.GetLabelObject(HotShapeToolGuid);

			if (entity == null)
				throw new NotSupportedException("Entity does not registered.");

			// Initialize the object with label specific information.
			entity.ParentRegion = label.Region;
			entity.Initialize();

			// Convert to and store in inches.
			bounds = bounds.DotsToInches();

			entity.Position = bounds.TopLeft;
			entity.AddPolyLine(CreatePolyLineFromRect(bounds));

            entity.IsClosed = true;
			// Defaults are applied before BackColor is set, so the back color ends up equal to the
			// fore color whatever the defaults hold.
			CurrentEditorSurface.DefaultProperties.Apply(entity);

			entity.BackColor = entity.ForeColor;

			return entity;
		}

		#endregion
	}
}
