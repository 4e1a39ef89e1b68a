using System.Collections.Generic;
using System.Threading.Tasks;
using ME.MonitoringEngineShared;
using PiclNetworkPrinter;
using Prism.Events;
using TELRALOR.Common.Data;
using TELRALOR.Common.Objects.Printer;
using TELRALOR.Common.Services;
using TORVOVO.Presentation;
using Xunit;

namespace Telralor.Tests
{
    [Collection("Serial")]
    public class DiscoveryTests
    {
        private static string Key(PropertyKey key) => key.ComponentKey.Component + "|" + key.CompoundKey;

        // The stand-in's table, read under the lock it writes under.
        private static string Value(PiclPrinter printer, PropertyKey key)
        {
            lock (printer.Properties) return printer.Properties.TryGetValue(Key(key), out string value) ? value : null;
        }

        [Fact]
        public async Task Discovery_adds_the_listed_printer_and_job_commands_reach_it()
        {
            using (new TestDatabase())
            using (var printer = new PiclPrinter(Printers.PiclHost, Printers.PiclPort, new Dictionary<string, string> { [Key(PropertyKeys.SerialNumberPropertyKey)] = "SN-STANDIN" }))
            {
                var aggregator = new EventAggregator();
                // The Windows printer list and the network watchers (PrinterServicesWrapper) need
                // WPF and the spooler; the listed printer is what they would hand on.
                var listed = new ListedPrinters();
                listed.PrinterList.Add(new PrinterComboBoxModel { PrinterName = "Printer A", DriverName = "J7300", IsDirectPrinter = true, UserDefinedPrinterName = "Front desk" });
                var engine = new PrintEngineService(new SettingsRepo(aggregator), aggregator, listed, null);

                // The first pass of the loop sends the printer through the pipeline.
                await Printers.WaitUntil(() => engine.SelectedPrinterInfo != null);
                PrinterInfo found = engine.SelectedPrinterInfo;
                Assert.Equal("Printer A", found.PrinterName);
                Assert.Equal(Printers.PiclHost, found.PrinterListID);
                Assert.Equal("Front desk", found.ModelButton.UserFriendlyPrinterName);
                Assert.True(found.ModelButton.IsSelected);
                // The PICL library's reader of the printer's state cannot load under Mono.
                found.BidiInfo = new PrinterState();

                // The printer's clients, refused so far, reach it when it comes up.
                printer.Start();
                await Printers.WaitUntil(() => found.PrinterID == "SN-STANDIN");
                Assert.True(found.IsConnected);
                Assert.Equal("SN-STANDIN", found.PrinterID);

                Assert.True(await engine.PausePrintJobAsync());
                await Printers.WaitUntil(() => Value(printer, PropertyKeys.PausePrintingPropertyKey) != null);
                Assert.Equal("True", Value(printer, PropertyKeys.PausePrintingPropertyKey));

                // Printing resumes from the page after the one printing (0).
                Assert.True(await engine.ResumePrintJobAsync());
                await Printers.WaitUntil(() => Value(printer, PropertyKeys.ResumePrintingPropertyKey) != null);
                Assert.Equal("1", Value(printer, PropertyKeys.ResumePrintingFromPagePropertyKey));
                Assert.Equal("True", Value(printer, PropertyKeys.ResumePrintingPropertyKey));

                // The next pass drops the printer.
                listed.PrinterList.Clear();
            }
        }
    }
}
