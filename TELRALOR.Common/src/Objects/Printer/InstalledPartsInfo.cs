using TELRALOR.Common.Interfaces;

namespace TELRALOR.Common.Objects.Printer
{
    /// <summary>
    /// The label supply and cartridges installed in a printer.
    /// </summary>
    public class InstalledPartsInfo : IPartsInfo
    {
        public string LabelSupplyId { get; set; }
        public string KCartridgeNumber { get; set; }
        public string CmyCartridgeNumber { get; set; }
        public string KSerialNumber { get; set; }
        public string CmySerialNumber { get; set; }
    }
}
