/*
 * Prism event whose subscribers receive a PrintJobCompleteEventArgs payload.
 */
using TELRALOR.Common.Objects.Events.Args;
using Prism.Events;

namespace TELRALOR.Common.Objects.Events
{
    public class PrintJobCompleteEvent : PubSubEvent<PrintJobCompleteEventArgs>
    {
    }
}
