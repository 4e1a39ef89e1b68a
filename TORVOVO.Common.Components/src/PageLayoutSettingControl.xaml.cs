/*
 * Code-behind for the page layout control, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for PageLayoutSettingControl.xaml
    /// </summary>
    public partial class PageLayoutSettingControl : UserControl
    {
        public PageLayoutSettingControl()
        {
            InitializeComponent();
        }
    }
}
