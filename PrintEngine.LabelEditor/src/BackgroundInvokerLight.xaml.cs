using System.Windows;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Interaction logic for BackgroundInvokerLight.xaml
    /// </summary>
    public partial class BackgroundInvokerLight : Window
    {
        /// <summary>
        /// A window with no behaviour of its own.
        /// </summary>
        public BackgroundInvokerLight()
        {
            this.InitializeComponent();
        }

    }
}
