using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ME.MonitoringEngineShared;
using PiclNetworkPrinter;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using Xunit;

namespace PrinterServices.Tests
{
    public class MonitoringTests
    {
        [Fact]
        public void StartMonitoringThisPrinterConnectsTheEngineToANetworkPicLPrinter()
        {
            var baseFolder = Path.GetDirectoryName(new Uri(typeof(MonitoringTests).Assembly.CodeBase).LocalPath);
            var logsFolder = Path.Combine(Path.GetTempPath(), "PrinterServices.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(logsFolder);

            // The monitoring engine reaches network PICL printers on its default port.
            var standIn = PiclPrinter.FromSettings();
            using (var printer = new PiclPrinter("127.0.0.1", 9102, standIn.Properties))
            using (var recordsAvailable = new ManualResetEvent(false))
            using (var catalogue = new Catalogue())
            {
                printer.Start();
                string message;
                Assert.True(MonitoringEngineServiceClientFactory.StartTheMonitoringEngineService(baseFolder, logsFolder, out message), message);
                try
                {
                    var notifications = new ApplicationNotificationManager { DeviceRecordsAvailableHandler = () => recordsAvailable.Set() };
                    Assert.True(MonitoringEngineServiceClientFactory.CreateDefaultMonitoringEngineServiceConnection("PrinterServices.Tests", "Network", notifications));
                    var connection = MonitoringEngineServiceClientFactory.MonitoringEngineServiceDefaultConnection;

                    TestDirectDiscovery.Known.Add(new TestNetworkPrinter("PICL printer", "M611", "127.0.0.1", PiclSupportType.DIRECT));
                    TestDirectDiscovery.Known.Add(new TestNetworkPrinter("Plain printer", "J4000", "127.0.0.1", PiclSupportType.NONE));
                    catalogue.Printers.RefreshInstalledPrinters(new Dictionary<string, object>());

                    Assert.Null(catalogue.Printers.StartMonitoringThisPrinter("Plain printer", connection));
                    Assert.Null(catalogue.Printers.StartMonitoringThisPrinter("PICL printer", null));

                    var session = catalogue.Printers.StartMonitoringThisPrinter("PICL printer", connection);
                    Assert.NotNull(session);
                    Assert.Equal("PICL printer", session.PrinterName);

                    Assert.True(recordsAvailable.WaitOne(TimeSpan.FromSeconds(20)), "no DeviceRecordsAvailableEvent");
                    var connectionId = notifications.GetNextDeviceRecordsAvailableConnectionId(null);
                    string serialNumber;
                    ME.MonitoringEngineShared.Commands.CollectedDeviceRecords[] collected;
                    Assert.True(connection.QueryCollectedDeviceRecords(connectionId, out serialNumber, out collected));
                    var forSession = Assert.Single(collected);
                    Assert.Equal(session.ConnectionRequestId, forSession.ConnectionRequestId);
                    Assert.Contains(forSession.DeviceRecords, r => r.Value == "StandIn Firmware 1.0");
                    Assert.True(session.Stop());
                }
                finally
                {
                    MonitoringEngineServiceClientFactory.ShutdownMonitoringEngine();
                }
            }
        }
    }
}
