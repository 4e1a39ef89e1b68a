// Written for the build: the UI-automation peer of the Manage Files grid.
using System.Windows.Automation.Peers;

namespace TORVOVO.ManageFiles.App
{
    public class ManageFilesDataGridAutomationPeer : UserControlAutomationPeer
    {
        public ManageFilesDataGridAutomationPeer(ManageFilesDataGrid owner)
            : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            return nameof(ManageFilesDataGrid);
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.DataGrid;
        }
    }
}
