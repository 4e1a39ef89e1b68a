/*
 * On click, asks a view model that implements ISaver to save, then shows the outcome in a modal
 * message box bound to that same view model while the button's window is hidden. A successful save
 * closes the window; a failed one shows it again and calls DarkenAndBlur on the main window.
 */
using TELRALOR.Common.Extensions;
using TELRALOR.Common.Interfaces.UI;
using TELRALOR.Common.UI.Views.Dialogs;
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;

namespace TELRALOR.Common.UI.Behaviors;

public class SaveBehavior : Behavior<Button>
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
        object viewModel = AssociatedObject?.DataContext;

        if(viewModel is ISaver saver)
        {
            bool isSuccessful = await saver.SaveAsync();
            Window window = Window.GetWindow(AssociatedObject);

            CustomMessageBox messageBox = new CustomMessageBox()
            {
                DataContext = saver,
                Owner = window,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            // The window stays hidden until the message box is dismissed.
            window.Visibility = Visibility.Hidden;

            messageBox.ShowDialog();

            if(isSuccessful)
            {
                window.Close();
            }
            else
            {
                window.Visibility = Visibility.Visible;
                Application.Current.MainWindow.DarkenAndBlur();
            }
        }
    }
}
