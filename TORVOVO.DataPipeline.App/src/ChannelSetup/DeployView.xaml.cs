namespace TORVOVO.DataPipeline.App.ChannelSetup;

using System.Windows.Controls;

using Presentation;

/// <summary>
/// Interaction logic for DeployView.xaml
/// </summary>
public partial class DeployView : UserControl, IModalDialogContent, IView
{
    public DeployView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Set by the hosting modal dialog so the view can close it.
    /// </summary>
    public IModalDialog Dialog { get; set; }

    /// <summary>
    /// Null when the DataContext is not a DeployViewModel.
    /// </summary>
    public DeployViewModel ViewModel
    {
        get { return DataContext as DeployViewModel; }
        set { DataContext = value; }
    }
}
