using System.Windows;
using System.Windows.Controls;

using TORVOVO.Core;
using TORVOVO.Core.Application;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// A VELMENIXUserControl is a custom control that is able to interact with the Analytics Service
    /// </summary>
    /// <remarks>
    /// It is our convention that all of our custom controls inherit from this object.
    /// </remarks>
    public class VELMENIXUserControl : UserControl
    {
        private IAnalyticsService _analyticsService;

        /// <summary>
        /// Creates an instance of VELMENIXUserControll
        /// </summary>
        public VELMENIXUserControl()
        {
            // Resolved once at construction; every visibility change below uses this same
            // instance.
            _analyticsService = BWServiceLocator.Current.GetAnalyticsService();
            this.IsVisibleChanged += VELMENIXUserControl_IsVisibleChanged;
        }

        private void VELMENIXUserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisibleChanged also fires on hiding. Tracking happens only on becoming visible
            // while enabled, once per show, under the runtime type's full name.
            if (this.IsVisible && this.IsEnabled)
            {
                _analyticsService.TrackEvent("Navigated To", this.GetType().FullName);
            }
        }
    }
}
