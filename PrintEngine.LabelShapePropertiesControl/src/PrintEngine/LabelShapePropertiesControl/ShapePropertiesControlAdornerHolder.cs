/*
 * Keeps a properties control placed next to a label shape on the editor surface by hosting it in
 * an adorner on the shape. The base holder calls SetZoom and then SetFloatingLocation or
 * SetStaticLocation when the zoom, the control size or the placement changes. This class turns
 * those calls into the presenter's LayoutTransform and Location. Positions come from the shape's
 * rotated bounds in dots, scaled by the surface zoom percentage and offset by a small margin, with
 * a separate branch for view rotations of 90, 180 and 270 and one for any other value. Floating
 * placement shows the control above the shape only when the viewport leaves room for it, while
 * static placement pins it to a chosen corner.
 */
namespace PrintEngine.LabelShapePropertiesControl
{
    using System;
    using PrintEngine.LabelEditor;
    using System.Windows;
    using PrintEngine.LabelProperties.Primitives;
    using System.Windows.Documents;
    using System.Windows.Media;

    public class ShapePropertiesControlAdornerHolder : ShapePropertiesControlHolder
    {
        /// <summary>
        /// Gap kept between the shape's bounds and the control. It is also subtracted from each
        /// free-space measurement.
        /// </summary>
        private const double ControlMargin = 5;
        private AdornerContentPresenter _adornerPresenter;
        private AdornerLayer _adornerLayer;
        /// <summary>
        /// View rotation in degrees, truncated to int when compared. Only 90, 180 and 270 select
        /// their own branches; every other value uses the unrotated layout.
        /// </summary>
        private readonly double _viewRotation;

        public ShapePropertiesControlAdornerHolder(Label label, ShapeBase shape, FrameworkElement control)
            : this(label, shape, control, 0) { }

        public ShapePropertiesControlAdornerHolder(Label label, ShapeBase shape, FrameworkElement control, double viewRotation)
            : base(label, shape, control)
        {
            if (Shape != null)
            {
                // GetAdornerLayer yields null when the shape has no adorner layer above it. In
                // that case the presenter is still created but never added to a layer, and the
                // overrides below keep updating it.
                _adornerLayer = AdornerLayer.GetAdornerLayer(Shape);
                // Adorns the resolved Shape, which is the parent group when the shape is grouped,
                // with the properties control as the presenter's content.
                _adornerPresenter = new AdornerContentPresenter(Shape, ShapePropertiesControl);
                // The field is readonly and assigned only here, so the rotation is fixed for the
                // life of the holder.
                _viewRotation = viewRotation;
            }

            if (_adornerLayer != null && _adornerPresenter != null)
            {
                _adornerLayer.Add(_adornerPresenter);
            }
        }

        protected override void OnContextControlPlacementPointChanged()
        {
            // Forwards the value to the presenter's dependency property, whose metadata marks it
            // as affecting arrange.
            _adornerPresenter.PlacementPoint = ContextControlPlacementPoint;
        }

        protected override void OnVisibilityChanged()
        {
            // Hidden rather than Collapsed keeps the presenter taking part in layout while it is
            // not drawn.
            _adornerPresenter.Visibility = IsVisible ? Visibility.Visible : Visibility.Hidden;
        }

        protected override void SetZoom(double zoomFactor)
        {
            // Builds a fresh group on each call, so the new scale replaces the previous one
            // instead of compounding it. The base passes 100 divided by the surface zoom
            // percentage, for example 0.5 at 200 percent.
            var group = new TransformGroup();
            group.Children.Add(new ScaleTransform(zoomFactor, zoomFactor));

            _adornerPresenter.LayoutTransform = group;
        }
        
        protected override void SetLocation(double x, double y)
        {
            // Assigning Location triggers a new arrange of the presenter, which moves the control.
            _adornerPresenter.Location = new Point(x, y);
        }

        protected override void SetFloatingLocation()
        {
            // Skips placement while the label is not visible, so the previous location stays in
            // effect.
            if (!Label.IsVisible) return;

            // Placement needs the label's position relative to the editor surface, which is taken
            // from the visual tree during the calculation.
            var offset = CalcFloatingLocation();
            SetLocation(offset.X, offset.Y);
        }

        protected override void SetStaticLocation()
        {
            if (!Label.IsVisible) return;

            var offset = CalcStaticLocation();
            SetLocation(offset.X, offset.Y);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _adornerLayer != null && _adornerPresenter != null)
            {
                // Clears the content first so the properties control is no longer a child of the
                // presenter when the presenter leaves the layer.
                _adornerPresenter.Content = null;
                _adornerLayer.Remove(_adornerPresenter);

                // Nulling both fields makes a second Dispose skip this block.
                _adornerPresenter = null;
                _adornerLayer = null;
            }

            base.Dispose(disposing);
        }

        private Point CalcFloatingLocation()
        {
            double shapeControlWidth = 0;
            double shapeControlHeight = 0;

            // Before the control is loaded its actual sizes are not yet set, so it is measured
            // with unlimited space and its DesiredSize is used instead.
            if (!ShapePropertiesControl.IsLoaded)
            {
                ShapePropertiesControl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                shapeControlWidth = ShapePropertiesControl.DesiredSize.Width;
                shapeControlHeight = ShapePropertiesControl.DesiredSize.Height;
            }
            else
            {
                shapeControlWidth = ShapePropertiesControl.ActualWidth;
                shapeControlHeight = ShapePropertiesControl.ActualHeight;
            }

            // SurfaceZoomFactor is a percentage, so a value of 150 becomes a factor of 1.5.
            var zoomFactor = SurfaceZoomFactor / 100.0;
            // The label's origin in surface coordinates. It is used only for the free-space check
            // below; the returned position is built from the bounds alone.
            var shapeRelativePosition = Label.TransformToAncestor(EditorSurface).Transform(new Point(0, 0));
            Rect rotBoundsInDots = CalcRotatedBoundsInDots();

            // The tuple items are, in order, the free space above, below, left of and right of the
            // zoomed shape within the visible viewport.
            var result = CalcAvailableZoomedArea(shapeRelativePosition, rotBoundsInDots, zoomFactor);
            var topSpace = result.Item1;
            var bottomSpace = result.Item2;
            var leftSpace = result.Item3;
            var rightSpace = result.Item4;
            var x = 0.0;
            var y = 0.0;
            // Every rotation branch applies the same rule. When the space above the shape exceeds
            // the control height, the control goes at the zoomed top-left of the bounds, shifted 5
            // to the right and its height plus 1 upward; otherwise x and y stay 0. For example,
            // top-left (40, 60), zoom 2 and height 30 give (85, 89).
            switch ((int)_viewRotation)
            {
                case 90:
                    if (topSpace > shapeControlHeight)
                    {
                        x = rotBoundsInDots.TopLeft.X * zoomFactor + ControlMargin;
                        y = rotBoundsInDots.TopLeft.Y * zoomFactor - (shapeControlHeight + 1);
                    }
                    break;
                case 180:
                    if (topSpace > shapeControlHeight)
                    {
                        x = rotBoundsInDots.TopLeft.X * zoomFactor + ControlMargin;
                        y = rotBoundsInDots.TopLeft.Y * zoomFactor - (shapeControlHeight + 1);
                    }
                    break;
                case 270:
                    if (topSpace > shapeControlHeight)
                    {
                        x = rotBoundsInDots.TopLeft.X * zoomFactor + ControlMargin;
                        y = rotBoundsInDots.TopLeft.Y * zoomFactor - (shapeControlHeight + 1);
                    }
                    break;
                default:
                    if (topSpace > shapeControlHeight)
                    {
                        x = rotBoundsInDots.TopLeft.X * zoomFactor + ControlMargin;
                        y = rotBoundsInDots.TopLeft.Y * zoomFactor - (shapeControlHeight + 1);
                    }
                    break;
            }

            // A result of (0, 0) stands for "no room" and hides the control itself rather than the
            // presenter. Any other position makes the control visible again.
            if (x == 0.0 && y == 0.0)
            {
                ShapePropertiesControl.Visibility = Visibility.Hidden;
            }
            else
            {
                ShapePropertiesControl.Visibility = Visibility.Visible;
            }
            return new Point(x, y);
        }

        /// <summary>
        /// Converts the shape's surface-space edges to zoomed units, then subtracts the scroll
        /// offsets and the margin to get each edge's distance from the matching viewport edge.
        /// Example: absolute top 120, zoom 1.5 and vertical offset 50 give 180 - 50 - 5 = 125 free
        /// above. A negative value means the edge is scrolled out of view.
        /// </summary>
        private Tuple<double, double, double, double> CalcAvailableZoomedArea(Point labelRelativePostion, Rect rotBoundsInDots, double zoomFactor)
        {
            var shapeAbsoluteBound = CalcAbsoluteShapeBounds(labelRelativePostion, rotBoundsInDots);
            var shapeAbsoluteTop = shapeAbsoluteBound.Item1;
            var shapeAbsoluteBottom = shapeAbsoluteBound.Item2;
            var shapeAbsoluteLeft = shapeAbsoluteBound.Item3;
            var shapeAbsoluteRight = shapeAbsoluteBound.Item4;
            var zoomedTop = shapeAbsoluteTop * zoomFactor;
            var zoomedBottom = shapeAbsoluteBottom * zoomFactor;
            var zoomedLeft = shapeAbsoluteLeft * zoomFactor;
            var zoomedRight = shapeAbsoluteRight * zoomFactor;
            var freeSpaceTop = zoomedTop - EditorSurface.VerticalOffset - ControlMargin;
            var freeSpaceBottom = (EditorSurface.VerticalOffset + EditorSurface.ViewportHeight) - zoomedBottom - ControlMargin;
            var freeSpaceLeft = zoomedLeft - EditorSurface.HorizontalOffset - ControlMargin;
            var freeSpaceRight = (EditorSurface.HorizontalOffset + EditorSurface.ViewportWidth) - zoomedRight - ControlMargin;
            return new Tuple<double, double, double, double>(freeSpaceTop, freeSpaceBottom, freeSpaceLeft, freeSpaceRight);
        }

        /// <summary>
        /// Maps the shape's label-relative bounds to top, bottom, left and right edges on the
        /// surface. Without rotation it adds the label's position, so bounds Top 100 with the label
        /// at Y 20 give a top of 120. At 90 and 270 degrees the horizontal extents of the bounds
        /// become the vertical ones and the reverse, and some edges are taken as absolute distances
        /// from the label's position.
        /// </summary>
        private Tuple<double, double, double, double> CalcAbsoluteShapeBounds(Point labelRelativePostion, Rect rotBoundsInDots)
        {
            var top = 0.0;
            var bottom = 0.0;
            var left = 0.0;
            var right = 0.0;
            var viewHeight = 0.0;
            var viewWidth = 0.0;

            switch ((int)_viewRotation)
            {
                // At 90 degrees the shape's left and right edges become top and bottom, shifted by
                // the label's Y. The horizontal edges are distances from the label's X, so the
                // bounds' bottom maps to left.
                case 90:
                    viewHeight = labelRelativePostion.Y;
                    viewWidth = Math.Abs(Label.ActualHeight - labelRelativePostion.X);
                    top = rotBoundsInDots.Left+viewHeight;
                    bottom = rotBoundsInDots.Right + viewHeight;
                    left = Math.Abs(rotBoundsInDots.Bottom-labelRelativePostion.X);
                    right = Math.Abs(rotBoundsInDots.Top- labelRelativePostion.X);
                    break;
                case 180:
                    // At 180 degrees each edge is the absolute distance from the label's position
                    // to the opposite edge of the bounds, so the bounds' bottom gives the top.
                    viewHeight = Math.Abs(Label.ActualHeight - labelRelativePostion.Y);
                    viewWidth = Math.Abs(Label.ActualWidth - labelRelativePostion.X);
                    top = Math.Abs(rotBoundsInDots.Bottom - labelRelativePostion.Y);
                    bottom = Math.Abs(rotBoundsInDots.Top - labelRelativePostion.Y);
                    left = Math.Abs(rotBoundsInDots.Right-labelRelativePostion.X);
                    right = Math.Abs(rotBoundsInDots.Left - labelRelativePostion.X);
                    break;
                case 270:
                    // At 270 degrees the bounds' top and bottom, shifted by the label's X, become
                    // left and right, and the vertical edges are distances from the label's Y.
                    viewWidth = labelRelativePostion.X;
                    viewHeight = Math.Abs(Label.ActualWidth - labelRelativePostion.Y);
                    top = Math.Abs(rotBoundsInDots.Right - labelRelativePostion.Y);
                    bottom = Math.Abs(rotBoundsInDots.Left - labelRelativePostion.Y);
                    left = rotBoundsInDots.Top+viewWidth;
                    right = rotBoundsInDots.Bottom + viewWidth;
                    break;
                default:
                    top = rotBoundsInDots.Top + labelRelativePostion.Y;
                    bottom = rotBoundsInDots.Bottom + labelRelativePostion.Y;
                    left = rotBoundsInDots.Left + labelRelativePostion.X;
                    right = rotBoundsInDots.Right + labelRelativePostion.X;
                    break;
            }
            return new Tuple<double, double, double, double>(top, bottom, left, right);
        }

        /// <summary>
        /// Pins the control to the corner chosen by ShapePlacementPoint. For each view rotation it
        /// picks the bounds corner that matches that corner and shifts it by the margin and, for
        /// some corners, by the control height. Unlike floating placement it ignores viewport space
        /// and never hides the control. A placement value with no case here leaves the result at
        /// (0, 0).
        /// </summary>
        private Point CalcStaticLocation()
        {
            double shapeControlWidth = 0;
            double shapeControlHeight = 0;

            // Uses the same size source as floating placement; only the height is used below.
            if (!ShapePropertiesControl.IsLoaded)
            {
                ShapePropertiesControl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                shapeControlWidth = ShapePropertiesControl.DesiredSize.Width;
                shapeControlHeight = ShapePropertiesControl.DesiredSize.Height;
            }
            else
            {
                shapeControlWidth = ShapePropertiesControl.ActualWidth;
                shapeControlHeight = ShapePropertiesControl.ActualHeight;
            }

            var zoomFactor = SurfaceZoomFactor / 100.0;
            Rect rotBoundsInDots = CalcRotatedBoundsInDots();

            double x = 0;
            double y = 0;

            switch ((int)_viewRotation)
            {
                case 90:
                    switch (ShapePlacementPoint)
                    {
                        case PlacementPoint.TopLeft:
                            x = rotBoundsInDots.BottomLeft.X * zoomFactor - (shapeControlHeight + ControlMargin);
                            y = rotBoundsInDots.BottomLeft.Y * zoomFactor - ControlMargin;
                            break;
                        case PlacementPoint.TopRight:
                            x = rotBoundsInDots.TopLeft.X * zoomFactor - (shapeControlHeight + ControlMargin);
                            y = rotBoundsInDots.TopLeft.Y * zoomFactor - ControlMargin;
                            break;
                        case PlacementPoint.BottomLeft:
                            x = rotBoundsInDots.BottomRight.X * zoomFactor + ControlMargin;
                            y = rotBoundsInDots.BottomRight.Y * zoomFactor - ControlMargin;
                            break;
                        case PlacementPoint.BottomRight:
                            x = rotBoundsInDots.TopRight.X * zoomFactor + ControlMargin;
                            y = rotBoundsInDots.TopRight.Y * zoomFactor - ControlMargin;
                            break;
                    }
                    break;
                case 180:
                    switch (ShapePlacementPoint)
                    {
                        case PlacementPoint.TopLeft:
                            x = rotBoundsInDots.BottomRight.X * zoomFactor - ControlMargin;
                            y = rotBoundsInDots.BottomRight.Y * zoomFactor + (shapeControlHeight + ControlMargin);
                            break;
                        case PlacementPoint.TopRight:
                            x = rotBoundsInDots.BottomLeft.X * zoomFactor - ControlMargin;
                            y = rotBoundsInDots.BottomLeft.Y * zoomFactor + (shapeControlHeight + ControlMargin);
                            break;
                        case PlacementPoint.BottomLeft:
                            x = rotBoundsInDots.TopRight.X * zoomFactor - ControlMargin;
                            y = rotBoundsInDots.TopRight.Y * zoomFactor - ControlMargin;
                            break;
                        case PlacementPoint.BottomRight:
                            x = rotBoundsInDots.TopLeft.X * zoomFactor - ControlMargin;
                            y = rotBoundsInDots.TopLeft.Y * zoomFactor - ControlMargin;
                            break;
                    }
                    break;
                case 270:
                    switch (ShapePlacementPoint)
                    {
                        case PlacementPoint.TopLeft:
                            x = rotBoundsInDots.TopRight.X * zoomFactor + (shapeControlHeight + ControlMargin);
                            y = rotBoundsInDots.TopRight.Y * zoomFactor + ControlMargin;
                            break;
                        case PlacementPoint.TopRight:
                            x = rotBoundsInDots.BottomRight.X * zoomFactor + (shapeControlHeight + ControlMargin);
                            y = rotBoundsInDots.BottomRight.Y * zoomFactor + ControlMargin;
                            break;
                        case PlacementPoint.BottomLeft:
                            x = rotBoundsInDots.TopLeft.X * zoomFactor - ControlMargin;
                            y = rotBoundsInDots.TopLeft.Y * zoomFactor + ControlMargin;
                            break;
                        case PlacementPoint.BottomRight:
                            x = rotBoundsInDots.BottomLeft.X * zoomFactor - ControlMargin;
                            y = rotBoundsInDots.BottomLeft.Y * zoomFactor + ControlMargin;
                            break;
                    }
                    break;
                default:
                    switch (ShapePlacementPoint)
                    {
                        // Default TopLeft puts the control above the top-left corner. For example,
                        // top-left (40, 60), zoom 2 and height 30 give (85, 85).
                        case PlacementPoint.TopLeft:
                            x = rotBoundsInDots.TopLeft.X * zoomFactor + ControlMargin;
                            y = rotBoundsInDots.TopLeft.Y * zoomFactor - (shapeControlHeight + ControlMargin);
                            break;
                        case PlacementPoint.TopRight:
                            x = rotBoundsInDots.TopRight.X * zoomFactor + ControlMargin;
                            y = rotBoundsInDots.TopRight.Y * zoomFactor - (shapeControlHeight + ControlMargin);
                            break;
                        case PlacementPoint.BottomLeft:
                            // Bottom corners sit just below the shape: only the margin is added,
                            // with no control height.
                            x = rotBoundsInDots.BottomLeft.X * zoomFactor + ControlMargin;
                            y = rotBoundsInDots.BottomLeft.Y * zoomFactor + ControlMargin;
                            break;
                        case PlacementPoint.BottomRight:
                            x = rotBoundsInDots.BottomRight.X * zoomFactor + ControlMargin;
                            y = rotBoundsInDots.BottomRight.Y * zoomFactor + ControlMargin;
                            break;
                    }
                    break;
            }
            return new Point(x, y);
        }
    }
}
