using TELRALOR.Common.Objects.Printer;
using PrintEngine.PrinterServices.PICL;

namespace TELRALOR.Common.Objects.Events.Args
{
    /// <summary>
    /// Payload for PrintJobCompleteEvent that pairs a printer with its PICL job data.
    /// </summary>
    public class PrintJobCompleteEventArgs
    {
        public PrinterInfo Printer { get; set; }
        public PiclPrinter.PiclJobData Job { get; set; }
    }
}
