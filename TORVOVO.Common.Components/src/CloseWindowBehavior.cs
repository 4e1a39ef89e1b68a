using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Behavior to close the parent Window for the associated Button.
    /// </summary>
    public class CloseWindowBehavior : Behavior<Button>
    {
        #region Methods

        /// <summary>
        /// Called after the behavior is attached to the AssociatedObject.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.Click += this.OnButtonClick;
        }

        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject, but before it has
        /// actually occurred.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            // AssociatedObject is still set while detaching, so the handler can be removed here.
            this.AssociatedObject.Click -= this.OnButtonClick;
        }

        /// <summary>
        /// Called when the Button is clicked: closes its parent window.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // With no parent window nothing is closed, but the click still tracks analytics.
            Window window = Window.GetWindow(this.AssociatedObject);
            if (window != null)
            {
                window.Close();
            }

            // If the data context of the associated button supports IAnalyticsTracker then attempt to track the analytics
            var analyticsTracker = this.AssociatedObject.DataContext as IAnalyticsTracker;
            // Tracking runs after the window has closed and uses the button's DataContext.
            if (analyticsTracker != null)
            {
                analyticsTracker.TrackAnalytics();
            }
        }

        #endregion
    }
}
