// Written for the build: the printer list's code-behind; the grid's edit handlers are PrinterGridView's.
namespace TORVOVO.NetworkPrinters.App
{
    public partial class NetworkPrintersView : PrinterGridView
    {
        public NetworkPrintersView()
        {
            InitializeComponent();
        }
    }
}
