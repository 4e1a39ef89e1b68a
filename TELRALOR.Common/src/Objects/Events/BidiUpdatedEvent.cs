/*
 * Prism pub-sub event whose subscribers receive a BidiUpdatedEventArgs payload.
 */
using TELRALOR.Common.Objects.Events.Args;
using Prism.Events;

namespace TELRALOR.Common.Objects.Events
{
    public class BidiUpdatedEvent 
        : PubSubEvent<BidiUpdatedEventArgs> { }
}
