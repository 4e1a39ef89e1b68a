/*
 * Prism event without a payload; subscribers get only the notification.
 */
using Prism.Events;

namespace TELRALOR.Common.Objects.Events
{
    public class SettingsChangedEvent : PubSubEvent
    {

    }
}
