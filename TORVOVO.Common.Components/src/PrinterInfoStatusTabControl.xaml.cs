using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for PrinterInfoStatusTabControl.xaml
    /// </summary>
    public partial class PrinterInfoStatusTabControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PrinterInfoStatusTabControl"/> class.
        /// </summary>
        public PrinterInfoStatusTabControl()
        {
            // This control has no code-behind logic; the constructor only loads the XAML.
            InitializeComponent();
        }
    }
}
