/*
 * Implements the drag-to-draw tool for a rectangle gauge on a label. Mouse down creates a preview
 * anchored at the snapped click point, and mouse move resizes that preview and creates or resizes
 * its backing group entity. Mouse up turns a non-empty preview into a real shape or discards it,
 * then switches to the pointer tool. The preview lives in ShapePreview, whose setter removes the
 * old visual from its label when a different one is assigned. CreateLabelEntity builds the group
 * entity from the label's defaults and fixed gauge colors, then lays out a centred in-range band
 * sized from the longer side and rounded to the label's unit of measure.
 */
#region Using Directives

using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelProperties;
using PrintEngine.UDF;

#endregion

namespace LabelEditor.EquipmentVisuals
{
    public class RectangleGaugeTool : LeanShapeToolBase
    {
        #region Static Fields

        /// <summary>
        /// A new Guid is built on each read from the same fixed string, so every read compares
        /// equal; it keys the shape, entity and preview factories used below.
        /// </summary>
        public static Guid ToolGuid { get { return new Guid("9DB7AA25-1328-4A05-8873-BAFAC43D1E43"); } }

        #endregion

        #region Constants

        /// <summary>
        /// Default in-range length as a fraction of the longer side; with the start at 0.375 it
        /// gives a centred band from 37.5% to 62.5%.
        /// </summary>
        private const double InRangeAreaDefaultPercentage = 0.25;
        private const double InCautionAreaDefaultPercentage = 0.1;
        private const double RoundedMinimumValue = 0.025;
        #endregion

        #region Properties

        protected override Guid HotShapeToolGuid { get { return ToolGuid; } }

        protected IShapePreview ShapePreview
        {
            get { return shapePreview; }
            set
            {
                // Assigning a different instance first removes the old preview from its label,
                // while reassigning the same instance leaves it on screen; ClearShapePreview nulls
                // the field before the new value is stored.
                if(shapePreview != value) ClearShapePreview();
                shapePreview = value;
            }
        }

        #endregion

        #region Fields

        private IShapePreview shapePreview;
        #endregion

        #region Methods

        /// <summary>
        /// Builds entity and shape straight from bounds in inches with no preview, so null is
        /// passed as the preview; the casts throw if the factories return other types for ToolGuid.
        /// </summary>
        public override IShape CreateShapeFromRect(Label label, Rect bounds)
        {
            GroupEntity group = (GroupEntity) CreateLabelEntity(label, bounds);
            RectangleGaugeShape shape = (RectangleGaugeShape) ShapeFactory.GetShape(ToolGuid, group, label.LabelNumber);
            shape.OnLabelEntityPropertyChanged();
            label.FinishShapePreview(null, shape);
            return shape;
        }

        private void ClearShapePreview()
        {
            // Only a preview that is a UIElement whose visual parent is a Label is detached; the
            // field is cleared in every case.
            UIElement shapePreviewAsUIElement = shapePreview as UIElement;
            if(shapePreviewAsUIElement != null)
            {
                Label label = VisualTreeHelper.GetParent(shapePreviewAsUIElement) as Label;
                if(label != null) label.RemoveVisualFromLabel(shapePreviewAsUIElement);
            }
            shapePreview = null;
        }

        public override EntityBase CreateLabelEntity(Label label, Rect bounds)
        {
            GroupEntity group = (GroupEntity) EntityFactory.GetLabelObject(ToolGuid);

            group.ParentRegion = label.Region;
            group.Initialize();
            group.IsChildDepended = false;
            group.Position = bounds.TopLeft;
            group.Height = bounds.Height;
            group.Width = bounds.Width;
            group.CanCut = true;
            // Label defaults are applied after position and size are set, and DrawBorder is forced
            // off afterwards so those defaults cannot turn the border on.
            label.EditorSurfaceProperties.DefaultProperties.Apply(group);
            group.DrawBorder = false;
            IEntityProperties rectangleGaugeProperty = label.EditorSurfaceProperties.DefaultProperties.AppliableProperties
                .FirstOrDefault(x => x is RectangleGaugeProperties);

            if(rectangleGaugeProperty != null)
            {
                (rectangleGaugeProperty as RectangleGaugeProperties).ApplyTo(group);
            }

            // Green, red and yellow are written after any default gauge properties, replacing
            // colors those defaults may have set; the range layout runs last so it uses the
            // group's final size.
            BaseGaugePropertyAdapter adapter = new BaseRectangleGaugePropertyAdapter(group);
            adapter.InRangeAreaColor = LeanVisualDefaultColorsShapes.GREEN_COLOR;
            adapter.OutOfRangeAreaColor = LeanVisualDefaultColorsShapes.RED_COLOR;
            adapter.CautionAreaColor = LeanVisualDefaultColorsShapes.YELLOW_COLOR;

            UpdateDefaultRangeAreaPositionBasedInGroupEntitySize(group);
            
            return group;
        }

        protected override bool IsShapeValid()
        {
            if (ShapePreview == null) return false;
            // A click with no drag leaves width or height at zero, which makes mouse up discard
            // the preview.
            return ShapePreview.Height != 0 && ShapePreview.Width != 0;
        }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            Point position = e.GetPosition(CurrentLabel);
            position = CurrentLabel.SnapPointToGrid(position);

            // A new preview is made only when the snapped point lies in the label zone or
            // constraining is off; otherwise the steps below run only if a preview is already
            // held.
            if (CurrentLabel.ZoneContains(position) || !CurrentLabel.ConstrainObjectsOnLabel)
            {
                CurrentEditorSurface.CloseOpenShapes();
                CurrentEditorSurface.DeselectAllShapes();
                ShapePreview = ShapePreviewFactory.GetShape(HotShapeToolGuid);
            }

            if (ShapePreview != null)
            {
                ShapePreview.Position = position;
                AdjustShapeForLabelViewRotation(ShapePreview);
                CurrentLabel.AddPreviewShape(ShapePreview);
                // Locks the current label so the drag stays on it until mouse up unlocks it.
                AllowCurrentLabelToChange = false;
                // The anchor is the fixed corner: anchor (100,100) and pointer (40,160) give a
                // Rect with TopLeft (40,100) and size 60x60, so dragging left or up also works.
                AnchorPoint = position;
            }
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            Point position = e.GetPosition(CurrentLabel);
            if (e.LeftButton == MouseButtonState.Pressed && ShapePreview != null)
            {

                position = CurrentLabel.SnapPointToGrid(position);
                if (CurrentLabel.ConstrainObjectsOnLabel)
                {
                    position = CurrentLabel.ConstrainPointToLabel(position);
                }

                Rect updatedBound = new Rect(AnchorPoint, position);

                ShapePreview.Position = updatedBound.TopLeft;
                ShapePreview.Width = updatedBound.Width;
                ShapePreview.Height = updatedBound.Height;

                // The entity is created lazily on the first drag move; its size is converted from
                // dots to inches while the preview keeps dots and the position is passed
                // unconverted.
                if (ShapePreview.LabelEntity == null)
                {
                    ShapePreview.LabelEntity = CreateLabelEntity(CurrentLabel, new Rect(updatedBound.TopLeft, updatedBound.Size.DotsToInches()));
                    AdjustShapeForLabelViewRotation(ShapePreview);
                }
                else
                {
                    var groupEntity = ShapePreview.LabelEntity as GroupEntity;
                    if (groupEntity != null)
                    {
                        ShapePreview.LabelEntity.Position = updatedBound.TopLeft;
                        ShapePreview.LabelEntity.Height = updatedBound.Height.DotsToInches();
                        ShapePreview.LabelEntity.Width = updatedBound.Width.DotsToInches();
                        // Re-lays out the default band on each move so it follows the new size.
                        UpdateDefaultRangeAreaPositionBasedInGroupEntitySize(groupEntity);
                        AdjustShapeForLabelViewRotation(ShapePreview);
                    }
                }

                ShapePreview.Draw();

                // Ruler track lines follow the preview bounds during the drag; mouse up sends
                // Rect.Empty with false to hide them.
                CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, ShapePreview.Bounds, true));
            }
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (ShapePreview == null) return;

            e.GetPosition(CurrentLabel);

            if (IsShapeValid())
            {
                // Preview bounds are in dots and are converted to inches, because
                // CreateShapeFromPreview takes inches and converts the position back to dots.
                Rect updatedBound = new Rect(ShapePreview.Position, new Size(ShapePreview.Width, ShapePreview.Height));
                updatedBound = updatedBound.DotsToInches();
                CreateShapeFromPreview(CurrentLabel, updatedBound);
            }
            else
            {
                CurrentLabel.RemoveVisualFromLabel(ShapePreview as UIElement);
            }

            ShapePreview = null;
            AllowCurrentLabelToChange = true;

            CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, CurrentLabel, Rect.Empty, false));

            // After each finished or discarded drag, the pointer tool becomes current and the
            // cursor is refreshed from it.
            Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
            CurrentEditorSurface.Cursor = Label.CurrentTool.GetToolCursor(e);
        }

        /// <summary>
        /// A shape is made only when the preview entity is a GroupEntity; otherwise null is
        /// returned and FinishShapePreview is not called.
        /// </summary>
        public override IShape CreateShapeFromPreview(Label label, Rect bounds)
        {
            EntityBase previewEntity = ShapePreview.LabelEntity;
            GroupEntity group = previewEntity as GroupEntity;
            IShape shape = null;

            if (group != null)
            {
                shape = ShapeFactory.GetShape(HotShapeToolGuid, previewEntity, label.LabelNumber);                
                shape.MoveShape(bounds.TopLeft.InchesToDots(), false);
                shape.SetShapeSize(new Size(bounds.Width, bounds.Height));
                label.FinishShapePreview(ShapePreview, shape);
            }
            return shape;
        }

        /// <summary>
        /// Counter-rotates the preview against the label's view rotation: an angle of 90 gives
        /// (360-90)%360 = 270, and 0 or 360 gives 0, which leaves the preview's rotation unchanged.
        /// </summary>
        private void AdjustShapeForLabelViewRotation(IShapePreview shape)
        {
            TransformGroup transformGroup = CurrentLabel.LayoutTransform as TransformGroup;
            if (transformGroup != null)
            {
                RotateTransform rotateTransform = transformGroup.Children.OfType<RotateTransform>().FirstOrDefault();
                if (rotateTransform != null)
                {
                    double rotation = (360.0 - rotateTransform.Angle) % 360;
                    if (rotation != 0)
                    {
                        shape.Rotation = rotation;
                    }
                }
            }
        }

        /// <summary>
        /// In inches the value snaps to the nearest eighth (0.8 → 6.4 → 6 → 0.75); otherwise it
        /// snaps to the nearest half millimetre before converting back. Ties go to even, so 0.0625
        /// in → 0.5 → 0.
        /// </summary>
        private double RoundValueBasedOnUnitOfMeasure(double unitInInches)
        {
            if (CurrentLabel.EditorSurfaceProperties.UnitOfMeasure == RulerUnit.Inch)
            {
                return Math.Round(unitInInches * 8, MidpointRounding.ToEven)/8;
            }
            else
            {
                //// Since the pixel value can't be a float and be on the correct position at labeledit.
                //// if MM is being used to found the position in inch it may result on render problems,
                //// To avoid this to happen the code used below rounds the position in unit and in inch.
                return (Math.Round(unitInInches.InchesToMM() * 2, MidpointRounding.ToEven) / 2.0).MMToInches();
            }
        }

        /// <summary>
        /// Takes the longer side, or the width on a tie, as the base. For a 2 x 1 inch gauge the
        /// start is 0.75 and the length 0.5, which inch rounding keeps unchanged. Start and length
        /// are rounded separately, so their sum can drift from the exact centre.
        /// </summary>
        private void UpdateDefaultRangeAreaPositionBasedInGroupEntitySize(GroupEntity polypolyLine)
        {
            BaseRectangleGaugePropertyAdapter adapter = new BaseRectangleGaugePropertyAdapter(polypolyLine);
            double baseValue = adapter.Width;
            if(adapter.Height <= adapter.Width)
            {
                baseValue = adapter.Width;
            }
            else
            {
                baseValue = adapter.Height;
            }
            
            adapter.InRangeAreaStart = baseValue*0.375;
            
            adapter.InRangeAreaLength = baseValue*InRangeAreaDefaultPercentage;          
            
            adapter.InRangeAreaStart = RoundValueBasedOnUnitOfMeasure(adapter.InRangeAreaStart);
            adapter.InRangeAreaLength = RoundValueBasedOnUnitOfMeasure(adapter.InRangeAreaLength);

            // Zeroing both out-of-range and both caution areas leaves only the in-range band as
            // the default layout.
            adapter.OutRangeAreaOneStart = 0.0;
            adapter.OutRangeAreaOneLength = 0.0;
            adapter.CautionRangeAreaOneStart = 0.0;
            adapter.CautionRangeAreaOneLength = 0.0;
            adapter.CautionRangeAreaTwoStart = 0.0;
            adapter.CautionRangeAreaTwoLength = 0.0;
            adapter.OutRangeAreaTwoStart = 0.0;
            adapter.OutRangeAreaTwoLength = 0.0;

            adapter.IsFillObject = true;
        }

        #endregion
    }
}
