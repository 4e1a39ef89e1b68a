using System;
using System.Threading.Tasks;

namespace DaEventViewerRuntime.UI
{
    /// <summary>
    /// The host application's screens, driven by the startup controller helpers. The host
    /// implements it (DataPipelineApp does).
    /// </summary>
    public interface IShowApplicationViews
    {
        void ShowEventViewer();

        void ShowEventViewerWithNewConnection();

        void NavigateFromApplicationSettingsToEventViewer(bool cancel);

        void NavigateFromEventViewerToApplicationSettings();

        void ShowConnectingOverlay(string serverHostNameOrIpAddress);

        void ShowConnectionErrorOverlay(Exception exception);
    }

    /// <summary>The record view that EventViewerRecordsServiceManager filters.</summary>
    public interface IApplyFilter
    {
        void SetFilter(Func<DaServiceLogRecordViewModel, bool> shouldShowRecord);

        void Refresh();
    }

    /// <summary>Text filter set from the search bar.</summary>
    public interface IFilter
    {
        void ApplyFilter(string filter);

        void Clear();
    }

    /// <summary>Sends a reprint request for a logged print job; gives success and any exception.</summary>
    public interface IReprint
    {
        Task<Tuple<bool, Exception>> DoReprint(DaServiceLogRecordViewModel logRecord);
    }

    /// <summary>Tests a server connection for the settings screen; the host hands it in.</summary>
    public interface ITestServerConnection
    {
        Task<EventViewerResult> TestServerConnection(TestServerConnectionEventArgs testServerConnectionEventArgs);
    }
}
