/*
 * Drawing tool for a gradient-scale gauge. Mouse down places a preview at the grid-snapped point
 * and records it as the anchor. Each move with the left button held stretches the preview from
 * that anchor. The first move builds the gauge entity with default colors and range areas; later
 * moves resize it and recompute those ranges. Mouse up turns a preview with positive width and
 * height into a real shape or removes it, then clears the preview and switches back to the pointer
 * tool. The preview lives in one field whose setter detaches the old preview visual whenever a
 * different value is assigned.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelEditor.PropertiesUIs;
using PrintEngine.LabelProperties;
using PrintEngine.UDF;
using PrintEngine.UDF.RD.ValueAccessors;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;

namespace LabelEditor.EquipmentVisuals
{
    public class GradientScaleTool : LeanShapeToolBase
    {
        /// <summary>
        /// Fraction of the gauge length used for the default in-range length. The start uses a
        /// fixed 0.35, so the default area spans 0.35 to 0.65 and is centered: on a 2 inch gauge it
        /// runs from 0.7 for 0.6.
        /// </summary>
        private const double InRangeAreaDefaultPercentage = .3;

        /// <summary>
        /// A new Guid is built from the same string on every read, so all reads compare equal; it
        /// is the key for the entity, shape and preview factories.
        /// </summary>
        public static Guid ToolGuid { get { return new Guid("56D72BF4-0060-4A70-9B98-E96F27B3F40C"); } }

        private IShapePreview shapePreview;

        protected override Guid HotShapeToolGuid { get { return ToolGuid; } }

        protected IShapePreview ShapePreview
        {
            get { return shapePreview; }
            // Assigning a different preview, including null, first runs ClearShapePreview so the
            // old preview's visual is removed from its label. Reassigning the same instance leaves
            // it in place.
            set
            {
                if (shapePreview != value)
                {
                    ClearShapePreview();
                }

                shapePreview = value;
            }
        }

        /// <summary>
        /// Builds the shape in one step from a rect, without a preview. Unlike CreateLabelEntity,
        /// the in-range area here comes from the width alone and is not rounded. The caution and
        /// out-of-range areas are not reset, and FinishShapePreview receives no preview.
        /// </summary>
        public override IShape CreateShapeFromRect(Label label, Rect bounds)
        {
            var gradientScale = (GroupEntity)EntityFactory.GetLabelObject(ToolGuid);

            gradientScale.ParentRegion = label.Region;
            gradientScale.Initialize();
            gradientScale.IsChildDepended = false;
            gradientScale.Position = bounds.TopLeft;
            gradientScale.Height = bounds.Height;
            gradientScale.Width = bounds.Width;

            label.EditorSurfaceProperties.DefaultProperties.Apply(gradientScale);

            gradientScale.DrawBorder = true;

            var gaugePropertyAdapter = new GradientScalePropertyAdapter(gradientScale);
            // Example: a width of 2 gives a start of 0.7 and a length of 0.6.
            gaugePropertyAdapter.InRangeAreaStart = gaugePropertyAdapter.Width * .35;
            gaugePropertyAdapter.InRangeAreaLength = gaugePropertyAdapter.Width * InRangeAreaDefaultPercentage;

            var shape = ShapeFactory.GetShape(ToolGuid, gradientScale, label.LabelNumber);
            label.FinishShapePreview(null, shape);
            // Notifies the new shape of the range values written to its entity above.
            shape.OnLabelEntityPropertyChanged();

            return shape;
        }

        /// <summary>
        /// Builds the entity behind the preview on the first drag move. Label default properties
        /// are applied first, then any GradientScaleProperties entry among them. After that the
        /// colors and range areas are overwritten, so those two groups of values always end up as
        /// the fixed defaults.
        /// </summary>
        public override EntityBase CreateLabelEntity(Label label, Rect bounds)
        {
            var gradientScale = (GroupEntity)EntityFactory.GetLabelObject(ToolGuid);

            gradientScale.ParentRegion = label.Region;
            gradientScale.Initialize();
            gradientScale.IsChildDepended = false;
            gradientScale.Position = bounds.TopLeft;
            gradientScale.Height = bounds.Height;
            gradientScale.Width = bounds.Width;

            label.EditorSurfaceProperties.DefaultProperties.Apply(gradientScale);

            gradientScale.DrawBorder = true;
            gradientScale.CanCut = true;

            // Yields null when the defaults hold no GradientScaleProperties; if there are several,
            // only the first is applied.
            var gradientScaleProperties = label.EditorSurfaceProperties.DefaultProperties.AppliableProperties
                .FirstOrDefault(x => x is GradientScaleProperties);

            if (gradientScaleProperties != null)
            {
                (gradientScaleProperties as GradientScaleProperties).ApplyTo(gradientScale);
            }

            var gradientScalePropertyAdapter = new GradientScalePropertyAdapter(gradientScale);
            // These come after ApplyTo, so any colors from the default properties are replaced by
            // green, red and yellow, with the label color as background.
            gradientScalePropertyAdapter.InRangeAreaColor = LeanVisualDefaultColorsShapes.GREEN_COLOR;
            gradientScalePropertyAdapter.OutOfRangeAreaColor = LeanVisualDefaultColorsShapes.RED_COLOR;
            gradientScalePropertyAdapter.CautionAreaColor = LeanVisualDefaultColorsShapes.YELLOW_COLOR;
            gradientScalePropertyAdapter.BackgroundColor = label.LabelColor;

            // Runs last so the range areas match the entity's final size and replace any range
            // values ApplyTo set.
            UpdateDefaultRangeAreaPositionBasedInGroupEntitySize(gradientScale);

            return gradientScale;
        }

        /// <summary>
        /// A click without a drag yields a zero width or height, so the gesture is rejected. Width
        /// and height come from a Rect built from two points, so they are never negative.
        /// </summary>
        override protected bool IsShapeValid()
        {
            if (ShapePreview == null)
            {
                return false;
            }

            return ShapePreview.Height > 0 && ShapePreview.Width > 0;
        }

        /// <summary>
        /// Reuses the entity already built for the preview instead of creating a new one. The
        /// bounds are in inches and are converted back to dots for the move. If the entity is not a
        /// GroupEntity, this returns null and leaves the preview unfinished. It relies on
        /// ShapePreview being set, which OnMouseUp checks first.
        /// </summary>
        public override IShape CreateShapeFromPreview(Label label, Rect bounds)
        {
            var labelEntity = ShapePreview.LabelEntity;
            var gradientScaleEntity = labelEntity as GroupEntity;
            IShape shape = null;

            if (gradientScaleEntity != null)
            {
                shape = ShapeFactory.GetShape(HotShapeToolGuid, labelEntity, label.LabelNumber);
                shape.MoveShape(bounds.TopLeft.InchesToDots(), false);
                shape.SetShapeSize(new Size(bounds.Width, bounds.Height));
                label.FinishShapePreview(ShapePreview, shape);
            }

            return shape;
        }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            var mousePoint = e.GetPosition(CurrentLabel);
            mousePoint = CurrentLabel.SnapPointToGrid(mousePoint);
            // A preview is created only when the snapped point lies inside the label zone or
            // objects are not constrained to the label; otherwise ShapePreview keeps its previous
            // value, normally null, and nothing more happens.
            if (CurrentLabel.ZoneContains(mousePoint) || !CurrentLabel.ConstrainObjectsOnLabel)
            {
                CurrentEditorSurface.CloseOpenShapes();
                CurrentEditorSurface.DeselectAllShapes();
                ShapePreview = ShapePreviewFactory.GetShape(HotShapeToolGuid);
            }

            if (ShapePreview != null)
            {
                ShapePreview.Position = mousePoint;
                AdjustShapeForLabelViewRotation(ShapePreview);
                CurrentLabel.AddPreviewShape(ShapePreview);
                // While a preview is being dragged, the current label is locked; OnMouseUp unlocks
                // it again.
                AllowCurrentLabelToChange = false;
                // The anchor is the fixed corner of the drag rectangle.
                AnchorPoint = mousePoint;
            }
        }

        public override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            var position = e.GetPosition(CurrentLabel);

            if (e.LeftButton == MouseButtonState.Pressed && ShapePreview != null)
            {
                position = CurrentLabel.SnapPointToGrid(position);
                if (CurrentLabel.ConstrainObjectsOnLabel)
                {
                    position = CurrentLabel.ConstrainPointToLabel(position);
                }

                // Rect(Point, Point) normalizes the corners, so dragging up or left still gives a
                // positive size. Example: anchor (100,100) and pointer (40,160) give top-left
                // (40,100) and size 60x60.
                var rect = new Rect(AnchorPoint, position);
                ShapePreview.Position = rect.TopLeft;
                ShapePreview.Width = rect.Width;
                ShapePreview.Height = rect.Height;

                // The first move creates the entity with its size converted from dots to inches.
                // Later moves update position and size and recompute the default range areas, so
                // the ranges keep following the drag.
                if (ShapePreview.LabelEntity == null)
                {
                    // This just creates the label and sets it on the shape
                    ShapePreview.LabelEntity = CreateLabelEntity(CurrentLabel, new Rect(rect.TopLeft, rect.Size.DotsToInches()));
                    AdjustShapeForLabelViewRotation(ShapePreview);
                }
                else
                {
                    var gaugeEntity = ShapePreview.LabelEntity as GroupEntity;
                    if (gaugeEntity != null)
                    {
                        ShapePreview.LabelEntity.Position = rect.TopLeft;
                        ShapePreview.LabelEntity.Height = rect.Height.DotsToInches();
                        ShapePreview.LabelEntity.Width = rect.Width.DotsToInches();
                        UpdateDefaultRangeAreaPositionBasedInGroupEntitySize(gaugeEntity);
                        AdjustShapeForLabelViewRotation(ShapePreview);
                    }
                }

                ShapePreview.Draw();

                // Display a track line to the edge of the label as the shape is being drawn.
                CurrentLabel.RaiseEvent(
                    new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, ShapePreview.Bounds, true));
            }
        }

        /// <summary>
        /// Finishes the drag. Every call with a preview ends by clearing it, unlocking the label,
        /// removing the track line and switching to the pointer tool.
        /// </summary>
        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (ShapePreview == null)
            {
                return;
            }

            e.GetPosition(CurrentLabel);
            if (IsShapeValid())
            {
                // The preview's position and size are in dots; CreateShapeFromPreview expects
                // inches.
                Rect bounds = new Rect(ShapePreview.Position, new Size(ShapePreview.Width, ShapePreview.Height));
                bounds = bounds.DotsToInches();
                CreateShapeFromPreview(CurrentLabel, bounds);
            }
            else
            {
                // An invalid preview is taken off the label instead of becoming a shape.
                CurrentLabel.RemoveVisualFromLabel(ShapePreview as UIElement);
            }

            // Through the setter, this also calls ClearShapePreview, which detaches the preview
            // visual if it is still parented to a Label.
            ShapePreview = null;
            AllowCurrentLabelToChange = true;

            // Removes the track line after the shape was drawn.
            CurrentLabel.RaiseEvent(
                new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, Rect.Empty, false));

            // Set the right cursor on the tool when finished
            Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
            // Returning to the pointer tool means each use of this tool draws one gauge.
            CurrentEditorSurface.Cursor = Label.CurrentTool.GetToolCursor(e);
        }

        /// <summary>
        /// Removes the visual only when the preview is a UIElement whose visual parent is a Label.
        /// The field is nulled in every case.
        /// </summary>
        private void ClearShapePreview()
        {
            var preview = shapePreview as UIElement;

            if (preview != null)
            {
                var label = VisualTreeHelper.GetParent(preview) as Label;

                if (label != null)
                {
                    label.RemoveVisualFromLabel(preview);
                }
            }

            shapePreview = null;
        }

        /// <summary>
        /// Counter-rotates the preview against the first RotateTransform in the label's layout
        /// TransformGroup. Example: a label view rotated 90 degrees gives 270. An angle of 0 or 360
        /// gives 0, and the preview's rotation is then left untouched. A layout transform that is
        /// not a TransformGroup is ignored.
        /// </summary>
        private void AdjustShapeForLabelViewRotation(IShapePreview shape)
        {
            var transformGroup = CurrentLabel.LayoutTransform as TransformGroup;
            if (transformGroup != null)
            {
                var rotateTransform = transformGroup.Children.OfType<RotateTransform>().FirstOrDefault();
                if (rotateTransform != null)
                {
                    var angle = (360 - rotateTransform.Angle) % 360;
                    if (angle != 0)
                    {
                        shape.Rotation = angle;
                    }
                }
            }
        }

        /// <summary>
        /// Inches round to the nearest 1/8: 0.7 times 8 is 5.6, which rounds to 6, giving 0.75.
        /// Other units round to the nearest 0.5 mm and convert back to inches. With ToEven, an
        /// exact half goes to the even multiple, so 0.0625 inch becomes 0.
        /// </summary>
        private double RoundValueBasedOnUnitOfMeasure(double unitInInches)
        {
            if (CurrentLabel.EditorSurfaceProperties.UnitOfMeasure == RulerUnit.Inch)
            {
                // Values are rounded to the 1/8 inch
                return Math.Round(unitInInches * 8, MidpointRounding.ToEven) / 8;
            }

            // Values are rounded to the 0.5 mm
            var roundedUnitInMillimeters = Math.Round(unitInInches.InchesToMM() * 2, MidpointRounding.ToEven) / 2;
            return roundedUnitInMillimeters.MMToInches();
        }

        /// <summary>
        /// Resets the gauge to its default ranges, measured along the longer side; when width and
        /// height are equal, the width is used. Example: 2 x 0.5 inches gives a start of 0.7,
        /// rounded to 0.75, and a length of 0.6, rounded to 0.625. Start and length are rounded
        /// separately, after both are computed. All caution and out-of-range areas are set to zero
        /// and the gauge is marked as filled.
        /// </summary>
        private void UpdateDefaultRangeAreaPositionBasedInGroupEntitySize(GroupEntity polypolyLine)
        {
            var gradientScaleProperties = new BaseRectangleGaugePropertyAdapter(polypolyLine);

            double entityHeightOrWidth;

            if (gradientScaleProperties.Height <= gradientScaleProperties.Width)
            {
                entityHeightOrWidth = gradientScaleProperties.Width;
            }
            else
            {
                entityHeightOrWidth = gradientScaleProperties.Height;
            }

            gradientScaleProperties.InRangeAreaStart = entityHeightOrWidth * 0.35;
            gradientScaleProperties.InRangeAreaLength = entityHeightOrWidth * InRangeAreaDefaultPercentage;
            gradientScaleProperties.InRangeAreaStart = RoundValueBasedOnUnitOfMeasure(gradientScaleProperties.InRangeAreaStart);
            gradientScaleProperties.InRangeAreaLength = RoundValueBasedOnUnitOfMeasure(gradientScaleProperties.InRangeAreaLength);
            gradientScaleProperties.CautionRangeAreaOneStart = 0;
            gradientScaleProperties.CautionRangeAreaOneLength = 0;
            gradientScaleProperties.CautionRangeAreaTwoStart = 0;
            gradientScaleProperties.CautionRangeAreaTwoLength = 0;
            gradientScaleProperties.OutRangeAreaOneStart = 0;
            gradientScaleProperties.OutRangeAreaOneLength = 0;
            gradientScaleProperties.OutRangeAreaTwoStart = 0;
            gradientScaleProperties.OutRangeAreaTwoLength = 0;
            gradientScaleProperties.IsFillObject = true;

        }
    }
}
