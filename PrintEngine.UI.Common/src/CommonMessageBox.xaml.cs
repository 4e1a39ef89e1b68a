/*
 * Shows a modal WPF message box and returns the button the user chose. Every static Show overload
 * first calls SetUpMessageBox, which builds a fresh window, stores it in Instance, and sets its
 * buttons, default button and icon. Some overloads then set an owner or the option checkbox before
 * ShowMessageBox. ShowMessageBox fills in the texts and blocks in ShowDialog until the window
 * closes. While the window is open, btn_Click records which button was pressed, and OnClosing
 * supplies a fallback result when the window closes without a button press. Standard overloads
 * convert the extended result to a MessageBoxResult through ToStdResult; one overload returns the
 * extended result as is.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace PrintEngine.UI.Common
{
    /// <summary>
    /// Interaction logic for CommonMessageBox.xaml
    /// </summary>
    public partial class CommonMessageBox : Window
    {
        #region Variables

        #region MessageBoxOption DependecyProperty

        /// <summary>
        /// Backing dependency property for the option checkbox value, defaulting to false; it is
        /// read after the dialog closes by the overload that takes optionDescription.
        /// </summary>
        public static readonly DependencyProperty MessageBoxOptionProperty = DependencyProperty.Register("MessageBoxOption", typeof(bool), typeof(CommonMessageBox), new PropertyMetadata(false));

        public bool MessageBoxOption
        {
            get { return (bool)GetValue(MessageBoxOptionProperty); }
            private set { SetValue(MessageBoxOptionProperty, value); }
        }

        #endregion

        /// <summary>
        /// Stays None until a button is clicked; OnClosing treats None as "closed without a button"
        /// and replaces it with a fallback.
        /// </summary>
        private MessageBoxResultExtended _messageBoxResultExtended = MessageBoxResultExtended.None;
        /// <summary>
        /// Remembered by SetMessageBoxButtons so OnClosing can pick a fallback result that fits the
        /// visible button set.
        /// </summary>
        private MessageBoxButtonExtended _messageBoxButtonsExtended;

        #endregion

        #region Properties

        /// <summary>
        /// The window most recently built by SetUpMessageBox; each static overload reaches its own
        /// window through this after setup, so SetUpMessageBox must run before any other use of it.
        /// </summary>
        private static CommonMessageBox Instance { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Owns the dialog to the application's main window when there is one and this window is
        /// not itself the main window. WPF makes the first window created the main window, so a
        /// message box shown before any other window takes the else branch and appears in the
        /// taskbar on its own.
        /// </summary>
        private CommonMessageBox()
        {
            this.InitializeComponent();

            if (Application.Current != null && this != Application.Current.MainWindow)
            {
                try
                {
                    // WPF throws InvalidOperationException when the intended owner has never been
                    // shown; the exception is swallowed and the dialog simply stays unowned.
                    this.Owner = Application.Current.MainWindow;
                }
                catch (InvalidOperationException) { }

                // The icon is copied only when a main window exists, because Application.Current
                // can be present with MainWindow still null.
                if (Application.Current.MainWindow != null)
                    this.Icon = Application.Current.MainWindow.Icon;
            }
            else
            {
                // With no owner to sit on top of, the dialog is listed in the taskbar and
                // activated so the user can find it.
                ShowInTaskbar = true;
                ShowActivated = true;
            }
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Simplest form: only an OK button, the information icon, an empty description and no
        /// details, so the details expander is collapsed.
        /// </summary>
        public static MessageBoxResult Show(string title, string caption)
        {
            SetUpMessageBox(MessageBoxButtonExtended.OK, CommonMessageBoxImages.Information, MessageBoxDefaultButton.NotSpecified);
            return ToStdResult(Instance.ShowMessageBox(title, caption, string.Empty, null));
        }

        public static MessageBoxResult Show(string title, string caption, string description)
        {
            SetUpMessageBox(MessageBoxButtonExtended.OK, CommonMessageBoxImages.Information, MessageBoxDefaultButton.NotSpecified);
            return ToStdResult(Instance.ShowMessageBox(title, caption, description, null));
        }

        public static MessageBoxResult Show(string title, string caption, CommonMessageBoxImages messageBoxImage)
        {
            SetUpMessageBox(MessageBoxButtonExtended.OK, messageBoxImage, MessageBoxDefaultButton.NotSpecified);
            return ToStdResult(Instance.ShowMessageBox(title, caption, string.Empty, null));
        }

        public static MessageBoxResult Show(string title, string caption, string description, CommonMessageBoxImages messageBoxImage)
        {
            SetUpMessageBox(MessageBoxButtonExtended.OK, messageBoxImage, MessageBoxDefaultButton.NotSpecified);
            return ToStdResult(Instance.ShowMessageBox(title, caption, description, null));
        }

        public static MessageBoxResult Show(string title, string caption, MessageBoxButton messageBoxButtons, CommonMessageBoxImages messageBoxImage)
        {
            SetUpMessageBox(ToExtendedButton(messageBoxButtons), messageBoxImage, MessageBoxDefaultButton.NotSpecified);
            return ToStdResult(Instance.ShowMessageBox(title, caption, string.Empty, null));
        }

        /// <summary>
        /// Displays a message box with a specified message etc.  Call syntax: 
        /// Show (owner, title, caption, buttons, image)
        /// 
        /// This call specified a window that owns the dialog box 
        /// </summary>
        /// <param name="owner">Handle to the owner window. This will ignored if 0 is passed.</param>
        /// <returns></returns>
        public static MessageBoxResult Show(IntPtr owner, string title, string caption, MessageBoxButton messageBoxButtons, CommonMessageBoxImages messageBoxImage)
        {
            // Setup replaces Instance, so the owner handle must be applied after this call and to
            // the new window.
            SetUpMessageBox(ToExtendedButton(messageBoxButtons), messageBoxImage, MessageBoxDefaultButton.NotSpecified);
            // A zero handle is ignored, and the owner chosen in the constructor is kept.
            if (owner != System.IntPtr.Zero)
            {
                // The helper sets the Win32 owner on the dialog, which lets a native or foreign
                // window handle own it.
                WindowInteropHelper interopHelper = new WindowInteropHelper(Instance);
                interopHelper.Owner = owner;
            }

            return ToStdResult(Instance.ShowMessageBox(title, caption, string.Empty, null));
        }

        /// <summary>
        /// Displays a message box with a specified message etc. Call syntax: 
        /// Show (owner, title, caption, buttons, image)
        /// 
        /// This call specified a window that owns the dialog box 
        /// </summary>
        /// <param name="owner">
        /// A System.Windows.Window that represents the owner window of the message box.
        /// </param>
        /// <returns></returns>
        public static MessageBoxResult Show(Window owner, string title, string caption, MessageBoxButton messageBoxButtons, CommonMessageBoxImages messageBoxImage)
        {
            SetUpMessageBox(ToExtendedButton(messageBoxButtons), messageBoxImage, MessageBoxDefaultButton.NotSpecified);
            // Overrides any owner the constructor picked from the application's main window.
            Instance.Owner = owner;
            return ToStdResult(Instance.ShowMessageBox(title, caption, string.Empty, null));
        }

        public static MessageBoxResult Show(string title, string caption, string description, MessageBoxButton messageBoxButtons, CommonMessageBoxImages messageBoxImage)
        {
            SetUpMessageBox(ToExtendedButton(messageBoxButtons), messageBoxImage, MessageBoxDefaultButton.NotSpecified);
            return ToStdResult(Instance.ShowMessageBox(title, caption, description, null));
        }

        /// <summary>
        /// Displays a message box with a specified message etc. 
        /// </summary>
        public static MessageBoxResult Show(string title, string caption, string description, MessageBoxButton messageBoxButtons, CommonMessageBoxImages messageBoxImage, string optionDescription, out bool optionValue)
        {
            SetUpMessageBox(ToExtendedButton(messageBoxButtons), messageBoxImage, MessageBoxDefaultButton.NotSpecified);

            // The options panel is shown only for a non-empty option text.
            if (!string.IsNullOrEmpty(optionDescription))
            {
                Instance.spOptions.Visibility = Visibility.Visible;
                Instance.cbOption.Content = optionDescription;
            }

            MessageBoxResult result = ToStdResult(Instance.ShowMessageBox(title, caption, description, null));
            // Read only after ShowDialog has returned, so it reflects the checkbox at close time;
            // if no button was clicked, OnClosing has already forced it to false.
            optionValue = Instance.MessageBoxOption;
            return result;
        }

        public static MessageBoxResult Show(Window owner, string title, string caption, string description, MessageBoxButton messageBoxButtons, CommonMessageBoxImages messageBoxImage)
        {
            SetUpMessageBox(ToExtendedButton(messageBoxButtons), messageBoxImage, MessageBoxDefaultButton.NotSpecified);
            Instance.Owner = owner;
            return ToStdResult(Instance.ShowMessageBox(title, caption, description, null));
        }

        public static MessageBoxResult Show(string title, string caption, string description, string details, MessageBoxButton messageBoxButtons, CommonMessageBoxImages messageBoxImage)
        {
            SetUpMessageBox(ToExtendedButton(messageBoxButtons), messageBoxImage, MessageBoxDefaultButton.NotSpecified);
            return ToStdResult(Instance.ShowMessageBox(title, caption, description, details));
        }

        public static MessageBoxResult Show(Window owner, string title, string caption, string description, string details, MessageBoxButton messageBoxButtons, CommonMessageBoxImages messageBoxImage)
        {
            SetUpMessageBox(ToExtendedButton(messageBoxButtons), messageBoxImage, MessageBoxDefaultButton.NotSpecified);

            Instance.Owner = owner;

            return ToStdResult(Instance.ShowMessageBox(title, caption, description, details));
        }

        /// <summary>
        /// Displays a message box with a specified message etc. Call syntax: 
        /// Show (owner, title, caption, description, details, buttons, image)
        /// </summary>
        public static MessageBoxResult Show(IntPtr owner, string title, string caption, string description, string details, MessageBoxButton messageBoxButtons, CommonMessageBoxImages messageBoxImage)
        {
            SetUpMessageBox(ToExtendedButton(messageBoxButtons), messageBoxImage, MessageBoxDefaultButton.NotSpecified);
            if (owner != System.IntPtr.Zero)
            {
                WindowInteropHelper interopHelper = new WindowInteropHelper(Instance);
                interopHelper.Owner = owner;
            }

            return ToStdResult(Instance.ShowMessageBox(title, caption, description, details));
        }

        /// <summary>
        /// Displays a message box with a specified message etc. Call syntax: 
        /// Show (title, caption, description, details, buttons, image, defaultButton)
        /// 
        /// This call specified the default button on the dialog box.
        ///  
        /// a MessageBoxResult value that indicates which message box button is clicked by the user.
        /// </summary>
        public static MessageBoxResult Show(string title, string caption, string description, string details, MessageBoxButton messageBoxButtons, CommonMessageBoxImages messageBoxImage, MessageBoxDefaultButton defaultButton)
        {
            // Same as the overload above it, except that the caller-chosen default button is
            // passed through instead of NotSpecified.
            SetUpMessageBox(ToExtendedButton(messageBoxButtons), messageBoxImage, defaultButton);
            return ToStdResult(Instance.ShowMessageBox(title, caption, description, details));
        }

        /// <summary>
        /// Displays a message box with a specified message etc. Call syntax: 
        /// Show (title, caption, description, details, buttons, image, defaultButton)
        /// 
        /// This call specified the default button on the dialog box.
        ///  
        /// a MessageBoxResultExtended value that indicates which message box button is clicked by the user.
        /// </summary>
        public static MessageBoxResultExtended Show(string title, string caption, string description, string details, MessageBoxButtonExtended messageBoxButtons, CommonMessageBoxImages messageBoxImage, MessageBoxDefaultButton defaultButton)
        {
            // The only overload that skips ToStdResult, so it is the only one whose result can be
            // YesToAll or NoToAll, the two buttons available in the extended sets.
            SetUpMessageBox(messageBoxButtons, messageBoxImage, defaultButton);
            return Instance.ShowMessageBox(title, caption, description, details);
        }

        public static MessageBoxResult Show(Window owner, string title, string caption, string description, string details, MessageBoxButton messageBoxButtons, CommonMessageBoxImages messageBoxImage, MessageBoxDefaultButton defaultButton)
        {
            SetUpMessageBox(ToExtendedButton(messageBoxButtons), messageBoxImage, defaultButton);
            Instance.Owner = owner;
            return ToStdResult(Instance.ShowMessageBox(title, caption, description, details));
        }

        /// <summary>
        /// Maps extended results onto MessageBoxResult. YesToAll and NoToAll have no counterpart
        /// and fall through to the throw. Overloads that call this only show button sets produced
        /// by ToExtendedButton, none of which include those buttons.
        /// </summary>
        private static MessageBoxResult ToStdResult(MessageBoxResultExtended result)
        {
            switch (result)
            {
                case MessageBoxResultExtended.Yes: return MessageBoxResult.Yes;
                case MessageBoxResultExtended.Cancel: return MessageBoxResult.Cancel;
                case MessageBoxResultExtended.No: return MessageBoxResult.No;
                case MessageBoxResultExtended.None: return MessageBoxResult.None;
                case MessageBoxResultExtended.OK: return MessageBoxResult.OK;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Only the four standard button sets are mapped; any other MessageBoxButton value throws
        /// before a window is built.
        /// </summary>
        private static MessageBoxButtonExtended ToExtendedButton(MessageBoxButton messageBoxButton)
        {
            switch (messageBoxButton)
            {
                case MessageBoxButton.OK: return MessageBoxButtonExtended.OK;
                case MessageBoxButton.OKCancel: return MessageBoxButtonExtended.OKCancel;
                case MessageBoxButton.YesNo: return MessageBoxButtonExtended.YesNo;
                case MessageBoxButton.YesNoCancel: return MessageBoxButtonExtended.YesNoCancel;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// A new window is built on every call, so visibility, default and cancel flags, and the
        /// result from an earlier dialog never carry over.
        /// </summary>
        private static void SetUpMessageBox(MessageBoxButtonExtended messageBoxButton, CommonMessageBoxImages messageBoxImage, MessageBoxDefaultButton button)
        {
            Instance = new CommonMessageBox();
            Instance.SetMessageBoxButtons(messageBoxButton, button);
            Instance.SetMessageBoxIcon(messageBoxImage);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Called on the window held in Instance, so this and Instance are the same object here.
        /// </summary>
        private MessageBoxResultExtended ShowMessageBox(string title, string caption, string description, string details)
        {
            Instance.Title = title;
            this.txtCaption.Text = caption;
            this.txtDescription.Text = description;

            SetDetails(details);

            // The caption line is collapsed when empty. The description is always assigned, even
            // when it is empty.
            this.txtCaption.Visibility = string.IsNullOrEmpty(caption) ? Visibility.Collapsed : Visibility.Visible;

            // Blocks until the window closes; by then either btn_Click or OnClosing has set the
            // result.
            Instance.ShowDialog();

            return _messageBoxResultExtended;
        }

        private void SetMessageBoxIcon(CommonMessageBoxImages messageBoxImage)
        {
            // Pack URI pointing into this assembly's Images folder; the file name chosen below is
            // appended to it.
            string imgUrl = "pack://application:,,,/PrintEngine.UI.Common;component/Images/";

            switch (messageBoxImage)
            {
                // None has no icon of its own and shows the information image.
                case CommonMessageBoxImages.None:
                case CommonMessageBoxImages.Information:
                    imgUrl += "info.png";
                    break;
                case CommonMessageBoxImages.Error:
                    imgUrl += "error.png";
                    break;
                case CommonMessageBoxImages.Delete:
                    imgUrl += "delete.png";
                    break;
                case CommonMessageBoxImages.Question:
                    imgUrl += "help.png";
                    break;
                case CommonMessageBoxImages.Warning:
                    imgUrl += "warning.png";
                    break;
                // An unrecognized value throws here, during setup, before any dialog is shown.
                default: throw new ArgumentException("Unknown CommonMessageBoxImages enum value.", "messageBoxImage");
            }

            // The URI is absolute, so it is built with the default kind and loaded as a resource
            // from the assembly.
            imgIcon.Source = new BitmapImage(new Uri(imgUrl));
        }

        private void SetDetails(string details)
        {
            // Null or empty details collapse the whole expander; otherwise only the text is set.
            if (string.IsNullOrEmpty(details))
                expDetails.Visibility = Visibility.Collapsed;
            else
                txtDetails.Text = details;
        }

        private void SetMessageBoxButtons(MessageBoxButtonExtended messageBoxButton, MessageBoxDefaultButton defaultButton)
        {
            // Stored before anything else so OnClosing can later pick a fallback that matches the
            // visible set.
            _messageBoxButtonsExtended = messageBoxButton;
            SetButtonsVisibility(messageBoxButton);

            // With no explicit default, OK sets default to OK and every Yes-based set defaults to
            // Yes, so Enter presses that button.
            if (defaultButton == MessageBoxDefaultButton.NotSpecified)
                switch (messageBoxButton)
                {
                    case MessageBoxButtonExtended.OK:
                    case MessageBoxButtonExtended.OKCancel:
                        btnOk.Focus();
                        btnOk.IsDefault = true;
                        break;
                    case MessageBoxButtonExtended.YesNo:
                    case MessageBoxButtonExtended.YesNoCancel:
                    case MessageBoxButtonExtended.YesToAllYesNo:
                    case MessageBoxButtonExtended.YesToAllYesNoToAllNo:
                        btnYes.Focus();
                        btnYes.IsDefault = true;
                        break;
                }
            else
            {
                // An explicit default is applied as given, without comparing it with the visible
                // button set; NotSpecified never reaches this switch.
                switch (defaultButton)
                {
                    case MessageBoxDefaultButton.Yes:
                        btnYes.Focus();
                        btnYes.IsDefault = true;
                        break;
                    case MessageBoxDefaultButton.No:
                        btnNo.Focus();
                        btnNo.IsDefault = true;
                        break;
                    case MessageBoxDefaultButton.OK:
                        btnOk.Focus();
                        btnOk.IsDefault = true;
                        break;
                    case MessageBoxDefaultButton.Cancel:
                        btnCancel.Focus();
                        btnCancel.IsDefault = true;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Only the buttons listed for a set are made visible here. IsCancel marks the button that
        /// Esc presses: OK itself for the OK set, Cancel when a Cancel button exists, otherwise No.
        /// </summary>
        private void SetButtonsVisibility(MessageBoxButtonExtended messageBoxButton)
        {
            switch (messageBoxButton)
            {
                case MessageBoxButtonExtended.OK:
                    btnOk.Visibility = Visibility.Visible;
                    // With a single button, Esc and Enter both press OK.
                    btnOk.IsCancel = true;
                    break;
                case MessageBoxButtonExtended.OKCancel:
                    btnCancel.Visibility = Visibility.Visible;
                    btnOk.Visibility = Visibility.Visible;
                    btnCancel.IsCancel = true;
                    break;
                case MessageBoxButtonExtended.YesNo:
                    btnYes.Visibility = Visibility.Visible;
                    btnNo.Visibility = Visibility.Visible;
                    btnNo.IsCancel = true;
                    break;
                case MessageBoxButtonExtended.YesNoCancel:
                    btnYes.Visibility = Visibility.Visible;
                    btnNo.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;
                    btnCancel.IsCancel = true;
                    break;
                case MessageBoxButtonExtended.YesToAllYesNo:
                    btnYesToAll.Visibility = Visibility.Visible;
                    btnYes.Visibility = Visibility.Visible;
                    btnNo.Visibility = Visibility.Visible;
                    btnNo.IsCancel = true;
                    break;
                case MessageBoxButtonExtended.YesToAllYesNoToAllNo:
                    btnNoToAll.Visibility = Visibility.Visible;
                    btnYesToAll.Visibility = Visibility.Visible;
                    btnYes.Visibility = Visibility.Visible;
                    btnNo.Visibility = Visibility.Visible;
                    btnNo.IsCancel = true;
                    break;
            }
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// One handler shared by every button. It tells them apart by e.Source, so each button's
        /// Click must be routed here for its result to be recorded.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            if (e.Source == btnYes)
                _messageBoxResultExtended = MessageBoxResultExtended.Yes;

            if (e.Source == btnNo)
                _messageBoxResultExtended = MessageBoxResultExtended.No;

            if (e.Source == btnCancel)
                _messageBoxResultExtended = MessageBoxResultExtended.Cancel;

            if (e.Source == btnOk)
                _messageBoxResultExtended = MessageBoxResultExtended.OK;

            if (e.Source == btnYesToAll)
                _messageBoxResultExtended = MessageBoxResultExtended.YesToAll;

            if (e.Source == btnNoToAll)
                _messageBoxResultExtended = MessageBoxResultExtended.NoToAll;

            // Closing raises OnClosing, which leaves this result alone because it is no longer
            // None.
            rootWindow.Close();
        }

        /// <summary>
        /// Runs for every close, including the title bar close button. Only when no button was
        /// clicked does it pick a fallback: OK for the OK set, Cancel for OKCancel and YesNoCancel,
        /// No for YesNo, and None for the YesToAll sets. The close itself is never cancelled.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (_messageBoxResultExtended == MessageBoxResultExtended.None)
            {
                switch (_messageBoxButtonsExtended)
                {
                    case MessageBoxButtonExtended.OK:
                        _messageBoxResultExtended = MessageBoxResultExtended.OK;
                        break;
                    case MessageBoxButtonExtended.OKCancel:
                        _messageBoxResultExtended = MessageBoxResultExtended.Cancel;
                        break;
                    case MessageBoxButtonExtended.YesNo:
                        _messageBoxResultExtended = MessageBoxResultExtended.No;
                        break;
                    case MessageBoxButtonExtended.YesNoCancel:
                        _messageBoxResultExtended = MessageBoxResultExtended.Cancel;
                        break;
                    default:
                        _messageBoxResultExtended = MessageBoxResultExtended.None;
                        break;
                }
                // A dialog dismissed without a button press always reports the option as
                // unchecked, whatever the checkbox showed.
                this.MessageBoxOption = false;
            }

            base.OnClosing(e);
        }

        #endregion

    }
}
