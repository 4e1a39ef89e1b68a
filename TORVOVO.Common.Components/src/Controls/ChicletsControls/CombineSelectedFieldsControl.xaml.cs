/*
 * Code-behind that only loads its XAML layout, so the selected-fields combine view is defined
 * entirely by markup.
 */
using System.Windows.Controls;

namespace TORVOVO.Common.Components.Controls.ChicletsControls
{
    /// <summary>
    /// Interaction logic for CombineSelectedFieldsControl.xaml
    /// </summary>
    public partial class CombineSelectedFieldsControl : UserControl
    {
        public CombineSelectedFieldsControl()
        {
            InitializeComponent();
        }
    }
}
