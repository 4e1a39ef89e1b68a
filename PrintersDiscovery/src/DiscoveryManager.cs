// Written for the build: the rest of DiscoveryManager (its dispatch to the discovery services stands in
// DirectDiscoveryServiceMethodManager.cs). Turns what a discovery service found into DirectPrinterData by
// matching it against the direct-print models of PrinterData.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.Logging;
using PrintEngine.PrinterSpecificInfo;

namespace PrintersDiscovery
{
    public static partial class DiscoveryManager
    {
        private static List<DirectPrintDiscoveryInfoBase> _directPrintDiscoveryInfos;

        /// <summary>
        /// One DirectPrinterData per found device whose model is known. A device of unknown model is kept with
        /// the "unknown" defaults unless its entry says DoNotKeepIfDriverUnknown, so the result can be shorter
        /// than the input.
        /// </summary>
        public static List<DirectPrinterData> CreateDirectPrintDataList(string discoveryProviderName, List<Dictionary<string, string>> deviceInfoList)
        {
            List<DirectPrinterData> directPrinterDatas = new List<DirectPrinterData>();
            foreach (Dictionary<string, string> deviceInfo in deviceInfoList)
            {
                DirectPrinterData dpd = new DirectPrinterData(discoveryProviderName);
                dpd.Enumed_PrinterName = Value(deviceInfo, Constants.PrinterName);
                dpd.Enumed_DevicePath = Value(deviceInfo, Constants.DevicePath);
                dpd.Enumed_PrinterType = Value(deviceInfo, Constants.PrinterType);
                dpd.Enumed_HostName = Value(deviceInfo, Constants.HostName);
                dpd.Enumed_IPAddress = Value(deviceInfo, Constants.IPAddress);
                // Set after the path and type, which clear it.
                dpd.USBPortAlternative = Value(deviceInfo, Constants.PortName);
                dpd.SerialNumber = Value(deviceInfo, Constants.SerialNumber);
                dpd.UserDefinedPrinterName = Value(deviceInfo, Constants.DisplayName);
                string driverName = Value(deviceInfo, Constants.DriverName);

                bool known = false;
                foreach (DirectPrintDiscoveryInfoBase discoveryInfo in DirectPrintDiscoveryInfos())
                {
                    if (discoveryInfo.FillInDirectPrinterData(dpd, driverName))
                    {
                        known = true;
                        break;
                    }
                }

                if (!known)
                {
                    if (Value(deviceInfo, Constants.DoNotKeepIfDriverUnknownKeyName) == Constants.DoNotKeepIfDriverUnknownKeyValueTrue)
                    {
                        continue;
                    }

                    dpd.SetupUnknownDirectPrinterData();
                }

                dpd.InitializeFriendlyPrinterName();
                dpd.IsOnline = true;
                directPrinterDatas.Add(dpd);
            }

            return directPrinterDatas;
        }

        /// <summary>The folder of the entry assembly (or of this one), where PrinterData.xml is installed.</summary>
        internal static string GetInstallLocation()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath);
        }

        private static string Value(Dictionary<string, string> deviceInfo, string key)
        {
            string value;
            return deviceInfo.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// Read once from PrinterData/DirectPrintData/DirectPrinters: a DirectPrinter with VID and PID matches USB
        /// devices, one with a SubstringIdentifier matches network printers. The capability flags come from the
        /// model's PrinterType entry.
        /// </summary>
        private static List<DirectPrintDiscoveryInfoBase> DirectPrintDiscoveryInfos()
        {
            if (_directPrintDiscoveryInfos != null)
            {
                return _directPrintDiscoveryInfos;
            }

            List<DirectPrintDiscoveryInfoBase> infos = new List<DirectPrintDiscoveryInfoBase>();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(GetInstallLocation(), "PrinterData.xml"));
                foreach (XmlElement printer in doc.SelectNodes("PrinterData/DirectPrintData/DirectPrinters/DirectPrinter"))
                {
                    string driverName = printer.GetAttribute("Name");
                    PrinterSpecificInfo info = PrinterSpecificInfoDataBase.Instance.GetInfo(driverName) ?? new PrinterSpecificInfo();
                    string internalName = Text(printer, "InternalName") ?? driverName;
                    PiclSupportType piclSupportType;
                    Enum.TryParse(Text(printer, "PiclSupportType"), true, out piclSupportType);
                    BidiQueryProtocol protocol;
                    BidiQueryProtocol? bidiQueryProtocol = Enum.TryParse(Text(printer, "BidiQueryProtocol"), true, out protocol) ? protocol : null;
                    bool getBidirectionalData = Text(printer, "GetBidirectionalData") != "false";
                    bool useDirect2d = Text(printer, "UseDirect2d") == "true";

                    if (Text(printer, "VID") != null && Text(printer, "PID") != null)
                    {
                        infos.Add(new UsbDirectPrintDiscoveryInfo(driverName, internalName, info.IsAeppPrinter, piclSupportType, info.IsPiclLitePrinter, info.IsBcsUsbPrinter, getBidirectionalData,
                            Text(printer, "VID"), Text(printer, "PID"), bidiQueryProtocol, useDirect2d, info.HasPrintEngineSupport, info.SupportsCopiesAndCollating, info.IsAnalyticsCapable, info.MinimumVersionCanUpload));
                    }

                    if (Text(printer, "SubstringIdentifier") != null)
                    {
                        infos.Add(new NetworkDirectPrintDiscoveryInfo(driverName, internalName, info.IsAeppPrinter, piclSupportType, info.IsPiclLitePrinter, info.IsBcsUsbPrinter, getBidirectionalData,
                            Text(printer, "SubstringIdentifier"), bidiQueryProtocol, useDirect2d, info.HasPrintEngineSupport, info.SupportsCopiesAndCollating, info.IsAnalyticsCapable, info.MinimumVersionCanUpload));
                    }
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error("Could not read the direct print printers from PrinterData.xml", ex);
            }

            _directPrintDiscoveryInfos = infos;
            return infos;
        }

        private static string Text(XmlElement printer, string elementName)
        {
            return printer.SelectSingleNode(elementName)?.InnerText.Trim();
        }
    }
}
