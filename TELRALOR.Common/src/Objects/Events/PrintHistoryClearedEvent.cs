/*
 * Prism event without a payload; publishing it only notifies subscribers.
 */
using Prism.Events;

namespace TELRALOR.Common.Objects.Events
{
    public class PrintHistoryClearedEvent
        : PubSubEvent
    { }
}
