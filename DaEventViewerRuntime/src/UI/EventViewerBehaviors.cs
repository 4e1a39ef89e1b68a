namespace DaEventViewerRuntime.UI
{
    /// <summary>Simple lists only the print-job triggers; Advanced lists them all.</summary>
    public enum EventViewerQueryMode
    {
        Simple,
        Advanced
    }

    /// <summary>How pop-up notifications behave; Interface shows the in-window notification bar.</summary>
    public enum NotificationBehavior
    {
        DisplayedNotificationsConfirm,
        DisplayedNotificationsDoNotConfirm,
        Interface
    }

    public enum MinimizeWindowBehavior
    {
        MinimizeToTray,
        MinimizeToTaskbar
    }

    public enum CloseWindowBehavior
    {
        Exit,
        Minimize
    }

    public enum ApplicationStartupBehavior
    {
        ManualStart,
        AutoStart
    }
}
