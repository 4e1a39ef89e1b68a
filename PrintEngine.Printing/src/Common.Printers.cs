// Written for the build: the printer-model checks of the print path (PrintEngine.Printing.Direct).
// A model is recognised by its name inside the driver name (case-insensitive), e.g. "Syranex J7300"
// is a J7300; the IPrinter forms read the printer's driver name. Inkjet printers are those that the
// printer data marks so.
using System;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterSpecificInfo;

namespace PrintEngine.Printing
{
    public static partial class Common
    {
        public static bool IsBradyi3300Printer(string driverName) { return IsModel(driverName, "i3300"); }
        public static bool IsBradyi3300Printer(IPrinter printer) { return IsBradyi3300Printer(DriverNameOf(printer)); }

        public static bool IsBradyi3311Printer(this string driverName) { return IsModel(driverName, "i3311"); }
        public static bool IsBradyi3311Printer(IPrinter printer) { return IsBradyi3311Printer(DriverNameOf(printer)); }

        public static bool IsBradyi4311Printer(this string driverName) { return IsModel(driverName, "i4311"); }
        public static bool IsBradyi4311Printer(IPrinter printer) { return IsBradyi4311Printer(DriverNameOf(printer)); }

        public static bool IsBradyi5311Printer(this string driverName) { return IsModel(driverName, "i5311"); }
        public static bool IsBradyi5311Printer(IPrinter printer) { return IsBradyi5311Printer(DriverNameOf(printer)); }

        public static bool IsBradyi7500Printer(this string driverName) { return IsModel(driverName, "i7500"); }
        public static bool IsBradyi7500Printer(IPrinter printer) { return IsBradyi7500Printer(DriverNameOf(printer)); }

        public static bool IsWraptorA6500Printer(string driverName) { return IsModel(driverName, "A6500"); }
        public static bool IsWraptorA6500Printer(IPrinter printer) { return IsWraptorA6500Printer(DriverNameOf(printer)); }

        public static bool IsSyranexJ7300Printer(this string driverName) { return IsModel(driverName, "J7300"); }
        public static bool IsSyranexJ7300Printer(this IPrinter printer) { return IsSyranexJ7300Printer(DriverNameOf(printer)); }

        public static bool IsSyranexM511Printer(this string driverName) { return IsModel(driverName, "M511"); }
        public static bool IsSyranexM511Printer(IPrinter printer) { return IsSyranexM511Printer(DriverNameOf(printer)); }

        public static bool IsSyranexM811JPrinter(this string driverName) { return IsModel(driverName, "M811J"); }
        public static bool IsSyranexM811JPrinter(IPrinter printer) { return IsSyranexM811JPrinter(DriverNameOf(printer)); }

        public static bool IsSyranexS3700Printer(string driverName) { return IsModel(driverName, "S3700"); }
        public static bool IsSyranexS3700Printer(IPrinter printer) { return IsSyranexS3700Printer(DriverNameOf(printer)); }

        public static bool IsCaltenorPrinter(string driverName) { return IsModel(driverName, "J2000"); }
        public static bool IsCaltenorPrinter(IPrinter printer) { return IsCaltenorPrinter(DriverNameOf(printer)); }

        public static bool IsBradyi5100Printer(string driverName) { return IsModel(driverName, "i5100"); }
        public static bool IsBradyi5300Printer(string driverName) { return IsModel(driverName, "i5300"); }
        public static bool IsSyranexM610Printer(string driverName) { return IsModel(driverName, "M610"); }
        public static bool IsSyranexM611Printer(string driverName) { return IsModel(driverName, "M611"); }
        public static bool IsSyranexBMP61Printer(string driverName) { return IsModel(driverName, "BMP61"); }
        public static bool IsSyranexM710Printer(string driverName) { return IsModel(driverName, "M710"); }
        public static bool IsSyranexBBP35Printer(string driverName) { return IsModel(driverName, "BBP35"); }
        public static bool IsSyranexGlobalMarkPrinter(string driverName) { return IsModel(driverName, "GlobalMark"); }
        public static bool IsSyranexIPPrinter(string driverName) { return !string.IsNullOrEmpty(driverName) && System.Text.RegularExpressions.Regex.IsMatch(driverName, @"\bIP\d", System.Text.RegularExpressions.RegexOptions.IgnoreCase); }
        public static bool IsJ1000Printer(string driverName) { return IsModel(driverName, "J1000"); }
        public static bool IsWraptorPrinter(string driverName) { return IsModel(driverName, "Wraptor") || IsModel(driverName, "A6200") || IsModel(driverName, "A6500") || IsModel(driverName, "A5500") || IsModel(driverName, "A6800"); }
        public static bool IsWraptorA6200Printer(string driverName) { return IsModel(driverName, "A6200"); }

        /// <summary>The BBP72 Plus; a BBP72 is a BBP72 driver that is not the Plus.</summary>
        public static bool IsBBP72PlusPrinter(string driverName) { return IsModel(driverName, "BBP72Plus") || IsModel(driverName, "BBP72 Plus"); }
        public static bool IsBBP72Printer(string driverName) { return IsModel(driverName, "BBP72") && !IsBBP72PlusPrinter(driverName); }
        public static bool IsBBP72FamilyPrinter(this string driverName) { return IsModel(driverName, "BBP72"); }
        public static bool IsBbp72(this IPrinter printer) { return IsBBP72Printer(DriverNameOf(printer)); }

        /// <summary>True when the printer data says the driver's printer takes jobs over the Internet Printing Protocol.</summary>
        public static bool IsInternetPrintingProtocolPrinter(string driverName)
        {
            return !string.IsNullOrEmpty(driverName) && PrinterSpecificInfoDataBase.Instance.ShouldUseInternetPrintingProtocol(driverName) == true;
        }

        /// <summary>True when the printer data marks the driver's model as an inkjet printer.</summary>
        public static bool IsSyranexInkjetPrinter(string driverName)
        {
            return !string.IsNullOrEmpty(driverName) && PrinterSpecificInfoDataBase.Instance.IsInkjetPrinter(driverName);
        }

        /// <summary>
        /// The models whose firmware, label library, DPI and RFID support the network-printers app reads from the
        /// printer's two-way supply information (NativeBiDi) rather than from the upgradable printer itself
        /// (the app's caller also expects the M411 there, which answers no firmware version).
        /// </summary>
        public static bool IsBidirectionalPrinter(string driverName)
        {
            return IsBradyi7500Printer(driverName) || IsBradyi5311Printer(driverName) || IsSyranexJ7300Printer(driverName) ||
                   IsSyranexM611Printer(driverName) || IsSyranexM511Printer(driverName) || IsSyranexS3700Printer(driverName) ||
                   IsModel(driverName, "M411");
        }

        /// <summary>Printers that take a job as a stream of pages while they print (the i7500).</summary>
        public static bool IsStreamingPrinter(IPrinter printer)
        {
            return IsBradyi7500Printer(printer);
        }

        private static string DriverNameOf(IPrinter printer)
        {
            return printer?.PrinterInfo?.DriverName;
        }

        private static bool IsModel(string driverName, string model)
        {
            return !string.IsNullOrEmpty(driverName) && driverName.IndexOf(model, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
