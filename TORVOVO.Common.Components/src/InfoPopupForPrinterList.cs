/*
 * Code-behind for the printer list info popup, whose OK button closes it through its host by
 * reporting a true dialog result.
 */
namespace TORVOVO.Common.Components
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for InfoPopupForPrinterList.xaml
    /// </summary>
    public partial class InfoPopupForPrinterList
    {
        public InfoPopupForPrinterList()
        {
            this.InitializeComponent();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            Host.DialogResult = true;
        }
    }
}
