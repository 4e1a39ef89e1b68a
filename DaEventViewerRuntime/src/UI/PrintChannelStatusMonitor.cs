namespace DaEventViewerRuntime.UI
{
    /// <summary>
    /// Interaction logic for PrintChannelStatusMonitor.xaml
    /// </summary>
    public partial class PrintChannelStatusMonitor
    {
        /// <summary>
        /// Layout and bindings are defined entirely in XAML.
        /// </summary>
        public PrintChannelStatusMonitor()
        {
            InitializeComponent();
        }
    }
}
