using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ME.MonitoringEngineShared;
using PiclNetworkPrinter;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.DirectPrint;
using Xunit;

namespace PrinterServices.Tests
{
    /// <summary>
    /// A network printer found by the DIRECT_PRINT discovery (under Mono, the Bonjour service's list of printers it
    /// found before) is matched against the shipped PrinterData.xml; its model's PICL support decides whether it is
    /// monitored.
    /// </summary>
    [Collection("Monitoring engine")]
    public class DiscoveredPiclPrinterTests
    {
        [Fact]
        public void ADiscoveredPiclModelIsMonitoredAndAPlainModelIsNot()
        {
            // The test assembly's folder, which is used as the install location so the shipped
            // PrinterData.xml there is read.
            string folder = Path.GetDirectoryName(new Uri(typeof(DiscoveredPiclPrinterTests).Assembly.CodeBase).LocalPath);
            string knownPrinters = Path.Combine(folder, "SyranexInstalledDirectPrinters.xml");
            // Deleted before and after, so only the two printers added here are known.
            File.Delete(knownPrinters);
            // Both are at the loopback address, where the PiclPrinter below listens.
            new DirectPrintMethodDiscovery().AddPrinterWithoutHostname("Counter M611", "127.0.0.1", knownPrinters);
            new DirectPrintMethodDiscovery().AddPrinterWithoutHostname("Counter BBP12", "127.0.0.1", knownPrinters);
            // Set before discovery starts; reset to null in finally so later tests do not see this
            // folder.
            Printers.InstallLocation = folder;
            Printers.StartPrinterDiscoveryServices();
            try
            {
                // Port 9102 is where the monitoring engine reaches network PICL printers; the
                // printer must be started before monitoring begins.
                using (var printer = new PiclPrinter("127.0.0.1", 9102, PiclPrinter.FromSettings().Properties))
                using (var recordsAvailable = new ManualResetEvent(false))
                {
                    printer.Start();
                    var printers = new Printers();
                    printers.RefreshInstalledPrinters(new Dictionary<string, object>(), PrinterConnections.ANY, RefreshInstalledPrintersMode.EnumPrintersOnly);
                    // Discovered printers are listed with " - direct" after the name given above.
                    Assert.Equal("M611", printers.GetPrintDriverName("Counter M611 - direct"));
                    Assert.True(printers.CanThisPrinterBeMonitored("Counter M611 - direct"));
                    Assert.False(printers.CanThisPrinterBeMonitored("Counter BBP12 - direct"));

                    var notifications = new ApplicationNotificationManager { DeviceRecordsAvailableHandler = () => recordsAvailable.Set() };
                    // The Collection attribute ties this test to the engine fixture, so the engine
                    // is already running.
                    Assert.True(MonitoringEngineServiceClientFactory.CreateBidiMonitoringEngineServiceConnection("PrinterServices.Tests", "Discovered", notifications));
                    var connection = MonitoringEngineServiceClientFactory.MonitoringEngineServiceBidiConnection;
                    // A model without PICL support gets no session.
                    Assert.Null(printers.StartMonitoringThisPrinter("Counter BBP12 - direct", connection));
                    var session = printers.StartMonitoringThisPrinter("Counter M611 - direct", connection);
                    Assert.NotNull(session);
                    // Bounded at 20 seconds so a silent engine fails the test instead of hanging
                    // it.
                    Assert.True(recordsAvailable.WaitOne(TimeSpan.FromSeconds(20)), "no DeviceRecordsAvailableEvent");
                    Assert.True(session.Stop());
                }
            }
            finally
            {
                Printers.StopPrinterDiscoveryServices();
                Printers.InstallLocation = null;
                File.Delete(knownPrinters);
            }
        }
    }
}
