namespace DaEventViewerRuntime
{
    /// <summary>
    /// Outcome of an event viewer step. TimeOut means no record was ready yet (the caller polls
    /// again); Exception carries the sessioned exception.
    /// </summary>
    public enum EventViewerStatus
    {
        Success,
        Exception,
        TimeOut
    }

    /// <summary>
    /// Where a record came from: the log as it stood at connect time, or the watcher after it.
    /// </summary>
    public enum EventViewerRecordType
    {
        NotSet,
        Existing,
        RecentlyAdded
    }

    /// <summary>
    /// A complete disconnect drops the session and starts a new one; a partial one keeps the
    /// session and its bookmark so the watcher can carry on after the existing records.
    /// </summary>
    public enum EventViewerDisconnectMode
    {
        CompleteDisconnect,
        PartialDisconnect
    }
}
