/*
 * Adapts the records startup controller's callbacks for the log-records window. Connection errors,
 * the connecting state and read errors are forwarded to overlays on the shared view interface, and
 * the ready state opens the event viewer. A service disconnect empties the record collection
 * passed in at construction. That collection is held by reference, so clearing it here clears it
 * for every holder.
 */
using System;
using System.Collections.ObjectModel;

namespace DaEventViewerRuntime.UI
{
    public class DaServiceLogRecordsAppControllerHelper : IEventViewerRecordsAppStartupControllerHelper
    {
        private readonly IShowApplicationViews _showApplicationViewsInterface;
        private readonly ObservableCollection<DaServiceLogRecordViewModel> _daServiceLogRecords;
        
        //Constructor
        public DaServiceLogRecordsAppControllerHelper(IShowApplicationViews showApplicationViewsInterface, ObservableCollection<DaServiceLogRecordViewModel> daServiceLogRecords)
        {
            _showApplicationViewsInterface = showApplicationViewsInterface;
            _daServiceLogRecords = daServiceLogRecords;
        }
        
        //Implementation of Interface
        void IEventViewerRecordsAppStartupControllerHelper.EventRecordsViewerServiceDisconnectedEvent()
        {
            // Drops every record on disconnect so entries from the lost connection are not kept;
            // the collection object itself stays the same.
            _daServiceLogRecords.Clear();
        }

        void IEventViewerRecordsAppStartupControllerHelper.ShowConnectErrorScreen(Exception exception)
        {
            _showApplicationViewsInterface.ShowConnectionErrorOverlay(exception);
        }

        void IEventViewerRecordsAppStartupControllerHelper.ShowConnectingScreen(String serverHostNameOrIpAddress)
        {
            _showApplicationViewsInterface.ShowConnectingOverlay(serverHostNameOrIpAddress);
        }

        void IEventViewerRecordsAppStartupControllerHelper.ShowErrorReadingRecordsScreen(Exception exception)
        {
            // Read failures reuse the connection-error overlay rather than a separate screen.
            _showApplicationViewsInterface.ShowConnectionErrorOverlay(exception);
        }

        void IEventViewerRecordsAppStartupControllerHelper.ShowEventViewerRecordsScreen()
        {
            _showApplicationViewsInterface.ShowEventViewer();
        }
    }
}
