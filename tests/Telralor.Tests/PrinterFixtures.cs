using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ME.MonitoringEngineShared;
using ME.MonitoringEngineShared.Commands;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.PICL;
using TELRALOR.Common.Interfaces.PrinterCommunications;
using TELRALOR.Common.Objects.Printer;
using TORVOVO.Presentation;

namespace Telralor.Tests
{
    /// <summary>
    /// The PICL printers' TCP port (TcpPiclClient's); the stand-in printer listens there on
    /// 127.0.0.2, a loopback address of this machine that no other test project's stand-in takes
    /// (the projects' tests run side by side, and PrinterServices.Tests listens on 127.0.0.1:9102).
    /// </summary>
    internal static class Printers
    {
        public const int PiclPort = 9102;
        public const string PiclHost = "127.0.0.2";

        /// <summary>
        /// A network printer object whose print method points at this machine.
        /// </summary>
        public static IPrinter NetworkPrinter(string name) => new GenericPrinter
        {
            Name = name,
            PrinterInfo = new PrinterInformation { Name = name, IsNetworkPrinter = true, PMInformation = new NetworkPrintMethod() }
        };

        /// <summary>
        /// A printer record as discovery makes it, with PICL state read from the given records.
        /// </summary>
        public static PrinterInfo Record(string name, params DeviceRecord[] records)
        {
            var info = new PrinterInfo { PrinterName = name, Printer = NetworkPrinter(name), BidiInfo = new PrinterState() };
            info.ModelButton = new PrinterInfoModelButton(new PrinterInfoModel { PrinterName = name }, name);
            info.UpdatePropertiesFromBidi(records, new TELRALOR.Common.Objects.Events.Args.FunctionalGroupUpdateEventArgs());
            return info;
        }

        public static DeviceRecord Property(PropertyKey key, string value) =>
            new DeviceRecord(key.MatchingKey.Item1, key.MatchingKey.Item2, string.Empty, value, "Successful");

        public static async Task WaitUntil(Func<bool> condition, int seconds = 10)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < deadline) await Task.Delay(50);
        }
    }

    /// <summary>
    /// The print method of a network printer at Printers.PiclHost (a device detail that discovery fills
    /// in on a real machine).
    /// </summary>
    internal class NetworkPrintMethod : IPrintMethodInformation
    {
        public bool Initialize(string printerName, string serialNumber = "") => true;
        public PrintEngine.Common.Framework.PrintMethodType PrintMethodType => default;
        public Collection<System.Windows.Size> SupportedPageSizes => new Collection<System.Windows.Size>();
        public string PrinterName => "stand-in";
        public string UserDefinedPrinterName => "stand-in";
        public PrintEngine.PrinterServices.PrinterStatus Status => default;
        public string Location => string.Empty;
        public string Comment => string.Empty;
        public string DriverName => string.Empty;
        public Version DriverVersion => new Version(1, 0);
        public bool SupportsColor => true;
        public bool IsNetworkPrinter => true;
        public string NetworkHost => Printers.PiclHost;
        public int DeviceXUPI => 300;
        public int DeviceYUPI => 300;
        public void GetNetworkPrinterInfo(out string hostName, out int portNumber) { hostName = NetworkHost; portNumber = Printers.PiclPort; }
        public void GetUsbPrinterInfo(out string devicePath, out string serialNumber, out string port, out uint vid, out uint pid, out bool isPiclLitePrinter, out bool isBcsUsbPrinter)
            => throw new NotSupportedException();
    }

    /// <summary>
    /// Discovery's view of the machine (the Windows spooler and network watchers are not here):
    /// the printers it lists and the printer objects behind them.
    /// </summary>
    internal class ListedPrinters : IPrinterServicesWrapper
    {
        public HashSet<PrinterComboBoxModel> PrinterList { get; set; } = new HashSet<PrinterComboBoxModel>();
        public int Checks;

        public void CheckInstalledPrinters() => Interlocked.Increment(ref Checks);

        public IPrinter GetPrinterByName(string printerName) =>
            PrinterList.Any(p => p.PrinterName == printerName) ? Printers.NetworkPrinter(printerName) : null;

        public bool StartGettingPrinterEnumerationHints() => true;
    }
}
