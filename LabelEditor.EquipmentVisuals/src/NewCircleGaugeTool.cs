/*
 * Lets the user drag out a circle gauge on a label and turns the drag into a gauge entity and
 * shape. A mouse-down inside the label zone, or anywhere when objects need not stay on the label,
 * starts a preview anchored at the snapped point. Each move with the left button held reshapes the
 * preview into a square and reports its bounds to the rulers. Mouse-up converts the preview's dot
 * bounds to inches and creates the shape if the preview has non-zero size, then removes the
 * preview and switches back to the pointer tool. ShapePreview, AnchorPoint and
 * AllowCurrentLabelToChange carry the drag state between the three handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using EquipmentVisuals;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelProperties;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    public class NewCircleGaugeTool : ToolBase
    {
        /// <summary>
        /// Passed to EntityFactory and ShapeFactory below to select the gauge entity and shape
        /// types.
        /// </summary>
        public static readonly Guid ToolGuid = new Guid("6E212F68-A8FC-48E3-B220-F5A9EEF8971C");

        /// <summary>
        /// The preview being dragged; OnMouseUp resets it to null at the end of each drag.
        /// </summary>
        protected IShapePreview ShapePreview { get; set; }

        /// <summary>
        /// A zero width or height, as from a drag that ends back on the anchor point, never becomes
        /// a shape.
        /// </summary>
        protected override bool IsShapeValid() {
            return base.IsShapeValid() && (ShapePreview.Height != 0) && (ShapePreview.Width != 0);
        }

        public override Cursor GetToolCursor() {
            return Cursors.Cross;
        }

        public override bool IsDrawTool() {
            return true;
        }
        public override void OnMouseDown(MouseButtonEventArgs e) {
            base.OnMouseDown(e);

            var p = e.GetPosition(CurrentLabel);
            p = CurrentLabel.SnapPointToGrid(p);

            // When this test fails, ShapePreview keeps its value, which is null after a completed
            // drag, so the rest of the handler does nothing.
            if (CurrentLabel.ZoneContains(p) || !CurrentLabel.ConstrainObjectsOnLabel)
            {
                CurrentEditorSurface.CloseOpenShapes();
                CurrentEditorSurface.DeselectAllShapes();
                // The preview object is the one the factory returns for the rectangle tool's id.
                ShapePreview = ShapePreviewFactory.GetShape(RectangleTool.ToolGuid);
            }

            if (ShapePreview != null)
            {
                ShapePreview.Position = p;

                CurrentLabel.AddPreviewShape(ShapePreview);

                // Locks the current label for the rest of the drag; OnMouseUp releases it.
                AllowCurrentLabelToChange = false;

                AnchorPoint = p;
            }
        }

        public override void OnMouseMove(MouseEventArgs e) {
var p = e.GetPosition(CurrentLabel);
            if (e.LeftButton == MouseButtonState.Pressed && ShapePreview != null)
            {
                p = CurrentLabel.SnapPointToGrid(p);

                var width = p.X - AnchorPoint.X;
                var height = p.Y - AnchorPoint.Y;

                // Forces a square by setting the other axis to the larger signed offset. Anchor
                // (100,100) and pointer (160,130) give width 60 and height 30, so Y becomes 160
                // and the preview is 60×60. Pointer (40,90) gives width -60 and height -10, so X
                // becomes 90 and the square is 10×10, up and left of the anchor.
                if (width > height)
                {
                    p.Y = AnchorPoint.Y + width;
                }
                else
                {
                    p.X = AnchorPoint.X + height;
                }

                // Clamping comes after squaring, so near a label edge one side can end up shorter
                // than the other.
                p = CurrentLabel.ConstrainPointToLabel(p);

                // Building the Rect from two corners turns drags up or to the left into a positive
                // width and height.
                var rect = new Rect(AnchorPoint, p);

                ShapePreview.Position = rect.TopLeft;
                ShapePreview.Width = rect.Width;
                ShapePreview.Height = rect.Height;

                // The preview is first sized from the dragged rectangle and then from its
                // RotatedBounds, so the stored size is the rotated bounding box.
                var rotatedRect = ShapePreview.RotatedBounds;
                ShapePreview.Position = rotatedRect.TopLeft;
                ShapePreview.Width = rotatedRect.Width;
                ShapePreview.Height = rotatedRect.Height;

                rotatedRect = rotatedRect.DotsToInches();
                ShapePreview.Draw();

                // Shows the preview bounds on the rulers; OnMouseUp hides them again with an empty
                // rect.
                CurrentLabel.RaiseEvent(
                        new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent
                                , CurrentLabel
                                , ShapePreview.Bounds
                                , true));
            }
        }

        public override void OnMouseUp(MouseButtonEventArgs e) {
            base.OnMouseUp(e);

            var p = e.GetPosition(CurrentLabel);

            if (ShapePreview == null)
            {
                return;
            }

            // Preview values are in dots, but the entity is built in inches.
            if (IsShapeValid())
            {
                var rect = new Rect(
                        ShapePreview.Position,
                        new Size(ShapePreview.Width, ShapePreview.Height));
                rect = rect.DotsToInches();
                CreateShapeFromRect(CurrentLabel, rect);
            }
            // Runs whether or not a shape was created, so an invalid drag leaves nothing on the
            // label.
            CurrentLabel.RemoveVisualFromLabel(ShapePreview as UIElement);

            ShapePreview = null;

            AllowCurrentLabelToChange = true;

            CurrentLabel.RaiseEvent(
                    new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent
                            , CurrentLabel
                            , Rect.Empty
                            , false));

            // After every drag, the editor returns to the pointer tool.
            Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
            CurrentEditorSurface.Cursor = Label.CurrentTool.GetToolCursor(e);
        }

        /// <summary>
        /// If OpenForEditing fails, the shape is removed and null is returned; otherwise the shape
        /// is refreshed from its entity before it is returned.
        /// </summary>
        public override IShape CreateShapeFromRect( Label label, Rect bounds ) {
            var labelGroup = (GroupEntity) CreateLabelEntity(label, bounds);
            var shape = (NewCircleGaugeShape) ShapeFactory.GetShape(ToolGuid, labelGroup, label.LabelNumber);
            label.FinishShapePreview(ShapePreview, shape);

            if (! shape.OpenForEditing()) {
                label.RemoveShapeFromLabel(shape);
                return null;
            }

            shape.OnLabelEntityPropertyChanged();

            label.FinishShapePreview(ShapePreview, shape);
            return shape;
        }
        public override IShape CreateShapeFromPoints( Label label, IList<Point> points ) {

            if ( points.Count < 2 ) {
                // can't make a shape with less than 2 points!
                throw new ArgumentException("Argument 'points' must contain at least 2 Point objects", "points");
            }

            // Only the first two points are used, as opposite corners.
            var rect = new Rect(points[0], points[1]);

            return CreateShapeFromRect(label, rect);
        }

        public EntityBase CreateLabelEntity( Label label, Rect bounds )
        {
            var entity = (GroupEntity) EntityFactory.GetLabelObject(ToolGuid);

            entity.ParentRegion = label.Region;

            entity.Initialize();

            entity.IsChildDepended = false;
            entity.Position = bounds.TopLeft;
            entity.Height = bounds.Height;
            // The width is taken from bounds.Height, so the entity is a square whose side is the
            // height, whatever width the caller passed.
            entity.Width = bounds.Height;
            // Defaults are applied before DrawBorder is cleared, so a default cannot turn the
            // border on.
            label.EditorSurfaceProperties.DefaultProperties.Apply(entity);
            entity.DrawBorder = false;


            // Gauge-specific defaults, when present, override the general defaults just applied.
            var circleProperties =
                    label.EditorSurfaceProperties.DefaultProperties.AppliableProperties.FirstOrDefault(x => x is NewCircleGaugeProperties);
            if ( circleProperties != null ) {
                (circleProperties as NewCircleGaugeProperties).ApplyTo(entity);
            }

            // Preset cut, caution and in-range settings and area colors are written through an
            // adapter over the entity; the adapter is not kept afterwards.
            var adapter = new NewCircleGaugePropertyAdapter(entity);

            adapter.CanCut = true;
            adapter.IncludePreCaution1 = true;
            adapter.IncludePostCaution1 = true;
            adapter.PreCaution1Start = 135F;
            adapter.PostCaution1Start = 45F;
            adapter.InRange1Start = 105F;
            adapter.InRange1End = 75F;

            adapter.InRangeAreaColor = LeanVisualDefaultColorsShapes.GREEN_COLOR;
            adapter.OutOfRangeAreaColor = LeanVisualDefaultColorsShapes.RED_COLOR;
            adapter.CautionAreaColor = LeanVisualDefaultColorsShapes.YELLOW_COLOR;

            return entity;
        }
    }
}
