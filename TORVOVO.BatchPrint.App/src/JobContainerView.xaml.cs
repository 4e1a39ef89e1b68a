/*
 * Code-behind for the job container user control; its constructor only loads the XAML-defined
 * content.
 */
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.BatchPrint.App
{
    /// <summary>
    /// Interaction logic for JobContainerView.xaml
    /// </summary>
    public partial class JobContainerView : UserControl
    {
        public JobContainerView()
        {
            InitializeComponent();
        }
    }
    
}
