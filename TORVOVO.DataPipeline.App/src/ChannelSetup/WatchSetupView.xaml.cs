/*
 * Hosts the watch setup form in a modal dialog. The printer combo's refresh command is routed to
 * the view model's RefreshAvailablePrinters, and Dialog lets the save and discard commands close
 * it.
 */
using TORVOVO.Presentation;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.DataPipeline.App.ChannelSetup;

/// <summary>
/// Interaction logic for WatchSetupView.xaml
/// </summary>
public partial class WatchSetupView : UserControl, IModalDialogContent
{
	public WatchSetupView()
	{
		this.InitializeComponent();
        CommandBindings.Add(new System.Windows.Input.CommandBinding(PrinterComboBox.RefreshPrinterListCommand, (s, e) => ViewModel?.RefreshAvailablePrinters(s, e)));

    }

    public IModalDialog Dialog { get; set; }
    public WatchSetupViewModel ViewModel
	{
		get { return this.DataContext as WatchSetupViewModel; }
		set { this.DataContext = value; }
	}
}
