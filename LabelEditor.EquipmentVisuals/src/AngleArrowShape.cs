using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.UDF.Extensions;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// Represents the arrow shape for the Arrow tool.
    /// </summary>
    public class AngleArrowShape : LeanBaseShape
    {
        /// <summary>
        /// Gets the AngleArrowPropertyAdapter object.
        /// </summary>
        internal AngleArrowPropertyAdapter EntityAdapter
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AngleArrowShape"/> class.
        /// </summary>
        /// <param name="labelEntity">The label entity.</param>
        /// <param name="labelNumber">The label number</param>
        public AngleArrowShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {
            EntityAdapter = new AngleArrowPropertyAdapter(labelEntity as GroupEntity);
        }

        /// <summary>
        /// Gets the minimum width allowed for the shape.
        /// </summary>
        /// <returns>The minimum width allowed for the shape.</returns>
        protected override double GetMinWidth()
        {
            // A bent arrow must stay wider than its stem by at least the minimum stem width, so
            // the stem always fits inside the bounds. For example, a stem of 0.2 with a minimum of
            // 0.05 gives a minimum of 0.25.
            if (!EntityAdapter.IsStraightArrow)
            {
                return EntityAdapter.ArrowStemWidth + AngleArrowBuilder.MinAllowedArrowStemWidth;
            }
                 
            return AngleArrowBuilder.MinSizeForStraightArrow;
        }

        /// <summary>
        /// Gets the minimum height allowed for the shape.
        /// </summary>
        /// <returns>The minimum height allowed for the shape.</returns>
        protected override double GetMinHeight()
        {
            // Mirrors GetMinWidth, so both dimensions share the same floor.
            if (!EntityAdapter.IsStraightArrow)
            {
                return EntityAdapter.ArrowStemWidth + AngleArrowBuilder.MinAllowedArrowStemWidth;
            }

            return AngleArrowBuilder.MinSizeForStraightArrow;
        }

        /// <summary>
        /// Creates the handles to resize, rotate, and anchor the shape.
        /// </summary>
        /// <param name="layer">The handle layer.</param>
        /// <param name="handleColor">The color of the handle.</param>
        /// <param name="secondaryColor">The secondary color on Label when handle is created.</param>
        protected override void CreateHandles(HandleLayer layer, Color handleColor, Color secondaryColor)
        {
            if (ShowBoundsHandles)
            {
                base.CreateHandles(layer, handleColor, secondaryColor);
            }

            // The head and stem handles are placed by rotating unrotated corner points, so they
            // are offered only at the four right-angle rotations.
            if (LabelEntity.Rotation == 0 || LabelEntity.Rotation == 90 || LabelEntity.Rotation == 180 || LabelEntity.Rotation == 270)
            {
                CreateArrowHeadLengthHandle(layer);
                CreateArrowHeadWidthHandle(layer);
                CreateArrowStemWidthHandle(layer);
            }           
        }

        /// <summary>
        /// Builds the entity after property values are changed.
        /// </summary>
        public override void OnLabelEntityPropertyChanged()
        {
            AngleArrowBuilder.BuildEntity(EntityAdapter, BuildForPrinting);
        }

        /// <summary>
        /// Resizes the shape.
        /// </summary>
        /// <param name="horizontalFactor">The horizontal factor.</param>
        /// <param name="verticalFactor">The vertical factor.</param>
        /// <param name="anchorPoint">The anchor point.</param>
        /// <param name="shapePreview">The shape preview.</param>
        public override void ResizeShape(double horizontalFactor, double verticalFactor, Point anchorPoint, IShapePreview shapePreview)
        {
            base.ResizeShape(horizontalFactor, verticalFactor, anchorPoint, shapePreview);

            // While a preview exists, the values being dragged live on the preview's entity rather
            // than on the shape's own entity.
            AngleArrowPropertyAdapter resizeEntity;

            if (shapePreview != null)
            {
                resizeEntity = new AngleArrowPropertyAdapter(shapePreview.LabelEntity as GroupEntity);
            }
            else
            {
                resizeEntity = new AngleArrowPropertyAdapter(LabelEntity as GroupEntity);
            }

            // Negative rotations are wrapped into 0..360 so the check for right-angle rotations in
            // CreateHandles can match, for example -90 becomes 270.
            if (resizeEntity.Rotation < 0)
            {
                resizeEntity.Rotation = 360 + resizeEntity.Rotation;
            }

            // Floor removes fractional degrees left by a drag. For example, 89.7 becomes 89, which
            // no longer counts as a right angle.
            EntityAdapter.Rotation = System.Math.Floor(resizeEntity.Rotation);
            EntityAdapter.CornerRadius = resizeEntity.CornerRadius;

            EntityAdapter.ArrowHeadLength = resizeEntity.ArrowHeadLength;
            EntityAdapter.ArrowHeadWidth = resizeEntity.ArrowHeadWidth;
            EntityAdapter.ArrowStemWidth = resizeEntity.ArrowStemWidth;

            // Rebuilds the geometry from the copied values, so the copies above must happen first.
            OnLabelEntityPropertyChanged();
        }

        /// <summary>
        /// Gets the visual bounds represented as inches.
        /// </summary>
        public override Rect DisplayVisualBoundsInInches
        {
            get
            {
                PolyPolyLineEntity polyPolyLineEntity = EntityAdapter.PolyPolyLine;

                Rect visualBounds = new Rect();

                if (polyPolyLineEntity != null)
                {
                    Point min = new Point();
                    Point max = new Point();

                    // Only the first polyline contributes to the bounds. Without polylines the
                    // bounds stay an empty rect at the origin, which is then only grown by the
                    // border.
                    if (polyPolyLineEntity.PolyLines.Count != 0)
                    {
                        PolyLine polyLine = polyPolyLineEntity.PolyLines[0];
                        min = new Point(polyLine.Points.Min(x => x.X), polyLine.Points.Min(x => x.Y));
                        max = new Point(polyLine.Points.Max(x => x.X), polyLine.Points.Max(x => x.Y));
                    }

                    visualBounds = new Rect(min, max);

                    // Half the border width is added on each side, because the stroke is centered
                    // on the outline. For example, a 4-dot border adds 2 dots, converted to
                    // inches, to every edge.
                    double border = EntityAdapter.DrawBorder ? EntityAdapter.BorderWidth.DotsToInches() / 2 : 0;
                    visualBounds.Inflate(border, border);

                    return visualBounds;
                }

                return visualBounds;
            }
        }

        /// <summary>
        /// Create the rotation handle for rotating the shape.
        /// </summary>
        /// <param name="layer">The handle layer for adding the handles.</param>
        /// <param name="handleColor">The handle color.</param>
        private void CreateRotationHandle(HandleLayer layer, Color handleColor)
        {
            Rect rotatedBounds = GetRotatedBounds();
            Point bottomRight = rotatedBounds.BottomRight;
            // The handle sits beyond the half-diagonal of the rotated bounds plus a fixed offset,
            // so it lies outside the shape at any angle.
            double handlesOffset = PolyLineHelper.SegmentLengthFloat(BoundsInDots.GetCenter(), bottomRight) + AngleArrowBuilder.MinRotationPointOffset;

            Point anchorPoint = new Point(BoundsInDots.GetCenter().X + handlesOffset, BoundsInDots.GetMiddleRight().Y);
            Point rotationPoint = RotatePoint(anchorPoint);

            BaseRotationHandle handle = new BaseRotationHandle(this) { AnchorPoint = BoundsInDots.GetCenter(), Location = rotationPoint, Radius = 4, Cursor = Cursors.SizeAll, HandleType = HandleType.RotationPoint, HandleColor = handleColor };
            layer.Add(handle);
        }
               
        /// <summary>
        /// Created round corner handle for round corner adjustment.
        /// </summary>
        /// <param name="layer">The Handle Layer for adding the handle.</param>
        private void CreateCornerRadiusHandle(HandleLayer layer)
        {
            // Rounded-corner editing is offered only for an unrotated bent arrow that has rounded
            // corners enabled.
            if (EntityAdapter.Rotation != 0 || !EntityAdapter.UseRoundedCorner || EntityAdapter.IsStraightArrow)
            {
                return;
            }

            Point anchorPoint = BoundsInDots.GetCenter();
            // The rotation pivot must match the entity's rotation anchor, otherwise the handle
            // ends up away from the drawn corner. The same applies in the other handle builders.
            if (LabelEntity.RotationAnchor == PositionPoint.TopLeft)
            {
                anchorPoint = BoundsInDots.TopLeft;
            }

            Point cornerRadiusPoint;
            RotateTransform rotation = new RotateTransform(Rotation, anchorPoint.X, anchorPoint.Y);

            if (EntityAdapter.IsRightSidedArrow && EntityAdapter.IsLeftSidedArrow)
            {
                // With heads on both sides, the stem is centered in the head width, so the point
                // moves up by half the difference. For example, a head of 0.6 and a stem of 0.2
                // move it by 0.2.
                double middleLineYDiff = (EntityAdapter.ArrowHeadWidth - EntityAdapter.ArrowStemWidth) / 2;
                cornerRadiusPoint = new Point(BoundsInDots.Right, BoundsInDots.Bottom - EntityAdapter.CornerRadius.InchesToDots() - middleLineYDiff.InchesToDots());
            }
            else if (EntityAdapter.IsRightSidedArrow)
            {
                cornerRadiusPoint = new Point(BoundsInDots.Right, BoundsInDots.Bottom - EntityAdapter.CornerRadius.InchesToDots());
            }
            else
            {
                cornerRadiusPoint = new Point(BoundsInDots.Left, BoundsInDots.Bottom - EntityAdapter.CornerRadius.InchesToDots());
            }

            cornerRadiusPoint = rotation.Transform(cornerRadiusPoint);
            var cornerRadushHandle = new AngleArrowRoundedCornerRadius(this, cornerRadiusPoint, cornerRadiusPoint, HandleType.Action, Cursors.Hand, Colors.Yellow, BoundsInDots, ResizeTool.ToolGuid);
            layer.Add(cornerRadushHandle);
        }

        /// <summary>
        /// Creates the arrow stem width handle for changing the arrow stem width.
        /// </summary>
        /// <param name="layer">The handle layer.</param>
        private void CreateArrowStemWidthHandle(HandleLayer layer)
        {
            Point anchorPoint = BoundsInDots.GetCenter();

            if (LabelEntity.RotationAnchor == PositionPoint.TopLeft)
            {
                anchorPoint = BoundsInDots.TopLeft;
            }

            Point stemWidthPoint;
            RotateTransform rotation = new RotateTransform(Rotation, anchorPoint.X, anchorPoint.Y);

            if (EntityAdapter.IsRightSidedArrow && EntityAdapter.IsLeftSidedArrow)
            {
                double middleLineYDiff = (EntityAdapter.ArrowHeadWidth - EntityAdapter.ArrowStemWidth) / 2;
                stemWidthPoint = new Point(BoundsInDots.Left + EntityAdapter.ArrowHeadLength.InchesToDots(), BoundsInDots.Bottom - (EntityAdapter.ArrowStemWidth + middleLineYDiff).InchesToDots());
            }
            else if (EntityAdapter.IsRightSidedArrow)
            {
                // Here the head length is converted to dots before being added, as in the
                // two-sided branch.
                stemWidthPoint = new Point(BoundsInDots.Left + EntityAdapter.ArrowHeadLength.InchesToDots(), BoundsInDots.Bottom - EntityAdapter.ArrowStemWidth.InchesToDots());
            }
            else
            {
                stemWidthPoint = new Point(BoundsInDots.Right - EntityAdapter.ArrowHeadLength.InchesToDots(), BoundsInDots.Bottom - EntityAdapter.ArrowStemWidth.InchesToDots());
            }

            stemWidthPoint = rotation.Transform(stemWidthPoint);
            var stemWidthHandle = new AngleArrowStemWidthHandle(this, stemWidthPoint, stemWidthPoint, HandleType.Resize, Cursors.Hand, Colors.Yellow, BoundsInDots, ResizeTool.ToolGuid);
            layer.Add(stemWidthHandle);
        }

        /// <summary>
        /// Created the arrow head width handle for changing the arrow head width.
        /// </summary>
        /// <param name="layer">The handle layer.</param>
        private void CreateArrowHeadWidthHandle(HandleLayer layer)
        {
            Point anchorPoint = BoundsInDots.GetCenter();

            if (LabelEntity.RotationAnchor == PositionPoint.TopLeft)
            {
                anchorPoint = BoundsInDots.TopLeft;
            }

            Point headWidthPoint;

            RotateTransform rotation = new RotateTransform(Rotation, anchorPoint.X, anchorPoint.Y);

            // The head width is measured inward from the side the head is on.
            if (EntityAdapter.IsRightSidedArrow)
            {
                headWidthPoint = new Point(BoundsInDots.Right - EntityAdapter.ArrowHeadWidth.InchesToDots(), BoundsInDots.Top);
            }
            else
            {
                headWidthPoint = new Point(BoundsInDots.Left + EntityAdapter.ArrowHeadWidth.InchesToDots(), BoundsInDots.Top);
            }

            headWidthPoint = rotation.Transform(headWidthPoint);
            var headWidthHandle = new AngleArrowHeadWidthHandle(this, headWidthPoint, headWidthPoint, HandleType.Action, Cursors.Hand, Colors.Yellow, ResizeTool.ToolGuid);
            layer.Add(headWidthHandle);
        }

        /// <summary>
        /// Creates the arrow head length handle for changing arrow head length.
        /// </summary>
        /// <param name="layer">The handle layer.</param>
        private void CreateArrowHeadLengthHandle(HandleLayer layer)
        {
            Point anchorPoint = BoundsInDots.GetCenter();

            if (LabelEntity.RotationAnchor == PositionPoint.TopLeft)
            {
                anchorPoint = BoundsInDots.TopLeft;
            }

            Point headLengthPoint;
            RotateTransform rotation = new RotateTransform(Rotation, anchorPoint.X, anchorPoint.Y);

            if (EntityAdapter.IsRightSidedArrow)
            {
                // The head length is measured down from the top edge, on the side the head is on.
                headLengthPoint = new Point(BoundsInDots.Right, BoundsInDots.Top + EntityAdapter.ArrowHeadLength.InchesToDots());
            }
            else
            {
                headLengthPoint = new Point(BoundsInDots.Left, BoundsInDots.Top + EntityAdapter.ArrowHeadLength.InchesToDots());
            }

            headLengthPoint = rotation.Transform(headLengthPoint);
            var headHeightHandle = new AngleArrowHeadHeightHandle(this, headLengthPoint, headLengthPoint, HandleType.Action, Cursors.Hand, Colors.Yellow, ResizeTool.ToolGuid);
            layer.Add(headHeightHandle);
        }

        /// <summary>
        /// Method to get the point after applying rotation.
        /// </summary>
        /// <param name="point">Original point before rotation</param>
        /// <returns>Rotated Point</returns>
        private Point RotatePoint(Point point)
        {
            Point anchorPoint = BoundsInDots.GetCenter();

            RotateTransform rotation = new RotateTransform(Rotation, anchorPoint.X, anchorPoint.Y);
           
            return rotation.Transform(point);
        }

        /// <summary>
        /// Calculates the bounding rectangle for the rotated shape.
        /// </summary>
        private Rect GetRotatedBounds()
        {
            // All four corners are needed, because at angles that are not right angles any corner
            // can be the extreme one.
            List<Point> rotatedPoints = new List<Point>
                {
                    RotatePoint(BoundsInDots.TopLeft),
                    RotatePoint(BoundsInDots.BottomRight),
                    RotatePoint(BoundsInDots.TopRight),
                    RotatePoint(BoundsInDots.BottomLeft)
                };

            Point topLeft = new Point(rotatedPoints.Min(p => p.X), rotatedPoints.Min(p => p.Y));
            Point bottomRight = new Point(rotatedPoints.Max(p => p.X), rotatedPoints.Max(p => p.Y));

            return new Rect(topLeft, bottomRight);
        }
    }
}
