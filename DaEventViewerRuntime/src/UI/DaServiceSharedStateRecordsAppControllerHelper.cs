using System;

namespace DaEventViewerRuntime.UI
{
    /// <summary>
    /// Startup helper for the shared-state view; it only drives the overlays and leaves the window
    /// and data as they are.
    /// </summary>
    public class DaServiceSharedStateRecordsAppControllerHelper : IEventViewerRecordsAppStartupControllerHelper
    {
        private readonly IShowApplicationViews _showApplicationViewsInterface;
        
        //Constructor
        public DaServiceSharedStateRecordsAppControllerHelper(IShowApplicationViews showApplicationsViewInterface)
        {
            _showApplicationViewsInterface = showApplicationsViewInterface;
        }
        
        //Implementation of Interface
        void IEventViewerRecordsAppStartupControllerHelper.EventRecordsViewerServiceDisconnectedEvent()
        {
            //intentionally nothing to do here, just don't close the screen like the DaServiceLogRecordsAppControllerHelper does
        }

        void IEventViewerRecordsAppStartupControllerHelper.ShowConnectErrorScreen(Exception exception)
        {
            _showApplicationViewsInterface.ShowConnectionErrorOverlay(exception);
        }

        void IEventViewerRecordsAppStartupControllerHelper.ShowConnectingScreen(String serverHostNameOrIpAddress)
        {
            _showApplicationViewsInterface.ShowConnectingOverlay(serverHostNameOrIpAddress);
        }

        /// <summary>
        /// Read errors share the connection error overlay.
        /// </summary>
        void IEventViewerRecordsAppStartupControllerHelper.ShowErrorReadingRecordsScreen(Exception exception)
        {
            _showApplicationViewsInterface.ShowConnectionErrorOverlay(exception);
        }

        void IEventViewerRecordsAppStartupControllerHelper.ShowEventViewerRecordsScreen()
        {
            //intentionally nothing to do here, just don't open a window like the DaServiceLogRecordsAppControllerHelper does
        }
    }
}
