/*
 * A behavior that passes mouse-wheel input on to the element's ancestors when its inner
 * ScrollViewer has no visible vertical scroll bar. It listens to PreviewMouseWheel from attach
 * until detach.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using Microsoft.Xaml.Behaviors;

namespace TORVOVO.Presentation
{
    /// <summary>
    /// https://social.msdn.microsoft.com/Forums/Lync/0EF810BB-C52E-478E-9CE4-14885CC16E67/how-to-bubble-up-the-preview-mouse-wheel-event?forum=wpf
    /// </summary>
    public sealed class ScrollViewerBehaviors : Behavior<UIElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseWheel += AssociatedObject_PreviewMouseWheel;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseWheel -= AssociatedObject_PreviewMouseWheel;
            base.OnDetaching();
        }


        /// <summary>
        /// When the ScrollViewer that GetChild returns shows a vertical bar, the event is left
        /// unhandled so it scrolls as normal. Otherwise the preview is marked handled, which stops
        /// the inner element from acting on the wheel. A new MouseWheel event with the same device,
        /// timestamp and delta is then raised on the associated element, so it bubbles up to an
        /// outer scroller.
        /// </summary>
        private void AssociatedObject_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewerChild = ((DependencyObject)sender).GetChild<ScrollViewer>();

            if (scrollViewerChild != null &&
                scrollViewerChild.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
                var e2 = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = UIElement.MouseWheelEvent
                };
                AssociatedObject.RaiseEvent(e2);
            }
        }

    }
}
