// Written for the build: reads an installed printer driver's version from the print spooler
// (EnumPrinterDrivers, DRIVER_INFO_8), for the print page's check of J7300 drivers that can only cut
// at the end of a job. A driver that is not installed, or any failure, gives version 0.0.
using System;
using System.Runtime.InteropServices;

namespace TORVOVO.Common.Components
{
    public static class WinSpoolHelper
    {
        /// <summary>
        /// Field order and types must match the spooler's level 8 layout exactly, because each
        /// entry is read by position. Strings are Unicode to match EnumPrinterDriversW.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DRIVER_INFO_8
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

        [DllImport("winspool.drv", EntryPoint = "EnumPrinterDriversW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool EnumPrinterDrivers(string pName, string pEnvironment, int level, IntPtr pDriverInfo, int cbBuf, out int pcbNeeded, out int pcReturned);

        public static Version GetDriverVersion(string driverName)
        {
            // Every failure returns 0.0, which compares lower than any real driver version.
            var none = new Version(0, 0);
            if (string.IsNullOrEmpty(driverName))
                return none;

            IntPtr buffer = IntPtr.Zero;
            try
            {
                // The first call, with no buffer, only reports the size the buffer needs.
                EnumPrinterDrivers(null, null, 8, IntPtr.Zero, 0, out int bytesNeeded, out _);
                if (bytesNeeded <= 0)
                    return none;

                buffer = Marshal.AllocHGlobal(bytesNeeded);
                if (!EnumPrinterDrivers(null, null, 8, buffer, bytesNeeded, out bytesNeeded, out int count))
                    return none;

                // The buffer holds count structures back to back, followed by the strings they
                // point to, so entries are found by stepping one structure size at a time.
                int size = Marshal.SizeOf(typeof(DRIVER_INFO_8));
                for (int i = 0; i < count; i++)
                {
                    var info = (DRIVER_INFO_8)Marshal.PtrToStructure(IntPtr.Add(buffer, i * size), typeof(DRIVER_INFO_8));
                    if (string.Equals(info.pName, driverName, StringComparison.OrdinalIgnoreCase))
                    {
                        // The version packs four 16-bit parts, high to low. For example,
                        // 0x0001000200030004 gives 1.2.3.4.
                        ulong v = (ulong)info.dwlDriverVersion;
                        return new Version((int)((v >> 48) & 0xFFFF), (int)((v >> 32) & 0xFFFF), (int)((v >> 16) & 0xFFFF), (int)(v & 0xFFFF));
                    }
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
            }
            finally
            {
                // The buffer is freed on every path, including a return from inside the loop and
                // an exception that propagates.
                if (buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(buffer);
            }

            return none;
        }
    }
}
