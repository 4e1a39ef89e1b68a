// Written for the build: the printer Printers makes for a driver no provider in PrinterData.xml serves.
using PrintEngine.Common.Framework.DiscoveryAndCommunication;

namespace PrintEngine.PrinterServices
{
    /// <summary>A printer known only through its print method: no bidirectional data.</summary>
    public class GenericPrinter : IPrinter
    {
        public string Name { get; set; }

        public PrinterInformation PrinterInfo { get; set; }

        public IPrintMethodInteraction IPrintMethodInteraction { get; set; }

        public SyranexPrinterInformation SyranexPrinterInfo { get; set; }

        public bool IsBidirectional => false;

        public IBidirectionalInformation BidirectionalInfo => null;

        public IBidirectionalInformation BidirectionalInfoWithRetry => null;

        public string AppInvoking { get; set; }
    }
}
