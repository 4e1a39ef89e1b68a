using TELRALOR.Common.Interfaces.Data;
using TELRALOR.Common.Objects.Enums;

namespace TELRALOR.Common.Data
{
    /// <summary>
    /// A stored printer notification (table Notifications); IsDeleted marks one whose condition
    /// has passed.
    /// </summary>
    public class Notification : INotification
    {
        public long ID { get; set; }
        public NotificationSeverity Severity { get; set; }
        public string Date { get; set; }
        public string NotificationDetails { get; set; }
        public string PrinterId { get; set; }
        public bool HasBeenDismissed { get; set; }
        public bool IsDeleted { get; set; }
        public string NotificationPropertyKey { get; set; }

        /// <summary>
        /// True when the other notification tells the same thing for the same printer.
        /// </summary>
        public bool PropertyCheck(INotification other) =>
            other != null
            && PrinterId == other.PrinterId
            && NotificationPropertyKey == other.NotificationPropertyKey
            && NotificationDetails == other.NotificationDetails
            && Severity == other.Severity
            && HasBeenDismissed == other.HasBeenDismissed;

        public override string ToString() => $"notification {NotificationPropertyKey} ({Severity}) for {PrinterId}";
    }
}
