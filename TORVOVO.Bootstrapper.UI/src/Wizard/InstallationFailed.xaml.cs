using System.Windows.Controls;

namespace TORVOVO.Bootstrapper.UI.Wizard
{
    /// <summary>
    /// Interaction logic for InstallationFailed.xaml
    /// </summary>
    public partial class InstallationFailed : UserControl
    {
        public InstallationFailed()
        {
            // Loads the XAML. The page's content exists only after this call.
            InitializeComponent();
        }
    }
}
