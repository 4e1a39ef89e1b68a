using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    ///     Implements a tool for drawing Rectangles.
    /// </summary>
    public class RectangleTool : ToolBaseWithShapePreview, IStickyTool
    {
        /// <summary>
        ///     The GUID for the tool.  This is used by ToolFactory to request
        ///     an instance of the tool.
        /// </summary>
        public static readonly Guid ToolGuid = new Guid("2B0AA1D3-9929-4DCA-8D3D-278440B6CAD6");

        /// <summary>
        ///     Gets or Sets whether the tool is in sticky mode.
        /// </summary>
        public bool IsSticky { get; set; }

        /// <summary>
        ///     The MouseDown handler for the tool.
        /// </summary>
        /// <param name="e">Provides information about the event.</param>
        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            if (CurrentLabel == null)
                return;

            var startPoint = e.GetPosition(CurrentLabel);
            startPoint = CurrentLabel.SnapPointToGrid(startPoint);
            // A new preview is made only when drawing starts inside the zone, or when constraining
            // is off. Otherwise any ShapePreview already held is reused below.
            if (CurrentLabel.ZoneContains(startPoint) || !CurrentLabel.ConstrainObjectsOnLabel)
            {
                // If we are inside the current label's zone or constrain doesn't matter,
                // then according to new rules, we need to close all open objects 
                // and deselect selected objects before starting a new draw.

                CurrentEditorSurface.CloseOpenShapes();
                CurrentEditorSurface.DeselectAllShapes();
                ShapePreview = ShapePreviewFactory.GetShape(ToolGuid);
            }
            if (ShapePreview != null)
            {
                ShapePreview.Position = startPoint;
                ShapePreview.Width = 0;
                ShapePreview.Height = 0;
                ShapePreview.Rotation = 0;

                CurrentLabel.AddPreviewShape(ShapePreview);

                // This keeps the label fixed for the whole drag, so positions in later mouse
                // events stay relative to the same label. It is set back to true on mouse up.
                AllowCurrentLabelToChange = false;
                AnchorPoint = startPoint;
            }
        }

        /// <summary>
        ///     The MouseMove handler for the tool.
        /// </summary>
        /// <param name="e">Provides information about the event.</param>
        public override void OnMouseMove(MouseEventArgs e)
        {
            var pos = e.GetPosition(CurrentLabel);
            if (e.LeftButton == MouseButtonState.Pressed && ShapePreview != null)
            {
                pos = CurrentLabel.SnapPointToGrid(pos);
                // With Shift held, the smaller offset is replaced by the larger one so the drag
                // keeps equal sides.
                if (IsShiftButtonPressed)
                {
                    var deltaX = pos.X - AnchorPoint.X;
                    var deltaY = pos.Y - AnchorPoint.Y;
                    if (Math.Abs(deltaX) > Math.Abs(deltaY))
                    {
                        pos.Y = AnchorPoint.Y + (deltaY < 0 ? -1 : 1) * Math.Abs(deltaX);
                    }
                    else
                    {
                        pos.X = AnchorPoint.X + (deltaX < 0 ? -1 : 1) * Math.Abs(deltaY);
                    }
                }

                // Constraining happens after the square step, so the label edge wins over
                // squareness.
                if (CurrentLabel.ConstrainObjectsOnLabel)
                    pos = CurrentLabel.ConstrainPointToLabel(pos);

                // Rect built from two corners orders them itself, so dragging up or left still
                // gives a non-negative width and height.
                var r = new Rect(AnchorPoint, pos);

                ShapePreview.Position = r.TopLeft;
                ShapePreview.Width = r.Width;
                ShapePreview.Height = r.Height;
                ShapePreview.Draw();

                // Rulers track the preview's rotated bounds while dragging. The event on mouse up
                // with Rect.Empty and false clears them.
                CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent,
                    CurrentLabel, ShapePreview.RotatedBounds, true));
            }
        }

        /// <summary>
        ///     The MouseUp handler for the tool.
        /// </summary>
        /// <param name="e">Provides information about the event.</param>
        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (ShapePreview == null)
                return;

            // Only create the rectangle if its size is not 0 in either the Width or Height.
            if (IsShapeValid())
            {
                var rect = new Rect(ShapePreview.Position, new Size(ShapePreview.Width, ShapePreview.Height));
                // The preview is measured in dots, but entities are created in inches, so the
                // conversion must come before CreateShapeFromRect.
                rect = rect.DotsToInches();
                
                var shape = CreateShapeFromRect(CurrentLabel, rect);
                AdjustShapeForLabelViewRotation(shape);
                
                using (CurrentLabel.EditorSurfaceProperties.DeclareChangeBlock())
                {
                    // The change block groups the commit of the new shape with its surface
                    // updates.
                    FinishMouseUp(ShapePreview, shape, CurrentLabel);
                }
            }
            else
            {
                // When a zero width or zero height drag is rejected, the preview must still be
                // taken off the label.
                CurrentLabel.RemoveVisualFromLabel(ShapePreview as UIElement); // Shape will remain if we don't remove.
            }
            // Clearing the preview makes later mouse moves without a new mouse down do nothing.
            ShapePreview = null;

            AllowCurrentLabelToChange = true;
            CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent,
                CurrentLabel, Rect.Empty, false));

            if (!IsSticky)
            {
                // A non-sticky tool hands back to the pointer after every rectangle, whether or
                // not one was created.
                Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
                CurrentEditorSurfaceView.Cursor = Label.CurrentTool.GetToolCursor(e);
            }
        }

        private static void AdjustShapeForLabelViewRotation(IShape shape)
        {
            if (CurrentLabel.LayoutTransform is TransformGroup group)
            {
                var rotateTransform = group.Children.OfType<RotateTransform>().FirstOrDefault();
                if (rotateTransform != null)
                {
                    // A view rotated by A degrees is undone by rotating the shape by 360 - A,
                    // reduced into 0 to 359. For example, a view at 90 gives 270, and a view at 0
                    // gives 0, which skips the adjustment.
                    var angle = (360 - rotateTransform.Angle) % 360;
                    if (angle != 0)
                    {
                        // Normalize the bounds 
                        Rect rect = shape.BoundsInInches;
                        double cx = rect.Left + rect.Width/2;
                        double cy = rect.Top + rect.Height/2;
                        RotateTransform rotate = new RotateTransform(angle, cx, cy);
                        // Bounds are rotated about their own centre, so for quarter turns width
                        // and height swap while the centre stays put. For example, (0, 0, 2 x 1)
                        // with centre (1, 0.5) turned 270 becomes (0.5, -0.5, 1 x 2).
                        Rect newRect = rotate.TransformBounds(rect);
                        shape.LabelEntity.Width = newRect.Width;
                        shape.LabelEntity.Height = newRect.Height;
                        shape.LabelEntity.Position = newRect.TopLeft;
                        // The entity's size and position are rewritten before Rotate, so the
                        // rotation applies to the swapped bounds.
                        shape.Rotate(angle);

                        // A selected shape's handles and properties were built from the old
                        // bounds, so listeners are told again.
                        if (shape.IsSelected)
                        {
                            ((EditorSurface)CurrentLabel.EditorSurfaceProperties).OnSelectionChanged();
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Override's the tool's GetToolCursor method.
        /// </summary>
        /// <returns>Returns the cursor.</returns>
        public override Cursor GetToolCursor()
        {
            return Cursors.Cross;
        }

        /// <summary>
        ///     Determines if the a drawn shape is valid.
        /// </summary>
        /// <returns>true if the shape is valid: false otherwise.</returns>
        protected override bool IsShapeValid()
        {
            // A rectangle with zero height or zero width is rejected, even when the base check
            // passes.
            return base.IsShapeValid() && ShapePreview.Height != 0 && ShapePreview.Width != 0;
        }

        /// <summary>
        ///     Leave shapes visible in I E mode if this is a shape drawing tool, revert to
        ///     PointerTool otherwise.
        /// </summary>
        /// <returns>Is a draw tool.</returns>
        public override bool IsDrawTool()
        {
            return true;
        }

        /// <summary>
        ///     Returns a rectangle shape.
        /// </summary>
        /// <param name="label">
        /// </param>
        /// <param name="bounds">
        /// </param>
        /// <returns>The shape.</returns>
        public override IShape CreateShapeFromRect(Label label, Rect bounds)
        {
            var entity = MakeCoreEntities.CreateRectangle(label.Region, bounds);

            label.EditorSurfaceProperties.DefaultProperties.Apply(entity);
            // The fill is given the line color, so a new rectangle is drawn solid in the default
            // foreground color.
            entity.BackColor = entity.ForeColor;

            return ShapeFactory.GetShape(ToolGuid, entity, label.LabelNumber);
        }

        /// <summary>
        ///     Returns a shape instance.
        /// </summary>
        /// <param name="label">
        /// </param>
        /// <param name="points">
        /// </param>
        /// <returns>
        ///     The shape.
        /// </returns>
        public override IShape CreateShapeFromPoints(Label label, System.Collections.Generic.IList<Point> points)
        {
            // Only the first two points are used, as opposite corners. Any further points are
            // ignored.
            if (points.Count < 2)
            {
                throw new ArgumentException("Argument 'points' must contain at least 2 Point objects", nameof(points));
            }

            var rect = new Rect(points[0], points[1]);

            return CreateShapeFromRect(label, rect);
        }
    }
}
