// Written for the build: the base of the PICL printers (a5500Printer ... I4311Printer, m611Printer). Each owns one
// bidi object of its model, which reads its status through the monitoring engine.
using PrintEngine.Common.Framework.DiscoveryAndCommunication;

namespace PrintEngine.PrinterServices.PICL
{
    /// <summary>
    /// A PICL printer whose bidirectional data comes from a <typeparamref name="T"/>, made with this
    /// printer as its owner.
    /// </summary>
    public abstract class piclPrinter<T> : IPrinter
        where T : piclBidirectionalInfo, new()
    {
        protected const string M811JDriverName = "M811J";
        protected const string I3311DriverName = "I3311";
        protected const string I4311DriverName = "I4311";

        private readonly T _bidiInfo;

        protected piclPrinter()
        {
            _bidiInfo = new T();
            _bidiInfo.Owner = this;
        }

        public string Name { get; set; }

        public PrinterInformation PrinterInfo { get; set; }

        public IPrintMethodInteraction IPrintMethodInteraction { get; set; }

        public SyranexPrinterInformation SyranexPrinterInfo { get; set; }

        public bool IsBidirectional => true;

        public IBidirectionalInformation BidirectionalInfo => _bidiInfo;

        public IBidirectionalInformation BidirectionalInfoWithRetry => _bidiInfo;

        public string AppInvoking { get; set; }
    }

    /// <summary>The M611 printer (driver name M611, see m611PrinterName).</summary>
    public class m611Printer : piclPrinter<M611BidirectionalInfo>
    {
        /// <summary>
        /// True for an M611 "Edison" unit, which takes no firmware upgrade. No serial range of those units is known
        /// to this build, so no serial number is taken for one and every M611 keeps its firmware update.
        /// </summary>
        public bool SerialNumberIsM611Edison(string serialNumber)
        {
            return false;
        }
    }
}
