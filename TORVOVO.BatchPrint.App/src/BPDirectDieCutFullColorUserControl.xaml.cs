/*
 * Code-behind for a WPF user control whose constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace TORVOVO.BatchPrint.App
{
    /// <summary>
    /// Interaction logic for BPDirectDieCutFullColorUserControl.xaml
    /// </summary>
    public partial class BPDirectDieCutFullColorUserControl : UserControl
    {
        public BPDirectDieCutFullColorUserControl()
        {
            this.InitializeComponent();
        }
    }
}
