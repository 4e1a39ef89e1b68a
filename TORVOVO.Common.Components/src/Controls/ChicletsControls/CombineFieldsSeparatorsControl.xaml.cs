/*
 * Code-behind that only loads its XAML layout, so the separator chiclet controls are defined
 * entirely by markup.
 */
using System.Windows.Controls;

namespace TORVOVO.Common.Components.Controls.ChicletsControls
{
    /// <summary>
    /// Interaction logic for CombineFieldsSeparatorsControl.xaml
    /// </summary>
    public partial class CombineFieldsSeparatorsControl : UserControl
    {
        public CombineFieldsSeparatorsControl()
        {
            InitializeComponent();
        }
    }
}
