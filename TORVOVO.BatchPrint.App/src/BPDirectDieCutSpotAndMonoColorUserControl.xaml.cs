/*
 * Code-behind for a WPF user control; the constructor only loads the XAML content and adds no
 * logic.
 */
using System.Windows.Controls;

namespace TORVOVO.BatchPrint.App
{
    /// <summary>
    /// Interaction logic for BPDirectDieCutSpotAndMonoColorUserControl.xaml
    /// </summary>
    public partial class BPDirectDieCutSpotAndMonoColorUserControl : UserControl
    {
        public BPDirectDieCutSpotAndMonoColorUserControl()
        {
            this.InitializeComponent();
        }
    }
}
