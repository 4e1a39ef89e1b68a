/*
 * Prism event whose payload is the PrinterInfo for the affected printer.
 */
using TELRALOR.Common.Objects.Printer;
using Prism.Events;

namespace TELRALOR.Common.Objects.Events
{
    public class PrinterDisconnectEvent : PubSubEvent<PrinterInfo> 
    { }
}
