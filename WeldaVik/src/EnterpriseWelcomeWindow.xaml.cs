namespace TORVOVO.Shell
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using AppStoreServiceDtos;

    /// <summary>
    /// Interaction logic for EnterpriseWelcomeWindow.xaml
    /// </summary>
    public partial class EnterpriseWelcomeWindow : UserControl
    {
        private List<ProductDto> _productsToDownload;

        /// <summary>
        /// Get or set the value to determine if the User is shown the EnterpriseWelcomeWindow for the first time
        /// </summary>
        public bool IsFirstTimeUser
        {
            get { return (bool)GetValue(IsFirstTimeUserProperty); }
            set { SetValue(IsFirstTimeUserProperty, value); }
        }

        /// <summary>
        /// Gets or sets the value for ProductsToDownload
        /// </summary>
        public List<ProductDto> ProductsToDownload
        {
            // The list is created on first read, so callers can add to it without a null check;
            // setting null makes the next read start a new empty list.
            get 
            {
                if (_productsToDownload == null)
                {
                    _productsToDownload = new List<ProductDto>();
                }

                return _productsToDownload; 
            }
            set 
            { 
                _productsToDownload = value; 
            }
        }

        /// <summary>
        /// Declare the IsFirstTimeUser attached property.
        /// Its value is inherited by child elements and is true by default.
        /// </summary>
        public static readonly DependencyProperty IsFirstTimeUserProperty =
            DependencyProperty.RegisterAttached(
                "IsFirstTimeUser",
                typeof(bool),
                typeof(EnterpriseWelcomeWindow),
                new FrameworkPropertyMetadata { Inherits = true, DefaultValue = true });

        /// <summary>
        /// Initializes a new instance of the <see cref="EnterpriseWelcomeWindow"/> class.
        /// </summary>
        public EnterpriseWelcomeWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This function will close the dialog when "CLOSE" button is click
        /// </summary>
        /// <param name="sender">object to send event</param>
        /// <param name="e">argument</param>
        private void CloseDialog(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// This function will call install pack function to download the selected products
        /// </summary>
        /// <param name="sender">object to send event</param>
        /// <param name="e">argument</param>
        private void DownloadAppsButton_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected there is nothing to install, so the panel just closes.
            if (ProductsToDownload.Count == 0)
            {
                Visibility = Visibility.Collapsed;
                return;
            }

            // The panel stays open when the install reports failure, so the user can retry or
            // close it.
            bool isInstalled = App.Instance.MainShellWindow.InstallPackUpdates(ProductsToDownload, null, null, null);

            if (isInstalled)
            {
                this.Visibility = Visibility.Collapsed;

                // ShowWelcomeWindow is called only after a successful install, never on the
                // empty-selection path.
                App.Instance.MainShellWindow.ShowWelcomeWindow();
            }
        }
    }
}
