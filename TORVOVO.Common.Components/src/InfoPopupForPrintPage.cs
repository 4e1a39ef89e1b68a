/*
 * Code-behind for the print page info popup, whose OK button tells its host that the dialog was
 * accepted by setting a true result.
 */
using System.Windows;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for InfoPopupForPrintPage.xaml
    /// </summary>
    public partial class InfoPopupForPrintPage
    {
        public InfoPopupForPrintPage()
        {
            InitializeComponent();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            Host.DialogResult = true;
        }
    }
}
