using System.Windows.Controls;

namespace TORVOVO.BatchPrint.App
{
    /// <summary>
    /// Interaction logic for PrintModeUC.xaml
    /// </summary>
    public partial class PrintModeUC : UserControl
    {
        /// <summary>
        /// Layout-only wrapper around PrintModeControl; the constructor just loads the XAML.
        /// </summary>
        public PrintModeUC()
        {
            this.InitializeComponent();
        }
    }
}
