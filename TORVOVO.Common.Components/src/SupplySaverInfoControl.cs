/*
 * Hostable info control that shows supply saver information with an optional custom note and a
 * switchable ribbon text, and reports acceptance to its host from OK. It serves as its own data
 * context, so its two dependency properties drive what it displays.
 */
namespace TORVOVO.Common.Components
{
    using System.Windows;
    using TORVOVO.Core;

    /// <summary>
    /// Interaction logic for SupplySaverInfoControl.xaml
    /// </summary>
    public partial class SupplySaverInfoControl : HostableControl
    {
        public static readonly DependencyProperty CustomNoteTextProperty = DependencyProperty.Register("CustomNoteText", typeof(string), typeof(SupplySaverInfoControl), new PropertyMetadata());

        /// <summary>
        /// Defaults to true, so the ribbon text shows unless a caller turns it off.
        /// </summary>
        public static readonly DependencyProperty IsRibbonTextVisibleProperty = DependencyProperty.Register(
                        "IsRibbonTextVisible",
                        typeof(bool),
                        typeof(SupplySaverInfoControl),
                        new PropertyMetadata(true));

        public SupplySaverInfoControl()
        {
            // Set before loading the layout so that bindings without an explicit source resolve
            // against this control's own properties.
            this.DataContext = this;
            this.InitializeComponent();
        }

        public string CustomNoteText
        {
            get => (string)this.GetValue(CustomNoteTextProperty);
            set => this.SetValue(CustomNoteTextProperty, value);
        }

        public bool IsRibbonTextVisible
        {
            get => (bool)this.GetValue(IsRibbonTextVisibleProperty);
            set => this.SetValue(IsRibbonTextVisibleProperty, value);
        }

        private void OnClickOk(object sender, RoutedEventArgs e)
        {
            Host.DialogResult = true;
        }
    }
}
