/*
 * A user control that edits one PrintOptions instance by binding to itself, and reports the
 * outcome by bubbling DirectPrintSettingsChanged to its ancestors. Callers load values with
 * SetPrintOptions, which copies fields into the bound instance rather than replacing it. Save
 * raises the event carrying that instance, while Cancel raises it with Cancel set and no options.
 * The browse button fills PrintFileName from a save-file dialog shown through the UI service.
 */
using Microsoft.Win32;
using TORVOVO.Core;
using PrintEngine.Printing;
using PrintEngine.Printing.Direct;
using System;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for DirectPrintSettingsControl.xaml
    /// </summary>
    public partial class DirectPrintSettingsControl : UserControl, INotifyPropertyChanged
    {
        private PrintOptions _printOptions;

        /// <summary>
        /// The event bubbles, so a parent can handle save and cancel without holding a direct
        /// reference to this control.
        /// </summary>
        public static readonly RoutedEvent DirectPrintSettingsChangedEvent =
            EventManager.RegisterRoutedEvent("DirectPrintSettingsChanged",
                                             RoutingStrategy.Bubble, typeof(EventHandler<DirectPrintSettingsChangedEventArgs>),
                                             typeof(DirectPrintSettingsChangedEventArgs));

        public PrintEngine.Printing.PrintOptions DirectPrintOptions
        {
            get { return _printOptions; }
            set { _printOptions = value; NotifyPropertyChanged("DirectPrintOptions"); }
        }

        public DirectPrintSettingsControl()
        {
            // Both assignments come before InitializeComponent, so the bindings it creates resolve
            // against this control and already see a non-null DirectPrintOptions.
            DataContext = this;
            DirectPrintOptions = new PrintOptions();
            InitializeComponent();
        }

        /// <summary>
        /// Only these four fields are copied, and the bound instance stays the same object. The
        /// explicit notification makes bindings re-read it. printOptions must not be null.
        /// </summary>
        public void SetPrintOptions(PrintOptions printOptions)
        {
            DirectPrintOptions.EndOfJobCutOption = printOptions.EndOfJobCutOption;
            DirectPrintOptions.PrintToFile = printOptions.PrintToFile;
            DirectPrintOptions.PrintFileName = printOptions.PrintFileName;
            DirectPrintOptions.SetQualityMode = printOptions.SetQualityMode;

            NotifyPropertyChanged("DirectPrintOptions");
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DirectPrintSettingsChangedEventArgs args = new DirectPrintSettingsChangedEventArgs(DirectPrintSettingsChangedEvent);

            args.Cancel = true;

            RaiseEvent(args);
        }

        private void saveSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            DirectPrintSettingsChangedEventArgs args = new DirectPrintSettingsChangedEventArgs(DirectPrintSettingsChangedEvent);
           
            // Handlers receive the control's own instance, not a copy, so later edits in the
            // control show through it. Cancel stays false from the constructor.
            args.PrintOptions = DirectPrintOptions;

            RaiseEvent(args);
        }

        private void BrowseToFile_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialogViewModel saveFileDialog = new SaveFileDialogViewModel(Properties.Resources.FileDialogFilter_TextDocuments, Properties.Resources.FileExtension_TXT);

            // PrintFileName changes only when the dialog returns true, so dismissing the dialog
            // keeps the previous name.
            if (this.GetUiService().Show(saveFileDialog, null))
            {
                string filename = saveFileDialog.FileName;
                DirectPrintOptions.PrintFileName = filename;
            }
        }

        #region Public Events
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Private Methods
        private void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
    }
}
