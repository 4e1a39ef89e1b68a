/*
 * Modal message box window configured from the standard MessageBoxButton and MessageBoxImage
 * values. The static Show method builds a box and picks its visible, default and cancel buttons
 * and its icon. It sets the owner from a Window, a native handle or the running app, and
 * optionally shows a button that copies exception details to the clipboard. It then shows the box
 * modally and returns the chosen button. When the owner is only a native handle, the window
 * centers itself on that owner after layout, using the shared DPI scale to convert the owner's
 * bounds.
 */
using TORVOVO.Presentation.Properties;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using DaEventViewerRuntime.UI.Shared;

namespace DaEventViewerRuntime.UI
{
    public partial class MessageBox
    {
        /// <summary>
        /// Process-wide scale used to turn the native owner's bounds into device-independent units.
        /// It must be set before a box centers itself on a native owner.
        /// </summary>
        public static DpiScale CurrentDpiScale { get; set; }

        /// <summary>
        /// Set by OnClick and read after ShowDialog returns. It stays at its default, None, if the
        /// window closes without a button click.
        /// </summary>
        MessageBoxResult _messageBoxResult;
        private MessageBoxButton _messageBoxButtons;
        private Exception _exceptionDetails;

        public MessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds and configures the box, then blocks in ShowDialog until it closes. The copy
        /// button appears only when exceptionDetails is non-null; copyExceptionDetailsButtonText
        /// only replaces its caption.
        /// </summary>
        public static MessageBoxResult Show(object owner, string description, string title, MessageBoxButton messageBoxButtons, MessageBoxImage messageBoxImage, string copyExceptionDetailsButtonText = null, Exception exceptionDetails = null)
        {
            return SetupCopyExceptionsMessageBox(owner, messageBoxButtons, messageBoxImage, title,
                                    description, copyExceptionDetailsButtonText, exceptionDetails)
                                    .ShowModalMessageBox();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Positioning is taken over here, once the template is in place.
            HandleSizeToContent();
        }

        MessageBoxResult ShowModalMessageBox()
        {
            ShowDialog();
            return _messageBoxResult;
        }

        /// <summary>
        /// Only the button that raised the event sets the result. The window then closes, which
        /// lets ShowModalMessageBox return it.
        /// </summary>
        private void OnClick(object sender, RoutedEventArgs e)
        {
            if (Equals(e.Source, btnYes))
            {
                _messageBoxResult = MessageBoxResult.Yes;
            }

            if (Equals(e.Source, btnNo))
            {
                _messageBoxResult = MessageBoxResult.No;
            }

            if (Equals(e.Source, btnCancel))
            {
                _messageBoxResult = MessageBoxResult.Cancel;
            }

            if (Equals(e.Source, btnOk))
            {
                _messageBoxResult = MessageBoxResult.OK;
            }

            RootWindow.Close();
        }

        private void OnCopyDetailsClick(object sender, RoutedEventArgs e)
        {
            // Copies the exception's ToString text, which includes the message and stack trace.
            // Does nothing if no exception was supplied.
            if (_exceptionDetails != null)
            {
                Clipboard.SetText(_exceptionDetails.ToString());
            }
        }

        void SetMessageBoxIcon(MessageBoxImage messageBoxImage)
        {
            var source = "pack://application:,,,/TORVOVO.Presentation;component/Images/";
           
            // MessageBoxImage names share values, so Asterisk also covers Information, Hand covers
            // Error and Stop, and Exclamation covers Warning. None also uses the info icon. Any
            // other value throws ArgumentException.
            switch (messageBoxImage)
            {
                case MessageBoxImage.None:
                case MessageBoxImage.Asterisk:
                    source = source + "ic_info.png";
                    break;
                case MessageBoxImage.Hand:
                    source = source + "ic_error.png";
                    break;
                case MessageBoxImage.Question:
                    source = source + "ic_help.png";
                    break;
                case MessageBoxImage.Exclamation:
                    source = source + "ic_alert.png";
                    break;        
                default:
                    throw new ArgumentException("Unknown MessageBoxImage enum value.", nameof(messageBoxImage));
            }

            ImgIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(source));
        }

        /// <summary>
        /// The field records the choice. Focus and IsDefault put Enter on OK for OK and OKCancel,
        /// and on Yes for YesNo and YesNoCancel.
        /// </summary>
        void SetMessageBoxButtons(MessageBoxButton messageBoxButton)
        {
            _messageBoxButtons = messageBoxButton;
            SetButtonsVisibility(messageBoxButton);

            switch (messageBoxButton)
            {
                case MessageBoxButton.OK:
                    btnOk.Focus();
                    btnOk.IsDefault = true;
                    break;
                case MessageBoxButton.OKCancel:
                    btnOk.Focus();
                    btnOk.IsDefault = true;
                    break;
                case MessageBoxButton.YesNo:
                    btnYes.Focus();
                    btnYes.IsDefault = true;
                    break;
                case MessageBoxButton.YesNoCancel:
                    btnYes.Focus();
                    btnYes.IsDefault = true;
                    break;
            }
        }

        /// <summary>
        /// Only the buttons for the chosen set are made visible here, and IsCancel binds Esc. For
        /// OK the single OK button is both default and cancel; for YesNo it is No; for the Cancel
        /// variants it is Cancel.
        /// </summary>
        void SetButtonsVisibility(MessageBoxButton messageBoxButton)
        {
            switch (messageBoxButton)
            {
                case MessageBoxButton.OK:
                    btnOk.Visibility = Visibility.Visible;
                    btnOk.IsCancel = true;
                    break;
                case MessageBoxButton.OKCancel:
                    btnCancel.Visibility = Visibility.Visible;
                    btnOk.Visibility = Visibility.Visible;
                    btnCancel.IsCancel = true;
                    break;
                case MessageBoxButton.YesNo:
                    btnYes.Visibility = Visibility.Visible;
                    btnNo.Visibility = Visibility.Visible;
                    btnNo.IsCancel = true;
                    break;
                case MessageBoxButton.YesNoCancel:
                    btnYes.Visibility = Visibility.Visible;
                    btnNo.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;
                    btnCancel.IsCancel = true;
                    break;
            }
        }

        /// <summary>
        /// Takes over CenterOwner only when the window sizes to content, no WPF Owner is set and
        /// the native window has an owner handle. That is the case InitializeOwner produces for
        /// handle-based owners; otherwise WPF's own placement is left alone.
        /// </summary>
        private void HandleSizeToContent()
        {
            if (SizeToContent == SizeToContent.Manual)
                return;

            if (WindowStartupLocation != WindowStartupLocation.CenterOwner)
                return;

            //Disavle CenterOwner and take control of positioning ourselves
            if (Owner != null)
                return;

            var thisNativeWindow = new DANativeWindowWrapper(this);
            if (thisNativeWindow.Owner == IntPtr.Zero)
                return;

            var ownerNativeWindow = new DANativeWindowWrapper(thisNativeWindow.Owner);

            var ownerBounds = ownerNativeWindow.GetBounds();

            var previousWindowStartupLocation = WindowStartupLocation;
            var previousSizeToContent = SizeToContent;

            // Sizing is paused until the Loaded-priority callback, where it is restored and
            // ActualWidth and ActualHeight are read to center the window.
            SizeToContent = SizeToContent.Manual;

            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                SizeToContent = previousSizeToContent;

                //Disable auto positioning of window
                WindowStartupLocation = WindowStartupLocation.Manual;

                // Owner bounds are divided by the DPI scale. Example: at scale 2.0, an owner at
                // left 200 and 1600 wide becomes left 100 and 800 wide, so a 400-wide box gets
                // Left = 100 + (800 - 400) / 2 = 300.
                var ownerWidth = ownerBounds.Width / CurrentDpiScale.DpiScaleX;
                var ownerHeight = ownerBounds.Height / CurrentDpiScale.DpiScaleY;

                //Calc center within owner then add back owner's location making it relative to the whole desktop 
                Left = ownerBounds.Left / CurrentDpiScale.DpiScaleX + (ownerWidth - ActualWidth) / 2;
                Top = ownerBounds.Top / CurrentDpiScale.DpiScaleY + (ownerHeight - ActualHeight) / 2;

                //Restore value
                WindowStartupLocation = previousWindowStartupLocation;
            }));
        }

        /// <summary>
        /// Adds exception support on top of SetUpMessageBox. The exception is kept for the copy
        /// handler, and because SetUpMessageBox collapses the copy button, the button is made
        /// visible again only when an exception is present.
        /// </summary>
        private static MessageBox SetupCopyExceptionsMessageBox(object owner, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxImage, string title, string description, string copyExceptionDetailsButtonText, Exception exceptionDetails)
        {
            MessageBox messageBox = SetUpMessageBox(owner, messageBoxButton, messageBoxImage, title, description);
            messageBox._exceptionDetails = exceptionDetails;

            if (copyExceptionDetailsButtonText != null)
            {
                messageBox.btnCopyDetails.Content = copyExceptionDetailsButtonText;
            }

            if (exceptionDetails != null)
            {
                messageBox.btnCopyDetails.Visibility = Visibility.Visible;
            }

            return messageBox;
        }

        private static MessageBox SetUpMessageBox(object owner, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxImage, string title, string description, bool isContinue = false)
        {
            var messageBox = new MessageBox();
            // The box is fully configured here, owner included, but is not shown; showing is left
            // to the caller.
            messageBox.SetMessageBoxButtons(messageBoxButton);
            messageBox.SetMessageBoxIcon(messageBoxImage);
            messageBox.Title = title;

            if (isContinue)
                messageBox.btnOk.Content = TORVOVO.Presentation.Properties.Resources.UnhandledException_Continue;

            messageBox.btnCopyDetails.Visibility = Visibility.Collapsed;
            messageBox.TxtDescription.Text = description;
            messageBox.InitializeOwner(owner);

            return messageBox;
        }

        /// <summary>
        /// The owner is chosen in this order: a WPF Window, a non-zero native handle, the
        /// application's main window, then the process's main window handle. If none applies, the
        /// box has no owner. Handle-based owners are set on the native wrapper rather than on
        /// Owner, which is what lets HandleSizeToContent center the box.
        /// </summary>
        private void InitializeOwner(object owner)
        {
            var window = owner as Window;

            if (window != null)
            {
                Owner = window;
            }
            else
            {
                var thisWindow = new DANativeWindowWrapper(this);

                if (owner is IntPtr intPtr && intPtr != IntPtr.Zero)
                {
                    thisWindow.Owner = intPtr;
                }
                else
                {
                    var app = Application.Current;

                    // Application.Current is null when no Application object exists, hence the
                    // null-conditional check.
                    if (app?.MainWindow != null)
                    {
                        Owner = app.MainWindow;
                    }
                    else
                    {
                        var currentProcess = Process.GetCurrentProcess();

                        if (currentProcess.MainWindowHandle != IntPtr.Zero)
                            thisWindow.Owner = currentProcess.MainWindowHandle;
                    }
                }
            }
        }
    }

}
