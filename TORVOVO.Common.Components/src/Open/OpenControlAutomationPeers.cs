// Written for the build: the automation peers of the open-file page and of its recent-files tabs
// (local, cloud and LabelMark files), which report the control's class name to UI automation.
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace TORVOVO.Common.Components.Controls.OpenControl
{
    public class OpenControlAutomationPeer : UserControlAutomationPeer
    {
        public OpenControlAutomationPeer(OpenFileControl owner)
            : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            return Owner.GetType().Name;
        }
    }
}

namespace TORVOVO.Common.Components.OpenControl.OpenControlTabContent
{
    public class OpenRecentFilesAutomationPeer : UserControlAutomationPeer
    {
        public OpenRecentFilesAutomationPeer(UserControl owner)
            : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            return Owner.GetType().Name;
        }
    }
}
