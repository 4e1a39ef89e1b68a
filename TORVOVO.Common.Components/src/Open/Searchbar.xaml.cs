using System.Windows.Controls;

namespace TORVOVO.Common.Components.Open
{
    /// <summary>
    /// Interaction logic for Searchbar.xaml
    /// </summary>
    public partial class Searchbar : UserControl
    {
        /// <summary>
        /// Only builds the XAML; the search box is declared there.
        /// </summary>
        public Searchbar()
        {
           InitializeComponent();
        }
    }
}
