using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor.Shapes;
using PrintEngine.LabelPartsDB;
using PrintEngine.Renderers;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Draws a wrapping rich text box by dragging a rectangle, then moves and shrinks the text so
    /// it fits on the label.
    /// </summary>
    public class WrapRichTextTool : ToolBaseWithShapePreview
    {
        public static readonly Guid ToolGuid = new Guid("FA7A80D9-EF64-4278-9071-6B49820E109F");

        /// <summary>
        /// Size in inches used when a shape is made from a single point.
        /// </summary>
        private const double DefaultTextWidth = 1;
        private const double DefaultTextHeight = 0.5;

        /// <summary>
        /// The parameterless constructor.
        /// </summary>
        public WrapRichTextTool()
        {

        }

        /// <summary>
        /// Handles a mouse button being pressed down. Used to create a new shape, which will start being drawn
        /// at the time of this event until the mouse button is released (and "Draw" mode is deactivated).
        /// </summary>
        /// <param name="e">The mouse event args containing the mouse's position at the time of the event.</param>
        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Point statPointOrg = e.GetPosition(CurrentLabel);

            Point statPoint = CurrentLabel.SnapPointToGrid(statPointOrg);

            // A press outside the allowed zone starts nothing, so no preview exists and the mouse
            // move and up handlers do nothing.
            if (CurrentLabel.ConstrainObjectsOnLabel && (!CurrentLabel.ZoneContains(statPoint)))
            {
                return;
            }

            CurrentEditorSurface.CloseOpenShapes();

            CurrentEditorSurface.DeselectAllShapes();
            // A plain rectangle preview stands in for the text box while dragging.
            ShapePreview = ShapePreviewFactory.GetShape(RectangleTool.ToolGuid);
            ShapePreview.Position = statPoint;
            CurrentLabel.AddPreviewShape(ShapePreview);

            // Switching labels is blocked until the mouse is released, where it is allowed again.
            AllowCurrentLabelToChange = false;
            AnchorPoint = statPoint;
        }


        /// <summary>
        /// Handles a mouse being moved. If the shape is being drawn (mouse button has been pressed), then this event handler
        /// grows the size of the preview "shape."
        /// </summary>
        /// <param name="e">The mouse event args containing the mouse's position at the time of the event.</param>
        public override void OnMouseMove(MouseEventArgs e)
        {
            Point statPoint = e.GetPosition(CurrentLabel);

            if ((e.LeftButton == MouseButtonState.Pressed) && (ShapePreview != null))
            {
                statPoint = CurrentLabel.SnapPointToGrid(statPoint);
                if (CurrentLabel.ConstrainObjectsOnLabel)
                {
                    statPoint = CurrentLabel.ConstrainPointToLabel(statPoint);
                }
                
                // Rect from two points normalizes the corners, so dragging up or left still gives
                // a positive width and height.
                Rect origBounds = new Rect(AnchorPoint, statPoint);
                Rect calcRect = origBounds;

                ShapePreview.Position = calcRect.TopLeft;
                ShapePreview.Width = calcRect.Width;
                ShapePreview.Height = calcRect.Height;

                ShapePreview.Draw();
                CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, ShapePreview.RotatedBounds, true));
            }
        }

        /// <summary>
        /// Handles a mouse being released -- Determines behavior if needed, including -- Creating a new Shape, opening a shape
        /// for editing, cancelling creation of a shape, and changing the mouse cursor based on context.
        /// </summary>
        /// <param name="e">The mouse event args containing the mouse's position at the time of the event.</param>
        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (ShapePreview == null)
                return;

            Point statPoint = e.GetPosition(CurrentLabel);
            statPoint = CurrentLabel.SnapPointToGrid(statPoint);
            if (CurrentLabel.ConstrainObjectsOnLabel)
            {
                statPoint = CurrentLabel.ConstrainPointToLabel(statPoint);
            }

            // ensure shape at least 12 pixels wide and high
            var width = Math.Abs(statPoint.X - AnchorPoint.X);
            var height = Math.Abs(statPoint.Y - AnchorPoint.Y);

            // A box under 12 dots is widened to the right and down from the anchor, even if the
            // drag went left or up.
            if (width < 12)
            {
                statPoint = new Point(AnchorPoint.X + 12, statPoint.Y);
            }
            if (height < 12)
            {
                statPoint = new Point(statPoint.X, AnchorPoint.Y + 12);
            }

            if (!CurrentLabel.ConstrainObjectsOnLabel || (CurrentLabel.ZoneContains(statPoint)))
            {
                // The rectangle is in dots and the entity expects inches, hence the conversion.
                IShape newShape = CreateShapeFromRect(CurrentLabel, new Rect(AnchorPoint, statPoint).DotsToInches());
                ((RichTextShape) newShape).IsWrapText = true;
                // Fitting happens before the rotation adjustment so positions are checked in
                // unrotated label coordinates.
                FitTextToLabel(newShape);
                AdjustShapeForLabelViewRotation(newShape);
                using(CurrentLabel.EditorSurfaceProperties.DeclareChangeBlock()) {
                    FinishMouseUp(ShapePreview, newShape, CurrentLabel);
                }

                newShape.OpenForEditing();
                CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, Rect.Empty,false));
                Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);

                CurrentEditorSurfaceView.Cursor = Label.CurrentTool.GetToolCursor(e);
            }
            else
            {
                // A release outside the allowed zone discards the preview without creating a
                // shape.
                CurrentLabel.RemoveVisualFromLabel(ShapePreview as UIElement);
            }
            
            AllowCurrentLabelToChange = true;
            // Clearing the preview ends the drag; later moves and releases are ignored until the
            // next press.
            ShapePreview = null;
        }

        /// <summary>
        /// Gets the tool cursor - always a cross mouse pointer.
        /// </summary>
        /// <returns>
        /// A standard cross mouse pointer cursor.
        /// </returns>
        public override Cursor GetToolCursor()
        {
            return Cursors.Cross;
        }

        /// <summary>
        /// Validates the shape - regardless of if it is created on the label, it is always valid, so returns true.
        /// </summary>
        /// <returns>Always returns true since all shapes are always valid.</returns>
        protected override bool IsShapeValid()
        {
            return true;
        }

        /// <summary>
        /// Is it a draw tool? Yes! Yes it is.
        /// </summary>
        /// <returns>True as this is a draw tool.</returns>
        public override bool IsDrawTool()
        {
            return true;
        }

        /// <summary>
        /// Creates a shape based from points.
        /// </summary>
        /// <param name="label">The label the shape is to be drawn on.</param>
        /// <param name="points"></param>
        /// <returns>A shape, based on parameters</returns>
        public override IShape CreateShapeFromPoints(Label label, System.Collections.Generic.IList<Point> points)
        {
            // Points are treated as inches here: the default size is added directly to the first
            // point.
            Rect rect = new Rect(points[0], new Point(points[0].X + DefaultTextWidth, points[0].Y + DefaultTextHeight));
            return CreateShapeFromRect(label, rect);
            
        }

        /// <summary>
        /// Creates a shape based from a Rectangle object.
        /// </summary>
        /// <param name="label">The label the shape is to be drawn on.</param>
        /// <param name="bounds"></param>
        /// <returns>A shape, based on parameters</returns>
        public override IShape CreateShapeFromRect(Label label, Rect bounds)
        {

            var udfEntity = MakeCoreEntities.CreateWrapRichText(label.Region, bounds) ;
            
            label.EditorSurfaceProperties.DefaultProperties.Apply(udfEntity);

            return ShapeFactory.GetShape(udfEntity.ShapeTypeId, udfEntity, label.LabelNumber);
        }

        protected static void AdjustShapeForLabelViewRotation(IShape shape)
        {
            double angle = GetLabelViewRotationAdjust();
            if(angle != 0) {
                shape.Rotate(angle);
                if(shape.IsSelected) {
                    ((EditorSurface)CurrentLabel.EditorSurfaceProperties).OnSelectionChanged();
                }
            }
        }

        protected static double GetLabelViewRotationAdjust()
        {
            var transformGroup = CurrentLabel.LayoutTransform as TransformGroup;
            if(transformGroup != null) {
                var rot = transformGroup.Children.OfType<RotateTransform>().FirstOrDefault();
                if(rot != null) {
                    // The negative of the view rotation, normalized into the 0 to 360 range; a
                    // view rotated 90 gives 270.
                    return (360.0 - rot.Angle) % 360;
                }
            }
            return 0;
        }

        protected static void FitTextToLabel(IShape shape) {
            var richTextShape = shape as RichTextShape;
            if(richTextShape == null) {
                return;
            }
            richTextShape.AutoFit = false;

            var renderer = RendererFactory.GetRenderer(shape.LabelEntity.TypeId);
            var newPos = shape.LabelEntity.Position;
            if(renderer != null) {
                var sizeAdjusted = false;
                var minTextSize = 5.0; //PT
                double labelHeight;
                // Which sub-label dimension limits the text depends on the output orientation.
                if(CurrentLabel.EditorSurfaceProperties.PartInfo.OutputOrientation == LabelOutputOrientation.Across) {
                    labelHeight = CurrentLabel.Region.PageProperties.SubLabelHeight;
                } else {
                    labelHeight = CurrentLabel.Region.PageProperties.SubLabelWidth;
                }

                do {
                    sizeAdjusted = true;
                    var size = renderer.Measure(shape.LabelEntity);
                    // Measured height is in device-independent pixels at 96 per inch; 192 gives 2
                    // inches.
                    var heightIn = size.Height / 96 ;
                    // Text running past the bottom is moved up; if it is taller than the label it
                    // is pinned at the top and the font shrinks.
                    if((newPos.Y + heightIn) > labelHeight) {
                        newPos.Y = labelHeight - heightIn;
                        if(newPos.Y < 0) {
                            newPos.Y = 0;
                            // Font.Size is stored at 96 per inch while the minimum is in points,
                            // so the loop shrinks by one point (96/72 units) per pass until it
                            // fits or the size is no longer above the minimum.
                            if(((RichTextElement)richTextShape.Value).Font.Size > minTextSize) {
                                var sizePt = ((RichTextElement)richTextShape.Value).Font.Size * 72.0 / 96.0;
                                sizePt -= 1;
                                ((RichTextElement)richTextShape.Value).Font.Size = (sizePt * 96.0 / 72.0);                                
                                sizeAdjusted = false;                               
                            }
                        }
                        shape.LabelEntity.Position = newPos;
                    }
                } while(!sizeAdjusted);
            }
        }
    }
}
