/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace TORVOVO.Shell
{
    /// <summary>
    /// Interaction logic for EnterpriseNoInternetConnection.xaml
    /// </summary>
    public partial class EnterpriseNoInternetConnection : UserControl
    {
        public EnterpriseNoInternetConnection()
        {
            InitializeComponent();
        }
    }
}
