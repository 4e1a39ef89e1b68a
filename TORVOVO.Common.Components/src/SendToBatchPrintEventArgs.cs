/*
 * Routed event arguments carrying a job plus the printer, driver and print quality mode chosen for
 * batch printing.
 */
using System.Windows;

namespace TORVOVO.Common.Components
{
    public class SendToBatchPrintEventArgs : RoutedEventArgs
    {
        public JobMetadata Job { get; set; }

        public string PrinterName { get; set; }

        public string DriverName { get; set; }

        public string PrintQualityMode { get; set; }

        public SendToBatchPrintEventArgs(RoutedEvent id) : base(id)
        {
        }
    }
}
