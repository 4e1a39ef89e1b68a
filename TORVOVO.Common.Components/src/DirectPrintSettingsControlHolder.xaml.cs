/*
 * Hosts a DirectPrintSettingsControl declared in XAML and exposes it read-only, so code can load
 * its options or attach handlers once InitializeComponent has created it.
 */
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for DirectPrintSettingsControlHolder.xaml
    /// </summary>
    public partial class DirectPrintSettingsControlHolder : UserControl
    {
        public DirectPrintSettingsControl DirectPrintSettings
        {
            get { return directPrintSettingsControl;  }
        }
        public DirectPrintSettingsControlHolder()
        {
            InitializeComponent();
        }
    }
}
