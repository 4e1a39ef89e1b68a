/*
 * Automation peer for CustomItemsControl and its group items. It exposes a vertical-only Scroll
 * pattern driven by the GraphicPreviewControl items host and reports visual-tree descendants as
 * children. Horizontal values are fixed at 100 and not scrollable. The vertical percent is
 * computed from the host's offset, extent and viewport, and stored when the pattern is requested
 * and after each Scroll call. Group items get nested instances of this same peer, which
 * GraphicThumbnailAutomationPeer looks for to decide visibility.
 */
using GraphicManager.Interfaces;
using System.Collections.Generic;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Automation;
using TORVOVO.Common.Components.Controls.GraphicDialog;

namespace TORVOVO.Common.Components.Controls.GraphicDialog.AutomationPeers
{
    public class CustomItemsControlAutomationPeer : UIElementAutomationPeer, IScrollProvider
    {
        private GraphicPreviewControl _graphicPreviewControl;

        /// <summary>
        /// Read by clients through VerticalScrollPercent and updated only through SetScrollPercent,
        /// so it can lag behind scrolling done outside this peer.
        /// </summary>
        private double _verticalScrollPercent;

        public GraphicPreviewControl GraphicPreviewControl
        {
            get { return _graphicPreviewControl; }
            set { _graphicPreviewControl = value; }
        }

        public double HorizontalScrollPercent
        {
            get { return 100; }
        }

        public double VerticalScrollPercent
        {
            get { return _verticalScrollPercent; }
            set { _verticalScrollPercent = value; }
        }

        public double HorizontalViewSize
        {
            get { return 100; }
        }

        public double VerticalViewSize
        {
            // Viewport as a share of the extent: viewport 400 and extent 1000 give 40. A list that
            // cannot scroll reports the whole view, 100. It needs a non-null
            // GraphicPreviewControl.
            get { return VerticallyScrollable ? GraphicPreviewControl.ViewportHeight / GraphicPreviewControl.ExtentHeight * 100 : 100; }
        }

        public bool HorizontallyScrollable
        {
            get { return false; }
        }

        public bool VerticallyScrollable
        {
            get { return this.GraphicPreviewControl.ExtentHeight > this.GraphicPreviewControl.ViewportHeight; }
        }

        /// <summary>
        /// VerticalOffset / (ExtentHeight - ViewportHeight) * 100. For example, offset 150, extent
        /// 1000 and viewport 400 give 25. A list that cannot scroll gives the no-scroll value.
        /// </summary>
        private double CurrentVerticalScrollPercent
        {
            get { return VerticallyScrollable ? GraphicPreviewControl.VerticalOffset / (GraphicPreviewControl.ExtentHeight - GraphicPreviewControl.ViewportHeight) * 100 : ScrollPatternIdentifiers.NoScroll; }
        }

        public CustomItemsControlAutomationPeer(System.Windows.UIElement owner) : base(owner)
        {
            var customItemControl = owner as CustomItemsControl;
            // The items host is cast to GraphicPreviewControl. All extent, viewport and scroll
            // members read from it. A group item's peer has none.
            GraphicPreviewControl = customItemControl?.ItemsHost as GraphicPreviewControl;
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            // Base children come first, then peers found by walking the visual tree.
            var childItems = base.GetChildrenCore();
            childItems.AddRange(GetChildPeers(Owner));
            return childItems;
        }

        private List<AutomationPeer> GetChildPeers(System.Windows.UIElement element)
        {
            var result = new List<AutomationPeer>();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var childElement = VisualTreeHelper.GetChild(element, i) as System.Windows.UIElement;
                if (childElement != null)
                {
                    AutomationPeer automationPeer;
                    // A group item gets a new instance of this peer on every call instead of the
                    // one from CreatePeerForElement. Its ItemsHost cast yields null.
                    if(childElement is GroupItem)
                    {
                        automationPeer = new CustomItemsControlAutomationPeer(childElement);
                    } else
                    {
                        automationPeer = CreatePeerForElement(childElement);
                    }
                    if (automationPeer != null)
                    {
                        result.Add(automationPeer);
                    } else
                    {
                        // An element without a peer is skipped over and its descendants are added
                        // in its place, so they appear as direct children of this peer.
                        result.AddRange(GetChildPeers(childElement));
                    }
                }
            }
            return result;
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Scroll)
            {
                var itemsControl = Owner as ItemsControl;
                if (itemsControl != null)
                {
                    // CreatePeerForElement returns the peer the ItemsControl makes for itself. The
                    // Scroll pattern is offered only when that peer is of this type; otherwise the
                    // base decides.
                    var cp = CreatePeerForElement(itemsControl);
                    if (cp != null && cp is CustomItemsControlAutomationPeer)
                    {
                        // Events raised by the returned peer are reported as coming from this
                        // peer.
                        cp.EventsSource = this;
                        SetScrollPercent(HorizontalScrollPercent, CurrentVerticalScrollPercent);
                        return cp;
                    }
                }
            }
            return base.GetPattern(patternInterface);
        }

        public void Scroll(ScrollAmount horizontalAmount, ScrollAmount verticalAmount)
        {
            // Only the vertical amount is used. Any value not listed, including NoScroll, pages
            // down.
            switch (verticalAmount)
            {
                case ScrollAmount.LargeIncrement:
                    GraphicPreviewControl.PageDown();
                    break;
                case ScrollAmount.LargeDecrement:
                    GraphicPreviewControl.PageUp();
                    break;
                case ScrollAmount.SmallIncrement:
                    GraphicPreviewControl.LineDown();
                    break;
                case ScrollAmount.SmallDecrement:
                    GraphicPreviewControl.LineUp();
                    break;
                default:
                    GraphicPreviewControl.PageDown();
                    break;
            }
            // The stored percent is refreshed after the move, as in GetPattern.
            SetScrollPercent(HorizontalScrollPercent, CurrentVerticalScrollPercent);
        }

        /// <summary>
        /// Records the vertical value only. It does not move the view, and the horizontal value is
        /// ignored.
        /// </summary>
        public void SetScrollPercent(double horizontalPercent, double verticalPercent)
        {
            VerticalScrollPercent = verticalPercent;
        }
    }
}
