namespace PrintEngine.LabelEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using PrintEngine.Common.Framework.Extensions;
    using PrintEngine.UDF;

    /// <summary>
    /// Draws a two-point line on the current label. The first point is fixed on mouse down and the
    /// second follows the mouse while the left button is held.
    /// </summary>
    public class LineTool : ToolBaseWithShapePreview, IStickyTool
    {
        public static readonly Guid ToolGuid = new Guid("013E87E5-604E-4E45-A7A4-F12DCC08DCA3");

        public bool IsSticky { get; set; }

        public LineTool()
        {
        }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            if (CurrentLabel == null)
            {
                return;
            }

            var mouseDownPoint = e.GetPosition(CurrentLabel);

            // Snapping comes before the zone test, so the point checked against the label is the
            // same point the line starts from.
            mouseDownPoint = CurrentLabel.SnapPointToGrid(mouseDownPoint);

            // A preview is only created when the start point lies in a zone or objects may leave
            // the label. A click elsewhere leaves ShapePreview unchanged and no line is started.
            if (CurrentLabel.ZoneContains(mouseDownPoint) || (!CurrentLabel.ConstrainObjectsOnLabel))
            {
                // Open shapes are closed and the selection cleared first, so the new line is the
                // only shape being edited.
                CurrentEditorSurface.CloseOpenShapes();
                CurrentEditorSurface.DeselectAllShapes();

                this.ShapePreview = ShapePreviewFactory.GetShape(LineTool.ToolGuid);
            }
            
            if (this.ShapePreview != null)
            {
                // The preview keeps both points relative to Position. Both start at (0, 0), so a
                // line of zero length is shown until the mouse moves.
                this.ShapePreview.Position = mouseDownPoint;
                this.ShapePreview.Points.Clear();
                this.ShapePreview.Points.Add(new Point(0, 0));
                this.ShapePreview.Points.Add(new Point(0, 0));
                this.ShapePreview.Rotation = 0;
                CurrentLabel.AddPreviewShape(this.ShapePreview);

                // The current label is held fixed for the drag, so the line cannot begin on one
                // label and end on another.
                this.AllowCurrentLabelToChange = false;
                AnchorPoint = mouseDownPoint;
            }
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            var movePoint = e.GetPosition(CurrentLabel);

            if ((e.LeftButton == MouseButtonState.Pressed) && (this.ShapePreview != null))
            {
                // Only the end point is snapped and, where required, kept on the label. The start
                // point was already snapped on mouse down.
                movePoint = CurrentLabel.SnapPointToGrid(movePoint);

                //constrain the move point to the boundaries of the label if neccessary
                if (CurrentLabel.ConstrainObjectsOnLabel)
                {
                    movePoint = CurrentLabel.ConstrainPointToLabel(movePoint);
                }

                // The end point is made relative to the start. For a start at (100, 50) and the
                // mouse at (160, 80), Points[1] becomes (60, 30).
                movePoint.Offset(-this.ShapePreview.Position.X, -this.ShapePreview.Position.Y);
                this.ShapePreview.Points[1] = movePoint;
                this.ShapePreview.Draw();
                // The rulers follow the preview's rotated bounds while the drag is in progress.
                CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, ShapePreview.RotatedBounds, true));
            }
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (this.ShapePreview != null)
            {
                if (IsShapeValid())
                {                    
                    // The stored points are relative, so Position is added back here to get label
                    // coordinates before converting dots to inches.
                    Point startPoint  = ShapePreview.Points[0];
                    Point endPoint    = ShapePreview.Points[1];

                    // Move our start & end point by the position
                    startPoint.Offset(ShapePreview.Position.X, ShapePreview.Position.Y);
                    endPoint.Offset(ShapePreview.Position.X, ShapePreview.Position.Y);

                    var boundsInInches = new List<Point>(2);
                    boundsInInches.Add(startPoint.DotsToInches());
                    boundsInInches.Add(endPoint.DotsToInches());

                    // The line is built from the two inch points and then corrected for the
                    // rotated label view before it is committed.
                    var shape = CreateShapeFromPoints(CurrentLabel, boundsInInches);

                    AdjustShapeForLabelViewRotation(shape);

                    // The change block groups the new line into a single change on the editor
                    // surface properties.
                    using (CurrentLabel.EditorSurfaceProperties.DeclareChangeBlock())
                    {
                        FinishMouseUp(this.ShapePreview, shape, CurrentLabel);
                    }
                }
                else
                {
                    //cancel the add
                    CurrentLabel.RemoveVisualFromLabel(this.ShapePreview as UIElement);
                }

                // The preview is always released and the label unlocked, whether the line was
                // added or cancelled. An empty rect with false clears the ruler track line.
                this.ShapePreview = null;
                this.AllowCurrentLabelToChange = true;
                CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, Rect.Empty, false));
                // A tool that is not sticky hands control back to the pointer tool after one line.
                if (!IsSticky)
                {
                    Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);                    
                    CurrentEditorSurfaceView.Cursor = Label.CurrentTool.GetToolCursor(e);
                }
                
            }
        }

        /// <summary>
        /// Only the first RotateTransform inside a TransformGroup layout transform is used. Any
        /// other kind of layout transform leaves the shape as it is.
        /// </summary>
        private static void AdjustShapeForLabelViewRotation(IShape shape)
        {
            /*
             * The actual Label from the Label Surface View will have a 
             * rotation transform that needs to be accounted for when
             * adding a line in order to assure that the object is in
             * the correct physical orientation on the label
             */
            var transform = CurrentLabel.LayoutTransform as TransformGroup;
            if (transform == null)
            {
                return;
            }

            var rotateTransform = transform.Children.OfType<RotateTransform>().FirstOrDefault();
            if (rotateTransform == null)
            {
                return;
            }

            // Since our line object is only a point, we need to generate and rotate both points
            // of the line according to the label rotation transform.  We do not do this in the
            // base shape's rotation method because modifying just the Rotation property will
            // only modify the Position of the Shape, not the Point1 and Point2 properties of
            // the line.

            // The Line's Label Entity and the Render Entity are the same instance so we only
            // need to modify the Label Entity rather than the Render Entity as in the Shape's
            // Rotation method

            var rotation = (360 - rotateTransform.Angle) % 360;
            if (rotation == 0)
            {
                return;
            }

            // This cast assumes every shape reaching here carries a LineEntity. Any other entity
            // type throws.
            var lineEntity = (LineEntity)shape.LabelEntity;
            
            // Calculate the Transform center from the middle of the line
            var bounds = shape.BoundsInInches;
            // The line is turned about the centre of its bounds in inches. For bounds of (1, 2, 2
            // x 0) the centre is (2, 2).
            var x = bounds.Left + (bounds.Width / 2);
            var y = bounds.Top + (bounds.Height / 2);
            RotateTransform rotateTransform2 = new RotateTransform(angle: rotation, centerX: x, centerY: y);
            
            lineEntity.Point1 = rotateTransform2.Transform(lineEntity.Point1);
            lineEntity.Point2 = rotateTransform2.Transform(lineEntity.Point2);
            
            /* We also need to call the Shape's Rotate method in order to generate the
             * Points of the line properly so the line will be visible on the Label Surface
             * We must pass the label rotation angle here as well.
             */
            shape.Rotate(rotation);

            if (shape.IsSelected)
            {
                /*
                 * The SelectionGroup on the label must be created immediately
                 */
                ((EditorSurface)CurrentLabel.EditorSurfaceProperties).OnSelectionChanged();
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

        public override bool IsDrawTool()
        {
            return true;
        }

        /// <summary>
        /// The top-left and bottom-right corners of the rect become the two ends of the line.
        /// </summary>
        public override IShape CreateShapeFromRect(Label label, Rect bounds)
        {
            IList<Point> points = new List<Point>(2)
            {
                bounds.TopLeft, bounds.BottomRight  
            };

            return CreateShapeFromPoints(label, points);
        }

        public override IShape CreateShapeFromPoints(Label label, IList<System.Windows.Point> points)
        {
            // Only the first two points are used, and any further points are ignored.
            if (points.Count < 2)
            {
                throw new ArgumentException("Argument 'points' must contain at least 2 Point objects", "points");
            }
            
            var entity = MakeCoreEntities.CreateLine(label.Region, points[0], points[1]);
           
            // The surface default properties are applied to the new entity before it is wrapped in
            // a shape.
            label.EditorSurfaceProperties.DefaultProperties.Apply(entity);
            return ShapeFactory.GetShape(LineTool.ToolGuid, entity, label.LabelNumber);
        }
    }
}
