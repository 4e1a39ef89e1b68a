// Written for the build: what the network and USB printer lists share: hands a name edit in the
// printer grid to the view model's Edit and Rename commands.
using System.Windows.Controls;

namespace TORVOVO.NetworkPrinters.App
{
    public class PrinterGridView : UserControl
    {
        protected void OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            (DataContext as PrinterBaseViewModel)?.EditCommand.Execute(e.Row.Item);
        }

        protected void OnRowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Commit)
            {
                (DataContext as PrinterBaseViewModel)?.RenameCommand.Execute(e.Row.Item);
            }
        }
    }
}
