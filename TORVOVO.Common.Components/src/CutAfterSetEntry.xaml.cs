/*
 * Code-behind for a text box that takes the cut-after-set row count. Its PrintOptions dependency
 * property supplies the allowed range used when the text changes. When the control is collapsed,
 * it clears any validation error left on the text box so a hidden field keeps no error state.
 */
using System.Windows.Controls;
using System.Windows.Data;
using System;
using PrintEngine.Printing;
using System.ComponentModel;
using System.Windows;

namespace TORVOVO.Common.Components
{
    public partial class CutAfterSetEntry : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Registered without metadata, so the default is null and no callback runs on change;
        /// consumers bind it from XAML.
        /// </summary>
        public static readonly DependencyProperty PrintOptionsProperty = DependencyProperty.Register("PrintOptions", typeof(PrintOptions), typeof(CutAfterSetEntry));

        public PrintOptions PrintOptions
        {
            get
            {
                return (PrintOptions)GetValue(PrintOptionsProperty);
            }
            set
            {
                SetValue(PrintOptionsProperty, value);
            }
        }

        public CutAfterSetEntry()
        {
            InitializeComponent();
        }

        private void OnCutAfterRowTextChanged(object sender, EventArgs args)
        {
            // Without a bound PrintOptions there are no bounds to check against, so the text
            // change is ignored.
            if(PrintOptions != null)
            {
                TextBoxValidationHelper.IsTextBoxIntegerValueValid(sender as TextBox, PrintOptions.PostPrintCutAfterRowValueMin, PrintOptions.PostPrintCutAfterRowValueMax);
            }
        }

        private void OnCutAfterRowTextBox_Errors(object sender, RoutedEventArgs e)
        {
            // Leaving the event unhandled lets the validation error keep bubbling to ancestor
            // elements that track errors.
            e.Handled = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Only a change to Collapsed triggers the clearing; becoming Hidden or Visible again
            // leaves the validation state as it is.
            if (e.Property == VisibilityProperty && (Visibility)e.NewValue == Visibility.Collapsed)
            {
                var binding = BindingOperations.GetBindingExpression(CutAfterRowTextbox, TextBox.TextProperty);
                // GetBindingExpression returns null when the Text property is not data-bound, in
                // which case there is nothing to clear.
                if (binding != null)
                {
                    Validation.ClearInvalid(binding);
                }
            }
        }
    }
}
