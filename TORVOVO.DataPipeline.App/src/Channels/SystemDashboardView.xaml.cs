/*
 * Code-behind for a WPF dashboard control: it loads the XAML and exposes the DataContext as a
 * typed SystemDashboardViewModel, returning null when another type is set.
 */
using System.Windows.Controls;

namespace TORVOVO.DataPipeline.App.Channels
{
    /// <summary>
    /// Interaction logic for SystemDashboardView.xaml
    /// </summary>
    public partial class SystemDashboardView : UserControl
    {
        public SystemDashboardView()
        {
            InitializeComponent();
        }

        public SystemDashboardViewModel ViewModel
        {
            get { return this.DataContext as SystemDashboardViewModel; }
            set { this.DataContext = value; }
        }
    }
}
