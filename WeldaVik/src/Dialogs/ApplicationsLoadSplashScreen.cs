using System.Windows;
using System.Windows.Controls;
using TORVOVO.Shell.Addins;

namespace TORVOVO.Shell.Dialogs
{
    /// <summary>
    /// The splash shown while an add-in loads: its icon and title, in the plainest form.
    /// </summary>
    public class ApplicationsLoadSplashScreen : Window
    {
        public ApplicationsLoadSplashScreen(AddInViewModel viewModel)
        {
            DataContext = viewModel;
            Title = viewModel.Title;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowInTaskbar = false;
            var panel = new StackPanel { Margin = new Thickness(24) };
            panel.Children.Add(new Image { Source = viewModel.Icon, Width = 64, Height = 64 });
            panel.Children.Add(new TextBlock { Text = viewModel.Title, Margin = new Thickness(0, 12, 0, 0), HorizontalAlignment = HorizontalAlignment.Center });
            Content = panel;
        }
    }
}
