using System;
using System.IO;
using System.Linq;
using System.Threading;
using ME.MonitoringEngineShared;
using ME.MonitoringEngineShared.Commands;
using PiclNetworkPrinter;
using TORVOVO.Common.Components;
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

            // The stand-in's table on the PICL port, at an address of its own: PrinterServices.Tests, run beside
            // these tests, listens on 127.0.0.1:9102.
            using (var printer = new PiclPrinter("127.0.0.3", 9102, PiclPrinter.FromSettings().Properties))
            using (var recordsAvailable = new ManualResetEvent(false))
            {
                printer.Start();
                CollectedDeviceRecords forRequest = null;
                Action<CollectedDeviceRecords> onRecords = records =>
                {
                    forRequest = forRequest ?? records;
                    recordsAvailable.Set();
                };
                MonitoringEngineServiceEvents.MonitoringEngineServiceDeviceRecordsAvailableEvent += onRecords;
                try
                {
                    // As the apps start it: from their shared components folder, which holds
                    // MonitoringEngine\ME.MonitoringEngine.<N> (laid out beside the tests as under the shell's AppData\Components).
                    string message;
                    Assert.True(MonitoringEngineServiceEvents.StartMonitoringEngine(baseFolder, logsFolder, "MonitoringEngine.Tests", "Network", out message), message);
                    var connection = MonitoringEngineServiceClientFactory.MonitoringEngineServiceDefaultConnection;

                    ConnectionIdentifier connectionRequestId;
                    Assert.True(connection.StartMonitoringNetworkPrinter(printer.Host, printer.Port, out connectionRequestId));

                    Assert.True(recordsAvailable.WaitOne(TimeSpan.FromSeconds(20)), "no DeviceRecordsAvailableEvent");
                    Assert.Equal(connectionRequestId, forRequest.ConnectionRequestId);
                    Assert.Equal(
                        printer.Properties.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value),
                        forRequest.DeviceRecords.Where(r => r.Status == "Successful").Select(r => r.Component + "|" + r.GUID + "=" + r.Value).OrderBy(s => s));
                }
                finally
                {
                    MonitoringEngineServiceEvents.MonitoringEngineServiceDeviceRecordsAvailableEvent -= onRecords;
                    MonitoringEngineServiceClientFactory.ShutdownMonitoringEngine();
                }
            }
        }

        // The engine is created under a named mutex: once a creation has ended, a creation on another thread
        // goes ahead while the first thread lives on.
        [Fact]
        public void EngineCreationOnAnotherThreadIsNotBlockedByAnEarlierOne()
        {
            var noEngineFolder = Path.Combine(Path.GetTempPath(), "MonitoringEngine.Tests", Guid.NewGuid().ToString("N"));
            using (var firstDone = new ManualResetEvent(false))
            using (var firstMayEnd = new ManualResetEvent(false))
            {
                var first = new Thread(() =>
                {
                    string firstMessage;
                    MonitoringEngineServiceLoader.CreateMonitoringEngineServiceInterface(noEngineFolder, out firstMessage);
                    firstDone.Set();
                    firstMayEnd.WaitOne();
                });
                first.Start();
                try
                {
                    Assert.True(firstDone.WaitOne(TimeSpan.FromSeconds(20)));
                    string message = null;
                    var second = new Thread(() => MonitoringEngineServiceLoader.CreateMonitoringEngineServiceInterface(noEngineFolder, out message));
                    second.IsBackground = true;
                    second.Start();
                    Assert.True(second.Join(TimeSpan.FromSeconds(20)), "the second creation is still waiting on the mutex");
                    Assert.NotNull(message);
                }
                finally
                {
                    firstMayEnd.Set();
                    first.Join();
                }
            }
        }

        // An app shuts the engine down when it closes, and connects to it again when it is opened anew.
        [Fact]
        public void EngineStartsAgainAfterAShutdown()
        {
            var baseFolder = Path.GetDirectoryName(new Uri(typeof(MonitoringEngineTests).Assembly.CodeBase).LocalPath);
            var logsFolder = Path.Combine(Path.GetTempPath(), "MonitoringEngine.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(logsFolder);
            string message;
            try
            {
                Assert.True(MonitoringEngineServiceEvents.StartMonitoringEngine(baseFolder, logsFolder, "MonitoringEngine.Tests", "Network", out message), message);
                MonitoringEngineServiceClientFactory.ShutdownMonitoringEngine();

                Assert.True(MonitoringEngineServiceEvents.StartMonitoringEngine(baseFolder, logsFolder, "MonitoringEngine.Tests", "Network", out message), message);
                Assert.NotNull(MonitoringEngineServiceClientFactory.MonitoringEngineServiceDefaultConnection);
            }
            finally
            {
                MonitoringEngineServiceClientFactory.ShutdownMonitoringEngine();
            }
        }
    }
}
