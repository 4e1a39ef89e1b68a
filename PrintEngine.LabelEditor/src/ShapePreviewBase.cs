/*
 * Base WPF element for editor previews of label shapes. It keeps the preview's position, width and
 * height in dots, while the edited LabelEntity holds them in inches; DotsToInches write-backs keep
 * the two in step. OnRender wraps WPF's drawing context in a SyranexDrawingContext and calls the
 * virtual Draw, which subclasses replace. Rotation is stored on LabelEntity and pivots on the
 * centre, or on the top-left corner when RotationAnchor is UpperLeft; Bounds-based drawing,
 * RotatedBounds and Resize all apply that choice. The usual call order is CloneLabelEntity, then
 * SetInitialState, then Move, OffsetPreview or Resize, and Resize ends in the overridable
 * OnApplyResizing hook.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using PrintEngine.Common.Framework.Renderers;

namespace PrintEngine.LabelEditor
{
    public class ShapePreviewBase : UIElement, IShapePreview
    {       
        protected const double DefaultBorderThickness = 1.0;

        public ShapePreviewBase()
        {
            BorderThickness = DefaultBorderThickness;
            Points = new List<Point>();
        }

        public virtual Point Position { get; set; }

        public double Height { get; set; }

        public double Width { get; set; }

        /// <summary>
        /// Created empty in the constructor, and the list itself cannot be replaced from outside
        /// the class.
        /// </summary>
        public System.Collections.Generic.IList<Point> Points { get; private set; }

        public double BorderThickness { get; set; }
        /// <summary>
        /// Rotation lives on LabelEntity, so without an entity the getter returns 0 and the setter
        /// does nothing.
        /// </summary>
        public virtual double Rotation
        {
            get
            {
                return LabelEntity == null ? 0 : LabelEntity.Rotation;                
            }
            set
            {
                if (LabelEntity != null)
                {
                    LabelEntity.Rotation = value;
                }
            }
        }

        public EntityBase LabelEntity { get; set; }

        public IShape OriginalShape { get; set; }

        /// <summary>
        /// True for any nonzero angle, including 360, which draws the same as 0.
        /// </summary>
        public bool IsRotated
        {
            get { return Rotation == 0 ? false : true; }
        }

        public virtual Rect Bounds
        {
            get
            {
                return new Rect(Position, new Size(Width, Height));
            }
        }

        /// <summary>
        /// Axis-aligned box around the rotated rectangle. For example, a 100x50 rectangle at (0,0)
        /// rotated 90° about its centre (50,25) gives a 50x100 box at (25,-25).
        /// </summary>
        public virtual Rect RotatedBounds
        {
            get
            {
                Point point = this.Bounds.GetCenter();
                if (LabelEntity != null && LabelEntity.RotationAnchor == PositionPoint.UpperLeft)
                {
                    point = this.Bounds.TopLeft;
                }
                RotateTransform rotateTransform = new RotateTransform(Rotation, point.X, point.Y);
                return rotateTransform.TransformBounds(Bounds);
            }
        }


        /// <summary>
        /// Drawing is forced to black and white; subclasses override Draw(SyranexDrawingContext)
        /// and not this method.
        /// </summary>
        protected sealed override void OnRender(DrawingContext drawingContext)
        {
            SyranexDrawingContext context = SyranexDrawingContext.Create(drawingContext,
                                               SyranexDrawingContext.AutoClose.Yes,
                                               SyranexDrawingContext.MonochromizeMode.ForceBlackAndWhite,
                                               null, null, false);
            // The using block disposes the context once Draw returns, so Draw implementations must
            // not keep a reference to it.
            using(context)
            { 
                this.Draw(context);
            }
        }

        /// <summary>
        /// Only invalidates the element; WPF later calls OnRender, which calls the virtual Draw
        /// with a context.
        /// </summary>
        public void Draw()
        {
            this.InvalidateVisual();
        }

        public virtual void Draw(SyranexDrawingContext drawingContext)
        {
            Point rect = Bounds.GetCenter();
            if (LabelEntity != null && LabelEntity.RotationAnchor == PositionPoint.UpperLeft)
            {
                rect = Bounds.TopLeft;
            }
            // Rotates about the chosen pivot so the dash-dot outline appears at the entity's
            // angle; the Pop below removes the transform.
            drawingContext.PushTransform(new RotateTransform(Rotation, rect.X, rect.Y));

            drawingContext.DrawRectangle(Brushes.Transparent,
                                 new Pen(Brushes.Black, BorderThickness) { DashStyle = DashStyles.DashDot },
                                 Bounds);
            drawingContext.Pop();
        }

        public virtual Point alignmentAnchor { get; set; }

        public virtual double resizedAnchorTop { get; set; }

        public virtual double resizedAnchorLeft { get; set; }

        public virtual double resizedAnchorBottom { get; set; }

        public virtual double resizedAnchorRight { get; set; }
        /// <summary>
        /// Does nothing here; subclasses may override it.
        /// </summary>
        public virtual void UpdatePosition(object handleTag, Point thePoint)
        {
        }

        public virtual void CloneLabelEntity(IShape shape)
        {
            // The preview edits a clone, so dragging and resizing leave the source entity
            // unchanged; OriginalShape keeps the link back to it.
            this.LabelEntity = shape.LabelEntity.Clone();
            //Keep barcodes from stretching to the width and height
            //so that the image is resized the same way as when printed
            BarcodeEntity barcodeEntity = this.LabelEntity as BarcodeEntity;
            if (barcodeEntity != null)
            {
                barcodeEntity.IsFitToFrame = false;
            }

            this.OriginalShape = shape;
        }

        public virtual void SetInitialState(Point position, double width, double height)
        {
            // Sets only the preview geometry in dots; unlike Move, it does not write to the
            // entity.
            this.Position = position;
            this.Width = width;
            this.Height = height;
        }

        public virtual void Move(Point position)
        {
            this.Position = position;
            // Requires LabelEntity to be set; the entity receives the position converted to
            // inches.
            LabelEntity.Position = position.DotsToInches();
        }

        public virtual void OffsetPreview(double offsetX, double offsetY)
        {
            // Shifts only the preview; the entity position is written later by Move,
            // OnApplyResizing or a subclass Draw such as the rich-text one.
            this.Position = new Point(Position.X + offsetX, Position.Y + offsetY);
        }

        /// <summary>
        /// Scales the rectangle by the two factors around anchorPoint. For Rotation 0 the trace is
        /// simple: corners become (p − anchor) × factor + anchor. So Position (10,10), size 100x50,
        /// anchor (10,10) and factors (2,1) give Position (10,10) with size 200x50. With a
        /// rotation, the anchor is first unrotated into the rectangle's own frame, and the new
        /// top-left is computed in that frame as well.
        /// </summary>
        public virtual void Resize(double resizeX, double resizeY, Point anchorPoint)
        {
            #region Parameters validation
            // A factor of 0 passes this check and collapses that side to 0; only negative factors
            // throw.
            if (resizeX < 0)
            {
                throw new ArgumentOutOfRangeException("resizeX");
            }
            if (resizeY < 0)
            {
                throw new ArgumentOutOfRangeException("resizeY");
            }
            #endregion

            // Turns screen-axis factors into the shape's own axes, swapping them near 90° and
            // 270°.
            RotateResizeing(ref resizeX, ref resizeY);

            Point preP1 = Position;

            Point preP2 = new Point(Position.X + Width, Position.Y);

            Point preP3 = new Point(Position.X + Width, Position.Y + Height);

            Point preP4 = new Point(Position.X, Position.Y + Height);


            Point preRotationCenter = CalculateMiddle(preP1, preP3);
            if (LabelEntity != null && LabelEntity.RotationAnchor == PositionPoint.UpperLeft)
            {
                preRotationCenter = preP1;
            }

            Matrix matrix = new Matrix();
            // Undoes the rotation so the anchor lies in the unrotated frame, where X and Y scaling
            // map directly onto width and height.
            matrix.RotateAt(-Rotation, preRotationCenter.X, preRotationCenter.Y);

            Point preRotateAnchorPoint = matrix.Transform(anchorPoint);

            matrix = new Matrix();
            // Translation is applied before scaling, so each corner becomes its offset from the
            // anchor multiplied by the factors.
            matrix.Translate(-preRotateAnchorPoint.X, -preRotateAnchorPoint.Y);
            matrix.Scale(resizeX, resizeY);

            preP1 = matrix.Transform(preP1);
            preP2 = matrix.Transform(preP2);
            preP3 = matrix.Transform(preP3);
            preP4 = matrix.Transform(preP4);

            Point preCenterAfterRotate = CalculateMiddle(preP1, preP3);
            if (LabelEntity != null && LabelEntity.RotationAnchor == PositionPoint.UpperLeft)
            {
                preCenterAfterRotate = preP1;
            }

            matrix = new Matrix();
            matrix.RotateAt(Rotation, preCenterAfterRotate.X, preCenterAfterRotate.Y);

            // With Rotation 0 this is (0,0), so shapeOffset equals the anchor and offset is zero.
            Point newCenter = matrix.Transform(new Point(0, 0));

            Vector shapeOffset = new Vector(preRotateAnchorPoint.X + newCenter.X, preRotateAnchorPoint.Y + newCenter.Y);

            Vector offset = new Vector(anchorPoint.X, anchorPoint.Y) - shapeOffset;

            Vector newOffset = new Vector(preRotateAnchorPoint.X, preRotateAnchorPoint.Y);

            // Moves the scaled corners back so the anchor returns to its unrotated position.
            preP1 = preP1 + newOffset;
            preP2 = preP2 + newOffset;
            preP3 = preP3 + newOffset;
            preP4 = preP4 + newOffset;
            Point postRotationCenterBeforOffset = CalculateMiddle(preP1, preP3);
            if (LabelEntity != null && LabelEntity.RotationAnchor == PositionPoint.UpperLeft)
            {
                postRotationCenterBeforOffset = preP1;
            }

            matrix = new Matrix();
            // Rotates about the new pivot and applies the offset, then unrotates about the shifted
            // pivot to get the top-left corner in the unrotated frame that Position stores.
            matrix.RotateAt(Rotation, postRotationCenterBeforOffset.X, postRotationCenterBeforOffset.Y);
            matrix.Translate(offset.X, offset.Y);
            Point newTopLeft = postRotationCenterBeforOffset + offset;

            matrix.RotateAt(-Rotation, newTopLeft.X, newTopLeft.Y);
            Point  p1NoRotationWithOffset = matrix.Transform(preP1);


            Position = p1NoRotationWithOffset;
            // Size is taken from the corners before the final rotation, so Width and Height stay
            // in the shape's own frame.
            Height = preP3.Y - preP1.Y;
            Width = preP3.X - preP1.X;

            // Writes the result to LabelEntity by default; SelectionShapePreview overrides this
            // hook to resize its children.
            OnApplyResizing(resizeX, resizeY, anchorPoint);
        }

        protected virtual void OnApplyResizing(double resizeX, double resizeY, Point anchorPoint)
        {
            // Requires LabelEntity to be set; converts the dot geometry back to inches.
            LabelEntity.Position = Position.DotsToInches();
            LabelEntity.Height = Height.DotsToInches();
            LabelEntity.Width = Width.DotsToInches();
        }

        /// <summary>
        /// A variant of Resize that also rejects zero factors and always pivots on the centre,
        /// regardless of RotationAnchor.
        /// </summary>
        public virtual void _Resize(double resizeX, double resizeY, Point anchorPoint)
        {
            #region Parameters validation
            if (resizeX <= 0)
            {
                throw new ArgumentOutOfRangeException("resizeX");
            }
            if (resizeY <= 0)
            {
                throw new ArgumentOutOfRangeException("resizeY");
            }
            #endregion

            RotateResizeing(ref resizeX, ref resizeY);

            Point p1 = Position;

            Point p2 = new Point(Position.X + Width, Position.Y);

            Point p3 = new Point(Position.X + Width, Position.Y + Height);

            Point p4 = new Point(Position.X, Position.Y + Height);

            Point middle = CalculateMiddle(p1, p3);

            Matrix matrix = Matrix.Identity;
            matrix.RotateAt(-Rotation, middle.X, middle.Y);
            Point cpBeforeRotation = matrix.Transform(anchorPoint);

            RotateTransform reverseTransform = new RotateTransform(-Rotation, middle.X, middle.Y);
            Point cpAfterReverseTransform = reverseTransform.Transform(anchorPoint);

            // Puts the unrotated anchor at the origin so that component-wise scaling below keeps
            // it fixed; the corners are moved back afterwards.
            p1.Offset(-cpAfterReverseTransform.X, -cpAfterReverseTransform.Y);
            p2.Offset(-cpAfterReverseTransform.X, -cpAfterReverseTransform.Y);
            p3.Offset(-cpAfterReverseTransform.X, -cpAfterReverseTransform.Y);
            p4.Offset(-cpAfterReverseTransform.X, -cpAfterReverseTransform.Y);

            p1.X *= resizeX;
            p1.Y *= resizeY;
            p2.X *= resizeX;
            p2.Y *= resizeY;
            p3.X *= resizeX;
            p3.Y *= resizeY;
            p4.X *= resizeX;
            p4.Y *= resizeY;

            Point middle2 = CalculateMiddle(p1, p3);

            RotateTransform rotateTransform = new RotateTransform(Rotation, middle2.X, middle2.Y);

            Point newCenter = rotateTransform.Transform(new Point(0, 0));
            Point shapeOffset = new Point(cpAfterReverseTransform.X + newCenter.X, cpAfterReverseTransform.Y + newCenter.Y);

            Point offset = new Point(anchorPoint.X - shapeOffset.X, anchorPoint.Y - shapeOffset.Y);

            p1.Offset(cpAfterReverseTransform.X, cpAfterReverseTransform.Y);
            p2.Offset(cpAfterReverseTransform.X, cpAfterReverseTransform.Y);
            p3.Offset(cpAfterReverseTransform.X, cpAfterReverseTransform.Y);
            p4.Offset(cpAfterReverseTransform.X, cpAfterReverseTransform.Y);

            Point middle3 = CalculateMiddle(p1, p3);

            var rotateMatrix = new RotateTransform(Rotation, middle3.X, middle3.Y);

            Point p1R = rotateMatrix.Transform(p1);
            Point p2R = rotateMatrix.Transform(p2);
            Point p3R = rotateMatrix.Transform(p3);
            Point p4R = rotateMatrix.Transform(p4);

            Point p1RO = new Point(p1R.X + offset.X, p1R.Y + offset.Y);
            Point p2RO = new Point(p2R.X + offset.X, p2R.Y + offset.Y);
            Point p3RO = new Point(p3R.X + offset.X, p3R.Y + offset.Y);
            Point p4RO = new Point(p4R.X + offset.X, p4R.Y + offset.Y);


            // The pivot shifted by the same offset as the corners, so unrotating about it returns
            // the top-left corner in the shape's own frame.
            Point middle4 = new Point(middle3.X + offset.X, middle3.Y + offset.Y);
            var reverseRotateMatrix = new RotateTransform(-Rotation, middle4.X, middle4.Y);

            Point p1No = reverseRotateMatrix.Transform(p1RO);

            Position = p1No;
            Height = p3.Y - p1.Y;
            Width = p3.X - p1.X;

            OnApplyResizing(resizeX, resizeY, anchorPoint);
        }

        /// <summary>
        /// Snaps Rotation to a quarter turn and rotates the factor pair by it. For example,
        /// Rotation 100 snaps to 90, and (2,1) becomes (1,2). Abs keeps the factors positive at 180
        /// and 270, where sine or cosine is negative. A negative angle keeps its sign under %, so
        /// it takes the first branch and is treated as 0.
        /// </summary>
        private void RotateResizeing(ref double resizeX, ref double resizeY)
        {
            double rotation = Rotation % 360;

            if (rotation < 45)
            {
                rotation = 0;
            }
            else if (rotation < 135)
            {
                rotation = 90;
            }
            else if (rotation < 225)
            {
                rotation = 180;
            }
            else if (rotation < 315)
            {
                rotation = 270;
            }
            else
            {
                rotation = 0;
            }

            double rotationInRadian = Math.PI * rotation / 180;

            double rotatedX = resizeX * Math.Cos(rotationInRadian) + resizeY * Math.Sin(rotationInRadian);
            double rotatedY = resizeX * Math.Sin(rotationInRadian) + resizeY * Math.Cos(rotationInRadian);
            resizeX = Math.Abs(rotatedX);
            resizeY = Math.Abs(rotatedY);

        }

        protected Point CalculateMiddle(Point point1, Point point2)
        {
            // Midpoint of the box spanned by two points given in either order; for example,
            // (10,10) and (110,60) give (60,35).
            return new Point(Math.Min(point1.X, point2.X) + Math.Abs(point1.X - point2.X) / 2, Math.Min(point1.Y, point2.Y) + Math.Abs(point1.Y - point2.Y) / 2);
        }
    }
}
