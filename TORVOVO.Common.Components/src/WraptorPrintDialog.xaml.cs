/*
 * A hostable dialog that asks for a print job name and enables Print only while the name is a
 * usable file name. Print and Cancel set Host.DialogResult to true or false before closing the
 * window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using TORVOVO.Core;
using TORVOVO.Presentation;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for WraptorPrintDialog.xaml
    /// </summary>
    public partial class WraptorPrintDialog : HostableControl
    {
        public WraptorPrintDialog()
        {
            InitializeComponent();

            FocusManager.SetFocusedElement(this, wraptorPrintJobText);
        }

        private void cancelButton_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            Host.DialogResult = false;
            Window.GetWindow(this).Close();
        }

        private void printButton_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            Host.DialogResult = true;
            Window.GetWindow(this).Close();
        }

        private void wraptorPrintJobText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsValidFilename(wraptorPrintJobText.Text))
            {
                printButton.IsEnabled = false;
                return;
            }

            printButton.IsEnabled = true;
        }

        /// <summary>
        /// Rejects null or empty text and any character the operating system forbids in file names.
        /// Unlike the store-on-printer dialog, it accepts commas and equals signs, so "a,b" passes
        /// here.
        /// </summary>
        private bool IsValidFilename(string filename)
        {
            bool isValidFileName = false;

            if (string.IsNullOrEmpty(filename))
            {
                isValidFileName = false;
            }
            else if (filename.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0)
            {
                isValidFileName = true;
            }

            return isValidFileName;
        }
    }
}
