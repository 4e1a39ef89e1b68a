// Written for the build: the small "please wait" window that SplashScreenHelper shows on its own
// thread while a long step runs (applying a profile, checking supplies, loading printers): a
// borderless window, centred on the screen, with a running progress bar and the given text.
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Presentation.Controls.ProgressBar_Control
{
    public static class CenteredCircularProgressBar
    {
        /// <summary>The window with no text (a Func&lt;Window&gt; for SplashScreenHelper).</summary>
        public static Window Create()
        {
            return Create(string.Empty);
        }

        public static Window Create(string text)
        {
            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Width = 200, Height = 8, Margin = new Thickness(0, 0, 0, 8) });
            panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Center, MaxWidth = 260 });
            return new Window
            {
                Content = panel,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false,
                Topmost = true
            };
        }
    }
}
