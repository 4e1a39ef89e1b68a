/*
 * Code-behind for the output destination control. It keeps the file name text box and its bound
 * source in step when the box loads or is enabled or disabled, and it clears the name when
 * printing to a printer.
 */
using PrintEngine.Logging;
using PrintEngine.Printing;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for WhereToPrintSettingControl.xaml
    /// </summary>
    public partial class WhereToPrintSettingControl : UserControl
    {
        public WhereToPrintSettingControl()
        {
            InitializeComponent();
        }

        private void OnFileNameTextBoxEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Pushes the box's current text to the bound source when it is enabled or disabled, so
            // the model sees the value without waiting for a normal binding update.
            FileNameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private void PrintToPrinterChecked(object sender, RoutedEventArgs e)
        {
            // Clearing the text means an earlier file name is no longer sent when output goes to a
            // printer.
            FileNameTextBox.Text = string.Empty;
        }

        private void OnFileNameTextBoxLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Updates the source once on load, so the model starts with whatever text the box
            // shows.
            FileNameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }
    }
}
