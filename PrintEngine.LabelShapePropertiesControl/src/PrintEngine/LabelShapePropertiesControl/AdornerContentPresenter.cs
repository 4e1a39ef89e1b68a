/*
 * Shows any content in a WPF adorner layer above an element and exposes that content to UI
 * automation. AdornerContentPresenter owns one ContentPresenter as its single visual child. It
 * measures that child without limits and arranges it at the Location offset, so callers move the
 * content by setting Location. AdornerContentPresenterAutomationPeer adds the content's own peer
 * to the adorner's automation children when the content is a UIElement, so automation clients can
 * reach it through the adorner.
 */
namespace PrintEngine.LabelShapePropertiesControl
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;

    public class AdornerContentPresenter : Adorner
    {
        /// <summary>
        /// Holds the presenter as the only visual child. GetVisualChild and VisualChildrenCount
        /// both read from this collection, and the constructor adds exactly one item, so the count
        /// is one.
        /// </summary>
        private readonly VisualCollection m_visuals;
        protected readonly ContentPresenter Presenter;
        /// <summary>
        /// AffectsArrange makes every new Location re-run ArrangeOverride, which is how the
        /// holder's SetLocation moves the content.
        /// </summary>
        public static readonly DependencyProperty LocationProperty = DependencyProperty.Register("Location", typeof(Point), typeof(AdornerContentPresenter), new FrameworkPropertyMetadata(new Point(0, 0), FrameworkPropertyMetadataOptions.AffectsArrange));
        public static readonly DependencyProperty PlacementPointProperty = DependencyProperty.Register("PlacementPoint", typeof(PlacementPoint), typeof(AdornerContentPresenter), new FrameworkPropertyMetadata(PlacementPoint.TopLeft, FrameworkPropertyMetadataOptions.AffectsArrange));

        public Point Location
        {
            get => (Point)GetValue(LocationProperty);
            set => SetValue(LocationProperty, value);
        }

        public PlacementPoint PlacementPoint
        {
            get => (PlacementPoint)GetValue(PlacementPointProperty);
            set => SetValue(PlacementPointProperty, value);
        }

        public object Content
        {
            get => Presenter.Content;
            set => Presenter.Content = value;
        }

        public AdornerContentPresenter(UIElement adornedElement)
            : base(adornedElement)
        {
            m_visuals = new VisualCollection(this);
            Presenter = new ContentPresenter();
            m_visuals.Add(Presenter);
        }

        public AdornerContentPresenter(UIElement adornedElement, object content)
            : this(adornedElement)
        {
            Content = content;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new AdornerContentPresenterAutomationPeer(this);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Measures with unlimited space so the content takes its natural size, and that size
            // becomes the adorner's desired size whatever constraint is passed in.
            Presenter.Measure(new Size(double.MaxValue, double.MaxValue));
            return Presenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Offsets the content by Location from the adorner's origin and gives it the final
            // arrange size. For example, Location (85, 85) puts the content's top-left corner 85
            // units right and 85 units down.
            Presenter.Arrange(new Rect(Location.X, Location.Y, finalSize.Width, finalSize.Height));
            return Presenter.RenderSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return m_visuals[index];
        }
        
        protected override int VisualChildrenCount => m_visuals.Count;
    }


    internal class AdornerContentPresenterAutomationPeer : FrameworkElementAutomationPeer
    {
        public AdornerContentPresenterAutomationPeer(AdornerContentPresenter owner)
            : base(owner)
        { }

        protected override string GetClassNameCore()
        {
            return Owner.GetType().Name;
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            // Keeps the peers the base already finds and falls back to an empty list when the base
            // returns null.
            List<AutomationPeer> result = base.GetChildrenCore() ?? new List<AutomationPeer>();
            // Only UIElement content gets a peer; plain data content adds no child.
            if (((AdornerContentPresenter)Owner).Content is UIElement child)
            {
                AutomationPeer childPeer = UIElementAutomationPeer.CreatePeerForElement(child) ??
                                           UIElementAutomationPeer.CreatePeerForElement(child);
                if (childPeer != null)
                {
                    result.Add(childPeer);
                }
            }

            return result;
        }
    }
}
