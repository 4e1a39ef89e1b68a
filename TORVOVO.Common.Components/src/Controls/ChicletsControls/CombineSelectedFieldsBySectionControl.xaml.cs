/*
 * Code-behind that only loads its XAML layout, so this by-section combined-fields view is defined
 * entirely by markup.
 */
using System.Windows.Controls;

namespace TORVOVO.Common.Components.Controls.ChicletsControls
{
    /// <summary>
    /// Interaction logic for CombineSelectedFieldsBySectionControl.xaml
    /// </summary>
    public partial class CombineSelectedFieldsBySectionControl : UserControl
    {
        public CombineSelectedFieldsBySectionControl()
        {
            InitializeComponent();
        }
    }
}
