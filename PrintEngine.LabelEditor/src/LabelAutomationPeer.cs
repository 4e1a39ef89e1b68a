/*
 * Exposes a Label to UI Automation as a group named "Side" plus its one-based position in the
 * parent label surface. The group supports both selection patterns. Its children are its shapes'
 * peers, each followed by the peers of that shape's adorners and of everything below those
 * adorners, flattened into one list. Selecting a label makes its region the editor surface's
 * active region. The item status string packs zone bounds, colour, zone count and view rotation
 * for automated checks. The editor surface is found by walking up the visual tree each time, so
 * selection needs the label to be inside an EditorSurface.
 */
namespace PrintEngine.LabelEditor
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using PrintEngine.UI.Common.Utils;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Automation.Provider;
    using System.Windows.Documents;

    public class LabelAutomationPeer : FrameworkElementAutomationPeer, ISelectionProvider, ISelectionItemProvider
    {
        private Label Label
        {
            get { return (Label)Owner; }
        }

        private LabelSurface LabelSurface
        {
            // The cast assumes the label's parent surface is a LabelSurface; SelectionContainer
            // relies on it being null when not yet assigned.
            get { return (LabelSurface)this.Label.ParentLabelSurface; }
        }

        private EditorSurface ParentEditorSurface
        {
            get { return VisualUtils.FindAncestor(Label, typeof(EditorSurface)) as EditorSurface; }
        }

        public LabelAutomationPeer(Label label)
            : base(label)
        {
        }

        protected override string GetClassNameCore()
        {
            return this.Label.GetType().Name;
        }

        protected override string GetNameCore()
        {
            //we need to return (index + 1) since label surface 
            //number is 1 based  
            int nLabelNumber = Label.ParentLabelSurface.Labels.IndexOf(this.Label) + 1;
            // For example, the label at index 2 is named "Side3"; a label missing from the list
            // gets IndexOf -1 and is named "Side0".
            return @"Side" + nLabelNumber.ToString();
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Group;
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            // Both patterns are served by this peer, which acts as its own selection container and
            // selection item.
            if (patternInterface == PatternInterface.Selection || patternInterface == PatternInterface.SelectionItem)
            {
                return this;
            }

            return base.GetPattern(patternInterface);
        }

        protected override string GetLocalizedControlTypeCore()
        {
            return @"label";
        }

        protected override bool IsControlElementCore()
        {
            return true;
        }

        protected override bool IsContentElementCore()
        {
            return true;
        }

        /// <summary>
        /// Describes this label for UI automation verification.
        /// For each zone the bounds in inches (left, top, width, height, rounded to 3 decimals)
        /// are listed, followed by the label's background color, the number of zones
        /// and the label view rotation.
        /// </summary>
        /// <returns>
        /// Returns a string with the zone bounds, the label's background color,
        /// the number of zones and the view rotation.
        /// </returns>
        protected override string GetItemStatusCore()
        {
            // Without a label the status is the empty string.
            string itemStatus = string.Empty;
            
            if (Label != null)
            {
                Label outerLabel = Label;

                int nZone = 1;

                StringBuilder sb = new StringBuilder();
                foreach (var zone in outerLabel.Zones)
                {
                    // A label with one zone yields, for example, "<Zone1Bounds> 0.5 0.25 2
                    // 1,<BackColor> ...,<ZoneCount> 1,<ViewRotation> 90".
                    sb.Append(@"<Zone" + nZone + @"Bounds> ");

                    // Math.Round with no mode rounds midpoints to even, and Convert.ToString uses
                    // the current culture, so the decimal separator follows the machine's
                    // settings.
                    sb.Append(System.Convert.ToString(System.Math.Round(zone.BoundsRectInInches.Left, 3)));
                    sb.Append(@" ");
                    sb.Append(System.Convert.ToString(System.Math.Round(zone.BoundsRectInInches.Top, 3)));
                    sb.Append(@" ");
                    sb.Append(System.Convert.ToString(System.Math.Round(zone.BoundsRectInInches.Width, 3)));
                    sb.Append(@" ");
                    sb.Append(System.Convert.ToString(System.Math.Round(zone.BoundsRectInInches.Height, 3)));
                    sb.Append(@",");
                    nZone += 1;
                }
                
                sb.Append(@"<BackColor> ");
                sb.Append(outerLabel.LabelColor.ToString());
                sb.Append(@",<ZoneCount> ");
                sb.Append(outerLabel.Zones.Count.ToString());
                sb.Append(@",<ViewRotation> ");
                // A label with no editor surface properties reports a rotation of 0.
                double viewRotation = outerLabel.EditorSurfaceProperties != null ? outerLabel.EditorSurfaceProperties.LabelViewRotation : 0;
                sb.Append(viewRotation);

                itemStatus = sb.ToString();
            }

            return itemStatus;
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            List<AutomationPeer> children = new List<AutomationPeer>();

            // Shapes that are not UI elements contribute no peer and no adorner peers.
            foreach (IShape labelShape in Label.GetShapes())
            {
                // Only shapes that are UI elements have automation peers
                UIElement labelUIElement = labelShape as UIElement; 
                if (labelUIElement != null)
                {
                    AutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(labelUIElement);
                    if (peer != null)
                    {
                        children.Add(peer);
                    }

                    // A shape that isn't connected to a presentation source is skipped for
                    // adorners, because the adorner layer is only looked up for connected
                    // elements.
                    PresentationSource source = PresentationSource.FromVisual(labelUIElement);
                    if (source != null)
                    {
                        //  Add adorner
                        AdornerLayer aLayer = AdornerLayer.GetAdornerLayer(labelUIElement);
                        if (aLayer != null)
                        {
                            // GetAdorners returns null when the element has no adorners, so the
                            // null check covers shapes without resize handles.
                            Adorner[] adrs = aLayer.GetAdorners(labelUIElement);
                            if (adrs != null)
                            {
                                foreach (Adorner adr in adrs)
                                {
                                    AutomationPeer resizingAdornerPeer = UIElementAutomationPeer.CreatePeerForElement(adr);
                                    if (resizingAdornerPeer != null)
                                    {
                                        children.Add(resizingAdornerPeer);
                                        // Each adorner's whole peer subtree is appended to the
                                        // same flat list right after the adorner itself.
                                        AddDescendantPeers(resizingAdornerPeer, children);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return children;
        }

        private static void AddDescendantPeers(AutomationPeer parentPeer, List<AutomationPeer> children)
        {
            List<AutomationPeer> peerChildren;

            try
            {
                peerChildren = parentPeer.GetChildren();
            }
            catch (System.InvalidOperationException)
            {
                return;
            }

            if (peerChildren == null)
            {
                return;
            }

            // Depth-first pre-order: each child comes before its own descendants.
            foreach (AutomationPeer peerChild in peerChildren)
            {
                children.Add(peerChild);
                AddDescendantPeers(peerChild, children);
            }
        }

        #region ISelectionProvider Members

        public bool CanSelectMultiple
        {
            get { return true; }
        }

        public IRawElementProviderSimple[] GetSelection()
        {
            // FromElement only returns a peer that already exists; the cast assumes every shape in
            // the selection group is a UIElement.
            return this.Label.SelectionGroup.Shapes.Select(s => this.ProviderFromPeer(UIElementAutomationPeer.FromElement((UIElement)s))).ToArray();
        }

        public bool IsSelectionRequired
        {
            get { return false; }
        }

        #endregion

        #region ISelectionItemProvider Members

        public bool IsSelected
        {
            // Selection is decided by region identity, so all labels sharing the active region
            // report themselves as selected.
            get { return this.ParentEditorSurface.ActiveRegion == this.Label.Region; }
        }

        public virtual void Select()
        {
            // Select changes the editor's active region rather than any selection state on the
            // label itself.
            this.ParentEditorSurface.ActiveRegion = this.Label.Region;
        }

        public void AddToSelection()
        {
            // Changing the selection is only possible through Select; adding and removing always
            // throw.
            throw new System.InvalidOperationException(@"Adding a label to the selection is not supported.");
        }

        public void RemoveFromSelection()
        {
            throw new System.InvalidOperationException(@"Removing a label from the selection is not supported.");
        }

        public IRawElementProviderSimple SelectionContainer
        {
            get
            {
                // Check just to make sure the surface has been assigned
                if (LabelSurface == null)
                {
                    // Without a label surface there is no container to report.
                    return null;
                }

                // The container is the peer of the label's own surface.
                return ProviderFromPeer(UIElementAutomationPeer.FromElement(LabelSurface));
            }
        }

        #endregion
    }
}
