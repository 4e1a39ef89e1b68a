using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Shell.Packs
{
    /// <summary>
    /// The progress window of a pack installation, in its plainest form: a message and an
    /// indeterminate bar shown while the installation runs on a background thread. With
    /// BarAndBlocked it is modal, so the user waits for the end; with Bar it is not.
    /// </summary>
    public class PackageInstallationWindow : Window
    {
        private readonly ProgressTypes _progressType;
        private readonly TextBlock _message = new TextBlock { Text = "Installing…", Margin = new Thickness(0, 0, 0, 8) };

        public PackageInstallationWindow(ProgressTypes progressType)
        {
            _progressType = progressType;
            Width = 360;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(_message);
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 16 });
            Content = panel;
        }

        /// <summary>What the background work returned first: whether the installation went through.</summary>
        public bool BackgroundResult { get; private set; }

        /// <summary>The arguments a restart must be given so that the installation goes on in the new process.</summary>
        public string CommandLineArgsForRestart { get; private set; }

        /// <summary>Runs work on a background thread while the window shows, then closes the window.</summary>
        public void RunInBackground(Func<Tuple<bool, string>> work)
        {
            var frame = new System.Windows.Threading.DispatcherFrame();
            Task.Run(work).ContinueWith(t => Dispatcher.Invoke(() =>
            {
                if (t.IsFaulted)
                {
                    BackgroundResult = false;
                }
                else
                {
                    BackgroundResult = t.Result.Item1;
                    CommandLineArgsForRestart = t.Result.Item2;
                }
                frame.Continue = false;
                Close();
            }));

            if (_progressType == ProgressTypes.BarAndBlocked)
            {
                ShowDialog();
            }
            else
            {
                Show();
                // The caller reads the result right after this call: wait here, keeping the
                // window's messages going.
                System.Windows.Threading.Dispatcher.PushFrame(frame);
            }
        }

        public void SetGhsInstallMessage()
        {
            _message.Text = "Installing the GHS symbols. This may take a few minutes…";
        }

        public void UnsetGhsInstallMessage()
        {
            _message.Text = "Installing…";
        }
    }
}
