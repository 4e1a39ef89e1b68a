/*
 * Prism event without a payload; subscribers receive no printer data.
 */
using Prism.Events;

namespace TELRALOR.Common.Objects.Events
{
    public class PrinterSelectedEvent
        : PubSubEvent
    { }
}
