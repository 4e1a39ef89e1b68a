using System.Windows.Controls;

namespace TORVOVO.DataPipeline.App.Channels
{
    /// <summary>
    /// Interaction logic for ChannelView.xaml
    /// </summary>
    public partial class ChannelView : UserControl
    {
        public ChannelView()
        {
            InitializeComponent();
        }
    }
}
