using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using PrintEngine.UDF;


namespace PrintEngine.LabelEditor
{
    public abstract class HandleBase : Adorner
    {
        /// <summary>
        /// This bubbles up from the handle so that an ancestor can supply the current zoom.
        /// </summary>
        public static readonly RoutedEvent GetZoomFactorEvent = 
            EventManager.RegisterRoutedEvent(
                "GetZoomFactor", 
                RoutingStrategy.Bubble, 
                typeof(EventHandler<GetZoomFactorEventArgs>), 
                typeof(HandleBase));

        /// <summary>
        /// Event Handler for Zoom Factor
        /// </summary>
        public event EventHandler<GetZoomFactorEventArgs> GetZoomFactor
        {
            add { AddHandler(HandleBase.GetZoomFactorEvent, value); }
            remove { RemoveHandler(HandleBase.GetZoomFactorEvent, value); }
        }

        /// <summary>
        /// Gets the ResizeTool Guid associated with this Handle
        /// </summary>
        public Guid ResizeTool { get; private set; }

        /// <summary>
        /// Gets and Sets the Handle Type
        /// </summary>
        public HandleType HandleType { get; set; }

        /// <summary>
        /// Gets and Sets the location for the center of this Handle
        /// </summary>
        public Point Location { get; set; }

        /// <summary>
        /// Gets and Sets the Radius for this Handle
        /// </summary>
        public double Radius { get; set; }

        /// <summary>
        /// Gets or Sets a Value whether this handle can be resized
        /// </summary>
        public bool AllowResize { get; set; }

        /// <summary>
        /// Gets and Sets the Handle Color
        /// </summary>
        public Color HandleColor { get; set; }
        
        /// <summary>
        /// Gets and Sets the Anchor Point for all other Handles
        /// </summary>
        public Point AnchorPoint { get; set; }

        /// <summary>
        /// Gets and Sets whether this handle is Locked preventing actions against the handle
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// Gets and Sets whether the height and width should change by the same amount
        /// </summary>
        public bool KeepAspectRatio { get; set; }

        /// <summary>
        /// Gets the current zoom factor
        /// </summary>
        protected double ScaleFactor
        {
            // The zoom is asked for through a bubbling routed event each time this is read. If no
            // ancestor answers, this returns 0, and the divisions by ScaleFactor in measuring and
            // rendering then give infinity.
            get
            {
                GetZoomFactorEventArgs args = new GetZoomFactorEventArgs(GetZoomFactorEvent, this);
                this.RaiseEvent(args);
                if (args.ZoomFactor != null)
                    return args.ZoomFactor.Value / 100;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="adornedElement">The element this Adorner is Adorning</param>
        protected HandleBase(UIElement adornedElement)
            : this(adornedElement, PrintEngine.LabelEditor.ResizeTool.ToolGuid)
        {
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="adornedElement">The element this Adorner is Adorning</param>
        /// <param name="resizeTool">The resize tool Guid for these handles</param>
        protected HandleBase(UIElement adornedElement, Guid resizeTool) : base(adornedElement)
        {
            this.AllowResize = true;
            this.ResizeTool = resizeTool;
        }


        /// <summary>
        /// Creates a Handle Type
        /// </summary>
        /// <param name="handleType">The handle type to create</param>
        /// <param name="adornedElement">The adornment shape this handle is adorning</param>
        /// <returns>A new Handle of given handle type</returns>
        public static HandleBase CreateHandle(HandleType handleType, UIElement adornedElement)
        {
            // Each corner gets the same Corner type. Which corner it is comes from HandleType,
            // which is set separately.
            switch(handleType)
            {
                case HandleType.TopLeft:
                case HandleType.TopRight:
                case HandleType.BottomLeft:
                case HandleType.BottomRight:
                    return new Corner(adornedElement);
                case HandleType.TopCenter:
                    return new Vertical(adornedElement);
                case HandleType.BottomCenter:
                    return new Vertical(adornedElement);
                case HandleType.CenterLeft:
                    return new Horizontal(adornedElement);
                case HandleType.CenterRight:
                    return new Horizontal(adornedElement);
                case HandleType.Move:
                case HandleType.All:
                    return new Move(adornedElement);
                case HandleType.MoveVertex:
                    return new MoveVertex(adornedElement);
                default:
                    throw new NotSupportedException();
            }
        }


        /// <summary>
        /// Determines the position of a handle with respect for the constraints of which way it should stay in relation
        /// to the AnchorPoint
        /// </summary>
        /// <param name="isShapeRotated">Whether the shape is being rotated</param>
        /// <param name="point">The point that is Constrained</param>
        /// <returns>The New Location of the handle after the Constraint is applied</returns>
        public virtual Point Constrain(bool isShapeRotated, Point point)
        {
            return point;
        }


        /// <summary>
        /// Determines Position of Handle, Resize the ShapePreview, and adjust AnchorPoint if necessary
        /// </summary>
        /// <param name="point">The Point that the handle is currently</param>
        /// <param name="shapePreview">The ShapePreview to update</param>
        public virtual void HandleThePreview(Point point, IShapePreview shapePreview)
        {
            HandleThePreview(point, shapePreview, false, Size.Empty);
        }


        /// <summary>
        /// Determines Position of Handle, Resize the ShapePreview, and adjust AnchorPoint if necessary
        /// </summary>
        /// <param name="point">The Point that the handle is currently</param>
        /// <param name="shapePreview">The ShapePreview to update</param>
        /// <param name="constrainObjectsOnLabel">Should the resizing by constrained to the label size</param>
        /// <param name="orientedLabelSize">Rotated Label Size</param>
        public virtual void HandleThePreview(Point point, IShapePreview shapePreview, bool constrainObjectsOnLabel, Size orientedLabelSize)
        {
            Point newLocation = this.Location;

            double scaleX;
            double scaleY;
            // Scale factors are measured against the anchor, so the anchor stays fixed. For
            // example, anchor x=10, handle x=30 and mouse x=50 give scaleX = (50-10)/(30-10) = 2.
            double newMouseVectorX = point.X - this.AnchorPoint.X;
            double newMouseVectorY = point.Y - this.AnchorPoint.Y;

            double oldVectorX = newLocation.X - this.AnchorPoint.X;
            double oldVectorY = newLocation.Y - this.AnchorPoint.Y;

            // A handle lying on the anchor in X has no width to scale, so X stays at 1 rather than
            // dividing by zero.
            if (oldVectorX == 0)
            {
                scaleX = 1;
            }
            else
            {
                scaleX = (newMouseVectorX / oldVectorX);
            }
            // A mouse on the anchor line would give a zero scale and collapse the shape, so X
            // falls back to 1 instead.
            if (newMouseVectorX == 0)
            {
                scaleX = 1;
            }

            if (oldVectorY == 0)
            {
                scaleY = 1;
            }
            else
            {
                scaleY = newMouseVectorY / oldVectorY;
            }
            // Like X, a zero mouse vector leaves the height unchanged rather than scaling it to
            // zero.
            if (newMouseVectorY == 0)
            {
                scaleY = 1;
            }

            // With a fixed aspect ratio the horizontal drag alone drives the resize, and any
            // vertical movement is ignored.
            if (this.KeepAspectRatio == true)
            {
                scaleY = scaleX;
            }

            if (constrainObjectsOnLabel)
            {
                // These give the largest scale that still fits the rotated bounds inside the
                // label. For example, a label 100 wide and bounds 40 wide give maxWidthScale =
                // 2.5.
                double maxWidthScale = orientedLabelSize.Width / shapePreview.RotatedBounds.Width;
                double maxHeightScale = orientedLabelSize.Height / shapePreview.RotatedBounds.Height;

                if (KeepAspectRatio)
                {
                    // Use the Smaller of the max width scale and max height scale or they will change
                    // since the height or width will get modified.
                    double minMaxScale = Math.Min(maxWidthScale, maxHeightScale);
                    // Only growth is capped here. Shrinking, and negative scales from dragging
                    // past the anchor, pass through unchanged.
                    if (scaleX > minMaxScale)
                    {
                        scaleX = minMaxScale;
                        scaleY = minMaxScale;
                    }
                }
                else
                {
                    // Since we are not keeping the aspect ratio we are constraining it to max width or height
                    if (scaleX > maxWidthScale)
                        scaleX = maxWidthScale;

                    if (scaleY > maxHeightScale)
                        scaleY = maxHeightScale;
                }
            }


            // Location is updated only after the resize, so the next drag event measures its old
            // vector from where the handle now is. Location moves to the raw point even when the
            // scale was capped.
            shapePreview.Resize(scaleX, scaleY, AnchorPoint);
            this.Location = point;
        }


        /// <summary>
        /// Callers must ensure oldValue is not the anchor. Landing exactly on the anchor also
        /// counts as crossing, because that would scale to zero.
        /// </summary>
        protected virtual bool DoesValueCrossAnchor(double newValue, double oldValue, double anchor)
        {
            if (anchor == oldValue)
                throw new ArgumentOutOfRangeException("oldValue");

            // Scaling can't go to zero, or the anchor point
            if (anchor == newValue)
                return true;

            // Does it cross the anchor point
            if ((oldValue < anchor) && (newValue > anchor))
                return true;

            if ((oldValue > anchor) && (newValue < anchor))
                return true;

            return false;
        }

        /// <summary>
        /// Calculates a New Value near the anchor point
        /// </summary>
        /// <param name="oldValue">The Old Value (Cannot be the same as the Anchor Value)</param>
        /// <param name="anchor">The Anchor</param>
        /// <returns>The New Value that was calculated</returns>
        protected virtual double CalcValueNearAnchor(double oldValue, double anchor)
        {
            // The result sits 1 unit from the anchor, on the same side as oldValue. For example,
            // anchor 10 and old 30 give 11.
            if (anchor == oldValue)
                throw new ArgumentOutOfRangeException("oldValue");

            double newProposedValue = 0;
            if (anchor < oldValue)
            {
                newProposedValue = (anchor + 1);
            }
            else
            {
                newProposedValue = (anchor - 1);
            }

            return newProposedValue;            
        }


        /// <summary>
        /// Project a point into the line
        /// </summary>
        /// <param name="point1">Starting point of the line to project onto</param>
        /// <param name="point2">Ending Point of the line</param>
        /// <param name="point">Point to project onto the line</param>
        /// <returns>The projected point</returns>
        protected Point CalcClosePointOnLine(Point point1, Point point2, Point point)
        {
            Point projectedPoint = point;
            // If they are really close just return
            double cTolerance = 10 / 1000.0;
            // Nearly horizontal lines, within 0.01 in Y, are snapped to Y directly. This avoids a
            // near-zero slope, which would make the x-intercept below blow up.
            if (point1.Y > point2.Y - cTolerance && point1.Y < point2.Y + cTolerance)
            {
                projectedPoint.Y = point1.Y;
                return projectedPoint;
            }
            // Nearly vertical lines are snapped to X directly, which avoids dividing by a
            // near-zero x2 - x1.
            if (point1.X > point2.X - cTolerance && point1.X < point2.X + cTolerance)
            {
                projectedPoint.X = point1.X;
                return projectedPoint;
            }


            double x0 = point.X;
            double y0 = point.Y;
            double x1 = point1.X;
            double y1 = point1.Y;
            double x2 = point2.X;
            double y2 = point2.Y;

            double m = (y2 - y1) / (x2 - x1);
            double b = y2 - m * x2;

            // ix is where the line meets the point's Y, and iy is where it meets the point's X.
            double ix = (y0 - b) / m;
            double iy = m * x0 + b;

            // Only one coordinate is changed, whichever needs the smaller shift, so the point
            // moves the least distance along one axis.
            if (Math.Abs(ix - x0) < Math.Abs(iy - y0))
            {
                projectedPoint.X = ix;
            }
            else
            {
                projectedPoint.Y = iy;
            }

            return projectedPoint;
        }

        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            // Radius is in screen units. Dividing by the zoom keeps the handle the same size on
            // screen at any zoom.
            double contentSize = this.Radius / ScaleFactor * 2;
            return new System.Windows.Size(contentSize, contentSize);
        }


        protected override System.Windows.Size ArrangeOverride(Size finalSize) 
        {
            return this.DesiredSize;
        }

        /// <summary>
        /// OnRender
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Size size = this.AdornedElement.DesiredSize;
            // Dividing by the zoom keeps the handle the same size on screen at any zoom.
            double x = this.Radius / ScaleFactor;

            // If it's move then make distance the radius, otherwise reduce it because we need room for the resize handles
            if (this.HandleType != HandleType.Move && this.HandleType != HandleType.MoveVertex)
            {
                // On small shapes resize handles shrink to a fifth of the shape's smaller side, so
                // that several of them still fit. For example, a shape 20 high makes the radius at
                // most 4.
                if (size.Height < x * 5)
                {
                    x = size.Height / 5;
                }

                if (size.Width < x * 5)
                {
                    x = size.Width / 5;
                }
            }

            // Handles that cannot resize are drawn white so they look different.
            Color color = (this.AllowResize ? this.HandleColor : Colors.White);

            if (!IsLocked)
            {
                DrawUnlockedHandler(drawingContext, x, color);
            }
            else
            {
                DrawLockedHandler(drawingContext, x, color);
            }
        }

        protected virtual void DrawUnlockedHandler(DrawingContext drawingContext, double radius, System.Windows.Media.Color fillColor)
        {
            drawingContext.DrawEllipse(new SolidColorBrush(fillColor), new System.Windows.Media.Pen(Brushes.Black, 1 / ScaleFactor), this.Location, radius, radius);
        }

        protected virtual void DrawLockedHandler(DrawingContext drawingContext, double radius, System.Windows.Media.Color fillColor)
        {
            // Draw a Lock
            IList<Point> lockPoints;
            PathGeometry lockGeometry = new PathGeometry();
            PathFigure lockFigure = new PathFigure();
            PathFigureCollection lockFigures = new PathFigureCollection();
            PathSegmentCollection lockSegments = new PathSegmentCollection();
            lockFigure.Segments = lockSegments;
            lockFigure.IsClosed = false;
            lockFigure.IsFilled = false;
            lockFigures.Add(lockFigure);
            lockGeometry.Figures = lockFigures;

            // The lock body is 3 radii wide and 1.5 high, with its top edge half a radius above
            // the handle centre.
            Point lockSpot = new Point(this.Location.X - radius * 1.5, this.Location.Y - radius / 2);
            Rect lockBody = new Rect(lockSpot, new Size(radius * 3, radius * 3 / 2));
            System.Windows.Media.Pen fillPen = new System.Windows.Media.Pen(new SolidColorBrush(fillColor), 2 / ScaleFactor);
            System.Windows.Media.Pen outlinePen = new System.Windows.Media.Pen(Brushes.Black, 4 / ScaleFactor);

            // Make an arc for the Lock
            lockPoints = PolyLineHelper.MakeArc(new Point(lockSpot.X + lockBody.Width / 2, lockSpot.Y), lockBody.Width / 2.75, 270, 90, 0.75, 45);

            // Create the padlock shape
            lockFigure.StartPoint = lockPoints[0];
            for (int i = 1; i < lockPoints.Count; i++)
            {
                LineSegment segment = new LineSegment();
                segment.Point = lockPoints[i];
                lockSegments.Add(segment);
            }

            // The arc is stroked twice, a thick black outline first and then a thinner coloured
            // stroke on top, so it shows as a coloured line with a black border.
            drawingContext.DrawGeometry(new SolidColorBrush(fillColor), outlinePen, lockGeometry);
            drawingContext.DrawGeometry(new SolidColorBrush(fillColor), fillPen, lockGeometry);
            drawingContext.DrawRectangle(new SolidColorBrush(fillColor), new System.Windows.Media.Pen(Brushes.Black, 1 / ScaleFactor), lockBody);
        }
    }
}
