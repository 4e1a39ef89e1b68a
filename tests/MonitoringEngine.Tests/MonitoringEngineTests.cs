using System;
using System.IO;
using System.Linq;
using System.Threading;
using ME.MonitoringEngineShared;
using PiclNetworkPrinter;
using Xunit;

namespace MonitoringEngine.Tests
{
    public class MonitoringEngineTests
    {
        [Fact]
        public void EngineCollectsTheRecordsANetworkPrinterSends()
        {
            var baseFolder = Path.GetDirectoryName(new Uri(typeof(MonitoringEngineTests).Assembly.CodeBase).LocalPath);
            var logsFolder = Path.Combine(Path.GetTempPath(), "MonitoringEngine.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(logsFolder);

            using (var printer = PiclPrinter.FromSettings())
            using (var recordsAvailable = new ManualResetEvent(false))
            {
                printer.Start();
                string message;
                Assert.True(MonitoringEngineServiceClientFactory.StartTheMonitoringEngineService(baseFolder, logsFolder, out message), message);

                var notifications = new ApplicationNotificationManager { DeviceRecordsAvailableHandler = () => recordsAvailable.Set() };
                Assert.True(MonitoringEngineServiceClientFactory.CreateDefaultMonitoringEngineServiceConnection("MonitoringEngine.Tests", "Network", notifications));
                var connection = MonitoringEngineServiceClientFactory.MonitoringEngineServiceDefaultConnection;
                try
                {
                    ConnectionIdentifier connectionRequestId;
                    Assert.True(connection.StartMonitoringNetworkPrinter(printer.Host, printer.Port, out connectionRequestId));

                    Assert.True(recordsAvailable.WaitOne(TimeSpan.FromSeconds(20)), "no DeviceRecordsAvailableEvent");
                    var connectionId = notifications.GetNextDeviceRecordsAvailableConnectionId(null);
                    string serialNumber;
                    ME.MonitoringEngineShared.Commands.CollectedDeviceRecords[] collected;
                    Assert.True(connection.QueryCollectedDeviceRecords(connectionId, out serialNumber, out collected));

                    var forRequest = Assert.Single(collected);
                    Assert.Equal(connectionRequestId, forRequest.ConnectionRequestId);
                    Assert.Equal(
                        printer.Properties.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value),
                        forRequest.DeviceRecords.Where(r => r.Status == "Successful").Select(r => r.Component + "|" + r.GUID + "=" + r.Value).OrderBy(s => s));
                }
                finally
                {
                    MonitoringEngineServiceClientFactory.ShutdownMonitoringEngine();
                }
            }
        }
    }
}
