/*
 * Exposes the editor control to UI Automation as a pane named "LabelEditor", whose children are
 * the peers of the LabelSurface elements found in the editor surface's visual tree.
 * GetChildrenCore walks that tree depth first and stops descending at each LabelSurface, so a
 * surface nested inside another one is not reported. Scroll pattern requests are answered by the
 * peer of the editor surface's scroll owner, with this peer set as its events source.
 */
namespace PrintEngine.LabelEditor
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Media;

    public class EditorControlAutomationPeer : UserControlAutomationPeer
    {
        private EditorControl EditorControl
        {
            // The constructor only accepts an EditorControl, so this cast of Owner holds for every
            // instance.
            get { return (EditorControl)Owner; }
        }

        public EditorControlAutomationPeer(EditorControl owner)
            : base(owner)
        {
        }

        protected override string GetNameCore()
        {
            return "LabelEditor";
        }

        protected override string GetLocalizedControlTypeCore()
        {
            return @"editor control";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Pane;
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
        /// For the Scroll pattern, returns the peer of the editor surface's scroll owner.
        /// </summary>
        /// <param name="patternInterface"></param>
        /// <returns></returns>
        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Scroll)
            {
                // Without an editor surface or a scroll owner, the request falls through to the
                // base class like any other pattern.
                if (EditorControl.EditorSurface != null && EditorControl.EditorSurface.ScrollOwner != null)
                {
                    AutomationPeer elementAutomationPeer = UIElementAutomationPeer.CreatePeerForElement(EditorControl.EditorSurface.ScrollOwner);
                    if (elementAutomationPeer == null)
                    {
                        // If no peer can be created for the scroll owner, null is returned and the
                        // base class is not consulted.
                        return null;
                    }
                    // Scroll events raised through the scroll owner's peer then appear to come
                    // from the editor control.
                    elementAutomationPeer.EventsSource = this;
                    return elementAutomationPeer;
                }
            }
            return base.GetPattern(patternInterface);
        }   // GetPattern

        // Return the Automation Peers of the label surfaces
        protected override List<AutomationPeer> GetChildrenCore()
        {
            List<AutomationPeer> peerChildren = new List<AutomationPeer>();
            EditorSurface editorSurface = EditorControl.EditorSurface;

            if (editorSurface == null)
            {
                // An empty list, not null, is returned while no editor surface is attached.
                return peerChildren;
            }
            
            AddLabelSurfacePeers(editorSurface, peerChildren);
            
            return peerChildren;
        }

        // Helper method to find all LabelSurface elements in the visual tree
        private void AddLabelSurfacePeers(DependencyObject parent, ICollection<AutomationPeer> children)
        {
            if (parent == null)
            {
                return;
            }

            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            // Children are visited in visual order, so the surfaces' peers keep the order they
            // have in the tree.
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                // If this child is a LabelSurface, create an automation peer for it
                if (child is LabelSurface labelSurface)
                {
                    AutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(labelSurface);
                    // A surface whose peer can't be created is left out, and its subtree is not
                    // searched either.
                    if (peer != null)
                    {
                        children.Add(peer);
                    }
                }
                else
                {
                    // Recursively search for LabelSurface elements in this child's subtree
                    AddLabelSurfacePeers(child, children);
                }
            }
        }
    }
}
