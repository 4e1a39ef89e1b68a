/*
 * Code-behind for a wizard user control whose constructor only builds the layout declared in its
 * XAML.
 */
using System.Windows.Controls;

namespace TORVOVO.Bootstrapper.UI.Wizard
{
    /// <summary>
    /// Interaction logic for BonjourTermsOfService.xaml
    /// </summary>
    public partial class BonjourTermsOfService : UserControl
    {
        public BonjourTermsOfService()
        {
            InitializeComponent();
        }
    }
}
