/*
 * Loads a printer driver's details for the printer in Parent, which must hold the driver name and
 * printer name before Load runs. A WMI query on Win32_PrinterDriver fills the config, driver and
 * dependent file entries, the monitor name and the name. The spooler's GetPrinterDriver at level 6
 * then supplies the version number, which is formatted as a dotted string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Text;
using PrintEngine.Logging;

namespace PrintEngine.PrinterServices
{
    public class PrinterDriverInfo
    {
        public PrinterDriverInfo(PrinterInformation parent)
        {
            this.Parent = parent;
        }

        public PrinterInformation Parent { get; set; }
        public PrinterDriverFileInfo ConfigFile { get; protected set; }
        public PrinterDriverFileInfo DriverFile { get; protected set; }
        public String MonitorName { get; protected set; }
        public String Name { get; protected set; }
        public String DriverVersion { get; protected set; }

        public List<PrinterDriverFileInfo> DependentFiles { get; protected set; }

        [SecurityCritical]
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        internal void Load()
        {
            ConnectionOptions options = new ConnectionOptions();
            options.EnablePrivileges = true;
            ManagementScope scope = new ManagementScope(@"root\CIMV2", options);
            scope.Connect();

            // Backslashes and single quotes are escaped for the WQL string literal, so a driver
            // named HP\X becomes HP\\X. A null driver name becomes empty, and the pattern then
            // matches any name that starts with a comma.
            string escapedDriverName = (Parent.DriverName ?? string.Empty).Replace(@"\", @"\\").Replace("'", @"\'");
            string queryString = string.Format(CultureInfo.InvariantCulture, "SELECT * FROM Win32_PrinterDriver WHERE Name LIKE '{0},%'", escapedDriverName);
            ObjectQuery query = new ObjectQuery(queryString);
            using (ManagementObjectSearcher mos = new ManagementObjectSearcher(scope, query))
            {
                // Each matching row overwrites every property, so when several rows match, the
                // last one returned wins.
                foreach (ManagementObject mo in mos.Get())
                {
                    ProxyLogger.Instance.Debug(mo.ToString());
                    string path = mo.Properties[@"ConfigFile"].Value as string;
                    ConfigFile = new PrinterDriverFileInfo(path);
                    ConfigFile.Initialize();
                    path = mo.Properties[@"DriverPath"].Value as string;
                    DriverFile = new PrinterDriverFileInfo(path);
                    DriverFile.Initialize();
                    MonitorName = mo.Properties[@"MonitorName"].Value as string;
                    Name = mo.Properties[@"Name"].Value as string;
                    string[] paths = mo.Properties[@"DependentFiles"].Value as string[];
                    DependentFiles = new List<PrinterDriverFileInfo>();
                    // If the entry has no dependent files, the cast yields null and the list
                    // stays empty.
                    foreach (string dependentFilePath in paths ?? new string[0])
                    {
                        PrinterDriverFileInfo dependentDriverFile = new PrinterDriverFileInfo(dependentFilePath);
                        dependentDriverFile.Initialize();
                        DependentFiles.Add(dependentDriverFile);
                    }
                }
            }

            StringBuilder sb = new StringBuilder();

            IntPtr hPrinter = IntPtr.Zero;
            IntPtr pDriverInfo = IntPtr.Zero;
            uint cbBuffer = 0;
            uint cbNeeded;
            uint level = 6;

            // The return value is ignored, and a zero handle is treated as failure instead.
            NativeMethods.OpenPrinter(Parent.Name, out hPrinter, IntPtr.Zero);
            if (hPrinter != IntPtr.Zero)
            {
                // This first call passes a zero-size buffer only to learn the required size
                // through cbNeeded. A zero return is the expected path.
                int ret = NativeMethods.GetPrinterDriver(hPrinter, null, level, pDriverInfo, cbBuffer, out cbNeeded);
                if (ret == 0)
                {
                    pDriverInfo = Marshal.AllocHGlobal((int)cbNeeded);
                    cbBuffer = cbNeeded;
                    ret = NativeMethods.GetPrinterDriver(hPrinter, null, level, pDriverInfo, cbBuffer, out cbNeeded);
                    if ((ret > 0) && (level == 6))
                    {
                        NativeMethods.DRIVER_INFO_6 dInfo = (NativeMethods.DRIVER_INFO_6)Marshal.PtrToStructure(pDriverInfo, typeof(NativeMethods.DRIVER_INFO_6));
                        List<byte> version = BitConverter.GetBytes(dInfo.dwlDriverVersion).ToList();
                        while (version.Count > 1)
                        {
                            byte[] bytes = new byte[2];
                            version.CopyTo(0, bytes, 0, 2);
                            version.RemoveRange(0, 2);
                            Int16 v = BitConverter.ToInt16(bytes, 0);
                            if (sb.Length > 0) sb.Insert(0, @".");
                            sb.Insert(0, v);
                        }
                    }
                    // The buffer is freed only in this branch because it is only allocated here.
                    Marshal.FreeHGlobal(pDriverInfo);
                }
                NativeMethods.ClosePrinter(hPrinter);
            }
            // The result stays an empty string if the printer could not be opened or either driver
            // call failed.
            DriverVersion = sb.ToString();
        }
    }
}
