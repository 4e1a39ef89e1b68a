using System;

namespace DaEventViewerRuntime
{
    /// <summary>
    /// A record tagged with the reader session that produced it, so records of an older session
    /// are not delivered.
    /// </summary>
    public interface ISessionGuid
    {
        Guid SessionGuid { get; }
    }

    /// <summary>
    /// The screens that EventViewerRecordsAppStartupController shows while it connects and reads.
    /// </summary>
    public interface IEventViewerRecordsAppStartupControllerHelper
    {
        void ShowConnectingScreen(string serverHostNameOrIpAddress);

        void EventRecordsViewerServiceDisconnectedEvent();

        void ShowConnectErrorScreen(Exception exception);

        void ShowErrorReadingRecordsScreen(Exception exception);

        void ShowEventViewerRecordsScreen();
    }
}
