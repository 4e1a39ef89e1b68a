/*
 * Holds settings for a watch step: printer name, friendly name, port number and file extension,
 * all kept as strings.
 */
namespace TORVOVO.DataPipeline.App.Configuration
{
    public class WatchSetupConfig : StepConfigBase
    {
        public string PrinterName { get; set; }

        public string PrinterFriendlyName { get; set; }

        public string PortNumber { get; set; }

        public string FileExtension { get; set; }

        /// <summary>
        /// Copies all four values; since strings are immutable, the copy shares nothing that can
        /// change.
        /// </summary>
        public override StepConfigBase Clone()
        {
            return new WatchSetupConfig
            {
                PrinterName = PrinterName,
                PrinterFriendlyName = PrinterFriendlyName,
                PortNumber = PortNumber,
                FileExtension = FileExtension
            };
        }
    }
}
