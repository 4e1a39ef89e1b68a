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

	/// <summary>
	/// A name typed in the box is checked and saved when the box loses focus.
	/// </summary>
	private void ConfigName_LostFocus(object sender, System.Windows.RoutedEventArgs e)
	{
		(DataContext as ChannelSetupViewModel)?.TextBoxLostFocusCommand.Execute(null);
	}
}
