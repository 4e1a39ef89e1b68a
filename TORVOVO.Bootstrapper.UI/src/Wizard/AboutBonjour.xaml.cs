using System.Windows.Controls;

namespace TORVOVO.Bootstrapper.UI.Wizard
{
    /// <summary>
    /// Interaction logic for AboutBonjour.xaml
    /// </summary>
    public partial class AboutBonjour : UserControl
    {
        public AboutBonjour()
        {
            // Loads the XAML. LicenseDocumentViewer, PrintButton and BackButton stay null until
            // this runs.
            InitializeComponent();
        }
    }
}
