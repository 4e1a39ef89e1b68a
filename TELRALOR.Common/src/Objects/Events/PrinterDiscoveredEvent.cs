/*
 * Prism event, visible only inside this assembly, carrying a PrinterInfoModelButton.
 */
using TELRALOR.Common.Objects.Printer;
using Prism.Events;

namespace TELRALOR.Common.Objects.Events
{
    internal class PrinterDiscoveredEvent : PubSubEvent<PrinterInfoModelButton>
    { }
}
