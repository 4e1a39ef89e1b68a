/*
 * Draws a gradient scale gauge on the label and keeps its range areas consistent when it is
 * resized. The entity is wrapped in a GradientScalePropertyAdapter, and minimum sizes and redraws
 * each build a fresh GradientScaleBuilder over it. With the Auto ending type, ResizeShape
 * stretches the range areas with the gauge's longer side. Otherwise it rejects a resize that
 * leaves a range end past that side, and in both cases it then writes the new size and redraws.
 * The in-range helpers turn that area into a rectangle and then into rotated points, treating the
 * gauge as vertical when Height exceeds Width.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;
using PrintEngine.LabelEditor;
using PrintEngine.UDF.Extensions;

namespace LabelEditor.EquipmentVisuals
{
    public class GradientScaleShape : LeanBaseShape
    {
        public GradientScaleShape(EntityBase labelEntity, int labelNumber) : base(labelEntity,
            labelNumber)
        {
            // Every override below reads and writes the entity through this adapter.
            LabelEntity = new GradientScalePropertyAdapter(labelEntity as GroupEntity);
        }

        private GradientScalePropertyAdapter LabelEntity { get; set; }

        /// <summary>
        /// A new builder per call means the minimum always reflects the adapter's current settings.
        /// </summary>
        protected override double GetMinWidth()
        {
            var builder = new GradientScaleBuilder(LabelEntity);
            return builder.GetMinScaleWidth();
        }

        protected override double GetMinHeight()
        {
            var builder = new GradientScaleBuilder(LabelEntity);
            return builder.GetMinScaleHeight();
        }

        /// <summary>
        /// Bounds handles are added only when ShowBoundsHandles is set; otherwise this override
        /// adds none.
        /// </summary>
        protected override void CreateHandles(HandleLayer layer, Color handleColor, Color secondaryColor)
        {
            if (ShowBoundsHandles)
                base.CreateHandles(layer, handleColor, secondaryColor);
        }

        /// <summary>
        /// Any property change rebuilds the whole scale through a new builder, passing
        /// BuildForPrinting through unchanged.
        /// </summary>
        public override void OnLabelEntityPropertyChanged()
        {
            var builder = new GradientScaleBuilder(LabelEntity);
            builder.Build(BuildForPrinting);
        }

        public override void ResizeShape(double resizeX, double resizeY, Point anchorPoint, IShapePreview shapePreview)
        {
            if (LabelEntity == null)
            {
                base.ResizeShape(resizeX, resizeY, anchorPoint, shapePreview);
                return;
            }

            // Example for the Auto branch: a gauge 4 wide and 1 high resized by 2 and 1 gives
            // width 8 and height 1; width stays the longer side, so gaugeStretchSize is resizeX,
            // 2, and an in-range start of 1 becomes 2.
            var width = LabelEntity.Width * resizeX;
            var height = LabelEntity.Height * resizeY;

            //Stripe Clip resize if the resize method is Auto
            if (LabelEntity.EndingCalcType == EndingType.Auto)
            {
                // Dynamic properties are copied from the preview only when both factors are 1; the
                // cast is direct, so the preview's entity must be an EntityWithDynamicProperties.
                var gaugeEntity = LabelEntity.LabelEntity;
                if (gaugeEntity != null && shapePreview != null && resizeX == 1 && resizeY == 1)
                    gaugeEntity.DynamicProperties = ((EntityWithDynamicProperties)shapePreview.LabelEntity).DynamicProperties;
                var gaugeStretchSize = 1D;
                var isWidthTheMaxSize = height > width;
                var isOriginWidthTheMaxSize = LabelEntity.Height > LabelEntity.Width;

                // When the resize swaps which side is longer, the factor is the new long side over
                // the old long side: 4 wide by 1 high resized to 1 wide by 5 high gives 5 / 4 =
                // 1.25.
                if (isOriginWidthTheMaxSize == isWidthTheMaxSize)
                    gaugeStretchSize = isOriginWidthTheMaxSize ? resizeY : resizeX;
                else
                    gaugeStretchSize = isWidthTheMaxSize
                        ? height / LabelEntity.Width
                        : width / LabelEntity.Height;

                // All ten start and length values get the same factor, so the areas keep their
                // relative positions along the gauge.
                LabelEntity.InRangeAreaStart *= gaugeStretchSize;
                LabelEntity.InRangeAreaLength *= gaugeStretchSize;

                LabelEntity.CautionRangeAreaOneStart *= gaugeStretchSize;
                LabelEntity.CautionRangeAreaOneLength *= gaugeStretchSize;

                LabelEntity.CautionRangeAreaTwoStart *= gaugeStretchSize;
                LabelEntity.CautionRangeAreaTwoLength *= gaugeStretchSize;

                LabelEntity.OutRangeAreaOneStart *= gaugeStretchSize;
                LabelEntity.OutRangeAreaOneLength *= gaugeStretchSize;

                LabelEntity.OutRangeAreaTwoStart *= gaugeStretchSize;
                LabelEntity.OutRangeAreaTwoLength *= gaugeStretchSize;
            }
            else //Stripe Clip verification if resize method is Semi or Custom
            {
                var gaugeEntity = LabelEntity.LabelEntity;
                if (gaugeEntity != null && shapePreview != null)
                    gaugeEntity.DynamicProperties = ((EntityWithDynamicProperties)shapePreview.LabelEntity).DynamicProperties;
                var gaugeStretchSize = height;

                if (width > height)
                    gaugeStretchSize = width;

                // Only the in-range area and the two caution areas are checked; the out-of-range
                // areas are not part of the maximum.
                var maxRangeValue = new[]
                {
                    LabelEntity.CautionRangeAreaOneStart + LabelEntity.CautionRangeAreaOneLength,
                    LabelEntity.InRangeAreaStart + LabelEntity.InRangeAreaLength,
                    LabelEntity.CautionRangeAreaTwoStart + LabelEntity.CautionRangeAreaTwoLength
                }.Max();

                // Example: a new size of 3 by 0.5 gives a limit of 3, and range ends of 2.5, 3.2
                // and 1 give a maximum of 3.2, so the method returns and the shape keeps its old
                // size with no redraw.
                if (maxRangeValue > gaugeStretchSize) return;
            }

            // The size is written only once the branch above has scaled the areas or accepted the
            // limit, and OnLabelEntityPropertyChanged then rebuilds the scale from these values.
            LabelEntity.Height = height;
            LabelEntity.Width = width;

            //draw shape based on the new setings

            LabelEntity.Height = height;
            LabelEntity.Width = width;
            OnLabelEntityPropertyChanged();
        }

        /// <summary>
        /// Returns the two ends of the in-range area and the two ends of the gauge along its long
        /// axis, in dots and rotated with the shape; for a vertical gauge the left and right
        /// outputs are the top and bottom midpoints.
        /// </summary>
        private void GetInRangeZoneHandlesPoints(out Point inRangeAreaLeftMiddle,
            out Point inRangeAreaRightMiddle,
            out Point gaugeLeftMiddle,
            out Point gaugeRightMiddle)
        {
            var inRangeAreaRectInInches = GetInRangeAreaRectInInches();
            var inRangeAreaRect = inRangeAreaRectInInches.InchesToDots();
            var centerPoint = new Point(
                BoundsInDots.Left + (BoundsInDots.Right - BoundsInDots.Left) / 2,
                BoundsInDots.Top + (BoundsInDots.Bottom - BoundsInDots.Top) / 2);
            var transform =
                new RotateTransform(Rotation, centerPoint.X, centerPoint.Y);

            if (LabelEntity.Height > LabelEntity.Width)
            {
                inRangeAreaLeftMiddle = transform.Transform(inRangeAreaRect.GetMiddleTop());
                inRangeAreaRightMiddle = transform.Transform(inRangeAreaRect.GetMiddleBottom());
            }
            else
            {
                inRangeAreaLeftMiddle = transform.Transform(inRangeAreaRect.GetMiddleLeft());
                inRangeAreaRightMiddle = transform.Transform(inRangeAreaRect.GetMiddleRight());
            }

            gaugeLeftMiddle = transform.Transform(LabelEntity.Height > LabelEntity.Width ? BoundsInDots.GetMiddleTop() : BoundsInDots.GetMiddleLeft());
            gaugeRightMiddle = transform.Transform(LabelEntity.Height > LabelEntity.Width ? BoundsInDots.GetMiddleBottom() : BoundsInDots.GetMiddleRight());
        }

        /// <summary>
        /// Builds the in-range strip in inches, offset by InRangeAreaStart along the long axis and
        /// InRangeAreaLength long, covering RangeIndicatorHeight percent of the short side. For a
        /// horizontal gauge 0.5 high with a value of 40, the strip is 0.2 high; the d suffix keeps
        /// 40 / 100 at 0.4 rather than integer 0.
        /// </summary>
        private Rect GetInRangeAreaRectInInches()
        {
            var inRangeAreaRect = new Rect();
            // Start and length come from a separate BaseRectangleGaugePropertyAdapter over the
            // same group, while the percentage comes from the shape's own adapter.
            var gauge =
                new BaseRectangleGaugePropertyAdapter(LabelEntity.LabelEntity as GroupEntity);
            if (LabelEntity.Height > LabelEntity.Width)
                inRangeAreaRect = new Rect(
                    BoundsInInches.X,
                    BoundsInInches.Y + gauge.InRangeAreaStart,
                    BoundsInInches.Width * (LabelEntity.RangeIndicatorHeight / 100d),
                    gauge.InRangeAreaLength);
            else
                inRangeAreaRect = new Rect(
                    BoundsInInches.X + gauge.InRangeAreaStart,
                    BoundsInInches.Y,
                    gauge.InRangeAreaLength,
                    BoundsInInches.Height * (LabelEntity.RangeIndicatorHeight / 100d));
            return inRangeAreaRect;
        }
    }
}
