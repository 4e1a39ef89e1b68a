/*
 * Code-behind for the setup tile control; it only loads its XAML markup.
 */
namespace TORVOVO.DataPipeline.App.ChannelSetup;

using System.Windows;
using System.Windows.Controls;

public partial class SetupTileView : UserControl
{
    public SetupTileView()
    {
        InitializeComponent();
    }
}
