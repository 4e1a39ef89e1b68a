/*
 * A user control whose only code-behind state is the visibility of its print-mode title, kept in a
 * dependency property so hosts can bind or style it.
 */
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for PrintModeControl.xaml
    /// </summary>
    public partial class PrintModeControl : UserControl
    {
        public PrintModeControl()
        {
            InitializeComponent();
        }

        #region DependencyProperties

        /// <summary>
        /// Defaults to Visible, so the title shows unless a host sets Hidden or Collapsed.
        /// </summary>
        public static readonly DependencyProperty PrintModeTitleVisibilityProperty = DependencyProperty.Register(
            "PrintModeTitleVisibility",
            typeof(Visibility),
            typeof(PrintModeControl),
            new PropertyMetadata(Visibility.Visible));

        public Visibility PrintModeTitleVisibility
        {
            get => (Visibility)GetValue(PrintModeTitleVisibilityProperty);
            set => SetValue(PrintModeTitleVisibilityProperty, value);
        }

        #endregion DependencyProperties
    }
}
