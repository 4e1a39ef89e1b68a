/*
 * Prism event that publishes a NotificationSeverity value to its subscribers.
 */
using TELRALOR.Common.Objects.Enums;
using Prism.Events;

namespace TELRALOR.Common.Objects.Events
{
    public class HighestNotificationSeverityUpdatedEvent : PubSubEvent<NotificationSeverity>
    {
    }
}
