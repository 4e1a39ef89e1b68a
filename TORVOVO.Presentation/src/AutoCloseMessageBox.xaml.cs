/*
 * Shows a modal message window that closes itself after a timeout. DisplayMessage builds the
 * window, sets its text and timer interval, starts the timer, picks an owner and then blocks in
 * ShowDialog. When the timer fires, its handler stops the timer and closes the window on the UI
 * thread. The Closed handler then detaches both handlers and disposes the timer, so each instance
 * is shown only once.
 */
namespace TORVOVO.Presentation
{
    using System;
    using System.Diagnostics;
    using System.Timers;
    using System.Windows;
    using TORVOVO.Common.Native;

    /// <summary>
    /// Interaction logic for AutoCloseMessageBox.xaml
    /// </summary>
    public partial class AutoCloseMessageBox : Window
    {
        /// <summary>
        /// Used when no timeout is passed, giving a timer Interval of 2000 ms.
        /// </summary>
        private const int DEFAULT_TIMEOUT_SECONDS = 2;
        private System.Timers.Timer _closeTimer;

        private AutoCloseMessageBox()
        {
            InitializeComponent();

            // Created disabled so nothing fires until DisplayMessage enables it just before the
            // dialog is shown.
            _closeTimer = new System.Timers.Timer()
            {
                Interval = DEFAULT_TIMEOUT_SECONDS * 1000,
                Enabled = false
            };
            _closeTimer.Elapsed += new ElapsedEventHandler(CloseMessageBox);
            this.Closed += new EventHandler(MessageBoxClosed);
        }

        public static void DisplayMessage(
            string message,
            object owner = null,
            int timeoutSecondes = DEFAULT_TIMEOUT_SECONDS)
        {
            AutoCloseMessageBox msgBox = CreateMessageBox(message, timeoutSecondes);
            msgBox._closeTimer.Enabled = true;
            InitializeOwner(owner, msgBox);
            msgBox.ShowDialog();
        }

        private static AutoCloseMessageBox CreateMessageBox(string description, int timeoutSeconds)
        {
            AutoCloseMessageBox msgBox = new AutoCloseMessageBox();
            // Converts seconds to milliseconds, so 5 becomes 5000; a timeout of 0 or less makes
            // the Interval setter throw ArgumentException.
            msgBox._closeTimer.Interval = timeoutSeconds * 1000;
            msgBox.Message = description;
            return msgBox;
        }

        private void MessageBoxClosed(object sender, EventArgs e)
        {
            _closeTimer.Elapsed -= new ElapsedEventHandler(CloseMessageBox);
            this.Closed -= new EventHandler(MessageBoxClosed);
            _closeTimer.Dispose();
        }

        private void CloseMessageBox(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread and the timer repeats by default, so it is
            // stopped first and Close is marshalled to the window's dispatcher.
            _closeTimer.Enabled = false;
            Dispatcher.Invoke(Close);
        }

        private string Message
        {
            get
            {
                return TxtDescription.Text;
            }
            set
            {
                // A null message leaves the current text unchanged, and identical text skips the
                // assignment.
                if (value != null && !value.Equals(TxtDescription.Text, StringComparison.Ordinal))
                {
                    TxtDescription.Text = value;
                }
            }
        }

        private static void InitializeOwner(object owner, AutoCloseMessageBox messageBox)
        {
            // The application's main window, when present, takes precedence over the owner
            // argument. Otherwise a non-zero handle passed as owner is used, then the process's
            // main window handle, and if neither exists the box has no owner.
            if(Application.Current != null && Application.Current.MainWindow != null)
            {
                messageBox.Owner = Application.Current.MainWindow;
            }
            else
            {
                NativeWindowWrapper window = new NativeWindowWrapper(messageBox as Window);
                if (owner is IntPtr ptr)
                {
                    if (ptr != IntPtr.Zero)
                    {
                        window.Owner = ptr;
                        return;
                    }
                }

                Process currentProcess = Process.GetCurrentProcess();
                if (currentProcess.MainWindowHandle != IntPtr.Zero)
                    window.Owner = currentProcess.MainWindowHandle;
            }
        }
    }
}
