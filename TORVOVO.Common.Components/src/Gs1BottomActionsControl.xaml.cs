/*
 * Handles the Apply button: inside a Gs1BarcodeBuilder window it calls ApplyAndClose, and in any
 * other window it only closes it.
 */
using System.Windows;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for Gs1BottomActionsControl.xaml
    /// </summary>
    public partial class Gs1BottomActionsControl : VELMENIXUserControl
    {
        public Gs1BottomActionsControl()
        {
            InitializeComponent();
        }

        private void OnApplyClicked(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is Gs1BarcodeBuilder barcodeBuilder)
            {
                barcodeBuilder.ApplyAndClose();
                return;
            }

            // Outside a builder window nothing is applied, and with no host window nothing
            // happens.
            Window.GetWindow(this)?.Close();
        }
    }
}
