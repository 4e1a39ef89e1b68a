/*
 * Code-behind for a wizard user control whose constructor only calls InitializeComponent to build
 * its XAML-declared layout.
 */
using System.Windows.Controls;

namespace TORVOVO.Bootstrapper.UI.Wizard
{
    /// <summary>
    /// Interaction logic for UninstallationCompleted.xaml
    /// </summary>
    public partial class UninstallationCompleted : UserControl
    {
        public UninstallationCompleted()
        {
            InitializeComponent();
        }
    }
}
