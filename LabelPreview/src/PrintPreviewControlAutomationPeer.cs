/*
 * Exposes the print preview control to UI Automation under a fixed id and name, lists a child peer
 * for its label previews, and implements the Scroll pattern. Scroll requests become the control's
 * line and page moves. After each move, and whenever the Scroll pattern is requested, the
 * horizontal and vertical percentages are recomputed from offset, extent and viewport and cached
 * in two fields. Setting a percentage works through that cache, stepping one line at a time until
 * the cached value reaches the target, so the cache must be refreshed after every step.
 */
using PrintEngine.Common.Framework.Extensions;
using System.Collections.Generic;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Media;

namespace LabelPreview
{
    class PrintPreviewControlAutomationPeer : UIElementAutomationPeer, IScrollProvider
    {
        /// <summary>
        /// Null when the owner is not a PrintPreviewControl, because it comes from an as cast; only
        /// GetPattern checks for that.
        /// </summary>
        PrintPreviewControl PrintPreviewControl;
        /// <summary>
        /// Cached percentages that change only through SetScrollPercentAmounts and the property
        /// setters; setting them does not move the control.
        /// </summary>
        private double _horizontalScrollPercent;
        private double _verticalScrollPercent;

        public PrintPreviewControlAutomationPeer(System.Windows.UIElement owner) : base(owner)
        {
            this.PrintPreviewControl = owner as PrintPreviewControl;
        }

        protected override string GetAutomationIdCore()
        {
            return "PrintPreviewControl";
        }
        
        protected override string GetNameCore()
        {
            return "PrintPreviewControl";
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            List<AutomationPeer> peers = new List<AutomationPeer>();

            // Only direct visual children that are PrintLabelPreview get a peer; other children,
            // and anything nested deeper, are left out. New peers are built on each call.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(PrintPreviewControl); i++)
            {
                var child = VisualTreeHelper.GetChild(PrintPreviewControl, i) as System.Windows.UIElement;
                if(child is PrintLabelPreview)
                {
                    peers.Add(new PrintLabelPreviewAutomationPeer(child as PrintLabelPreview));
                }
            }
            
            return peers;
        }

        public double HorizontalScrollPercent
        {
            get
            {
                return _horizontalScrollPercent;
            }
            set
            {
                _horizontalScrollPercent = value;
            }
        }

        public double VerticalScrollPercent
        {
            get
            {
                return _verticalScrollPercent;
            }
            set
            {
                _verticalScrollPercent = value;
            }
        }

        /// <summary>
        /// This returns the viewport's share of the extent as a percentage, as the Scroll pattern's
        /// view size means.
        /// </summary>
        public double HorizontalViewSize
        {
            get
            {
                return HorizontallyScrollable ? PrintPreviewControl.ViewportWidth / PrintPreviewControl.ExtentWidth * 100 : 100;
            }
        }

        /// <summary>
        /// Same ratio for height: a viewport of 200 over an extent of 500 gives 40, and an axis
        /// that cannot scroll reports 100.
        /// </summary>
        public double VerticalViewSize
        {
            get
            {
                return VerticallyScrollable ? PrintPreviewControl.ViewportHeight / PrintPreviewControl.ExtentHeight * 100 : 100;
            }
        }

        /// <summary>
        /// An axis counts as scrollable only when its extent is strictly larger than its viewport;
        /// equal sizes count as not scrollable.
        /// </summary>
        public bool HorizontallyScrollable
        {
            get
            {
                return PrintPreviewControl.ExtentWidth > PrintPreviewControl.ViewportWidth;
            }
        }

        public bool VerticallyScrollable
        {
            get
            {
                return PrintPreviewControl.ExtentHeight > PrintPreviewControl.ViewportHeight;
            }
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Scroll && PrintPreviewControl != null)
            {
                AutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(PrintPreviewControl);
                // The peer from CreatePeerForElement is returned as the Scroll provider only when
                // it is of this type, with this peer as its event source. This instance's cached
                // percentages are refreshed first, so readers see the current position.
                if (peer != null && peer is PrintPreviewControlAutomationPeer)
                {
                    peer.EventsSource = this;
                    // The percent is offset over scrollable range times 100. When extent does not
                    // exceed viewport the axis reports the no-scroll value.
                    SetScrollPercentAmounts(ScrollPercentOf(PrintPreviewControl.HorizontalOffset, PrintPreviewControl.ExtentWidth, PrintPreviewControl.ViewportWidth), ScrollPercentOf(PrintPreviewControl.VerticalOffset, PrintPreviewControl.ExtentHeight, PrintPreviewControl.ViewportHeight));
                    return peer;
                }
            }
            return base.GetPattern(patternInterface);
        }

        /// <summary>
        /// Vertical moves are applied before horizontal ones, and NoAmount leaves that axis alone.
        /// The cache is refreshed at the end, which the loops in SetScrollPercent rely on to stop.
        /// </summary>
        public void Scroll(ScrollAmount horizontalAmount, ScrollAmount verticalAmount)
        {
            switch (verticalAmount)
            {
                case ScrollAmount.LargeIncrement:
                    PrintPreviewControl.PageDown();
                    break;
                case ScrollAmount.LargeDecrement:
                    PrintPreviewControl.PageUp();
                    break;
                case ScrollAmount.SmallIncrement:
                    PrintPreviewControl.LineDown();
                    break;
                case ScrollAmount.SmallDecrement:
                    PrintPreviewControl.LineUp();
                    break;
                default:
                    break;
            }
            switch (horizontalAmount)
            {
                case ScrollAmount.LargeIncrement:
                    PrintPreviewControl.PageRight();
                    break;
                case ScrollAmount.LargeDecrement:
                    PrintPreviewControl.PageLeft();
                    break;
                case ScrollAmount.SmallIncrement:
                    PrintPreviewControl.LineRight();
                    break;
                case ScrollAmount.SmallDecrement:
                    PrintPreviewControl.LineLeft();
                    break;
                default:
                    break;
            }
            SetScrollPercentAmounts(ScrollPercentOf(PrintPreviewControl.HorizontalOffset, PrintPreviewControl.ExtentWidth, PrintPreviewControl.ViewportWidth), ScrollPercentOf(PrintPreviewControl.VerticalOffset, PrintPreviewControl.ExtentHeight, PrintPreviewControl.ViewportHeight));
        }

        /// <summary>
        /// Example: offset 150, extent 500 and viewport 200 give 150 / 300 * 100 = 50; offset 0
        /// gives 0 and offset 300 gives 100.
        /// </summary>
        private double ScrollPercentOf(double offset, double extent, double viewport)
        {
            return extent > viewport ? offset / (extent - viewport) * 100 : ScrollPatternIdentifiers.NoScroll;
        }

        private void SetScrollPercentAmounts(double horizontalPercent, double verticalPercent)
        {
            HorizontalScrollPercent = horizontalPercent;
            VerticalScrollPercent = verticalPercent;
        }

            /// <summary>
            /// An axis moves only if it can scroll and the request is not NoScroll. The target is
            /// clamped to 0..100. One-line steps then go down while the cache is above the target
            /// and up while it is below, so the result can pass the target by up to one line: from
            /// 40 toward 45 with 3% lines it goes 43, then 46, and stops at 46.
            /// </summary>
            public void SetScrollPercent(double horizontalPercent, double verticalPercent)
        {
            if (HorizontallyScrollable && horizontalPercent != ScrollPatternIdentifiers.NoScroll)
            {
                horizontalPercent = LimitValueToPercentage(horizontalPercent);

                while (_horizontalScrollPercent > horizontalPercent)
                {
                    Scroll(ScrollAmount.SmallDecrement, ScrollAmount.NoAmount);
                }

                while (_horizontalScrollPercent < horizontalPercent)
                {
                    Scroll(ScrollAmount.SmallIncrement, ScrollAmount.NoAmount);
                }

            }

            if (VerticallyScrollable && verticalPercent != ScrollPatternIdentifiers.NoScroll)
            {
                verticalPercent = LimitValueToPercentage(verticalPercent);

                while (_verticalScrollPercent > verticalPercent)
                {
                    Scroll(ScrollAmount.NoAmount, ScrollAmount.SmallDecrement);
                }

                while (_verticalScrollPercent < verticalPercent)
                {
                    Scroll(ScrollAmount.NoAmount, ScrollAmount.SmallIncrement);
                }
            }
        }

        /// <summary>
        /// Clamps to 0..100: -5 becomes 0, 130 becomes 100 and 42 stays 42.
        /// </summary>
        double LimitValueToPercentage(double inputValue)
        {
            if (inputValue < 0)
                return 0;
            if (inputValue > 100)
                return 100;
            return inputValue;
        }
        
    }
}
