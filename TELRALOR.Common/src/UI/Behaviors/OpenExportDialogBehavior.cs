/*
 * When the button is clicked, opens an export dialog centred on the button's window, first
 * awaiting its view model's initialization when that view model implements IInitializer.
 */
using TELRALOR.Common.Interfaces.UI;
using TELRALOR.Common.UI.Views.Dialogs;
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;

namespace TELRALOR.Common.UI.Behaviors;

public class OpenExportDialogBehavior : Behavior<Button>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.Click += OnClick;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject.Click -= OnClick;
    }

    private async void OnClick(object sender, RoutedEventArgs e)
    {
        ExportDialog exportDialog = new ExportDialog()
        {
            Owner = Window.GetWindow(AssociatedObject),
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };

        if(exportDialog.DataContext is IInitializer vm)
        {
            await vm.InitializeAsync();
        }

        // Show returns at once, so the dialog is modeless and the owner window stays usable.
        exportDialog.Show();
    }
}
