/*
 * A dialog that turns the selected HRI option and the single-data-string checkbox into a
 * Gs1HriFormat. It raises GS1ElementStringsFormatOptionsEvent each time a checkbox is checked or
 * the combo selection changes. No event is raised while no HRI option is selected. A host
 * subscribes to the event to receive the format, so the dialog never calls its consumer directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Syranex.GS1.Models;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for GS1FormatElementStringsDialog.xaml
    /// </summary>
    public partial class GS1FormatElementStringsDialog : Window
    {
        #region Properties

        /// <summary>
        /// If DataContext is not a GS1ElementStringsFormatViewModel, each read returns a separate
        /// new default instance instead of throwing.
        /// </summary>
        private GS1ElementStringsFormatViewModel ViewModel
        {
            get
            {
                return (this.DataContext as GS1ElementStringsFormatViewModel) ?? new GS1ElementStringsFormatViewModel();
            }
        }

        /// <summary>
        /// Raised with a GS1FormatElementStringsMessageEventArgs whose Options holds the built
        /// format.
        /// </summary>
        public event EventHandler GS1ElementStringsFormatOptionsEvent;

        #endregion

        public GS1FormatElementStringsDialog()
        {
            InitializeComponent();
        }

        #region Private Methods

        private void OnWindowMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        /// <summary>
        /// The three handlers all go through UpdateElementStringOptions, so every event carries the
        /// complete current state, not just the control that changed.
        /// </summary>
        private void OnSingleDataStringChecked(object sender, RoutedEventArgs e)
        {
            this.UpdateElementStringOptions();
        }

        private void OnLineBreakDataStringChecked(object sender, RoutedEventArgs e)
        {
            this.UpdateElementStringOptions();
        }
        
        private void OnElementStringsFormattedOptionChangedCommand(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateElementStringOptions();
        }

        private void UpdateElementStringOptions()
        {
            // With no selected option there is no OptionTag to build a format from, so nothing is
            // raised.
            if (ViewModel.HriOptionsComboBoxItem == null)
            {
                return;
            }

            var eventArgs = new GS1FormatElementStringsMessageEventArgs();
            // The second argument is the negation of the checkbox: checked gives false and
            // unchecked gives true.
            eventArgs.Options = new Gs1HriFormat(ViewModel.HriOptionsComboBoxItem.OptionTag, !ViewModel.IsSingleDataStringCheckboxChecked);
            // Handle event so that view's codebehind may access the data and pass to the correct function
            this.GS1ElementStringsFormatOptionsEvent?.Invoke(this, eventArgs);
        }

        #endregion
        
    }
}
