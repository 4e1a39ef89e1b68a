using System.Linq;
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// Shared base for rectangle gauges; a resize is refused when the coloured range bands would no
    /// longer fit along the long side.
    /// </summary>
    public class BaseRectangleGaugeShape : LeanBaseShape
    {
        protected BaseRectangleGaugeShape(EntityBase labelEntity, int labelNumber) : base(labelEntity, labelNumber) { }
        /// <summary>
        /// A zero minimum keeps the base class from clamping width, leaving the range check in
        /// ResizeShape as the only size limit.
        /// </summary>
        protected override double GetMinWidth() { return 0; }

        protected override void CreateHandles(HandleLayer layer, Color handleColor, Color secondaryColor)
        {
            if (ShowBoundsHandles)
            {
                // Bounds handles are added only when the shape asks for them; otherwise the gauge
                // has no resize handles.
                base.CreateHandles(layer, handleColor, secondaryColor);
            }
        }

        public override void ResizeShape(double resizeX, double resizeY, Point anchorPoint, IShapePreview shapePreview)
        {
            // When the group is being created for the first time, labelEntity will be empty and a height/width of 0, update the 
            // gauge with the entity passed in by the shapePreview
            if (LabelEntity == null)
            {
                base.ResizeShape(resizeX, resizeY, anchorPoint, shapePreview);
                return;
            }

            // The scale factors multiply the current size; for example, a height of 2 in with
            // resizeY 0.5 gives 1 in.
            var newHeight = LabelEntity.Height * resizeY;
            var newWidth = LabelEntity.Width * resizeX;

            // Ranges run along the longer side, so that side is the length they must fit into.
            var newHeightOrWidth = newWidth >= newHeight ? newWidth : newHeight;
            
            var entityWithDynamicsProperties = LabelEntity as EntityWithDynamicProperties;
            if (entityWithDynamicsProperties != null)
            {
                // When using the handle to shrink the shape we could get them out of whack because the "resizeX" 
                // and "resizeY" were being miscalculated. We still do the above, then after we figure 
                // out the size the shape should be, we check if all the gauge's ranges will fit inside the new size. If the ranges
                // won't fit we return and leave the size the same, if they will fit we change the size.

                if (shapePreview != null && shapePreview.LabelEntity != null)
                {
                    // The preview's dynamic properties replace the entity's own, so the range
                    // check reads the values being edited.
                    entityWithDynamicsProperties.DynamicProperties = ((EntityWithDynamicProperties) shapePreview.LabelEntity).DynamicProperties;
                }

                // Absent ranges count as ending at 0 and never block a resize.
                var inRangeEnd = 0.0;
                var cautionOneEnd = 0.0;
                var cautionTwoEnd = 0.0;

                if (entityWithDynamicsProperties.ContainsDoublePropertyKey(BaseRectangleGaugePropertyAdapter.PkCautionRangeAreaOneStart))
                {
                    cautionOneEnd = entityWithDynamicsProperties.GetDoubleProperty(BaseRectangleGaugePropertyAdapter.PkCautionRangeAreaOneStart);
                    cautionOneEnd += entityWithDynamicsProperties.GetDoubleProperty(BaseRectangleGaugePropertyAdapter.PkCautionRangeAreaOneLength);
                }

                if (entityWithDynamicsProperties.ContainsDoublePropertyKey(BaseStripedGaugePropertyAdapter.PkInRangeAreaStart))
                {
                    
                    inRangeEnd = entityWithDynamicsProperties.GetDoubleProperty(BaseStripedGaugePropertyAdapter.PkInRangeAreaStart);
                    inRangeEnd += entityWithDynamicsProperties.GetDoubleProperty(BaseStripedGaugePropertyAdapter.PkInRangeAreaLength);
                }

                if (entityWithDynamicsProperties.ContainsDoublePropertyKey(BaseRectangleGaugePropertyAdapter.PkCautionRangeAreaTwoStart))
                {
                    cautionTwoEnd = entityWithDynamicsProperties.GetDoubleProperty(BaseRectangleGaugePropertyAdapter.PkCautionRangeAreaTwoStart);
                    cautionTwoEnd += entityWithDynamicsProperties.GetDoubleProperty(BaseRectangleGaugePropertyAdapter.PkCautionRangeAreaTwoLength);
                }

                // Example: caution one ending at 1.2, in range at 2.0 and caution two at 0 give a
                // maximum of 2.0. A new long side of 1.8 is then refused and the size stays
                // unchanged.
                var rangeEndsMax = new[] { cautionOneEnd, inRangeEnd, cautionTwoEnd }.Max();

                if (rangeEndsMax > newHeightOrWidth)
                {
                    return;
                }
            }

            // Width and height change together; a refused resize leaves both untouched.
            LabelEntity.Height = newHeight;
            LabelEntity.Width = newWidth;
            OnLabelEntityPropertyChanged();
        }

        /// <summary>
        /// Gets the "in range" area rect in inches.
        /// </summary>
        /// <returns></returns>
        protected Rect GetInRangeAreaRectInInches()
        {
            // Assumes the entity is a GroupEntity; otherwise the adapter receives null.
            var polyPolyLineEntity = LabelEntity as GroupEntity;
            var gradientScaleProperties = new BaseRectangleGaugePropertyAdapter(polyPolyLineEntity);

            // When height equals width, the bar is treated as horizontal.
            if (LabelEntity.Height > LabelEntity.Width)
            {
                // Vertical bar type
                return new Rect(BoundsInInches.X, BoundsInInches.Y + gradientScaleProperties.InRangeAreaStart, BoundsInInches.Width, gradientScaleProperties.InRangeAreaLength);
            }

            // Horizontal bar type
            return new Rect(BoundsInInches.X + gradientScaleProperties.InRangeAreaStart, BoundsInInches.Y, gradientScaleProperties.InRangeAreaLength, BoundsInInches.Height);

        }

        /// <summary>
        /// Gets the in-range zone handles points.
        /// </summary>
        /// <param name="inRangeAreaLeftMiddle">The in range area left middle.</param>
        /// <param name="inRangeAreaRightMiddle">The in range area right middle.</param>
        /// <param name="gaugeLeftMiddle">The gauge left middle.</param>
        /// <param name="gaugeRightMiddle">The gauge right middle.</param>
        private void GetInRangeZoneHandlesPoints(out Point inRangeAreaLeftMiddle, out Point inRangeAreaRightMiddle, out Point gaugeLeftMiddle, out Point gaugeRightMiddle)
        {
            // Range rectangle in dots, not yet rotated, so that it can be rotated about the gauge
            // centre below.
            var inRangeAreaRectInInches = GetInRangeAreaRectInInches();
            var inRangeAreaRect = inRangeAreaRectInInches.InchesToDots();
            var gaugeBoundsInDotsCenter = new Point(BoundsInDots.Left + ((BoundsInDots.Right - BoundsInDots.Left) / 2), BoundsInDots.Top + ((BoundsInDots.Bottom - BoundsInDots.Top) / 2));
            // Rotating about the bounds centre keeps the handle points on the rotated gauge as it
            // is drawn.
            var rotateTransform = new RotateTransform(Rotation, gaugeBoundsInDotsCenter.X, gaugeBoundsInDotsCenter.Y);

            if (LabelEntity.Height > LabelEntity.Width)
            {
                // Vertical bar type
                inRangeAreaLeftMiddle = rotateTransform.Transform(inRangeAreaRect.GetMiddleTop());
                inRangeAreaRightMiddle = rotateTransform.Transform(inRangeAreaRect.GetMiddleBottom());
            }
            else
            {
                // Horizontal bar type
                inRangeAreaLeftMiddle = rotateTransform.Transform(inRangeAreaRect.GetMiddleLeft());
                inRangeAreaRightMiddle = rotateTransform.Transform(inRangeAreaRect.GetMiddleRight());
            }

            // The gauge end points are the top and bottom middles for a vertical bar, else the left and right middles.
            gaugeLeftMiddle = rotateTransform.Transform(LabelEntity.Height > LabelEntity.Width ? BoundsInDots.GetMiddleTop() : BoundsInDots.GetMiddleLeft());
            gaugeRightMiddle = rotateTransform.Transform(LabelEntity.Height > LabelEntity.Width ? BoundsInDots.GetMiddleBottom() : BoundsInDots.GetMiddleRight());
        }
    }
}
