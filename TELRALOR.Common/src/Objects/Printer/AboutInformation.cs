namespace TELRALOR.Common.Objects.Printer
{
    /// <summary>
    /// The versions shown on the About tab for the selected printer.
    /// </summary>
    public class AboutInformation
    {
        public string PrintDriverName { get; set; }
        public string PrintDriverVersion { get; set; }
        public string FirmwareVersion { get; set; }
        public string LabelLibraryVersion { get; set; }
        public string PrinterSerialNumber { get; set; }
        public string AppVersion { get; set; }
    }
}
