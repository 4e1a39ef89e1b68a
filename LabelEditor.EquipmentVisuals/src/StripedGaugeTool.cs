using LabelEditor.EquipmentVisuals;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelProperties;
using PrintEngine.UDF;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// Tool that places a striped gauge by dragging a rectangle and sets default colours and
    /// in-range area.
    /// </summary>
    public class StripedGaugeTool : LeanShapeToolBase
    {
        /// <summary>
        /// The default in-range length is a quarter of the longer side; with the start at 0.375 it
        /// is centred, e.g. a 4-inch side gives start 1.5 and length 1.0.
        /// </summary>
        private const double InRangeAreaDefaultPercentage = 0.25;

        private IShapePreview shapePreview;

        public static Guid ToolGuid
        {
            get
            {
                // A new Guid is built on each access from the same string, so the value is stable.
                return new Guid("BB3012AC-EF3B-429C-9FAE-2E9ED9DDADA8");
            }
        }

        protected override Guid HotShapeToolGuid
        {
            get { return ToolGuid; }
        }


        /// <summary>
        ///     The current shape preview being drawn for this tool.
        /// </summary>
        protected IShapePreview ShapePreview
        {
            get
            {
                return shapePreview;
            }
            set
            {
                // Swapping to a different preview removes the old visual first, so stale previews
                // are not left on the label.
                if (shapePreview != value)
                {
                    ClearShapePreview();
                }
                shapePreview = value;
            }
        }

        public override IShape CreateShapeFromRect(Label label, Rect bounds)
        {
            var entity = CreateLabelEntity(label, bounds) as GroupEntity;
            var shape = ShapeFactory.GetShape(ToolGuid, entity, label.LabelNumber) as StripedGaugeShape;

            //  Set the initial state of the LeanVisual shape, for the new shape.
            shape.OnLabelEntityPropertyChanged();

            //  Commit the entity to the label that we were drawing on.  We just have to finish the shape preview actually.
            label.FinishShapePreview(null, shape);

            return shape;
        }

        public override EntityBase CreateLabelEntity(Label label, Rect bounds)
        {
            // The entity comes from the factory by this tool's id and is cast to GroupEntity
            // without a check.
            GroupEntity entity = EntityFactory.GetLabelObject(ToolGuid) as GroupEntity;
            entity.ParentRegion = label.Region;
            entity.Initialize();

            entity.IsChildDepended = false;
            entity.Position = bounds.TopLeft;
            entity.Height = bounds.Height;
            entity.Width = bounds.Width;
            entity.CanCut = true;
            // Surface defaults are applied before the border and gauge defaults, which can then
            // override them.
            label.EditorSurfaceProperties.DefaultProperties.Apply(entity);

            // The border is turned off even if the surface defaults set it.
            entity.DrawBorder = false;

            //  Apply the striped gauge defaults, when present.
            IEntityProperties properties = label.EditorSurfaceProperties.DefaultProperties.AppliableProperties
                                                        .FirstOrDefault(x => x is StripedGaugeProperties);
            if (properties != null)
            {
                (properties as StripedGaugeProperties).ApplyTo(entity);
            }

            BaseGaugePropertyAdapter visualEntity = new BaseRectangleGaugePropertyAdapter(entity);
            // Colours set here override any striped gauge defaults applied above.
            visualEntity.InRangeAreaColor = LeanVisualDefaultColorsShapes.GREEN_COLOR;
            visualEntity.OutOfRangeAreaColor = LeanVisualDefaultColorsShapes.RED_COLOR;
            visualEntity.CautionAreaColor = LeanVisualDefaultColorsShapes.YELLOW_COLOR;

            //  This will set the initial position of the in-range area
            UpdateDefaultRangeAreaPositionBasedInGroupEntitySize(entity);

            return entity;
        }

        protected override bool IsShapeValid()
        {
            if (ShapePreview == null)
            {
                return false;
            }

            //LabelRect validity test
            return ShapePreview.Height > 0 && ShapePreview.Width > 0;
        }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(ToolBase.CurrentLabel);
            point = ToolBase.CurrentLabel.SnapPointToGrid(point);

            // A preview is started only inside the label zone, unless objects are not constrained
            // to the label.
            if (ToolBase.CurrentLabel.ZoneContains(point) || !ToolBase.CurrentLabel.ConstrainObjectsOnLabel)
            {
                ToolBase.CurrentEditorSurface.CloseOpenShapes();
                ToolBase.CurrentEditorSurface.DeselectAllShapes();

                //  Create a new shape prviewed based on the zoning location (e.Pointer).
                ShapePreview = ShapePreviewFactory.GetShape(HotShapeToolGuid);
            }

            if (ShapePreview != null)
            {
                //  Requirement: The entity should always be drawn from the zoning location (e.Pointer).
                ShapePreview.Position = point;
                AdjustShapeForLabelViewRotation(ShapePreview);

                //  Place shape in preview mode.
                ToolBase.CurrentLabel.AddPreviewShape(ShapePreview);

                //  Force same label for preview persistence.
                AllowCurrentLabelToChange = false;

                //  Remember the point in case we have to resize to a new point (e.Pointer).
                AnchorPoint = point;
            }
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            Point point = e.GetPosition(ToolBase.CurrentLabel);

            if ((e.LeftButton == MouseButtonState.Pressed) && ShapePreview != null)
            {
                point = ToolBase.CurrentLabel.SnapPointToGrid(point);

                //  If the point is out of bounds, constrain it to be within the label size.
                if (ToolBase.CurrentLabel.ConstrainObjectsOnLabel) { point = ToolBase.CurrentLabel.ConstrainPointToLabel(point); }

                //  This is the 'Draws an X' part of the tool.
                //  If you move the point higher then the original, then you resize.
                //  If you move the point to lower, then resize.
                Rect newRect = new Rect(AnchorPoint, point);

                ShapePreview.Position = newRect.TopLeft;

                ShapePreview.Width = newRect.Width;
                ShapePreview.Height = newRect.Height;
                // The entity is created on the first move so it gets a real size; later moves only
                // update it.
                if (ShapePreview.LabelEntity == null)
                {
                    ShapePreview.LabelEntity = CreateLabelEntity(ToolBase.CurrentLabel, new Rect(newRect.TopLeft, newRect.Size.DotsToInches()));
                    AdjustShapeForLabelViewRotation(ShapePreview);
                }
                else
                {
                    var groupEntity = ShapePreview.LabelEntity as PrintEngine.UDF.GroupEntity;
                    if (groupEntity != null)
                    {
                        ShapePreview.LabelEntity.Position = newRect.TopLeft;
                        // Preview sizes are in dots and are converted to inches for the entity.
                        ShapePreview.LabelEntity.Height = newRect.Height.DotsToInches();
                        ShapePreview.LabelEntity.Width = newRect.Width.DotsToInches();
                        // The default in-range area is recomputed on every move, so it follows the
                        // size during the drag.
                        UpdateDefaultRangeAreaPositionBasedInGroupEntitySize(groupEntity);
                        AdjustShapeForLabelViewRotation(ShapePreview);
                    }
                }
                ShapePreview.Draw();

                ToolBase.CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, ToolBase.CurrentLabel, ShapePreview.Bounds, true));
            }
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (ShapePreview == null)
            {
                return;
            }
            // The returned point is unused.
            e.GetPosition(ToolBase.CurrentLabel);

            //  Only add valid shape and remove temporary shape if not valid.
            if (IsShapeValid())
            {
                Rect bounds = new Rect(ShapePreview.Position, new Size(ShapePreview.Width, ShapePreview.Height));
                // The preview bounds are in dots; the shape is created from inches.
                bounds = bounds.DotsToInches();
                CreateShapeFromPreview(ToolBase.CurrentLabel, bounds);
            }
            else
            {
                // Cleanup Shape preview
                ToolBase.CurrentLabel.RemoveVisualFromLabel(ShapePreview as UIElement);
            }
            // Clearing the preview through the setter also removes any visual still on the label.
            ShapePreview = null;

            //  Allow the label to be changed
            AllowCurrentLabelToChange = true;

            ToolBase.CurrentLabel.RaiseEvent(new UpdateRulerObjectTrackLineEventArgs(Label.UpdateRulerObjectTrackLineEvent, ToolBase.CurrentLabel, Rect.Empty, false));

            //  After placing the shape we activate the pointer tool
            Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
            ToolBase.CurrentEditorSurface.Cursor = Label.CurrentTool.GetToolCursor(e);
        }

        public override IShape CreateShapeFromPreview(Label label, Rect bounds)
        {
            var entity = ShapePreview.LabelEntity;
            var groupEntity = entity as PrintEngine.UDF.GroupEntity;

            IShape shape = null;

            if (groupEntity != null)
            {
                shape = ShapeFactory
                    .GetShape(HotShapeToolGuid, entity, label.LabelNumber);

                // The position goes back to dots while the size stays in inches.
                shape.MoveShape(bounds.TopLeft.InchesToDots(), false);
                shape.SetShapeSize(new Size(bounds.Width, bounds.Height));
                label.FinishShapePreview(ShapePreview, shape);
            }

            return shape;
        }

        /// <summary>
        ///     Removes the current shape preview visual from it's containing label. 
        ///     Also wipes the ShapePreview property.
        /// </summary>
        private void ClearShapePreview()
        {
            var previewVisual = this.shapePreview as UIElement;
            if (previewVisual != null)
            {
                Label label = VisualTreeHelper.GetParent(previewVisual) as Label;
                if (label != null)
                {
                    label.RemoveVisualFromLabel(previewVisual);
                }
            }
            this.shapePreview = null;
        }

        //  A view can be rotated, and the shape needs to account for that.
        //  Find the rotation factor.
        private void AdjustShapeForLabelViewRotation(PrintEngine.LabelEditor.IShapePreview shape)
        {
            var transformGroup = ToolBase.CurrentLabel.LayoutTransform as TransformGroup;

            if (transformGroup != null)
            {
                var rotateTransform = transformGroup.Children.OfType<RotateTransform>().FirstOrDefault();
                if (rotateTransform != null)
                {
                    // The shape is counter-rotated against the view, e.g. a view at 90 gives 270;
                    // a zero result keeps the shape's rotation.
                    var adjustedRotation = (360 - rotateTransform.Angle) % 360;
                    if (adjustedRotation != 0)
                    {
                        shape.Rotation = adjustedRotation;
                    }
                }
            }
        }

        /// <summary>
        /// Rounds inches to the nearest eighth inch, or to the nearest half millimetre in metric;
        /// ties round to even.
        /// </summary>
        private double RoundValueBasedOnUnitOfMeasure(double unitInInches)
        {
            if (ToolBase.CurrentLabel.EditorSurfaceProperties.UnitOfMeasure == RulerUnit.Inches)
            {
                // E.g. 1.3 inches times 8 is 10.4, rounds to 10, giving 1.25.
                return Math.Round(unitInInches * 8, MidpointRounding.ToEven) / 8;
            }
            else
            {
                return (Math.Round((unitInInches.InchesToMM()) * 2, MidpointRounding.ToEven) / 2).MMToInches();
            }
        }

        private void UpdateDefaultRangeAreaPositionBasedInGroupEntitySize(PrintEngine.UDF.GroupEntity polypolyLine)
        {
            StripedGaugePropertyAdapter group = new StripedGaugePropertyAdapter(polypolyLine);

            double max = group.Width;
            if (group.Height > group.Width)
            {
                max = group.Height;
            }
            else
            {
                max = group.Width;
            }

            // The longer side is the base, so tall and wide gauges both get an area in proportion.
            group.InRangeAreaStart = max * .375;
            group.InRangeAreaLength = max * InRangeAreaDefaultPercentage;

            //  Round it befor saving it to the entity
            group.InRangeAreaStart = RoundValueBasedOnUnitOfMeasure(group.InRangeAreaStart);
            group.InRangeAreaLength = RoundValueBasedOnUnitOfMeasure(group.InRangeAreaLength);
        }
    }
}
