/*
 * Prism event without a payload; subscribers are signalled with no data.
 */
using Prism.Events;

namespace TELRALOR.Common.Objects.Events
{
    public class MaintenanceCompleteEvent : PubSubEvent
    {
    }
}
