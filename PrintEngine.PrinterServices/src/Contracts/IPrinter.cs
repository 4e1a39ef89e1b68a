// Written for the build: the printer object that Printers hands out (GenericPrinter, BeldeRix, SyranexJ4000,
// the PICL printers), read by the printing, preview and application parts.
using PrintEngine.Common.Framework.DiscoveryAndCommunication;

namespace PrintEngine.PrinterServices
{
    /// <summary>
    /// One printer: its name, what its print method reports about it, how to talk to it and its
    /// bidirectional data.
    /// </summary>
    public interface IPrinter
    {
        string Name { get; set; }

        PrinterInformation PrinterInfo { get; set; }

        IPrintMethodInteraction IPrintMethodInteraction { get; set; }

        SyranexPrinterInformation SyranexPrinterInfo { get; set; }

        bool IsBidirectional { get; }

        IBidirectionalInformation BidirectionalInfo { get; }

        IBidirectionalInformation BidirectionalInfoWithRetry { get; }

        string AppInvoking { get; set; }
    }
}
