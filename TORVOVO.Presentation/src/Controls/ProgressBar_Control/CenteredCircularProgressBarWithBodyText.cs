// Written for the build: the "please wait" window of CenteredCircularProgressBar with a second,
// longer text under the progress text (the print page's spinner, firmware and library updates).
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Presentation.Controls.ProgressBar_Control
{
    public static class CenteredCircularProgressBarWithBodyText
    {
        public static Window Create(string text, string bodyText)
        {
            var window = CenteredCircularProgressBar.Create(text);
            var panel = (StackPanel)window.Content;
            panel.Children.Add(new TextBlock { Text = bodyText, TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Center, MaxWidth = 260, Margin = new Thickness(0, 8, 0, 0) });
            return window;
        }
    }
}
