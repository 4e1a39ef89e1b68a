using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit.Core.Converters;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for ElementStringControl.xaml
    /// </summary>
    public partial class ElementStringControl : VELMENIXUserControl
    {
        #region Properties

        /// <summary>
        /// The associated view model.
        /// </summary>
        public ElementStringViewModel ViewModel => DataContext as ElementStringViewModel ?? new ElementStringViewModel();

        #endregion

        #region Constructor

        public ElementStringControl()
        {
            InitializeComponent();
            // Registering with handledEventsToo set to true lets these handlers run even when the
            // TextBox has already handled the drag events itself.
            UserValueTextBox.AddHandler(UIElement.PreviewDragOverEvent, new DragEventHandler(OnUserValueTextBoxPreviewDragOver), true);
            UserValueTextBox.AddHandler(UIElement.PreviewDropEvent, new DragEventHandler(OnUserValueTextBoxPreviewDrop), true);
        }

        #endregion

        #region Events

        /// <summary>
        /// Handler for when the Window loads.
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs args)
        {
            // Focus the text box so that the user can start entering data right away.
            UserValueTextBox.Focus();
        }

        private void OnUserValueTextBoxPreviewDragOver(object sender, DragEventArgs e)
        {
            // Only string data is accepted; other formats keep the TextBox's default handling.
            if (!e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                return;
            }

            // Move matches the only effect the date/time drag source allows.
            e.Effects = DragDropEffects.Move;
            e.Handled = true;
        }

        private void OnUserValueTextBoxPreviewDrop(object sender, DragEventArgs e)
        {
            if (!(sender is TextBox textBox))
            {
                return;
            }

            if (!e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                return;
            }

            // Place caret and clear selection after TextBox has processed the drop
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Clear selection
                textBox.SelectionLength = 0;

                // Place caret at the end of the inserted text
                textBox.CaretIndex = (textBox.Text != null) ? textBox.Text.Length : 0;

                // Clear focus
                Keyboard.ClearFocus();
            }), DispatcherPriority.Input);
        }

        /// <summary>
        /// Handler for when the user edits the user value text box.
        /// </summary>
        private void UserValueTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            ElementStringValueUpdate(sender);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Update the element string user value and validate the value.
        /// </summary>
        private void ElementStringValueUpdate(object sender)
        {
            // The flag is reset first and set to true only when the text is non-empty and the box
            // shows no binding error.
            ViewModel.IsElementStringValueValid = false;
            var textBox = (TextBox)sender;

            if (textBox == null || string.IsNullOrEmpty(textBox?.Text))
            {
                // Empty text clears any validation error left on the binding.
                Validation.ClearInvalid(textBox.GetBindingExpression(TextBox.TextProperty));
                ViewModel.UserValue = "";
            }
            else
            {
                if (!Validation.GetHasError(UserValueTextBox))
                {
                    ViewModel.IsElementStringValueValid = true;
                }
            }

            // The view model receives the raw text on every path, including the empty string.
            ViewModel.UserValue = textBox.Text;
                
            // Pass it in with the dataContext of the ViewModel to re-validate all
            ViewModel.UserValueValidCommand.Execute(DataContext);
        }

        #endregion
    }
}
