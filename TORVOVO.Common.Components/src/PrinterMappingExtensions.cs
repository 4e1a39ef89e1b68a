// Written for the build: the print page's access to the printer that a label file is mapped to in the
// user's PrinterMappings.xml (PrinterNameMappingUtility), keyed by the file's path.
namespace TORVOVO.Common.Components
{
    public static class PrinterMappingExtensions
    {
        /// <summary>
        /// The printer the file is mapped to, or the printer saved in the file when it has no mapping.
        /// </summary>
        public static string GetMappedPrinterName(this LabelDesignFile labelFile)
        {
            return LookupMapping(labelFile)?.PrinterName ?? labelFile.PrinterName;
        }

        /// <summary>
        /// The driver of the printer the file is mapped to, or the driver saved in the file when it has no mapping.
        /// </summary>
        public static string GetMappedPrinterDriverName(this LabelDesignFile labelFile)
        {
            return LookupMapping(labelFile)?.DriverName ?? labelFile.PrinterDriverName;
        }

        public static void UpdatePrinterMapping(LabelDesignFile labelFile, string printerName, string driverName)
        {
            PrinterNameMappingUtility.UpdateFileMapping(labelFile.FilePath, printerName, driverName);
        }

        public static void RemovePrinterMapping(this LabelDesignFile labelFile)
        {
            PrinterNameMappingUtility.RemoveFileMapping(labelFile.FilePath);
        }

        private static PrinterNameMappingModel LookupMapping(LabelDesignFile labelFile)
        {
            PrinterNameMappingModel model;
            PrinterNameMappingUtility.LookupFileMapping(labelFile.FilePath, out model);
            return model;
        }
    }
}
