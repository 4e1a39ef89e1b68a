// Written for the build (the dialog's XAML is not in the code): tells that no printer was found
// and returns the user's choice.
using System.Windows;
using System.Windows.Controls;

namespace TELRALOR.Common.UI.Views.Dialogs
{
    public enum NoPrintersResult
    {
        Cancel,
        Retry,
        SwitchToManual
    }

    public class NoPrintersDialog : Window
    {
        private NoPrintersResult _result = NoPrintersResult.Cancel;

        public NoPrintersDialog()
        {
            Title = "No printers";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ResultButton("Retry", NoPrintersResult.Retry));
            buttons.Children.Add(ResultButton("Switch to manual", NoPrintersResult.SwitchToManual));
            buttons.Children.Add(ResultButton("Cancel", NoPrintersResult.Cancel));

            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = "No printer was found.", Margin = new Thickness(16) });
            panel.Children.Add(buttons);
            Content = panel;
        }

        /// <summary>
        /// Shows the dialog modally, centred on its owner (or the screen without one); closing it
        /// otherwise counts as Cancel.
        /// </summary>
        public NoPrintersResult ShowCenteredInWindow()
        {
            WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            ShowDialog();
            return _result;
        }

        private Button ResultButton(string text, NoPrintersResult result)
        {
            var button = new Button { Content = text, Margin = new Thickness(8), Padding = new Thickness(8, 2, 8, 2), IsCancel = result == NoPrintersResult.Cancel };
            button.Click += (sender, e) =>
            {
                _result = result;
                Close();
            };
            return button;
        }
    }
}
