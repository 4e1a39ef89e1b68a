/*
 * Prism event whose subscribers receive a PrinterInfoModelButton as its payload.
 */
using TELRALOR.Common.Objects.Printer;
using Prism.Events;

namespace TELRALOR.Common.Objects.Events
{
    public class PrinterRemovedEvent
        : PubSubEvent<PrinterInfoModelButton>
    { }
}
