/*
 * Drives an EventViewerRecordsService<T> through a fixed startup order and tells a UI helper which
 * screen to show at each stage. The order is: start the service, drop any earlier connection,
 * check the host, connect and begin reading. The first failing step's result is returned and the
 * remaining steps are skipped. A second method runs the same checks as a connection test, without
 * any UI.
 */
using System.Threading.Tasks;

namespace DaEventViewerRuntime
{
    public static class EventViewerRecordsAppStartupController<T> where T : class
    {
        /// <summary>
        /// Shows the connecting screen first. When a check, connect or read step fails, the
        /// matching error screen is shown with that step's exception, and that step's result is
        /// returned.
        /// </summary>
        public static async Task<EventViewerResult> StartReadingRecords(        
            EventViewerRecordsService<T> eventViewerRecordsService,
            IEventViewerRecordsAppStartupControllerHelper startupControllerHelper,
            string serverHostNameOrIpAddress,
            string eventLogName,
            string eventLogQuery,
            System.Func<EventViewerServiceNewRecordsAvailableEventArgs<T>, object> eventViewerRecordsAreAvailableDelegate,
            int numberOfPreviousEventViewerRecordsMax,
            int eventLogReaderTimeout)
        {
            // Clear out any old events
            startupControllerHelper.ShowConnectingScreen(serverHostNameOrIpAddress); 
            // The results of starting the service and of the preliminary disconnect are only
            // logged; their statuses are never checked, so the sequence continues even if they
            // fail.
            var result = await eventViewerRecordsService.StartEventViewerRecordsService();
            result.Log();

            result = await eventViewerRecordsService.DisconnectFromEventRecordsServer();
            result.Log();
            // Tells the helper that the old session is gone before any new connection is
            // attempted.
            startupControllerHelper.EventRecordsViewerServiceDisconnectedEvent();

            // Check host Id and connect
            result = await eventViewerRecordsService.CheckHostOrIpAddress(serverHostNameOrIpAddress);
            result.Log();
            var eventViewerStatus = result.EventViewerStatus;
            var sessionedException = result.SessionedException;

            // On a failed host check the caller receives that result unchanged, so its status and
            // exception are still available.
            if (eventViewerStatus != EventViewerStatus.Success)
            {
                startupControllerHelper.ShowConnectErrorScreen(sessionedException.Exception);
                return result;
            }

            // Connect to the server

            result = await eventViewerRecordsService.ConnectToEventRecordsServer(
                serverHostNameOrIpAddress,
                eventLogName,
                eventLogQuery,
                eventViewerRecordsAreAvailableDelegate,
                numberOfPreviousEventViewerRecordsMax,
                eventLogReaderTimeout);
            result.Log();

            eventViewerStatus = result.EventViewerStatus;
            sessionedException = result.SessionedException;

            if (eventViewerStatus != EventViewerStatus.Success)
            {
                startupControllerHelper.ShowConnectErrorScreen(sessionedException.Exception);
                return result;
            }

            // Start reading events from the server
            result = await eventViewerRecordsService.StartReadingEventViewerRecords();
            result.Log();
            eventViewerStatus = result.EventViewerStatus;
            sessionedException = result.SessionedException;

            // A failure at this stage gets its own screen because the connection itself already
            // succeeded.
            if (eventViewerStatus != EventViewerStatus.Success)
            {
                startupControllerHelper.ShowErrorReadingRecordsScreen(sessionedException.Exception);
                return result;
            }

            // Now show the events on the service viewer

            startupControllerHelper.ShowEventViewerRecordsScreen();
            // Returns the shared success result rather than the last step's result.
            return EventViewerResult.Success();
        }

        /// <summary>
        /// Checks the host, then starts the service, then runs the service's server tests, stopping
        /// at the first non-success status. Unlike StartReadingRecords, it shows no screens and
        /// does not disconnect first.
        /// </summary>
        public static async Task<EventViewerResult> ExecuteServerConnectionTests(
            EventViewerRecordsService<T> eventViewerRecordsService,
            string serverHostNameOrIpAddress,
            string eventLogName)
        {
            // Check host Id and connect
            var result = await eventViewerRecordsService.CheckHostOrIpAddress(serverHostNameOrIpAddress);

            if (result.EventViewerStatus != EventViewerStatus.Success)
            {
                return result;
            }

            // Connect to the server

            result = await eventViewerRecordsService.StartEventViewerRecordsService();

            if (result.EventViewerStatus != EventViewerStatus.Success)
            {
                return result;
            }

            return await eventViewerRecordsService.ExecuteServerConnectionTests(serverHostNameOrIpAddress,
                eventLogName);
        }
    }
}
