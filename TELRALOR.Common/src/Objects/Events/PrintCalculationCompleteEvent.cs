/*
 * Prism event without a payload; subscribers get the signal alone.
 */
using Prism.Events;

namespace TELRALOR.Common.Objects.Events
{
    public class PrintCalculationCompleteEvent : PubSubEvent
    {
    }
}
