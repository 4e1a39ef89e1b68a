/*
 * Purchase window whose code-behind only loads the XAML and sets a localized purchase caption as
 * its title.
 */
using System.Windows;
using TORVOVO.Licensing.Presentation.Properties;
using TORVOVO.Presentation;

namespace TORVOVO.Licensing.Presentation.Views.Licensing
{
    /// <summary>
    /// Interaction logic for ProductPurchaseWindow.xaml
    /// </summary>
    public partial class ProductPurchaseWindow
    {
        public ProductPurchaseWindow()
        {
            InitializeComponent();
            Title = Textify.GetLocalized(Properties.Resources.Licensing_ActivationWizard_PurchaseSoftwareCaption);
        }
    }
}
