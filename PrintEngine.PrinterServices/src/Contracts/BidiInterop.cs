// Written for the build: the Windows spooler bidirectional-communication COM interfaces (bidispl.h), the
// schemas of the printer driver's bidi channel used by BidiCommands, and the winspool calls of PrinterDriverInfo
// and of the WINDOWS_DRIVER discovery.
// Windows only; they compile everywhere.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace PrintEngine.PrinterServices
{
    internal enum BidiAction
    {
        Get,
        Set
    }

    [ComImport, Guid("8F348BD7-4B47-4755-8A9D-0F422DF3DC89"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IBidiRequest
    {
        void SetSchema([MarshalAs(UnmanagedType.LPWStr)] string pszSchema);

        void SetInputData(int dwType, IntPtr pData, int uSize);

        int GetResult();

        void GetOutputData(int dwIndex, [MarshalAs(UnmanagedType.LPWStr)] out string ppszSchema, out int pdwType, out IntPtr ppData, out int uSize);

        int GetEnumCount();
    }

    [ComImport, Guid("D752F6C0-94A8-4275-A77D-8F1D1A1121AE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IBidiRequestContainer
    {
        void AddRequest(IBidiRequest pRequest);

        [return: MarshalAs(UnmanagedType.IUnknown)]
        object GetEnumObject();

        uint GetRequestCount();
    }

    [ComImport, Guid("D580DC0E-DE39-4649-BAA8-BF0B85A03A97"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IBidiSpl
    {
        void BindDevice([MarshalAs(UnmanagedType.LPWStr)] string pszDeviceName, uint dwAccess);

        void UnbindDevice();

        void SendRecv([MarshalAs(UnmanagedType.LPWStr)] string pszAction, IBidiRequest pRequest);

        void MultiSendRecv([MarshalAs(UnmanagedType.LPWStr)] string pszAction, IBidiRequestContainer pRequestContainer);
    }

    /// <summary>The bidi request COM class and the schemas of the driver's data channel.</summary>
    internal static class SyranexBidiHelper
    {
        internal static readonly Type _typeBidiRequest = Type.GetTypeFromCLSID(BidiSplConstants.CLSID_BidiRequest);

        internal static readonly BidiCommand OPEN_PORT = Get(@"\Printer.DataChannel:OpenPort");
        internal static readonly BidiCommand CLOSE_PORT = Get(@"\Printer.DataChannel:ClosePort");
        internal static readonly BidiCommand BIDI_VERSION = Get(@"\Printer.DataChannel:BidiVersion");
        internal static readonly BidiCommand READ_DATA = Get(@"\Printer.DataChannel:ReadData");
        internal static readonly BidiCommand WRITE_DATA = Get(@"\Printer.DataChannel:WriteData");
        internal static readonly BidiCommand READ_SIZE_THEN_DATA = Get(@"\Printer.DataChannel:ReadSizeThenData");
        internal static readonly BidiCommand READ_ALL_MULTIPLE_DATA_TILL_SIGNAL = Get(@"\Printer.DataChannel:ReadAllMultipleDataTillSignal");

        private static BidiCommand Get(string schemaName)
        {
            return new BidiCommand { Action = BidiAction.Get, SchemaName = schemaName };
        }
    }

    internal static class NativeMethods
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DRIVER_INFO_6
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
            public ulong dwlDriverVersion;
            public string pszMfgName;
            public string pszOEMUrl;
            public string pszHardwareID;
            public string pszProvider;
        }

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int GetPrinterDriver(IntPtr hPrinter, string pEnvironment, uint level, IntPtr pDriverInfo, uint cbBuf, out uint pcbNeeded);

        [DllImport("winspool.drv", SetLastError = true)]
        internal static extern bool ClosePrinter(IntPtr hPrinter);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct PRINTER_INFO_2
        {
            public string pServerName, pPrinterName, pShareName, pPortName, pDriverName, pComment, pLocation;
            public IntPtr pDevMode;
            public string pSepFile, pPrintProcessor, pDatatype, pParameters;
            public IntPtr pSecurityDescriptor;
            public uint Attributes, Priority, DefaultPriority, StartTime, UntilTime, Status, cJobs, AveragePPM;
        }

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool EnumPrinters(uint flags, string name, uint level, IntPtr pPrinterEnum, uint cbBuf, out uint pcbNeeded, out uint pcReturned);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool GetDefaultPrinter(System.Text.StringBuilder pszBuffer, ref int pcchBuffer);
    }

    /// <summary>One file of a printer driver: its path, whether it exists, and its file version.</summary>
    public class PrinterDriverFileInfo
    {
        public PrinterDriverFileInfo(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public string FileName => string.IsNullOrEmpty(Path) ? string.Empty : System.IO.Path.GetFileName(Path);

        public bool Exists { get; private set; }

        public string FileVersion { get; private set; }

        public void Initialize()
        {
            Exists = !string.IsNullOrEmpty(Path) && File.Exists(Path);
            FileVersion = Exists ? FileVersionInfo.GetVersionInfo(Path).FileVersion : null;
        }
    }
}
