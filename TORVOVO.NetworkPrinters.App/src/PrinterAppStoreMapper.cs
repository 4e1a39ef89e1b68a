using System;
using AppStoreServiceDtos;
using PrintEngine.Printing;

namespace TORVOVO.NetworkPrinters.App
{
    /// <summary>
    /// Context object containing driver and printer information needed to determine the correct app-store alias.
    /// This object can be constructed from different sources (PrinterInfoModel, VirtualPrinterInfo, etc.)
    /// without creating a hard dependency between them.
    /// </summary>
    internal class PrinterAppStoreContext
    {
        public string DriverName { get; private set; }
        public int? PrinterDpi { get; private set; }
        public bool? EncodeRfidDataSupported { get; private set; }

        public PrinterAppStoreContext(string driverName, int? printerDpi, bool? encodeRfidDataSupported)
        {
            DriverName = driverName;
            PrinterDpi = printerDpi;
            EncodeRfidDataSupported = encodeRfidDataSupported;
        }
    }

    /// <summary>
    /// Encapsulates the business logic for mapping driver names to app-store aliases.
    /// </summary>
    internal static class PrinterAppStoreMapper
    {
        // App store aliases
        public const string I7500_YB_ID = "i7500-300600";
        public const string I7500_FALCON_ID = "i7500_FALCON";
        public const string I5311_300DPI = "i5311-300";
        public const string I5311_600DPI = "i5311-600";

        /// <summary>
        /// Determines the correct app-store alias based on the printer context and update type.
        /// </summary>
        /// <param name="context">Context object containing driver name and relevant printer information</param>
        /// <param name="updateType">Type of update being performed (firmware, label library, or both)</param>
        /// <returns>App store alias, or the original driver name if no mapping is needed</returns>
        public static string GetAppStoreAlias(PrinterAppStoreContext context, UpdateType updateType)
        {
            // The following printers will use special identifiers if it's a yellow brick
            if (PrintEngine.Printing.Common.IsBradyi7500Printer(context.DriverName))
            {
                // Label-library-only updates on an i7500 always use the shared label-library
                // alias, whatever the RFID flag says.
                if (updateType == UpdateType.LabelLibrary)
                    return I7500_YB_ID;

                // A null RFID flag counts as false, so an i7500 whose capability is unknown falls
                // through and keeps its driver name. Firmware-only updates also fall through.
                if (updateType == UpdateType.FirmwareAndLabelLibrary && context.EncodeRfidDataSupported.GetValueOrDefault())
                    return I7500_FALCON_ID;
            }

            // This is a separate if rather than an else, but only the i7500 block can return
            // early, so a driver matching both checks would still reach here.
            if (PrintEngine.Printing.Common.IsBradyi5311Printer(context.DriverName))
            {
                // Any DPI other than 600, including a null or 0 value, maps to the 300 DPI entry.
                // For example, 203 maps to i5311-300.
                if (updateType == UpdateType.FirmwareAndLabelLibrary)
                {
                    // special consideration for 300 DPI and 600DPI printers.
                    // Current app store has individual entries for these.
                    return context.PrinterDpi.GetValueOrDefault() == 600 ? I5311_600DPI : I5311_300DPI;
                }

                // Both branches give the same result for the same DPI. Only firmware-only updates
                // skip the DPI alias and return the driver name.
                if (updateType == UpdateType.LabelLibrary)
                {
                    // special consideration for 300 DPI and 600DPI printers.
                    // Current app store has individual entries for these.
                    return context.PrinterDpi.GetValueOrDefault() == 600 ? I5311_600DPI : I5311_300DPI;
                }
            }

            // Unmapped printers and update types fall back to the driver name, so the driver name
            // is also expected to work as an app-store identifier.
            return context.DriverName;
        }
    }
}
