/*
 * A hostable dialog that asks for the name under which a print job is stored on the printer. Its
 * lock flags and three Visibility values are plain properties that raise PropertyChanged, and
 * FileName is a dependency property. Each edit of the job name re-checks it and enables or
 * disables the Print button. Print and Cancel set Host.DialogResult first and then close the
 * window, so the caller reads the result after the window closes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TORVOVO.Core;
using TORVOVO.Presentation;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for StoreOnPrinterPrintDialog.xaml
    /// </summary>
    public partial class StoreOnPrinterPrintDialog : HostableControl, INotifyPropertyChanged
    {
        private bool _lockAllSettings;
        private bool _lockPrintCopies;
        private bool _lockPrintSorting;
        private bool _lockPageLayout;
        private Visibility _lockSettingsVisibility;
        private Visibility _isI7500PrintModeMismatch;
        private Visibility _labelsStoredMsgVisibility;

        public bool LockAllSettings
        {
            get
            {
                return _lockAllSettings;
            }
            set
            {
                // The equality guard stops PropertyChanged from firing when the same value is
                // assigned again. The other setters use the same guard.
                if (value == _lockAllSettings)
                    return;

                _lockAllSettings = value;
                RaisePropertyChanged();
            }
        }

        public bool LockPrintCopies
        {
            get
            {
                return _lockPrintCopies;
            }
            set
            {
                if (value == _lockPrintCopies)
                    return;

                _lockPrintCopies = value;
                RaisePropertyChanged();
            }
        }

        public bool LockPrintSorting
        {
            get
            {
                return _lockPrintSorting;
            }
            set
            {
                if (value == _lockPrintSorting)
                    return;

                _lockPrintSorting = value;
                RaisePropertyChanged();
            }
        }

        public bool LockPageLayout
        {
            get
            {
                return _lockPageLayout;
            }
            set
            {
                if (value == _lockPageLayout)
                    return;

                _lockPageLayout = value;
                RaisePropertyChanged();
            }
        }

        public Visibility LockSettingsVisibility
        {
            get
            {
                return _lockSettingsVisibility;
            }
            set
            {
                if (_lockSettingsVisibility == value)
                    return;

                _lockSettingsVisibility = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Despite its name this holds a Visibility, so callers assign Visible or Collapsed rather
        /// than true or false.
        /// </summary>
        public Visibility IsI7500PrintModeMismatch
        {
            get
            {
                return _isI7500PrintModeMismatch;
            }
            set
            {
                if (_isI7500PrintModeMismatch == value)
                    return;

                _isI7500PrintModeMismatch = value;
                RaisePropertyChanged();
            }
        }

        public Visibility LabelsStoredMsgVisibility
        {
            get
            {
                return _labelsStoredMsgVisibility;
            }
            set
            {
                if (_labelsStoredMsgVisibility == value)
                    return;

                _labelsStoredMsgVisibility = value;
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// Defaults to an empty string, not null.
        /// </summary>
        public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register(
            "FileName", typeof(string), typeof(StoreOnPrinterPrintDialog), new PropertyMetadata(String.Empty));

        public string FileName
        {
            get => (string)GetValue(FileNameProperty);
            set => SetValue(FileNameProperty, value);
        }

        /// <summary>
        /// CallerMemberName fills in the name of the property whose setter made the call, so the
        /// setters pass no argument.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string caller = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(caller));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public StoreOnPrinterPrintDialog()
        {
            InitializeComponent();

            // Gives the job-name box logical focus when the dialog opens, so the user can type
            // straight away.
            FocusManager.SetFocusedElement(this, PrintJobText);
        }

        private void cancelButton_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // The result must be set before Close, because the caller reads Host.DialogResult once
            // the window has closed.
            Host.DialogResult = false;
            Window.GetWindow(this).Close();
        }

        private void printButton_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            Host.DialogResult = true;
            Window.GetWindow(this).Close();
        }

        private void PrintJobText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The button follows every edit. For example, typing "Job1" enables it, and adding "="
            // to make "Job1=" disables it again.
            if (!IsValidFilename(PrintJobText.Text))
            {
                printButton.IsEnabled = false;
                return;
            }

            printButton.IsEnabled = true;
        }

        /// <summary>
        /// Returns false for null or empty text, for any character the operating system forbids in
        /// file names, and for a comma or an equals sign. For example, "Labels 2" passes, while
        /// "a/b", "a,b" and "x=y" each fail.
        /// </summary>
        private bool IsValidFilename(string filename)
        {
            if (String.IsNullOrEmpty(filename))
                return false;

            if (filename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                || filename.Contains(",")
                || filename.Contains("="))
                return false;

            return true;
        }


        /// <summary>
        /// Selects all the text in the TextBox that raised the event, so new typing replaces the
        /// old name.
        /// </summary>
        private void SelectAddress(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb)
                tb.SelectAll();
        }

        /// <summary>
        /// Marking the first click as handled stops the mouse-down from placing the caret, so the
        /// selection made when focus arrives is kept.
        /// </summary>
        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBox tb && !tb.IsKeyboardFocusWithin)
            {
                // If the text box is not yet focussed, give it the focus and
                // stop further processing of this click event.
                e.Handled = true;
                tb.Focus();
            }
        }
    }
}
