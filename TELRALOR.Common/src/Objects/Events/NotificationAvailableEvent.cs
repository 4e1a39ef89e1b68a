/*
 * Prism event without a payload, visible only inside this assembly.
 */
using Prism.Events;

namespace TELRALOR.Common.Objects.Events
{
    internal class NotificationAvailableEvent : PubSubEvent
    {
    }
}
