/*
 * Code-behind for the watch folder settings dialog content. It exposes DataContext as a typed
 * WatchFolderSettingsViewModel, holds the hosting dialog, and keeps the caret at the end of the
 * two path boxes.
 */
namespace TORVOVO.DataPipeline.App.ChannelSetup;

using System.Windows;
using System.Windows.Controls;

using Presentation;

public partial class WatchFolderSettingsView : UserControl, IModalDialogContent, IView
{
    public WatchFolderSettingsView()
    {
        InitializeComponent();
        
        // Each handler runs only once: the first text change, such as a bound path arriving,
        // focuses that box and moves the caret to the end, then the handler unsubscribes.
        this.WatchFolderPath_TextBox.TextChanged += WatchFolderPathTextChangedEventHandler;
        this.WatchFolderSuccessPath_TextBox.TextChanged += SuccessPathTextChangedEventHandler;
    }

    /// <summary>
    /// If both boxes receive text, the box changed last ends up holding focus.
    /// </summary>
    private void WatchFolderPathTextChangedEventHandler(object sender, TextChangedEventArgs e)
    {
        WatchFolderPath_TextBox.Focus();
        WatchFolderPath_TextBox.Select(WatchFolderPath_TextBox.Text.Length, 0);

        WatchFolderPath_TextBox.TextChanged -= WatchFolderPathTextChangedEventHandler;
    }

    private void SuccessPathTextChangedEventHandler(object sender, TextChangedEventArgs e)
    {
        WatchFolderSuccessPath_TextBox.Focus();
        WatchFolderSuccessPath_TextBox.Select(WatchFolderSuccessPath_TextBox.Text.Length, 0);

        WatchFolderSuccessPath_TextBox.TextChanged -= SuccessPathTextChangedEventHandler;
    }

    private void WatchFolderPath_FocusChanged(object sender, RoutedEventArgs e)
    {
        WatchFolderPath_TextBox.Select(WatchFolderPath_TextBox.Text.Length, 0);
    }

    private void WatchFolderSuccessPath_FocusChanged(object sender, RoutedEventArgs e)
    {
        WatchFolderSuccessPath_TextBox.Select(WatchFolderSuccessPath_TextBox.Text.Length, 0);
    }

    #region IModalDialogContent Implementation
    public IModalDialog Dialog
    {
        get;
        set;
    }

    /// <summary>
    /// Returns null when DataContext holds anything other than a WatchFolderSettingsViewModel.
    /// </summary>
    public WatchFolderSettingsViewModel ViewModel
    {
        get { return DataContext as WatchFolderSettingsViewModel; }
        set { DataContext = value; }
    }
    #endregion
}
