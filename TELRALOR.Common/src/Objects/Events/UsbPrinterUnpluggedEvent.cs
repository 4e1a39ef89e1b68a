/*
 * Prism event whose subscribers receive a single string as its payload.
 */
using Prism.Events;

namespace TELRALOR.Common.Objects.Events
{
    public class UsbPrinterUnpluggedEvent
        : PubSubEvent<string>
    { }
}
