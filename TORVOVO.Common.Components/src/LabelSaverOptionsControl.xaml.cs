/*
 * Opens LabelSaverPopup while the mouse is over the label-saver info element and closes it when
 * the mouse leaves, so the popup shows only during hover.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for LabelSaverOptionsControl.xaml
    /// </summary>
    public partial class LabelSaverOptionsControl : UserControl
    {
        public LabelSaverOptionsControl()
        {
            InitializeComponent();
        }

        private void LabelSaverInfo_MouseEnter(object sender, MouseEventArgs e)
        {
            LabelSaverPopup.IsOpen = true;
        }

        private void LabelSaverInfo_MouseLeave(object sender, MouseEventArgs e)
        {
            LabelSaverPopup.IsOpen = false;
        }
    }
}
