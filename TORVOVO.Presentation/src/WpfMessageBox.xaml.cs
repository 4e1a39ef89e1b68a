/*
 * Shows a modal WPF dialog in place of the standard message box and returns the button that closed
 * it. Every public Show overload builds the window through SetUpMessageBox, which sets the
 * buttons, icon, title, description text and owner. An overload may then relabel buttons, add
 * extra buttons with click handlers, or add a copy-exception button, and it ends by calling
 * ShowModalMessageBox. The chosen result lives in _messageBoxResult: OnClick sets it from the
 * standard button that was pressed, and OnClosing fills in a default from _messageBoxButtons when
 * the window closes with no result set.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using TORVOVO.Common.Native;
using TORVOVO.Presentation.Properties;
using Image = System.Windows.Controls.Image;

namespace TORVOVO.Presentation
{
    /// <summary>
    /// This class is use to mimic WinForm MessageBox for WPF
    /// </summary>
    internal partial class WpfMessageBox
    {
        /// <summary>
        /// Stays None until OnClick or OnClosing sets it, and ShowModalMessageBox returns it once
        /// the dialog has closed.
        /// </summary>
        private MessageBoxResult _messageBoxResult = MessageBoxResult.None;
        /// <summary>
        /// Recorded by SetMessageBoxButtons and read by OnClosing to pick the default result. The
        /// two-button overload with overrideOkButton rewrites it to YesNo.
        /// </summary>
        private MessageBoxButton _messageBoxButtons;
        /// <summary>
        /// OnCopyDetailsClick puts this exception's ToString() text on the clipboard. When it is
        /// null, nothing is copied.
        /// </summary>
        private Exception _exceptionDetails;

        /// <summary>
        /// The constructor is private, so instances come only from the static setup helpers used by
        /// the Show overloads.
        /// </summary>
        private WpfMessageBox()
        {
            InitializeComponent();
        }

        #region Public Method

        /// <summary>
        /// Passes string.Empty as the title, an OK button and the info icon. With no owner,
        /// InitializeOwner falls back to the main window.
        /// </summary>
        public static MessageBoxResult Show(string description)
        {
            var messageBox = SetUpMessageBox(null, MessageBoxButton.OK, MessageBoxImage.Asterisk, string.Empty,
                description, false);

            return messageBox.ShowModalMessageBox();
        }

        /// <summary>
        /// The OK label is replaced after setup, and only for OK and OKCancel. For the Yes-based
        /// sets, customOkButtonText has no effect.
        /// </summary>
        public static MessageBoxResult Show(object owner, string message, string title, string customOkButtonText, MessageBoxButton messageBoxButtons, MessageBoxImage messageBoxImage)
        {
            var messageBox = SetUpMessageBox(owner, messageBoxButtons, messageBoxImage, title, message, false);

            if (messageBoxButtons == MessageBoxButton.OK || messageBoxButtons == MessageBoxButton.OKCancel)
            {
                messageBox.btnOk.Content = customOkButtonText;
            }

            return messageBox.ShowModalMessageBox();
        }

        public static MessageBoxResult Show(string description, string title)
        {
            var messageBox = SetUpMessageBox(null, MessageBoxButton.OK, MessageBoxImage.Asterisk, title, description, false);

            return messageBox.ShowModalMessageBox();
        }

        public static MessageBoxResult Show(object owner, string description, string title)
        {
            var messageBox = SetUpMessageBox(owner, MessageBoxButton.OK, MessageBoxImage.Asterisk, title, description, false);

            return messageBox.ShowModalMessageBox();
        }

        public static MessageBoxResult Show(string description, string title, MessageBoxImage messageBoxImage)
        {
            var messageBox = SetUpMessageBox(null, MessageBoxButton.OK, messageBoxImage, title, description, false);

            return messageBox.ShowModalMessageBox();
        }

        public static MessageBoxResult Show(string description, string title, MessageBoxButton messageBoxButtons, MessageBoxImage messageBoxImage)
        {
            var messageBox = SetUpMessageBox(null, messageBoxButtons, messageBoxImage, title, description, false);

            return messageBox.ShowModalMessageBox();
        }

        /// <summary>
        /// Passes MessageBoxImage.None, which SetMessageBoxIcon shows with the same info icon as
        /// Asterisk.
        /// </summary>
        public static MessageBoxResult Show(string description, string title, MessageBoxButton messageBoxButtons)
        {
            var messageBox = SetUpMessageBox(null, messageBoxButtons, MessageBoxImage.None, title, description, false);

            return messageBox.ShowModalMessageBox();
        }

        public static MessageBoxResult Show(string description, string title, MessageBoxButton messageBoxButtons, MessageBoxImage messageBoxImage, string optionDescription)
        {
            var messageBox = SetUpMessageBox(null, messageBoxButtons, messageBoxImage, title, description, false);

            return messageBox.ShowModalMessageBox();
        }

        /// <summary>
        /// A null exceptionDetails keeps the copy button collapsed. A null button text keeps the
        /// button's existing label.
        /// </summary>
        public static MessageBoxResult Show(
            object owner,
            string description,
            string title,
            MessageBoxButton messageBoxButtons,
            MessageBoxImage messageBoxImage,
            string copyExceptionDetailsButtonText = null,
            Exception exceptionDetails = null)
        {
            var messageBox = SetupCopyExceptionsMessageBox(
                owner,
                messageBoxButtons,
                messageBoxImage,
                title,
                description,
                copyExceptionDetailsButtonText,
                exceptionDetails);

            return messageBox.ShowModalMessageBox();
        }

        /// <summary>
        /// Adds one extra button with a caller-chosen label and handler. The standard buttons still
        /// come from messageBoxButtons.
        /// </summary>
        public static MessageBoxResult Show(
            object owner,
            string description,
            string title,
            MessageBoxButton messageBoxButtons,
            MessageBoxImage messageBoxImage,
            string dynamicButtonText,
            RoutedEventHandler dynamicButtonAction, bool isMakeOkButtonContinue = false)
        {
            var messageBox = SetupDynamicButtonMessageBox(
                owner,
                messageBoxButtons,
                messageBoxImage,
                title,
                description,
                dynamicButtonText,
                dynamicButtonAction, isMakeOkButtonContinue);

            return messageBox.ShowModalMessageBox();
        }

        public static MessageBoxResult Show(
            object owner,
            string description,
            string title,
            MessageBoxButton messageBoxButtons,
            MessageBoxImage messageBoxImage,
            string dynamicButton1Text,
            RoutedEventHandler dynamicButton1Action,
            string dynamicButton2Text,
            RoutedEventHandler dynamicButton2Action, bool overrideOkButton = false)
        {
            WpfMessageBox messageBox;
            // With overrideOkButton, the OK and Cancel buttons are reused as the two custom
            // buttons instead of the dynamic button slots.
            if (overrideOkButton)
            {
                // isContinue sets the OK label to the Continue resource, which the lines below
                // then replace with dynamicButton1Text.
                messageBox = SetUpMessageBox(owner, messageBoxButtons, messageBoxImage, title, description, true);
                // Set to YesNo after the buttons are shown. Closing the window without a click
                // makes OnClosing return No, while clicking the relabeled buttons still gives OK
                // or Cancel through OnClick.
                messageBox._messageBoxButtons = MessageBoxButton.YesNo;

                messageBox.btnOk.Content = dynamicButton1Text;
                // Both buttons are made visible whatever messageBoxButtons was. Null actions are
                // skipped, so in that case only the labels change.
                messageBox.btnOk.Visibility = Visibility.Visible;
                if (dynamicButton1Action != null) messageBox.btnOk.Click += dynamicButton1Action;

                messageBox.btnCancel.Content = dynamicButton2Text;
                messageBox.btnCancel.Visibility = Visibility.Visible;
                if (dynamicButton2Action != null) messageBox.btnCancel.Click += dynamicButton2Action;
            }
            else
            {
                // Without the override, the two extra buttons appear beside the standard ones
                // chosen by messageBoxButtons.
                messageBox = SetupDynamic2ButtonMessageBox(
                    owner,
                    messageBoxButtons,
                    messageBoxImage,
                    title,
                    description,
                    dynamicButton1Text,
                    dynamicButton1Action,
                    dynamicButton2Text,
                    dynamicButton2Action);
            }

            return messageBox.ShowModalMessageBox();
        }

        private static WpfMessageBox SetupDynamicButtonMessageBox(
            object owner,
            MessageBoxButton messageBoxButton,
            MessageBoxImage messageBoxImage,
            string title,
            string description,
            string dynamicButtonText,
            RoutedEventHandler dynamicButtonHandler, bool isMakeOkButtonContinue = false)
        {
            var messageBox = SetUpMessageBox(owner, messageBoxButton, messageBoxImage, title, description);
            // Subscribing a null handler to an event adds nothing, so a null handler leaves the
            // button with no extra action.
            messageBox.btnDynamicButton.Click += dynamicButtonHandler;
            messageBox.btnDynamicButton.Content = dynamicButtonText;
            messageBox.btnDynamicButton.Visibility = Visibility.Visible;
            return messageBox;
        }

        private static WpfMessageBox SetupDynamic2ButtonMessageBox(
            object owner,
            MessageBoxButton messageBoxButton,
            MessageBoxImage messageBoxImage,
            string title,
            string description,
            string dynamicButtonText,
            RoutedEventHandler dynamicButtonHandler,
            string dynamicButton2Text,
            RoutedEventHandler dynamicButton2Handler)
        {
            // Passes isContinue as true, so the OK button, when shown, carries the Continue
            // resource label.
            var messageBox = SetUpMessageBox(owner, messageBoxButton, messageBoxImage, title, description, true);

            messageBox.btnDynamicButton.Content = dynamicButtonText;
            messageBox.btnDynamicButton.Visibility = Visibility.Visible;
            messageBox.btnDynamicButton.Click += dynamicButtonHandler;

            messageBox.btnDynamicButton2.Click += dynamicButton2Handler;
            messageBox.btnDynamicButton2.Content = dynamicButton2Text;
            messageBox.btnDynamicButton2.Visibility = Visibility.Visible;

            return messageBox;
        }
        
        private static WpfMessageBox SetupCopyExceptionsMessageBox(
            object owner,
            MessageBoxButton messageBoxButton,
            MessageBoxImage messageBoxImage,
            string title,
            string description,
            string copyExceptionDetailsButtonText,
            Exception exceptionDetails)
        {
            // SetUpMessageBox has already collapsed the copy button, so it stays hidden unless an
            // exception is supplied.
            var messageBox = SetUpMessageBox(owner, messageBoxButton, messageBoxImage, title, description);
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

        /// <summary>
        /// The order is buttons, icon, title, then text, and the owner is assigned last. The copy
        /// button is collapsed here so that only SetupCopyExceptionsMessageBox can reveal it.
        /// description must not be null, because Contains is called on it.
        /// </summary>
        private static WpfMessageBox SetUpMessageBox(object owner, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxImage, string title, string description, bool isContinue = false)
        {
            var messageBox = new WpfMessageBox();
            messageBox.SetMessageBoxButtons(messageBoxButton);
            messageBox.SetMessageBoxIcon(messageBoxImage);
            messageBox.Title = title;

            if (isContinue)
            {
                messageBox.btnOk.Content = Properties.Resources.UnhandledException_Continue;
            }

            messageBox.btnCopyDetails.Visibility = Visibility.Collapsed;

            // Text containing a Run element is handed to TextBlockBehavior.SetFormattedText for
            // inline formatting. Any other text is shown literally.
            if(description.Contains("<Run"))
                TextBlockBehavior.SetFormattedText(messageBox.TxtDescription, description);
            else
                messageBox.TxtDescription.Text = description;

            // Only the first Hyperlink among the description's inlines gets the navigate handler.
            // Any later links get none.
            if (description.Contains("<Hyperlink"))
            {
                var hyperlink = messageBox.TxtDescription.Inlines.OfType<Hyperlink>().FirstOrDefault();
                if (hyperlink != null) hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
            }

            messageBox.InitializeOwner(owner);

            return messageBox;
        }
        #endregion


        #region Private Method
        /// <summary>
        /// ShowDialog blocks until the window closes. Its bool result is ignored in favor of the
        /// field that OnClick or OnClosing set.
        /// </summary>
        private MessageBoxResult ShowModalMessageBox()
        {
            ShowDialog();

            return _messageBoxResult;
        }

        private void InitializeOwner(object owner)
        {
            // A Window owner is used directly, and a non-zero IntPtr is set as the native owner
            // through NativeWindowWrapper. A zero handle, null or any other object falls through
            // to the application's MainWindow, and failing that to the current process's main
            // window handle if it has one.
            if (owner is Window windowOwner)
            {
                Owner = windowOwner;
            }
            else
            {
                var nativeWindowWrapper = new NativeWindowWrapper(this);

                if (owner is IntPtr handleOwner && handleOwner != IntPtr.Zero)
                {
                    nativeWindowWrapper.Owner = (IntPtr)owner;
                    return;
                }

                if (Application.Current != null && Application.Current.MainWindow != null)
                    Owner = Application.Current.MainWindow;
                else
                {
                    // Because there's no MainWindow (WPF app), we should try to center the Message box in the console window.
                    var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                    if (currentProcess.MainWindowHandle != IntPtr.Zero) nativeWindowWrapper.Owner = currentProcess.MainWindowHandle;
                }
            }
        }

        /// <summary>
        /// MessageBoxImage aliases share values, so Information gets the info icon, Error and Stop
        /// the error icon, and Warning the alert icon. Only a value outside the enum reaches the
        /// ArgumentException.
        /// </summary>
        private void SetMessageBoxIcon(MessageBoxImage messageBoxImage)
        {
            var uri = "pack://application:,,,/TORVOVO.Presentation;component/Images/";
            switch (messageBoxImage)
            {
                case MessageBoxImage.None:
                case MessageBoxImage.Asterisk:
                    uri += "ic_info.png";
                    break;

                case MessageBoxImage.Hand:
                    uri += "ic_error.png";
                    break;

                case MessageBoxImage.Question:
                    uri += "ic_help.png";
                    break;

                case MessageBoxImage.Exclamation:
                    uri += "ic_alert.png";
                    break;

                default:
                    throw new ArgumentException("Unknown MessageBoxImage enum value.", nameof(messageBoxImage));
            }

            ImgIcon.Source = new BitmapImage(new Uri(uri));
        }

        /// <summary>
        /// The OK-based sets make btnOk the Enter default, and the Yes-based sets make btnYes the
        /// default. Focus is requested here, before the window is shown.
        /// </summary>
        private void SetMessageBoxButtons(MessageBoxButton messageBoxButton)
        {
            _messageBoxButtons = messageBoxButton;

            SetButtonsVisibility(messageBoxButton);

            switch (messageBoxButton)
            {
                case MessageBoxButton.OK:
                case MessageBoxButton.OKCancel:
                    btnOk.Focus();
                    btnOk.IsDefault = true;
                    break;

                case MessageBoxButton.YesNoCancel:
                case MessageBoxButton.YesNo:
                    btnYes.Focus();
                    btnYes.IsDefault = true;
                    break;
            }
        }

        /// <summary>
        /// This only makes buttons visible and marks the Escape button; it hides none. The IsCancel
        /// button matches the default OnClosing picks: Cancel for OKCancel and YesNoCancel, and No
        /// for YesNo.
        /// </summary>
        private void SetButtonsVisibility(MessageBoxButton messageBoxButton)
        {
            switch (messageBoxButton)
            {
                case MessageBoxButton.OK:
                    btnOk.Visibility = Visibility.Visible;
                    // With a single OK button, Escape also presses OK.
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
        /// Independent checks map the clicked source to a result. If the source is none of the four
        /// standard buttons, the result keeps its value and OnClosing supplies the default.
        /// </summary>
        private void OnClick(object sender, RoutedEventArgs e)
        {
            if (Equals(e.Source, btnYes)) _messageBoxResult = MessageBoxResult.Yes;
            if (Equals(e.Source, btnNo)) _messageBoxResult = MessageBoxResult.No;
            if (Equals(e.Source, btnCancel)) _messageBoxResult = MessageBoxResult.Cancel;
            if (Equals(e.Source, btnOk)) _messageBoxResult = MessageBoxResult.OK;

            RootWindow.Close();
        }

        /// <summary>
        /// A result already set by OnClick is kept. For example, a YesNo box closed from the title
        /// bar with nothing pressed returns No, and an OKCancel box returns Cancel.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (_messageBoxResult == MessageBoxResult.None)
            {
                switch (_messageBoxButtons)
                {
                    case MessageBoxButton.OK:
                        _messageBoxResult = MessageBoxResult.OK;
                        break;

                    case MessageBoxButton.OKCancel:
                        _messageBoxResult = MessageBoxResult.Cancel;
                        break;

                    case MessageBoxButton.YesNo:
                        _messageBoxResult = MessageBoxResult.No;
                        break;

                    case MessageBoxButton.YesNoCancel:
                        _messageBoxResult = MessageBoxResult.Cancel;
                        break;

                    default:
                        _messageBoxResult = MessageBoxResult.None;
                        break;
                }
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Centers the dialog over a native owner only. It returns early unless the startup
        /// location is CenterOwner, no WPF Owner is set and the wrapper reports a non-zero native
        /// owner handle.
        /// </summary>
        private void CenterWindow()
        {
            if (WindowStartupLocation != WindowStartupLocation.CenterOwner)
                return;

            if (Owner != null)
                return;

            var windowNativeWrapper = new NativeWindowWrapper(this);

            if (windowNativeWrapper.Owner == IntPtr.Zero)
                return;

            var nativeWindowWrapper = new NativeWindowWrapper(windowNativeWrapper.Owner);
            var bounds = nativeWindowWrapper.GetBounds();

            // Example: owner bounds with Left 100 and Width 800 and an ActualWidth of 400 give an
            // offset of 200, so Left becomes 300. ActualWidth and ActualHeight are zero before
            // layout, so the window must already be measured.
            double left = (bounds.Width - this.ActualWidth) / 2;
            double top = (bounds.Height - this.ActualHeight) / 2;

            double roundedLeft = bounds.Left + left;
            double roundedTop = bounds.Top + top;

            Left = roundedLeft;
            Top = roundedTop;
        }

        /// <summary>
        /// Exception.ToString() includes the type, message and stack trace. With no exception set,
        /// the click does nothing.
        /// </summary>
        private void OnCopyDetailsClick(object sender, RoutedEventArgs e)
        {
            if (_exceptionDetails != null)
            {
                Clipboard.SetText(_exceptionDetails.ToString());
            }
        }

        /// <summary>
        /// An address whose absolute form begins with http opens through Process.Start with the
        /// full URI. Any other address starts the URI's LocalPath instead, so file links open as
        /// local paths.
        /// </summary>
        private static void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (sender is Hyperlink hyperlink)
            {
                if (hyperlink.NavigateUri.AbsoluteUri.StartsWith("http") || 
                    hyperlink.NavigateUri.AbsoluteUri.StartsWith("www"))
                {
                    System.Diagnostics.Process.Start(hyperlink.NavigateUri.AbsoluteUri);
                }
                else
                {
                    System.Diagnostics.Process.Start(hyperlink.NavigateUri.LocalPath);
                }
            }
        }
        #endregion
    }
}
