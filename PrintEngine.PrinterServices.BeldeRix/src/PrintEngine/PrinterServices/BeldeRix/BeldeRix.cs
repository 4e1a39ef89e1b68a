/*
 * Printer object for this model that creates one BeldeRixBidirectionalInfo and owns it for its
 * whole lifetime. The constructor links that info back to the printer, because the info later
 * reads the printer's Name to query status. Both bidirectional properties pass that same instance
 * to the base class's GetBidiInformation. The instance cannot be replaced.
 */
using System;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;

namespace PrintEngine.PrinterServices.BeldeRix
{
    /// <summary>
    /// Printer entry for this model; it always reports itself as bidirectional, and its status
    /// comes from a BeldeRixBidirectionalInfo that it owns.
    /// </summary>
    public class BeldeRix : SyranexPrinterBase, IPrinter
    {
        #region Private Member Data

        private string m_name;
        private PrinterInformation m_printerInfo;
        private IPrintMethodInteraction m_IPrintMethodInteraction;
        private SyranexPrinterInformation m_syranexPrinterInfo;
        private BeldeRixBidirectionalInfo m_bidiInfo;

        #endregion

        #region Properties for interfaces implementation

        /// <summary>
        /// The dummy constructor for BeldeRix
        /// </summary>
        public BeldeRix()
        {
            // The back link is set here because the info's status query reads Owner.Name; without
            // it a refresh would dereference a null owner.
            m_bidiInfo = new BeldeRixBidirectionalInfo();
            m_bidiInfo.Owner = this;
        }

        /// <summary>
        /// BeldeRix interfaces
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public PrinterInformation PrinterInfo
        {
            get { return m_printerInfo; }
            set { m_printerInfo = value; }
        }

        public PrintEngine.Common.Framework.DiscoveryAndCommunication.IPrintMethodInteraction IPrintMethodInteraction
        {
            get { return m_IPrintMethodInteraction; }
            set { m_IPrintMethodInteraction = value; }
        }

        public SyranexPrinterInformation SyranexPrinterInfo
        {
            get { return m_syranexPrinterInfo; }
            set { m_syranexPrinterInfo = value; }
        }

        public bool IsBidirectional
        {
            get { return true; }
        }

        public IBidirectionalInformation BidirectionalInfo
        {
            get
            {
                // Every read passes the same owned instance to the base helper.
                return base.GetBidiInformation<BeldeRixBidirectionalInfo>(m_bidiInfo);
            }

            set
            {
                // The info object stays fixed for the printer's lifetime; assigning one throws.
                throw new NotSupportedException();
            }
        }

        public IBidirectionalInformation BidirectionalInfoWithRetry
        {
            // There is no separate retry path: this returns exactly what BidirectionalInfo
            // returns.
            get { return BidirectionalInfo; }
        }

        public string AppInvoking { get; set; }

        #endregion
    }
}
