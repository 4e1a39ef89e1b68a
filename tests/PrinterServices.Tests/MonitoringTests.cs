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
    /// <summary>
    /// The monitoring engine, started once for the tests that use it: like the programs, a process starts it once and
    /// shuts it down when it ends.
    /// </summary>
    public sealed class MonitoringEngine : IDisposable
    {
        /// <summary>
        /// xUnit builds this once for the collection, before its first test, and disposes it after
        /// the last.
        /// </summary>
        public MonitoringEngine()
        {
            var baseFolder = Path.GetDirectoryName(new Uri(typeof(MonitoringEngine).Assembly.CodeBase).LocalPath);
            LogsFolder = Path.Combine(Path.GetTempPath(), "PrinterServices.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(LogsFolder);
            string message;
            // message carries the reason when the engine fails to start.
            Assert.True(MonitoringEngineServiceClientFactory.StartTheMonitoringEngineService(baseFolder, LogsFolder, out message), message);
        }

        public string LogsFolder { get; }

        public void Dispose()
        {
            MonitoringEngineServiceClientFactory.ShutdownMonitoringEngine();
        }
    }

    /// <summary>
    /// The name must match the Collection attributes exactly; tests in one collection share the
    /// engine and do not run in parallel.
    /// </summary>
    [CollectionDefinition("Monitoring engine")]
    public class MonitoringEngineCollection : ICollectionFixture<MonitoringEngine>
    {
    }

    [Collection("Monitoring engine")]
    public class MonitoringTests
    {
        [Fact]
        public void StartMonitoringThisPrinterConnectsTheEngineToANetworkPicLPrinter()
        {
            // The monitoring engine reaches network PICL printers on its default port.
            var standIn = PiclPrinter.FromSettings();
            using (var printer = new PiclPrinter("127.0.0.1", 9102, standIn.Properties))
            using (var recordsAvailable = new ManualResetEvent(false))
            using (var catalogue = new Catalogue())
            {
                printer.Start();
                var notifications = new ApplicationNotificationManager { DeviceRecordsAvailableHandler = () => recordsAvailable.Set() };
                Assert.True(MonitoringEngineServiceClientFactory.CreateDefaultMonitoringEngineServiceConnection("PrinterServices.Tests", "Network", notifications));
                var connection = MonitoringEngineServiceClientFactory.MonitoringEngineServiceDefaultConnection;

                // Both printers share one address, so only the PICL support type separates the
                // monitored one from the plain one.
                TestDirectDiscovery.Known.Add(new TestNetworkPrinter("PICL printer", "M611", "127.0.0.1", PiclSupportType.DIRECT));
                TestDirectDiscovery.Known.Add(new TestNetworkPrinter("Plain printer", "J4000", "127.0.0.1", PiclSupportType.NONE));
                catalogue.Printers.RefreshInstalledPrinters(new Dictionary<string, object>());

                Assert.Null(catalogue.Printers.StartMonitoringThisPrinter("Plain printer", connection));
                // Without a connection there is no session, even for a PICL printer.
                Assert.Null(catalogue.Printers.StartMonitoringThisPrinter("PICL printer", null));

                var session = catalogue.Printers.StartMonitoringThisPrinter("PICL printer", connection);
                Assert.NotNull(session);
                Assert.Equal("PICL printer", session.PrinterName);

                Assert.True(recordsAvailable.WaitOne(TimeSpan.FromSeconds(20)), "no DeviceRecordsAvailableEvent");
                var connectionId = notifications.GetNextDeviceRecordsAvailableConnectionId(null);
                string serialNumber;
                ME.MonitoringEngineShared.Commands.CollectedDeviceRecords[] collected;
                Assert.True(connection.QueryCollectedDeviceRecords(connectionId, out serialNumber, out collected));
                // Exactly one collection is expected, and it must belong to this session's
                // request.
                var forSession = Assert.Single(collected);
                Assert.Equal(session.ConnectionRequestId, forSession.ConnectionRequestId);
                Assert.Contains(forSession.DeviceRecords, r => r.Value == "StandIn Firmware 1.0");
                Assert.True(session.Stop());
            }
        }
    }
}
