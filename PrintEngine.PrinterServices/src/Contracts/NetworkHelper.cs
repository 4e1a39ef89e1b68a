// Written for the build: how a printer is reached for PICL monitoring (network host or USB identity), and the
// host behind a Windows printer port.
using System;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;

namespace PrintEngine.PrinterServices
{
    /// <summary>A host name and, when the port named one, its port number.</summary>
    public class HostNamePortNumberPair
    {
        public HostNamePortNumberPair(string hostName, int? portNumber)
        {
            HostName = hostName;
            PortNumber = portNumber;
        }

        public string HostName { get; private set; }

        public int? PortNumber { get; private set; }
    }

    /// <summary>
    /// Reads a printer's connection from its PrinterInformation and print-method information.
    /// IsNetworkPrinter also sets HostName for that printer.
    /// </summary>
    public class NetworkHelper
    {
        public string HostName { get; private set; }

        public bool IsNetworkPrinter(IPrinter printer)
        {
            HostName = null;
            PrinterInformation printerInfo = printer?.PrinterInfo;
            if (printerInfo == null || !printerInfo.IsNetworkPrinter)
            {
                return false;
            }

            string hostName = printerInfo.NetworkHost;
            if (printerInfo.PMInformation != null)
            {
                printerInfo.PMInformation.GetNetworkPrinterInfo(out string methodHostName, out int _);
                if (!string.IsNullOrWhiteSpace(methodHostName))
                {
                    hostName = methodHostName;
                }
            }

            HostName = hostName;
            return true;
        }

        /// <summary>Blank strings and zeros when the print method knows nothing of USB.</summary>
        public void GetUsbInformation(IPrinter printer, out string driverName, out string serialNumber, out string port, out uint vid, out uint pid, out bool isPiclLitePrinter, out bool isBcsUsbPrinter)
        {
            driverName = printer?.PrinterInfo?.DriverName ?? string.Empty;
            serialNumber = string.Empty;
            port = string.Empty;
            vid = 0;
            pid = 0;
            isPiclLitePrinter = false;
            isBcsUsbPrinter = false;

            IPrintMethodInformation methodInformation = printer?.PrinterInfo?.PMInformation;
            if (methodInformation != null)
            {
                methodInformation.GetUsbPrinterInfo(out string _, out serialNumber, out port, out vid, out pid, out isPiclLitePrinter, out isBcsUsbPrinter);
            }
        }

        /// <summary>
        /// Takes the host out of a Windows printer port or location such as "IP_10.0.0.5", "printer.local:9100"
        /// or "10.0.0.5"; returns null for ports that name no host (USB001, LPT1:, FILE:, blank).
        /// </summary>
        public static HostNamePortNumberPair LookupPrinterHostName(string printerPort)
        {
            if (string.IsNullOrWhiteSpace(printerPort))
            {
                return null;
            }

            string host = printerPort.Trim();
            if (host.StartsWith("IP_", StringComparison.OrdinalIgnoreCase))
            {
                host = host.Substring(3);
            }

            int? portNumber = null;
            int colon = host.LastIndexOf(':');
            if (colon >= 0)
            {
                int parsed;
                if (int.TryParse(host.Substring(colon + 1), out parsed))
                {
                    portNumber = parsed;
                }

                host = host.Substring(0, colon);
            }

            if (host.Length == 0 || host.StartsWith("USB", StringComparison.OrdinalIgnoreCase) || host.StartsWith("LPT", StringComparison.OrdinalIgnoreCase)
                || host.StartsWith("COM", StringComparison.OrdinalIgnoreCase) || host.Equals("FILE", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return new HostNamePortNumberPair(host, portNumber);
        }
    }
}
