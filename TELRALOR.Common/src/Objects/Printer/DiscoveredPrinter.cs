using TORVOVO.Presentation;

namespace TELRALOR.Common.Objects.Printer
{
    /// <summary>
    /// A printer found by discovery: the listed printer and the utility's record for it.
    /// </summary>
    public class DiscoveredPrinter
    {
        public PrinterComboBoxModel Model { get; set; }
        public PrinterInfo Info { get; set; }
    }
}
