using System.Windows.Controls;

namespace TORVOVO.DataPipeline.App.ChannelSetup;

/// <summary>
/// Interaction logic for BasicChannelSetupView.xaml
/// </summary>
public partial class BasicChannelSetupView : UserControl
{
	/// <summary>
	/// Loads the XAML-defined content for the basic channel setup view.
	/// </summary>
	public BasicChannelSetupView()
	{
		this.InitializeComponent();
	}
}
