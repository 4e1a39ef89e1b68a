/*
 * Code-behind for a wizard user control whose constructor only calls InitializeComponent to build
 * its XAML-declared layout.
 */
using System.Windows.Controls;

namespace TORVOVO.Bootstrapper.UI.Wizard
{
    /// <summary>
    /// Interaction logic for StartScreenSelectLanguage.xaml
    /// </summary>
    public partial class StartScreenSelectLanguage : UserControl
    {
        public StartScreenSelectLanguage()
        {
            InitializeComponent();
        }
    }
}
