/*
 * Code-behind for the cutting options control, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for CuttingOptionsSettingControl.xaml
    /// </summary>
    public partial class CuttingOptionsSettingControl : UserControl
    {
        public CuttingOptionsSettingControl()
        {
            InitializeComponent();
        }
    }
}
