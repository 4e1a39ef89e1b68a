using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Shell
{
    /// <summary>
    /// The details of the product selected on the App Store page, in its plainest form: title,
    /// version and state, with the install or update command of the page.
    /// </summary>
    public class ProductDetailsControl : UserControl
    {
        public void InitializeWithViewModel(AppStoreItemViewModel viewModel)
        {
            DataContext = viewModel;
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = viewModel.TitleString, FontWeight = FontWeights.Bold });
            panel.Children.Add(new TextBlock { Text = viewModel.Version });
            if (!viewModel.IsInstalled)
            {
                panel.Children.Add(new Button { Content = "Install", Command = AppStorePage.InstallCommand });
            }
            else if (viewModel.IsNeedUpdate)
            {
                panel.Children.Add(new Button { Content = "Update", Command = AppStorePage.UpdateCommand });
            }
            panel.Children.Add(new Button { Content = "Close", Command = AppStorePage.CloseDetailsControlCommand });
            Content = panel;
        }

        public void ResetControl()
        {
            DataContext = null;
            Content = null;
        }
    }
}
