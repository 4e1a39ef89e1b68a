namespace TORVOVO.Common.Components
{
    /// <summary>
    /// The printer and driver remembered for one label file (an entry of PrinterMappings.xml).
    /// </summary>
    public class PrinterNameMappingModel
    {
        public string FolderName { get; set; }
        public string LabelFilename { get; set; }
        public string DriverName { get; set; }
        public string PrinterName { get; set; }

        public static PrinterNameMappingModel Create(string folderName, string labelFilename, string driverName, string printerName)
        {
            return new PrinterNameMappingModel
            {
                FolderName = folderName,
                LabelFilename = labelFilename,
                DriverName = driverName,
                PrinterName = printerName
            };
        }
    }
}
