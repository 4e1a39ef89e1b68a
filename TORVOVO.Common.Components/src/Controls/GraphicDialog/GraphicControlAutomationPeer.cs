/*
 * Automation peer that reports its owner's runtime type name as the UI Automation class name; the
 * private Control property views the owner as a GraphicControl.
 */
using System.Windows;
using System.Windows.Automation.Peers;

namespace TORVOVO.Common.Components.Controls.GraphicDialog
{
    class GraphicControlAutomationPeer : FrameworkElementAutomationPeer
    {
        private GraphicControl Control
        {
            get
            {
                return (GraphicControl)Owner;
            }
        }

        public GraphicControlAutomationPeer(FrameworkElement owner) : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            return Owner.GetType().Name;
        }
    }
}
