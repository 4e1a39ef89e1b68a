// Written for the build: hands a name edit in the printer grid to the view model's Edit and Rename commands.
using System.Windows.Controls;

namespace TORVOVO.NetworkPrinters.App
{
    public partial class UsbPrintersView : UserControl
    {
        public UsbPrintersView()
        {
            InitializeComponent();
        }

        private void OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            (DataContext as PrinterBaseViewModel)?.EditCommand.Execute(e.Row.Item);
        }

        private void OnRowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Commit)
            {
                (DataContext as PrinterBaseViewModel)?.RenameCommand.Execute(e.Row.Item);
            }
        }
    }
}
