// Written for the build: the Batch Print events sent to the analytics service (jobs saved and
// removed, prints with their parts, printers and options, supply alerts). With no analytics service
// registered nothing is sent.
using System.Linq;
using PrintEngine.Printing;
using TORVOVO.Core;
using TORVOVO.Core.Application;

namespace TORVOVO.BatchPrint.App
{
    public class BatchPrintAnalyticsTracker
    {
        /// <summary>
        /// Prefixed onto every action, for example "Batch Print. Job saved".
        /// </summary>
        private const string Prefix = "Batch Print. ";
        private readonly IAnalyticsService _analyticsService;

        public BatchPrintAnalyticsTracker(IAnalyticsService analyticsService)
        {
            _analyticsService = analyticsService;
        }

        /// <summary>
        /// With no service locator or no analytics service, the tracker holds null and every Track
        /// call does nothing.
        /// </summary>
        public static BatchPrintAnalyticsTracker FromServiceLocator()
        {
            return new BatchPrintAnalyticsTracker(BWServiceLocator.Current?.GetAnalyticsService());
        }

        public void TrackJobSaved() => Track("Job saved");

        public void TrackJobRemoved() => Track("Job removed");

        public void TrackSupplySaverOn() => Track("Supply Saver on");

        public void TrackPartAlert() => Track("Part alert");

        /// <summary>
        /// The numbers use the current culture, for example "Content length: 12.5, panel length:
        /// 10".
        /// </summary>
        public void TrackRibbonAlert(double contentLength, double panelLength) => Track("Ribbon alert", $"Content length: {contentLength}, panel length: {panelLength}");

        public void TrackFilePrinted(LabelPartGroup group)
        {
            // One event is sent per file, so a group of three files sends three events.
            foreach (var file in group.Files)
            {
                Track("File printed", file.ApplicationName);
            }
        }

        public void TrackNumberOfFilesInGroup(LabelPartGroup group) => Track("Number of files in group", group.Files.Count.ToString());

        public void TrackPartUsedToPrint(LabelPartGroup group) => Track("Part used to print", group.LabelPartName);

        /// <summary>
        /// For example, files of 10 and 5 labels send "15".
        /// </summary>
        public void TrackNumberOfLabelsPrinted(LabelPartGroup group) => Track("Number of labels printed", group.Files.Sum(f => f.TotalLabelsToPrint).ToString());

        public void TrackDesignFilePartName(LabelPartGroup group) => Track("Design file part name", group.LabelPart?.Name);

        /// <summary>
        /// With no LabelPart, the event is sent with a null value, which means no label.
        /// </summary>
        public void TrackDesignFileYNumber(LabelPartGroup group) => Track("Design file Y number", group.LabelPart?.DefaultYNumber);

        public void TrackInstalledPartName(string partName) => Track("Installed part name", partName);

        public void TrackInstalledYNumber(string yNumber) => Track("Installed Y number", yNumber);

        public void TrackPrinterUsedToPrint(string printerName) => Track("Printer used to print", printerName);

        public void TrackPrintQualityMode(string driverName, string printModeName)
        {
            // Nothing is sent when the print mode name is null or empty.
            if (!string.IsNullOrEmpty(printModeName))
            {
                Track("Print quality mode", $"{driverName}: {printModeName}");
            }
        }

        /// <summary>
        /// The value is negated, so a direct printer is reported as "name: False".
        /// </summary>
        public void TrackIsPrinterDriver(string driverName, bool isDirectPrinter) => Track("Printed through driver", $"{driverName}: {!isDirectPrinter}");

        public void TrackPostPrintOptions(PrintOptions printOptions, string driverName) =>
            Track("Post print options", $"{driverName}: cut {printOptions.EndOfJobCutOption}, mode {printOptions.PostPrintUserSelectedMode}, printer settings {printOptions.PostPrintUsePrinterSettings}");

        private void Track(string action, string value = null)
        {
            _analyticsService?.TrackEvent(Prefix + action, value);
        }
    }
}
