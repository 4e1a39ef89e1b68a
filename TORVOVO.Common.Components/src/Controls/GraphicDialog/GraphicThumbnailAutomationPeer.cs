/*
 * Automation peer for GraphicThumbnail that names the element by its image file path and offers no
 * Value pattern. It counts as offscreen when its bounds do not meet those of the nearest enclosing
 * CustomItemsControlAutomationPeer.
 */
using System.Windows.Automation.Peers;
using TORVOVO.Common.Components.Controls.GraphicDialog.AutomationPeers;
using System.Windows.Media.Effects;

namespace TORVOVO.Common.Components.Controls.GraphicDialog
{
    public class GraphicThumbnailAutomationPeer : FrameworkElementAutomationPeer
    {
        private GraphicThumbnail Control
        {
            get
            {
                return (GraphicThumbnail)Owner;
            }
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            // Returns no Value pattern even where the base would supply one.
            if (patternInterface == PatternInterface.Value)
                return null;

            return base.GetPattern(patternInterface);
        }

        protected override string GetClassNameCore()
        {
            return Owner.GetType().Name;
        }

        protected override string GetNameCore()
        {
            if (Control != null)
            {
                return Control.GetImageFilePath();
            }
            return base.GetNameCore();
        }

        public GraphicThumbnailAutomationPeer(System.Windows.FrameworkElement owner) : base(owner)
        {
        }

        /// <summary>
        /// Checks the parent and up to five more ancestors, six peers in all. The first
        /// CustomItemsControlAutomationPeer found decides: a rectangle that does not meet the
        /// list's rectangle, an empty one included, is offscreen. If none is found, or the chain
        /// ends, the base decides.
        /// </summary>
        protected override bool IsOffscreenCore()
        {
            AutomationPeer parentPeer = GetParent();
            for(int i = 5; i >=0; i--)
            {
                if (parentPeer is CustomItemsControlAutomationPeer)
                {
                    if(this.GetBoundingRectangleCore().IntersectsWith(parentPeer.GetBoundingRectangle()))
                    {
                        return false;
                    }else
                    {
                        return true;
                    }
                }
                else if (parentPeer != null)
                {
                    parentPeer = parentPeer.GetParent();
                }
            }
            return base.IsOffscreenCore();
        }
    }
}
