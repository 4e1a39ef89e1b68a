// Written for the build: what the printer services wrapper reads from a printer's bidirectional data
// about the installed supply (part, tape colour, ribbon, cut capability), for the print page and the
// batch print app.
using PrintEngine.LabelPartsDB;
using PrintEngine.PrinterServices;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// The supply installed in a printer, as its bidirectional data reports it.
    /// </summary>
    public class SupplyInfo
    {
        public SupplyInfo(LabelPartInfo labelPartInfo, TapeColor tapeColor, RibbonInfo ribbonInfo, ECutCapability cutCapability)
        {
            LabelPartInfo = labelPartInfo;
            TapeColor = tapeColor;
            RibbonInfo = ribbonInfo;
            CutCapability = cutCapability;
        }

        public LabelPartInfo LabelPartInfo { get; private set; }

        public TapeColor TapeColor { get; private set; }

        public RibbonInfo RibbonInfo { get; private set; }

        public ECutCapability CutCapability { get; private set; }

        /// <summary>
        /// The bidirectional data the supply was read from.
        /// </summary>
        public IBidirectionalInformation NativeBiDi { get; set; }
    }
}
