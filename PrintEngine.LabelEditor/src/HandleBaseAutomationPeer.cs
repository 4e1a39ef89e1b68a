/*
 * Exposes editor handles to UI Automation. It reports the handle's runtime class name, uses its
 * HandleType as the name and withholds the Value pattern. For handles on a ShapeBase it builds a
 * square centred on the handle's Location, sized from its Radius and the zoom of the enclosing
 * Label, then scales it and shifts it to the handle's screen origin; other handles fall back to
 * the base peer's bounds.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Media;
using PrintEngine.UI.Common.Utils;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    public class HandleBaseAutomationPeer: FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Owner cast to HandleBase; the cast throws if the peer was built for another element
        /// type.
        /// </summary>
        HandleBase Control
        {
            get
            {
                return (HandleBase)this.Owner;
            }
        }

        public HandleBaseAutomationPeer(
             FrameworkElement owner)
            : base(owner)
        { }

        public override object GetPattern(PatternInterface patternInterface)
        {
            // Value is the one pattern withheld; every other pattern comes from the base peer.
            if (patternInterface == PatternInterface.Value)
                return null;
            else
                return base.GetPattern(patternInterface);
        }
        
        protected override string GetClassNameCore()
        {
            return Owner.GetType().Name;
        }

        protected override string  GetNameCore()
        {
            if (this.Control != null)
            {
                return this.Control.HandleType.ToString();
            }
            else
                return base.GetNameCore();
        }
        
        protected override Rect GetBoundingRectangleCore()
        {
            if (this.Control != null)
            {
                var shapeBase = this.Control.AdornedElement as ShapeBase;
                if (shapeBase != null)
                {
                    // PointToScreen below needs the element connected to a presentation source, so
                    // a detached handle reports an empty rectangle.
                    var source = PresentationSource.FromVisual(this.Control);
                    if (source == null)
                        return Rect.Empty;

                    var scale = GetScale(shapeBase);
                    // A zoom of zero or less would give no usable size and would divide by zero in
                    // GetRenderedRadius, so it is rejected here.
                    if (scale <= 0)
                        return Rect.Empty;

                    var r = GetRenderedRadius(scale);

                    var rect = new Rect(new Point(this.Control.Location.X - r, this.Control.Location.Y - r), new System.Windows.Size(r * 2d, r * 2d));
                    var topLeft = this.Control.PointToScreen(new Point(0, 0));
                    var label = VisualUtils.FindAncestor(shapeBase, typeof(Label)) as Label;

                    // Scales the unzoomed square to rendered size, then moves it by the handle's
                    // screen origin; e.g. zoom 200 and Radius 4 give r 2, a 4-unit square, 8 units
                    // on screen.
                    rect = new System.Windows.Media.ScaleTransform(scale, scale)
                            .TransformBounds(rect);
                    rect = new System.Windows.Media.TranslateTransform(topLeft.X, topLeft.Y)
                            .TransformBounds(rect);

                    return rect;
                }
            }

            return base.GetBoundingRectangleCore();
        }

        private double GetScale(ShapeBase shape)
        {
            var label = VisualUtils.FindAncestor(shape, typeof(Label)) as Label;
            if (label == null || label.EditorSurfaceProperties == null)
                return 1.0d;
            // Zoom is divided by 100, so 100 means scale 1; with no Label ancestor or no surface
            // properties, the scale stays 1.
            return label.EditorSurfaceProperties.ZoomFactor / 100.0d;
        }

        private double GetRenderedRadius(double scale)
        {

            // Radius is divided by scale so that scaling back in the bounding rectangle restores
            // it; Radius 6 at scale 1.5 gives r 4.
            var r = this.Control.Radius / scale;
            var size = this.Control.AdornedElement.DesiredSize;
            // Except for move handles, r is capped at a fifth of the adorned element's smaller
            // desired side, e.g. height 10 limits r to 2, so handles on small shapes shrink.
            if (this.Control.HandleType != HandleType.Move &&
                this.Control.HandleType != HandleType.MoveVertex)
            {
                if (size.Height < r * 5)
                    r = size.Height / 5;
                if (size.Width < r * 5)
                    r = size.Width / 5;
            }
            return r;
        }
        

    }
}
