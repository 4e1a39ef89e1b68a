using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ME.MonitoringEngineShared;
using PiclNetworkPrinter;
using Prism.Events;
using TELRALOR.Common.Interfaces.PrinterCommunications;
using TELRALOR.Common.Objects.Events;
using TELRALOR.Common.Objects.Events.Args;
using TELRALOR.Common.Objects.Printer;
using TELRALOR.Common.PrinterCommunications;
using Xunit;

namespace Telralor.Tests
{
    [Collection("Serial")]
    public class PiclClientTests
    {
        private static PiclPrinter StandIn() => new PiclPrinter(Printers.PiclHost, Printers.PiclPort, new Dictionary<string, string>
        {
            [PropertyKeys.SerialNumberPropertyKey.ComponentKey.Component + "|" + PropertyKeys.SerialNumberPropertyKey.CompoundKey] = "SN-STANDIN"
        });

        [Fact]
        public async Task A_network_printer_is_reached_over_tcp_after_a_refused_try_and_queried()
        {
            var aggregator = new EventAggregator();
            var updates = new List<BidiUpdatedEventArgs>();
            // Updates arrive on other threads, so the list is locked.
            aggregator.GetEvent<BidiUpdatedEvent>().Subscribe(u => { lock (updates) updates.Add(u); });
            var info = new PrinterInfo { PrinterName = "Printer A", Printer = Printers.NetworkPrinter("Printer A") };

            IPiclClient client = PiclClientFactory.Create(info, aggregator);
            // A network printer gets the TCP client.
            Assert.IsType<TcpPiclClient>(client);

            using (var cancel = new CancellationTokenSource())
            {
                // Nothing listens yet: the first try is refused, the retry a second later connects.
                Task subscription = client.Subscribe(cancel.Token);
                // 300 ms keeps the printer down past the first try but within the one-second
                // retry.
                await Task.Delay(300);
                using (PiclPrinter printer = StandIn())
                {
                    printer.Start();
                    await Printers.WaitUntil(() => { lock (updates) return updates.Count > 0; });
                    Assert.True(info.IsConnected);
                    BidiUpdatedEventArgs first;
                    lock (updates) first = updates.First();
                    Assert.Equal("Printer A", first.PrinterId);
                    Assert.Contains(first.DeviceRecords, r => r.Value == "SN-STANDIN");
                    cancel.Cancel();
                    client.Dispose();
                }
            }
        }

        [Fact]
        public async Task A_printer_that_refuses_every_try_is_reported_disconnected()
        {
            var aggregator = new EventAggregator();
            PrinterInfo disconnected = null;
            aggregator.GetEvent<PrinterDisconnectEvent>().Subscribe(p => disconnected = p);
            // The printer starts out connected so that the change to disconnected can be seen.
            var info = new PrinterInfo { PrinterName = "Printer B", Printer = Printers.NetworkPrinter("Printer B"), IsConnected = true };

            IPiclClient client = PiclClientFactory.Create(info, aggregator);
            // The health check completes only after every try has been refused.
            await client.BeginHealthCheck(CancellationToken.None);

            Assert.False(info.IsConnected);
            Assert.Same(info, disconnected);
        }
    }
}
