/*
 * Code-behind whose constructor only builds the control's XAML-declared layout.
 */
using System.Windows.Controls;

namespace TORVOVO.Bootstrapper.UI.Wizard
{
    public partial class InstallingPage : UserControl
    {
        public InstallingPage()
        {
            InitializeComponent();
        }
    }
}
