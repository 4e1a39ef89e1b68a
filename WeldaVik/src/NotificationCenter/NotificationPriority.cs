namespace TORVOVO.Shell.NotificationCenter
{
    /// <summary>
    /// Indicates the relative importance of the notification: Low or Medium.
    /// </summary>
    public enum NotificationPriority
    {        
        /// <summary>
        /// Low priority notifications appear at the bottom of the notification panel, after priority notifications.
        /// </summary>
        P1 = 1,

        /// <summary>
        /// Medium priority notifications appear above low priority notifications at the bottom of the notification panel.
        /// </summary>
        P2
    }
}
