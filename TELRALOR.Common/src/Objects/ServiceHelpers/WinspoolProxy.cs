using System;
using System.Runtime.InteropServices;

namespace TELRALOR.Common.Objects.ServiceHelpers
{
    /// <summary>
    /// The Windows spooler calls used to read a printer driver's version.
    /// </summary>
    public static class WinspoolProxy
    {
        /// <summary>
        /// These are flags and combine bitwise; PrinterAllAccess is 0x000F000C.
        /// </summary>
        [Flags]
        public enum PrinterAccess : uint
        {
            PrinterAccessAdminister = 0x00000004,
            PrinterAccessUse = 0x00000008,
            StandardRightsRequired = 0x000F0000,
            PrinterAllAccess = StandardRightsRequired | PrinterAccessAdminister | PrinterAccessUse
        }

        /// <summary>
        /// Field order and sizes must match the native PRINTER_DEFAULTS. Zero pointers ask for the
        /// printer's defaults.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PrinterDefaults
        {
            public IntPtr pDatatype;
            public IntPtr pDevMode;
            public PrinterAccess DesiredAccess;
        }

        /// <summary>
        /// The field order must match the native DRIVER_INFO_8 exactly; moving a field shifts every
        /// later one during marshalling. The multi-string lists stay as IntPtr, and long holds the
        /// 64-bit version value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DRIVER_INFO_8
        {
            public uint cVersion;
            public string pName;
            public string pEnvironment;
            public string pDriverPath;
            public string pDataFile;
            public string pConfigFile;
            public string pHelpFile;
            public IntPtr pDependentFiles;
            public string pMonitorName;
            public string pDefaultDataType;
            public IntPtr pszzPreviousNames;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftDriverDate;
            public long dwlDriverVersion;
            public string pszMfgName;
            public string pszOEMUrl;
            public string pszHardwareID;
            public string pszProvider;
            public string pszPrintProcessor;
            public string pszVendorSetup;
            public IntPtr pszzColorProfiles;
            public string pszInfPath;
            public uint dwPrinterDriverAttributes;
            public IntPtr pszzCoreDriverDependencies;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftMinInboxDriverVerDate;
            public long dwlMinInboxDriverVerVersion;
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error give the reason after a false return.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, ref PrinterDefaults pDefault);

        /// <summary>
        /// When cbBuf is too small, this returns false and reports the size required in pcbNeeded.
        /// The buffer's layout follows level, so level 8 gives DRIVER_INFO_8.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "GetPrinterDriverW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetPrinterDriver(IntPtr hPrinter, string pEnvironment, int level, IntPtr pDriverInfo, int cbBuf, out uint pcbNeeded);
    }
}
