using System.Windows.Controls;

namespace TORVOVO.DataPipeline.App.ChannelSetup;

/// <summary>
/// Interaction logic for TooltipTileView.xaml
/// </summary>
public partial class TooltipTileView : UserControl
{
	/// <summary>
	/// Loads the XAML-defined content for the tooltip tile.
	/// </summary>
	public TooltipTileView()
	{
		this.InitializeComponent();
	}
}
