/*
 * Wraps a group entity that holds a curved arrow drawn along a circular arc, and reads and writes
 * its properties through a shared RotationalArrowPropertyAdapter. Each property change or resize
 * rebuilds the geometry through RotationalArrowBuilder.BuildEntity. When the shape is selected and
 * has no parent group, it adds optional bounds handles, two curve handles at the arc ends, and
 * three arrow-head handles for one head. Handle positions are computed in inches on a circle
 * centred at (radius, radius), shifted by the adapter bounds' top-left, converted to dots, then
 * rotated about the bounds centre or top-left. Visual bounds come from the first built polyline
 * plus half the border width.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.UDF;
using PrintEngine.LabelEditor;
using PrintEngine.LabelProperties;
using PrintEngine.UDF.Extensions;
using PrintEngine.Common.Framework.Extensions;

namespace LabelEditor.EquipmentVisuals
{
    public class RotationalArrowShape : LeanBaseShape
    {
        /// <summary>
        /// Shared by the min-size rules, the handle geometry and the visual bounds; ResizeShape
        /// copies resized values into it before each rebuild.
        /// </summary>
        internal RotationalArrowPropertyAdapter EntityAdapter { get; set; }

        public RotationalArrowShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {
            // Only corner handles are shown, which matches ConstrainResizeHandle accepting only
            // the four corner handle types.
            ShowSideBorderHandles = false;
            // The `as` cast hands the adapter null for any entity that is not a GroupEntity.
            EntityAdapter = new RotationalArrowPropertyAdapter(labelEntity as GroupEntity) { AspectRatio = 1 };
            ErrorBorderOn = false;
        }
        protected override double GetMinWidth()
        {
            // With both heads the head width counts 1.2 times; one head or none counts it once.
            // For example, head width 0.2 and stem 0.1 add 0.34 with both heads and 0.3 otherwise,
            // on top of the minimum empty circle radius.
            if (EntityAdapter.IncludeLeftArrowHead && EntityAdapter.IncludeRightArrowHead)
            {
                return RotationalArrowBuilder.MinAllowedEmptyCircleRadius + (1.2 * EntityAdapter.ArrowHeadWidth) + EntityAdapter.ArrowStemWidth;
            }

            return RotationalArrowBuilder.MinAllowedEmptyCircleRadius + EntityAdapter.ArrowHeadWidth + EntityAdapter.ArrowStemWidth;
        }

        protected override double GetMinHeight()
        {
            // With degree fixed at 80, the first branch always applies. Math.Sin takes radians, so
            // sin(80/360) = sin(0.222) ≈ 0.22, and a radius of 1 gives a minimum height of about
            // 0.78.
            double degree = 80;
            if (degree < 180)
            {
                return (EntityAdapter.Radius) - ((EntityAdapter.Radius) * (Math.Sin(degree / 360.0)));
            }

            return (2.0 * EntityAdapter.Radius) - ((EntityAdapter.Radius) * (Math.Sin(degree / 360.0)));
        }

        protected override void CreateHandles(HandleLayer layer, Color handleColor, Color secondaryColor)
        {
            // Existing handles are removed before the checks, so a deselected or grouped shape is
            // left with no handles at all.
            DeleteHandles();

            if (!IsSelected)                            
                return;

            if (ParentGroup != null)
                return;

            if (ShowBoundsHandles)
                base.CreateHandles(layer, handleColor, secondaryColor);

            // Curve handles come after the bounds handles and before the arrow-head handles.
            DrawCurveHandles(handleColor, layer);
            DrawArrowHeadHandles(handleColor, layer);
        }

        protected override void UpdateHandleSizing()
        {
            // Despite the name, this only copies the lock state onto every adorner and turns
            // resizing off when the entity cannot resize. It never sets AllowResize back to true.
            // Cast throws if any adorner is not a HandleBase.
            var adorners = HandleLayer.GetHandleLayer(this).GetAdorners(this);
            if (adorners != null)
            {
                foreach (var handle in adorners.Cast<HandleBase>())
                {
                    handle.IsLocked = IsLocked;
                    if (!LabelEntity.CanResize)
                        handle.AllowResize = false;
                }
            }
        }

        public override void OnLabelEntityPropertyChanged()
        {
            // Regenerates the arrow geometry from the current adapter values; callers set adapter
            // properties first and then call this.
            RotationalArrowBuilder.BuildEntity(EntityAdapter);
        }

        public override void ResizeShape(double horizontalFactor, double verticalFactor, Point anchorPoint, IShapePreview shapePreview)
        {
            // The base resize runs first, so the entity read below already carries the resized
            // values.
            base.ResizeShape(horizontalFactor, verticalFactor, anchorPoint, shapePreview);
            RotationalArrowPropertyAdapter adapter;

            // While a preview is active, values come from the preview's entity rather than the
            // committed label entity.
            if (shapePreview is object)
                adapter = new RotationalArrowPropertyAdapter(shapePreview.LabelEntity as GroupEntity);
            else
                adapter = new RotationalArrowPropertyAdapter(LabelEntity as GroupEntity);

            // Moves a negative rotation into the positive range, e.g. -30 becomes 330. A single
            // addition only does this for values down to -360; -400 stays at -40.
            if (adapter.Rotation < 0)
            {
                adapter.Rotation = 360d + adapter.Rotation;
            }
            // Floors to a whole degree, e.g. 330.7 becomes 330.
            EntityAdapter.Rotation = Math.Floor(adapter.Rotation);
            EntityAdapter.ArrowHeadLength = adapter.ArrowHeadLength;
            EntityAdapter.ArrowHeadWidth = adapter.ArrowHeadWidth;
            EntityAdapter.ArrowStemWidth = adapter.ArrowStemWidth;
            EntityAdapter.EndDegree = adapter.EndDegree;
            EntityAdapter.StartDegree = adapter.StartDegree;
            EntityAdapter.Width = adapter.Width;

            // The adapter now holds the copied values, so the rebuild reflects the resize.
            OnLabelEntityPropertyChanged();
        }

        /// <summary>
        /// Locks the dragged point onto a 45-degree diagonal through the chosen corner, in dots.
        /// The offset is xDelta when |xDelta| &gt; |yDelta|, otherwise yDelta / reverseDirection,
        /// and the y offset is that times reverseDirection. For example, TopLeft with deltas (10,
        /// 4) gives (+10, +10); TopRight with (3, 8) gives (-8, +8).
        /// </summary>
        private Point ConstrainResizeHandle(Point point, HandleType handleType)
        {
            Point handleAnchor;
            int reverseDirection;
            switch (handleType)
            {
                case HandleType.TopLeft:
                    handleAnchor = BoundsInInches.TopLeft;
                    reverseDirection = 1;
                    break;
                case HandleType.TopRight:
                    handleAnchor = BoundsInInches.TopRight;
                    reverseDirection = -1;
                    break;
                case HandleType.BottomLeft:
                    handleAnchor = BoundsInInches.BottomLeft;
                    reverseDirection = -1;
                    break;
                case HandleType.BottomRight:
                    handleAnchor = BoundsInInches.BottomRight;
                    reverseDirection = 1;
                    break;
                default:
                    // Side, stem and width handles have no corner to anchor on and are rejected.
                    throw new Exception(string.Format("Unexpected handle type in RotationalArrowShape.ConstrainResizeHandle(): {0}", handleType));
            }

            // BoundsInInches is converted so the anchor shares the dot units of the incoming
            // point.
            handleAnchor = new Point(handleAnchor.X.InchesToDots(), handleAnchor.Y.InchesToDots());

            double xDelta = point.X - handleAnchor.X;
            double yDelta = point.Y - handleAnchor.Y;

            double smallerDelta = Math.Abs(xDelta) > Math.Abs(yDelta) ? xDelta : yDelta / reverseDirection;
            double largerDelta = smallerDelta * reverseDirection;

            return new Point(handleAnchor.X + smallerDelta, handleAnchor.Y + largerDelta);
        }

        private void DrawCurveHandles(Color handleColor, HandleLayer layer)
        {
            //If in a selection group do not show resize curve handles
            if (SelectionGroup is object && SelectionGroup.IsMultipleShapeSelection)
                return;
            handleColor = GetDrawColor(handleColor);

            var bounds = BoundsInDots;
            // Rotation pivots on the bounds centre unless the entity anchors rotation at its
            // top-left; both pieces of handle code pick the pivot the same way.
            Point rotationCenter = bounds.GetCenter();
            if (LabelEntity is object && LabelEntity.RotationAnchor == PositionPoint.TopLeft)
                rotationCenter = bounds.TopLeft;

            RotateTransform rotation = new RotateTransform(Rotation, rotationCenter.X, rotationCenter.Y);
            double radius = EntityAdapter.Radius;
            double centerX = radius;
            double centerY = radius;
            // The arc lies on a circle centred at (radius, radius) inside the shape's own box. Its
            // first point sits at StartDegree and its last at EndDegree, and these become the two
            // handle positions.
            IList<Point> arcPoints = PolyLineHelper.MakeArc(new Point(centerX, centerY), radius, EntityAdapter.StartDegree, EntityAdapter.EndDegree, 1, 1);
            // Adding the adapter bounds' top-left moves the local arc point into label coordinates
            // before the dot conversion and the rotation.
            Point p1 = new Point((arcPoints[0].X + EntityAdapter.Bounds.TopLeft.X), (arcPoints[0].Y + EntityAdapter.Bounds.TopLeft.Y));

            var endPoint = arcPoints[arcPoints.Count - 1];
            Point pEndPoint = new Point((endPoint.X + EntityAdapter.Bounds.TopLeft.X), (endPoint.Y + EntityAdapter.Bounds.TopLeft.Y));
            Point a = rotation.Transform(p1.InchesToDots());
            Point c = rotation.Transform(pEndPoint.InchesToDots());

            // Marked as the start-degree handle (Type First). The RotationalArrowResizeTool
            // receives its drags, while the head handles below use ResizeTool.
            var arcArrowHandleStart = new RotationalArrowCurveHandle(this, RotationalArrowResizeTool.ToolGuid)
            {
                Location = a,
                AnchorPoint = a,
                Cursor = Cursors.SizeAll,
                HandleType = HandleType.Stem,
                HandleColor = System.Windows.Media.Colors.LightBlue,
                Radius = 4,
                Type = ArcHandleType.First,
                IsHandleStartDegree = true
            };

            layer.Add(arcArrowHandleStart);

            // Despite its variable name, this handle sits at the arc's last point, the end degree,
            // and is tagged ArcHandleType.Third.
            var arcArrowHandleMid = new RotationalArrowCurveHandle(this, RotationalArrowResizeTool.ToolGuid)
            {
                Location = c,
                AnchorPoint = c,
                Cursor = Cursors.SizeAll,
                HandleType = HandleType.Stem,
                HandleColor = System.Windows.Media.Colors.LightBlue,
                Radius = 4,
                Type = ArcHandleType.Third
            };

            layer.Add(arcArrowHandleMid);

            UpdateHandleSizing();
        }

        private void DrawArrowHeadHandles(Color handleColor, HandleLayer layer)
        {
            double radius = this.EntityAdapter.Radius;
            double centerX = radius;
            double centerY = radius;

            Point center = new Point(centerX, centerY);
            //Creates the arrow head based on degree provided
            IList<Point> outerArcPoints = PolyLineHelper.MakeArc(center, this.EntityAdapter.Radius,
                this.EntityAdapter.StartDegree, this.EntityAdapter.EndDegree, 1, 1);
            // The inner arc runs the stem width inside the outer one. Matching end points of the
            // two arcs mark the stem's cross-section at each end of the arrow.
            IList<Point> innerArcPoints = PolyLineHelper.MakeArc(center, radius - this.EntityAdapter.ArrowStemWidth,
                this.EntityAdapter.StartDegree, this.EntityAdapter.EndDegree, 1, 1);

            var bounds = BoundsInDots;
            Point rotationCenter = bounds.GetCenter();
            if (LabelEntity is object && LabelEntity.RotationAnchor == PositionPoint.TopLeft)
                rotationCenter = bounds.TopLeft;

            RotateTransform rotation = new RotateTransform(Rotation, rotationCenter.X, rotationCenter.Y);

            // Only one head gets handles: the right head at the arc's end is checked first and
            // returns, so left-head handles appear only when there is no right head.
            if (EntityAdapter.IncludeRightArrowHead)
            {
                Point rightArcEndOut = outerArcPoints[outerArcPoints.Count - 1];
                Point rightArcEndIn = innerArcPoints[innerArcPoints.Count - 1];
                // Half the amount by which the head is wider than the stem cross-section. For
                // example, head width 0.3 across a 0.1 stem gives 0.1 on each side.
                double headOverhang = ((this.EntityAdapter.ArrowHeadWidth - PolyLineHelper.DistanceBetweenPoints(rightArcEndOut, rightArcEndIn)) / 2.0);

                // The head-width handle sits headOverhang along the line through the outer and
                // inner end points, measured by PointOnLine from the outer end.
                var beyondRightPointEnd = PolyLineHelper.PointOnLine(rightArcEndOut, rightArcEndIn, headOverhang);

                Point widthHandlePointAnchor = new Point((beyondRightPointEnd.X + this.EntityAdapter.Bounds.TopLeft.X).InchesToDots(),
                    (beyondRightPointEnd.Y + this.EntityAdapter.Bounds.TopLeft.Y).InchesToDots());

                //Transform to rotation
                widthHandlePointAnchor = rotation.Transform(widthHandlePointAnchor);

                RotationalArrowHeadWidthHandle rotArrowWidthHandle = new RotationalArrowHeadWidthHandle(this, widthHandlePointAnchor, widthHandlePointAnchor,
                    HandleType.Stem, Cursors.Hand, Colors.Yellow, ResizeTool.ToolGuid);

                //Handle point for height..
                var parallelEndPoint = PolyLineHelper.Midpoint(rightArcEndOut, rightArcEndIn);

                // The head-length handle sits ArrowHeadLength away, perpendicular to the end
                // cross-section at its midpoint.
                var endAnchorHeightPoint = PolyLineHelper.PointPerpendicularToLine(rightArcEndIn, parallelEndPoint, this.EntityAdapter.ArrowHeadLength);

                Point heightHandlepointAnchor = new Point((endAnchorHeightPoint.X + this.EntityAdapter.Bounds.TopLeft.X).InchesToDots(),
                    (endAnchorHeightPoint.Y + this.EntityAdapter.Bounds.TopLeft.Y).InchesToDots());

                //Transform to rotation
                heightHandlepointAnchor = rotation.Transform(heightHandlepointAnchor);

                RotationalArrowHeadHeightHandle rotArrowHeightHandle = new RotationalArrowHeadHeightHandle(this, heightHandlepointAnchor, heightHandlepointAnchor,
                    HandleType.Stem, Cursors.Hand, Colors.Yellow, ResizeTool.ToolGuid);

                //Handle points for Stem width..
                Point stemEndPoint = innerArcPoints[0];

                Point stemWidthAnchor = new Point((stemEndPoint.X + this.EntityAdapter.Bounds.TopLeft.X).InchesToDots(),
                        (stemEndPoint.Y + this.EntityAdapter.Bounds.TopLeft.Y).InchesToDots());

                stemWidthAnchor = rotation.Transform(stemWidthAnchor);

                // This is the only head handle that also gets the shape's bounds in dots.
                RotationalArrowStemWidthHandle rotArrowStemWidthHandle = new RotationalArrowStemWidthHandle(this, stemWidthAnchor, stemWidthAnchor,
                    HandleType.Width, Cursors.Hand, Colors.Yellow, this.BoundsInDots, ResizeTool.ToolGuid);

                layer.Add(rotArrowWidthHandle);
                layer.Add(rotArrowHeightHandle);
                layer.Add(rotArrowStemWidthHandle);
                return;
            }
            if (EntityAdapter.IncludeLeftArrowHead)
            {
                // The mirror of the right-head case, using the arc's first points; the stem-width
                // handle moves to the inner arc's last point.
                Point leftArcEndOut = outerArcPoints[0];
                Point leftArcEndIn = innerArcPoints[0];
                double halfLeftArrowWidth = ((this.EntityAdapter.ArrowHeadWidth - PolyLineHelper.DistanceBetweenPoints(leftArcEndIn, leftArcEndOut)) / 2.0);

                var beyondLeftPointEnd = PolyLineHelper.PointOnLine(leftArcEndOut, leftArcEndIn, halfLeftArrowWidth);

                Point widthHandlePointAnchor = new Point((beyondLeftPointEnd.X + this.EntityAdapter.Bounds.TopLeft.X).InchesToDots(),
                            (beyondLeftPointEnd.Y + this.EntityAdapter.Bounds.TopLeft.Y).InchesToDots());

                //Transform to rotation
                widthHandlePointAnchor = rotation.Transform(widthHandlePointAnchor);

                RotationalArrowHeadWidthHandle rotArrowWidthHandle = new RotationalArrowHeadWidthHandle(this, widthHandlePointAnchor, widthHandlePointAnchor,
                    HandleType.Stem, Cursors.Hand, Colors.Yellow, ResizeTool.ToolGuid);

                // Handle points for Height..
                var parallelEndPointLeft = PolyLineHelper.Midpoint(leftArcEndIn, leftArcEndOut);

                // The perpendicular is taken from the outer end point here, whereas the right head
                // uses the inner one.
                var endAnchorHeightPointLeft = PolyLineHelper.PointPerpendicularToLine(leftArcEndOut, parallelEndPointLeft, this.EntityAdapter.ArrowHeadLength);

                Point heightHandlepointAnchor = new Point((endAnchorHeightPointLeft.X + this.EntityAdapter.Bounds.TopLeft.X).InchesToDots(),
                    (endAnchorHeightPointLeft.Y + this.EntityAdapter.Bounds.TopLeft.Y).InchesToDots());

                heightHandlepointAnchor = rotation.Transform(heightHandlepointAnchor);
                RotationalArrowHeadHeightHandle rotArrowHeightHandle = new RotationalArrowHeadHeightHandle(this, heightHandlepointAnchor, heightHandlepointAnchor,
                    HandleType.Stem, Cursors.Hand, Colors.Yellow, ResizeTool.ToolGuid);

                // Handle Point for Stem width
                Point stemEndPoint = innerArcPoints[innerArcPoints.Count - 1];

                Point stemWidthAnchor = new Point((stemEndPoint.X + this.EntityAdapter.Bounds.TopLeft.X).InchesToDots(),
                        (stemEndPoint.Y + this.EntityAdapter.Bounds.TopLeft.Y).InchesToDots());

                stemWidthAnchor = rotation.Transform(stemWidthAnchor);

                RotationalArrowStemWidthHandle rotArrowStemWidthHandle = new RotationalArrowStemWidthHandle(this, stemWidthAnchor, stemWidthAnchor,
                    HandleType.Width, Cursors.Hand, Colors.Yellow, BoundsInDots, ResizeTool.ToolGuid);

                layer.Add(rotArrowWidthHandle);
                layer.Add(rotArrowHeightHandle);
                layer.Add(rotArrowStemWidthHandle);

                return;
            }
        }

        public override Point Constrain(Point point, Point previousPoint, HandleBase handle)
        {
            // No extra constraint is added; the base result is returned unchanged.
            point = base.Constrain(point, previousPoint, handle);
            return point;

        }

        public override Rect DisplayVisualBoundsInInches
        {
            get
            {
                // Bounds come from the built geometry rather than the entity's layout bounds, so
                // they follow the drawn arrow.
                var polyPolyLine = EntityAdapter.PolyPolyLine;
                // When PolyPolyLine is null, the result is a zero-size Rect at the origin.
                var visualBounds = new Rect();
                if(polyPolyLine is object)
                {
                    Point minPoint = new Point();
                    Point maxPoint = new Point();
                    // Only the first polyline is measured. With no polylines, min and max both
                    // stay at (0,0).
                    if (polyPolyLine.PolyLines.Count > 0)
                    {
                        var line = polyPolyLine.PolyLines[0];
                        minPoint = new Point(line.Points.Min(x => x.X), line.Points.Min(x => x.Y));
                        maxPoint = new Point(line.Points.Max(x => x.X), line.Points.Max(x => x.Y));
                    }
                    visualBounds = new Rect(minPoint, maxPoint);
                    // The border straddles the outline, so each side grows by half its width,
                    // converted from dots to inches; a 4-dot border adds 2 dots' worth per side.
                    double borderInflation = EntityAdapter.DrawBorder ? (EntityAdapter.BorderWidth).DotsToInches() / 2 : 0;
                    visualBounds.Inflate(borderInflation, borderInflation);
                    return visualBounds;
                }
                return visualBounds;
            }
        }

    }
}
