/*
 * Modal dialog that tells the user an extension or apps need updating and returns the choice as a
 * MessageBoxResult. Both static methods fill in the text, show the install button only when
 * online, show the window modally and then read the result that OnClick stored. The extension
 * variant centres on an owner resolved from an object, while the app variant takes a Window and
 * centres on the screen.
 */
using System;
using System.Diagnostics;
using System.Windows;
namespace TORVOVO.Presentation
{
    using TORVOVO.Common.Native;
    using Properties;

    /// <summary>
    /// Interaction logic for UpdatesNeededDialog.xaml
    /// </summary>
    public partial class UpdatesNeededDialog : CustomizableChromeWindow
    {
        /// <summary>
        /// Closing the window without using any of the three buttons leaves this at Cancel.
        /// </summary>
        private MessageBoxResult _messageBoxResult = MessageBoxResult.Cancel;

        private UpdatesNeededDialog()
        {
            InitializeComponent();
        }

        public static MessageBoxResult ShowExtensionNeedsUpdateMessage(string extensionName, bool isOnline, object owner)
        {
            // Online text is used as is, while offline text receives the extension name through
            // string.Format.
            string description = isOnline
                ? Properties.Resources.UpdatesNeeded_ExtensionDescription_Online
                : string.Format(Properties.Resources.UpdatesNeeded_ExtensionDescription_Offline, extensionName);

            UpdatesNeededDialog messageBox = new UpdatesNeededDialog();
            messageBox.TxtDescription.Text = description;
            messageBox.btnInstall.Visibility = isOnline ? Visibility.Visible : Visibility.Collapsed;

            messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            return messageBox.ShowMessage(owner);
        }

        public static MessageBoxResult ShowAppNeedsUpdateMessage(string appNames, bool isOnline, Window ownerWindow)
        {
            string description = isOnline
                ? Properties.Resources.UpdatesNeeded_AppDescription_Online
                : string.Format(Properties.Resources.UpdatesNeeded_AppDescription_Offline, appNames);

            UpdatesNeededDialog messageBox = new UpdatesNeededDialog();
            messageBox.TxtDescription.Text = description;
            messageBox.btnInstall.Visibility = isOnline ? Visibility.Visible : Visibility.Collapsed;

            messageBox.Owner = ownerWindow;
            messageBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            messageBox.ShowDialog();

            return messageBox._messageBoxResult;
        }

        private MessageBoxResult ShowMessage(object owner)
        {
            InitializeOwner(owner);

            this.ShowDialog();
            return _messageBoxResult;
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            // Install maps to Yes, Continue to No and Cancel to Cancel; any other source keeps the
            // current value, and the window closes in every case.
            if (Equals(e.Source, this.btnInstall))
                this._messageBoxResult = MessageBoxResult.Yes;
            else if (Equals(e.Source, this.btnContinue))
                this._messageBoxResult = MessageBoxResult.No;
            else if (Equals(e.Source, this.btnCancel))
                this._messageBoxResult = MessageBoxResult.Cancel;

            this.RootWindow.Close();
        }

        /// <summary>
        /// Owner resolution order: a Window argument, then a non-zero window handle, then the
        /// application's main window, then the process's main window handle.
        /// </summary>
        private void InitializeOwner(object owner)
        {
            if (owner is Window window)
            {
                this.Owner = window;
                return;
            }

            NativeWindowWrapper wnd = new NativeWindowWrapper(this);
            if (owner is IntPtr ptr)
            {
                if (ptr != IntPtr.Zero)
                {
                    wnd.Owner = ptr;
                    return;
                }
            }

            // The main window is skipped when it is this dialog, since a window cannot own itself.
            if(Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow != this)
            {
                this.Owner = Application.Current.MainWindow;
            }
            else
            {
                var currentProcess = Process.GetCurrentProcess();
                if (currentProcess.MainWindowHandle != IntPtr.Zero)
                    wnd.Owner = currentProcess.MainWindowHandle;
            }
        }
    }
}
