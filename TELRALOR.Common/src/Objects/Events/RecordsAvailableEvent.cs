/*
 * Prism event carrying FunctionalGroupUpdateEventArgs flags to every subscriber.
 */
using TELRALOR.Common.Objects.Events.Args;
using Prism.Events;

namespace TELRALOR.Common.Objects.Events
{
    public class RecordsAvailableEvent : PubSubEvent<FunctionalGroupUpdateEventArgs>
    {
    }
}
