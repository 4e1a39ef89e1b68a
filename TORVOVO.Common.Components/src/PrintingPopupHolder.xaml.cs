/*
 * A host control that exposes the PrintingPopup named printingPopup in its XAML, so callers can
 * reach it.
 */
namespace TORVOVO.Common.Components
{
    using System.Windows.Controls;

    public partial class PrintingPopupHolder : UserControl
    {
        public PrintingPopup PrintingPopupControl
        {
            get { return this.printingPopup; }
        }

        public PrintingPopupHolder()
        {
            this.InitializeComponent();
        }
    }
}
