using System.Linq;
using PrintEngine.Common;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;

namespace PrintEngine.PrinterServices.SyranexJ4000
{
    /// <summary>
    /// Represents a SyranexJ4000 printer driver
    /// </summary>
    public class SyranexJ4000 : SyranexPrinterBase, IPrinter
    {
        #region Constructors
        /// <summary>
        /// The bidi object needs its Owner set before use, because it reads Owner.Name and
        /// Owner.PrinterInfo.
        /// </summary>
        public SyranexJ4000()
        {
            m_bidiInfo = new SyranexJ4000BidirectionalInfo();
			m_bidiInfo.Owner = this;
        }
        #endregion

        #region IPrinter Members

        private string m_name;
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        private PrinterInformation m_printerInfo;
        public PrinterInformation PrinterInfo
        {
            get
            {
                return m_printerInfo;
            }
            set
            {
                m_printerInfo = value;
            }
        }

        private IPrintMethodInteraction m_IPrintMethodInteraction;
        public IPrintMethodInteraction IPrintMethodInteraction
        {
            get
            {
                return m_IPrintMethodInteraction;
            }
            set
            {
                m_IPrintMethodInteraction = value;
            }
        }

        private SyranexPrinterInformation m_syranexPrinterInfo;
        public SyranexPrinterInformation SyranexPrinterInfo
        {
            get
            {
                return m_syranexPrinterInfo;
            }
            set
            {
                m_syranexPrinterInfo = value;
            }
        }

        /// <summary>
        /// Gets a value from a printer driver that indicate if this driver is bidirectional or not.
        /// It is for future consideration if we will need it to report true or false based on printer state. this will 
        /// require and updated version of the driver wrapper dll for plugins.
        /// </summary>
        public bool IsBidirectional { get { return true; } }

        public IBidirectionalInformation BidirectionalInfo
        {
            // The base class wraps the private bidi object before handing it out.
            get { return base.GetBidiInformation(m_bidiInfo); }
        }

        /// <summary>
        /// Returns the same object as BidirectionalInfo; this driver has no separate retry logic.
        /// </summary>
        public IBidirectionalInformation BidirectionalInfoWithRetry
        {
            get { return BidirectionalInfo; }
        }

        // Nullpointers require this
        private SyranexJ4000BidirectionalInfo m_bidiInfo;

        public string AppInvoking { get; set; }

		#endregion

    }
}
