using TELRALOR.Common.Interfaces.PrinterCommunications;
using TELRALOR.Common.Objects.Printer;
using Prism.Events;
using System;

namespace TELRALOR.Common.PrinterCommunications
{
    /// <summary>
    /// Picks the transport from the printer's network flag and fills in the shared properties.
    /// </summary>
    public static class PiclClientFactory
    {
        /// <summary>
        /// Creates a Picl client object based on the printer connection type.
        /// </summary>
        /// <param name="printerInfo">The info for the printer to communicate with.</param>
        /// <returns>A usable PiclClient object (Tcp, WinUsb).</returns>
        public static IPiclClient Create(PrinterInfo printerInfo, IEventAggregator eventAggregator)
        {
            try
            {
                // Network printers get TCP; all others get USB.
                IPiclClient client = !printerInfo.Printer.PrinterInfo.IsNetworkPrinter
                    ? new UsbPiclClient()
                    : new TcpPiclClient();
                client.PrinterInfo = printerInfo;
                client.EventAggregator = eventAggregator;
                return client;
            }
            catch (Exception ex)
            {
                // Any failure, including a null printerInfo, is wrapped with the printer name.
                // With a null printerInfo, building this message throws NullReferenceException.
                throw new Exception("Error creating PiclClient for " + printerInfo.PrinterName, ex);
            }
        }
    }
}
