/*
 * Holds shared constants: install paths of two status executables, a providers file name, model
 * and discovery keys, printer and print processor GUIDs, and a map from processor GUID to type
 * name. Fields declared const are copied into each referencing assembly at compile time, so
 * changing one means rebuilding those assemblies, while the static readonly fields are read at run
 * time.
 */
using System;
using System.Collections.Generic;

namespace PrintEngine.Common.Framework
{
    public static class Constants
    {
        //Exe names used in Realtime status
        private const string StatusJ5000Exe = @"Syranex Corp\J5000\J5000Status.exe";

        /// <summary>
        /// Joins the Program Files root and the shared relative path at compile time, so the result
        /// is still a const.
        /// </summary>
        public const string StatusJ5000Path32 =
            @"C:\Program Files\" + StatusJ5000Exe;

        /// <summary>
        /// The x86 folder is where 64-bit Windows installs 32-bit programs, so this is the path to
        /// try on a 64-bit system.
        /// </summary>
        public const string StatusJ5000Path64 =
            @"C:\Program Files (x86)\" + StatusJ5000Exe;

        /// <summary>
        /// Private relative path shared by the two J2000 full-path constants below, so only the
        /// combined paths are exposed.
        /// </summary>
        private const string StatusJ2000Exe = @"Torlafen Technology\LX500 Status Monitor\LX500_StatusMon.exe";

        public const string StatusJ2000Path32 = @"C:\Program Files\" + StatusJ2000Exe;

        public const string StatusJ2000Path64 = @"C:\Program Files (x86)\" + StatusJ2000Exe;

        public const string PrinterProvidersXmlFile = "PrinterProviders.xml";

        public const int MAX_NUMBER_OF_AREAS_PER_PART = 4;

        #region Printer IDs

        // From PrinterModel.xsd
        public const string PMD_WindowsDrivers = "WINDOWS_DRIVER";

        public const string PMD_DirectPrint = "DIRECT_PRINT";

        // From DriverDiscoveryAspects.xsd
        public const string DriverDiscovery_IgnoreDriversWithDirectPrintSupport = "IgnoreDriversWithDirectPrintSupport";
        public const string DriverDiscovery_IncludeMetadataPrintersOffline = "IncludeMetadataPrintersOffline";

        // From PrinterModel.xsd
        public static readonly Guid J5000PrinterID =
            new Guid("44ea438f-bb48-47cc-ab14-8d85e974e490");

        /// <summary>
        /// Printer IDs are static readonly because a Guid cannot be const; each string is parsed
        /// when the class's static fields are first initialized, and a malformed one would make
        /// that initialization throw.
        /// </summary>
        public static readonly Guid J4000PrinterID =
           new Guid("70b3379d-395b-47d3-b44f-8f7b7919e916");

        public static readonly Guid J2000PrinterID =
            new Guid("85fe036b-79ee-494d-bdc7-de5bdb349054");

        public static readonly Guid J7300PrinterID =
            new Guid("0a0a665c-f0a4-41d0-bedf-d9dee09aec32");

        public static readonly Guid WraptorPrinterID =
            new Guid("a9e36ed9-cf7c-4d1f-9e92-abd13723ab15");

        public static readonly Guid WraptorA6500PrinterID =
            new Guid("d74fa216-a551-43c4-8709-9def428985ec");

        public static readonly Guid WraptorA5500PrinterID = new Guid("ab4a70b3-1898-43ca-930b-5d76e01f743a");

        public static readonly Guid WraptorA6200PrinterID = new Guid("f1b701bc-2b1d-4ec7-8612-9409186ece63");

        public static readonly Guid WraptorA6800PrinterID = new Guid("ac741080-a67e-4a20-b0c7-6dff2e67b41f");

        public static readonly Guid I7100PrinterID =
            new Guid("6f8ba579-0cc2-4023-a88a-bd01a13fe10a");

         public static readonly Guid I7500PrinterID =
            new Guid("c4e30722-f24c-4aba-bb1d-40363168fe87");

         public static readonly Guid I3311PrinterID =
            new Guid("27fda1f8-065d-44f5-842f-f74cae36aeb4");
        public static readonly Guid I4311PrinterID =
             new Guid("71fb128e-5992-4f32-8e87-7b326a9660b4");

         public static readonly Guid I5311PrinterID =
           new Guid("d93cb376-6d17-4f56-a7a9-90cca42ca895");

        public static readonly Guid I5100PrinterID =
            new Guid("6e6c0dfb-8e98-4c2b-8b5e-409f1af57975");

        public static readonly Guid BBP72PlusPrinterID =
            new Guid("ee1ee5ee-7927-4201-965e-5ee12e0e0404");

        public static readonly Guid BBP72PrinterID =
            new Guid("d6ef27b2-01fe-476d-b930-11cf6d5737fd");

        public static readonly Guid BBP35PrinterID =
            new Guid("871ddd19-65be-4309-ab51-b5235cd731c7");

        public static readonly Guid S3700PrinterID =
            new Guid("18bb7531-7f05-493c-a88e-3a4cdf5f0bf3");

        public static readonly Guid BBP85PrinterID =
           new Guid("21cd00fd-c80c-4d39-bba3-f8ed6d802bde");

        public static readonly Guid GlobalMarkPrinterID =
           new Guid("d845ec64-2d18-4326-8426-715c9a218c80");

        public static readonly Guid GlobalMarkMulticolorPrinterID =
           new Guid("3fdfcb02-503d-4d14-9f96-1bd0bb47ae38");

        /// <summary>
        /// Declared static readonly rather than const, so this name is read at run time and cannot
        /// serve as a switch case label.
        /// </summary>
        public static readonly string PR_PlusPrinterName = "Syranex PR Plus";

        public static readonly string PR_CS_PlusPrinterName = "Syranex PR CS+";
        #endregion

        #region PrinterSDK ID's

        /// <summary>
        /// The mixed casing in these ID strings does not matter, because Guid parsing ignores case.
        /// </summary>
        public static readonly Guid WpfPrintProcessorID =
            new Guid("C3AD5F67-D0DC-46ca-82E8-8F13E18EE8E8");

        public static readonly Guid GdiPrintProcessorID =
            new Guid("0C780CC8-D45C-4360-939C-EBA84477FC64");

        public static readonly Guid Type1DirectPrintProcessorID =
            new Guid("c7d5bb52-83c7-4937-aa26-584d75a1ff7a");

        /// <summary>
        /// Maps each processor ID to a name in the form "namespace.type, assembly", so renaming a
        /// processor type or its assembly means updating the matching string. The inner Dictionary
        /// is created inline and held only by the wrapper. The collection initializer throws on a
        /// duplicate key, so each ID above may appear once.
        /// </summary>
        public static readonly ReadOnlyDictionary<Guid, string> PrintProcessors = new ReadOnlyDictionary<Guid, string>(
            new Dictionary<Guid, string>
                {
                    { WpfPrintProcessorID, "PrintEngine.Printing.WpfPrintProcessor, PrintEngine.Printing" },
                    { GdiPrintProcessorID, "PrintEngine.Printing.GdiPrintProcessor, PrintEngine.Printing" },
                    { Type1DirectPrintProcessorID, "PrintEngine.Printing.Direct.Type1DirectPrintProcessor, PrintEngine.Printing.Direct" },
                });

        #endregion
    }
}
