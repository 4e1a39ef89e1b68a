/*
 * Code-behind for a printer check view; it only loads its XAML-defined content.
 */
using System.Windows.Controls;


namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Printer Check Control
    /// </summary>
    public partial class PrinterInfoCheckControl : UserControl
    {
        public PrinterInfoCheckControl()
        {
            InitializeComponent();
        }
    }
}
