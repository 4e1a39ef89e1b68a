using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.BatchPrint.App
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl
    {
        /// <summary>
        /// It shows the view model's AboutControl; it only loads its XAML.
        /// </summary>
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
