/*
 * Exposes a bubbling routed event, FindClicked, which ShowFindClick raises, so that ancestor
 * elements can handle it without a reference to this control.
 */
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for FindControl.xaml
    /// </summary>
    public partial class FindControl : UserControl
    {
        /// <summary>
        /// Bubble routing lets any ancestor handle the event, not only direct subscribers.
        /// </summary>
        public static readonly RoutedEvent ClickedEvent = EventManager.RegisterRoutedEvent(
            nameof(FindClicked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FindControl));

        public event RoutedEventHandler FindClicked
        {
            add => base.AddHandler(ClickedEvent, value);
            remove => base.RemoveHandler(ClickedEvent, value);
        }

        public FindControl()
        {
            this.InitializeComponent();
        }

        private void ShowFindClick(object sender, RoutedEventArgs e)
        {
            // The args carry no source, so WPF sets this control as the source while routing.
            RaiseEvent(new RoutedEventArgs(ClickedEvent));
        }
    }
}
