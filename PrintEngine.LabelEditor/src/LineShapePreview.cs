/*
 * Previews a line while its endpoints are dragged or the shape is resized. The two endpoints live
 * in the inherited Points list, in dots and relative to Position, with index 0 the start and index
 * 1 the end. GetPoint1/GetPoint2 add Position back, and SetPoint1/SetPoint2 subtract it.
 * SetInitialState seeds the points from the entity, UpdatePosition and Resize change them, and
 * Draw writes them back into the entity in inches before rendering.
 */
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using System.Windows;
using PrintEngine.UDF;
using System.Windows.Media;
using PrintEngine.Renderers;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor
{
    public class LineShapePreview : ShapePreviewBase
    {
        public LineShapePreview()
        {
            BorderThickness = 1;
        }

        #region Resizing

        /// <summary>
        /// The bounds come from the absolute endpoints; with no stored points, both endpoints equal
        /// Position and the rect has zero size at Position.
        /// </summary>
        public override Rect Bounds
        {
            get
            {
                Point p1 = GetPoint1();
                Point p2 = GetPoint2();
                return new Rect(p1, p2);
            }
        }

        public override Rect RotatedBounds
        {
            get
            {
                Point boundCentre = Bounds.GetCenter();
                RotateTransform rotation = new RotateTransform(Rotation, boundCentre.X, boundCentre.Y);

                Point p1 = rotation.Transform(GetPoint1());
                Point p2 = rotation.Transform(GetPoint2());
                return new Rect(p1, p2);
            }
        }
        #endregion
        protected LineEntity UdfLine => LabelEntity as LineEntity;

        /// <summary>
        /// Scales the preview rectangle about the anchor: each corner is shifted so the anchor
        /// becomes the origin, multiplied by the factors, and shifted back. Example: Position
        /// (100,50), Width 200, anchor (100,50) and resizeX 1.5 give a right edge of 100 + 200 *
        /// 1.5 = 400 and a Width of 300.
        /// </summary>
        public override void Resize(double resizeX, double resizeY, Point anchorPoint)
        {
            Point newLeftTop = this.Position;
            Point newRightTop = new Point(this.Position.X + this.Width, this.Position.Y);
            Point newRightBottom = new Point(this.Position.X + this.Width, this.Position.Y + this.Height);
            Point newBottomLeft = new Point(this.Position.X, this.Position.Y + this.Height);

            newLeftTop.Offset(-anchorPoint.X, -anchorPoint.Y);
            newRightTop.Offset(-anchorPoint.X, -anchorPoint.Y);
            newRightBottom.Offset(-anchorPoint.X, -anchorPoint.Y);
            newBottomLeft.Offset(-anchorPoint.X, -anchorPoint.Y);

            newLeftTop.X *= resizeX;
            newLeftTop.Y *= resizeY;

            newRightTop.X *= resizeX;
            newRightTop.Y *= resizeY;

            newRightBottom.X *= resizeX;
            newRightBottom.Y *= resizeY;

            newBottomLeft.X *= resizeX;
            newBottomLeft.Y *= resizeY;

            newLeftTop.Offset(anchorPoint.X, anchorPoint.Y);
            newRightTop.Offset(anchorPoint.X, anchorPoint.Y);
            newRightBottom.Offset(anchorPoint.X, anchorPoint.Y);
            newBottomLeft.Offset(anchorPoint.X, anchorPoint.Y);

            // Only the top-left and bottom-right corners feed the new size.
            this.Height = newRightBottom.Y - newLeftTop.Y;
            this.Width = newRightBottom.X - newLeftTop.X;

            // The entity resizes itself, and its new endpoints are read back so the preview line
            // matches the entity's own result.
            this.LabelEntity.Resize(resizeX, resizeY);

            // SetPoint1/SetPoint2 subtract the current Position, which is still the pre-resize
            // one, because Position is only assigned on the next step.
            this.SetPoint1(UdfLine.Point1.InchesToDots());
            this.SetPoint2(UdfLine.Point2.InchesToDots());

            this.Position = newLeftTop;
        }
        #region Methods

        public override void Draw(SyranexDrawingContext drawingContext)
        {
            // With an entity, the preview's dot endpoints are pushed into the entity in inches and
            // the real renderer draws it; without one, a plain dash-dot line is drawn instead.
            if (this.LabelEntity != null)
            {
                LabelEntity.Position = this.Position.DotsToInches();
                UdfLine.Point1 = GetPoint1().DotsToInches();
                UdfLine.Point2 = GetPoint2().DotsToInches();

                // Apply opacity so that user can make sure the part remains
                drawingContext.PushOpacity(0.5);

                IRenderer renderer = RendererFactory.GetRenderer(this.LabelEntity.TypeId);

                RenderOverride overrides = new RenderOverride { DrawTransparentBackground = true };
                renderer.Render(drawingContext, this.LabelEntity, overrides: overrides);
                drawingContext.Pop();
            }
            else
            {
                Point p1 = GetPoint1();
                Point p2 = GetPoint2();

                Pen pen = new Pen(Brushes.Black, BorderThickness);
                pen.DashStyle = DashStyles.DashDot;


                Point boundCentre = Bounds.GetCenter();
                // The plain line is rotated about its bounds centre, the same way RotatedBounds is
                // computed.
                drawingContext.PushTransform(new RotateTransform(Rotation, boundCentre.X, boundCentre.Y));
                drawingContext.DrawLine(pen, p1, p2);
                drawingContext.Pop();
            }
        }

        /// <summary>
        /// The endpoints are taken from the entity and made relative to the entity's own position
        /// in dots. Example at 96 dots per inch: an entity at (1,1) inch with Point1 (1,1.5) gives
        /// (96,144) minus (96,96), which is (0,48).
        /// </summary>
        public override void SetInitialState(Point position, double width, double height)
        {
            Position = position;
            Width = width;
            Height = height;

            LineEntity line = LabelEntity as LineEntity;
            if (line != null)
            {
                Point p1 = line.Point1.InchesToDots();
                Point p2 = line.Point2.InchesToDots();

                p1.Offset(-this.LabelEntity.Position.InchesToDots().X, -this.LabelEntity.Position.InchesToDots().Y);
                p2.Offset(-this.LabelEntity.Position.InchesToDots().X, -this.LabelEntity.Position.InchesToDots().Y);
                // Clearing first guarantees that index 0 is the start and index 1 is the end.
                Points.Clear();
                Points.Add(p1);
                Points.Add(p2);
            }
        }

        /// <summary>
        /// The dragged point arrives in rotated, on-screen coordinates. The fixed endpoint is
        /// rotated into the same space, then both are turned back by -Rotation about the centre of
        /// the new box, so the stored points stay in the unrotated frame. With Rotation 0 both
        /// transforms are identity, and the dragged point is stored as given.
        /// </summary>
        public override void UpdatePosition(object handleTag, Point thePoint)
        {
            Point newPoint1 = new Point(0, 0), newPoint2 = new Point(0, 0);

            Point boundCentre = Bounds.GetCenter();
            RotateTransform rotation = new RotateTransform(Rotation, boundCentre.X, boundCentre.Y);
            switch ((MoveHandlePosition)handleTag)
            {
                case MoveHandlePosition.StartPosition:
                    newPoint1 = thePoint;
                    newPoint2 = rotation.Transform(GetPoint2());
                    break;
                case MoveHandlePosition.EndPosition:
                    newPoint1 = rotation.Transform(GetPoint1());
                    newPoint2 = thePoint;
                    break;
            }

            Rect newRect = new Rect(newPoint1, newPoint2);

            // Need to align line with x or y axis again==> Reset the line angle so that, it is straight
            boundCentre = newRect.GetCenter();
            rotation = new RotateTransform(-Rotation, boundCentre.X, boundCentre.Y);

            newPoint1 = rotation.Transform(newPoint1);
            newPoint2 = rotation.Transform(newPoint2);

            SetPoint1(newPoint1);
            SetPoint2(newPoint2);
        }

        /// <summary>
        /// A missing entry counts as the relative origin, so the point falls back to Position.
        /// </summary>
        private Point GetPoint1()
        {
            Point p1 = new Point(0, 0);
            if (Points.Count > 0)
            {
                p1 = Points[0];
            }

            p1.Offset(Position.X, Position.Y);
            return p1;
        }

        private Point GetPoint2()
        {
            Point p2 = new Point(0, 0);
            if (Points.Count > 1)
            {
                p2 = Points[1];
            }

            p2.Offset(Position.X, Position.Y);
            return p2;
        }

        /// <summary>
        /// Replaces index 0, or appends it when the list is empty.
        /// </summary>
        private void SetPoint1(Point point)
        {
            point.Offset(-Position.X, -Position.Y);
            if (Points.Count > 0)
            {
                Points[0] = point;
            }
            else
            {
                Points.Add(point);
            }
        }

        private void SetPoint2(Point point)
        {
            point.Offset(-Position.X, -Position.Y);
            if (Points.Count > 1)
            {
                Points[1] = point;
            }
            else
            {
                // Pads index 0 with the relative origin so that the end point always lands at
                // index 1.
                if (Points.Count == 0)
                {
                    Points.Add(new Point(0, 0));
                }

                Points.Add(point);
            }
        }
        #endregion
    }
}
