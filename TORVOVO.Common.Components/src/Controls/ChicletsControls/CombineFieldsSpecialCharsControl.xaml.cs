/*
 * Code-behind that only loads its XAML layout, so the special-character chiclet controls are
 * defined entirely by markup.
 */
using System.Windows.Controls;

namespace TORVOVO.Common.Components.Controls.ChicletsControls
{
    /// <summary>
    /// Interaction logic for CombineFieldsSpecialCharsControl.xaml
    /// </summary>
    public partial class CombineFieldsSpecialCharsControl : UserControl
    {
        public CombineFieldsSpecialCharsControl()
        {
            InitializeComponent();
        }
    }
}
