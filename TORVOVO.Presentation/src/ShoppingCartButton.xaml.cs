namespace TORVOVO.Presentation
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ShoppingCartButton.xaml
    /// </summary>
    public partial class ShoppingCartButton : Button
    {
        /// <summary>
        /// The number of items in the cart.
        /// Dependendancy property to handle Item count binding.
        /// </summary>
        public static readonly DependencyProperty ItemCountProperty =
            DependencyProperty.Register("ItemCount", typeof(int), typeof(ShoppingCartButton), new FrameworkPropertyMetadata(0));

        public ShoppingCartButton()
        {
            InitializeComponent();
            // The button is its own DataContext, so the XAML binding to ItemCount reads this
            // property. Setting a different DataContext on it redirects that binding.
            this.DataContext = this;
            this.ItemCount = 0;
        }

        /// <summary>
        /// Gets or Sets the current item count.
        /// </summary>
        public int ItemCount
        {
            get
            {
                return (int)GetValue(ItemCountProperty);
            }
            set
            {
                SetValue(ItemCountProperty, value);
            }
        }
    }
}
