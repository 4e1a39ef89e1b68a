/*
 * Code-behind for a XAML user control whose constructor only loads its markup.
 */
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    public partial class DirectContinuousFullColorUserControl : UserControl
    {
        public DirectContinuousFullColorUserControl()
        {
            InitializeComponent();
        }
    }
}
