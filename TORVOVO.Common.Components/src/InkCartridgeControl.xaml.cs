/*
 * Code-behind for a user control that only loads its XAML-defined content when constructed.
 */
using PrintEngine.PrinterSpecificInfo;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for InkCartridgeControl.xaml
    /// </summary>
    public partial class InkCartridgeControl : UserControl
    {
        public InkCartridgeControl()
        {
            InitializeComponent();
        }
    }
}
