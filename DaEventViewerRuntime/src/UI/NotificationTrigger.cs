using System;

namespace DaEventViewerRuntime.UI
{
    /// <summary>
    /// What a log record reports. The viewer filters and counts records by the print-job, service
    /// and notification bits; each kind of record the service writes carries the print-job
    /// severity it is shown and counted under, so the severity filters find it.
    /// </summary>
    [Flags]
    public enum NotificationTrigger
    {
        None = 0,

        PrintJobError = 0x1,
        PrintJobWarning = 0x2,
        PrintJobStatus = 0x4,
        ChannelStatus = 0x8,
        ServiceStatus = 0x10,
        ServiceWarning = 0x20,
        ServiceError = 0x40,
        ThrownException = 0x80,
        NotificationError = 0x100,
        NotificationWarning = 0x200,
        NotificationStatus = 0x400,

        // Records written by the channels.
        DataAutomationLabelPrintSucceeded = 0x800 | PrintJobStatus,
        ReprintJobSucceeded = 0x1000 | PrintJobStatus,
        Pause = 0x2000 | PrintJobError,
        ReprintFailure = 0x4000 | PrintJobError,
        WarningRegistration = 0x8000 | PrintJobWarning,
        InformationRegistration = 0x10000 | PrintJobStatus,

        // Groups used by the counts and the severity filters.
        GeneralError = ServiceError | NotificationError,
        GeneralWarning = ServiceWarning | NotificationWarning,
        GeneralStatus = ChannelStatus | ServiceStatus | NotificationStatus,
        CriticalErrors = ThrownException,
        Error = PrintJobError | GeneralError,
        Warning = PrintJobWarning | GeneralWarning,
        Informational = PrintJobStatus | GeneralStatus
    }
}
