/*
 * Code-behind for the landscape print layout; the constructor only loads its XAML content.
 */
using TORVOVO.Presentation;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for PrintControlLandscape.xaml
    /// </summary>
    public partial class PrintControlLandscape : UserControl
    {
        public PrintControlLandscape()
        {
            InitializeComponent();
        }
    }
}
