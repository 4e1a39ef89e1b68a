/*
 * Code-behind for the portrait print layout; the constructor only loads its XAML content.
 */
using TORVOVO.Presentation;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for PrintControlPortrait.xaml
    /// </summary>
    public partial class PrintControlPortrait : UserControl
    {
        public PrintControlPortrait()
        {
            InitializeComponent();
        }
    }
}
