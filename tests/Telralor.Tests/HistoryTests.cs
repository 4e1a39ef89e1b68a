using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ME.MonitoringEngineShared;
using Prism.Events;
using TELRALOR.Common.Data;
using TELRALOR.Common.Objects.Enums;
using TELRALOR.Common.Objects.ServiceHelpers;
using TELRALOR.Common.Services;
using TELRALOR.Common.UI.ViewModels.MainTabs;
using Xunit;

namespace Telralor.Tests
{
    [Collection("Serial")]
    public class HistoryTests
    {
        private static readonly DateTime Day = new DateTime(2024, 3, 5, 9, 0, 0);

        /// <summary>
        /// History is keyed by the selected printer's serial, SN-1, not by its name "Printer A".
        /// </summary>
        private static async Task<(PrintEngineService engine, SettingsRepo settings, PrintAuditRepo audits)> SelectedPrinterWithHistory(EventAggregator aggregator)
        {
            var settings = new SettingsRepo(aggregator);
            var engine = new PrintEngineService(settings, aggregator, new ListedPrinters(), null);
            engine.Printers.Add(Printers.Record("Printer A",
                Printers.Property(PropertyKeys.SerialNumberPropertyKey, "SN-1"),
                Printers.Property(PropertyKeys.FirmwareDriverSubstratePartNumberPropertyKey, "LS-4x6")));
            engine.UpdateSelectedPrinter("Printer A");

            var audits = new PrintAuditRepo(aggregator);
            // KFullCount holds a comma, and the next job name holds quotes, to exercise CSV
            // quoting.
            await audits.AddPrintAuditAsync(new PrintAudit { PrinterId = "SN-1", PrintJob = "Shipping", Quantity = "10", KFullCount = "1,024 mL", StartDate = Day, PrintDate = Day });
            await audits.AddPrintAuditAsync(new PrintAudit { PrinterId = "SN-1", PrintJob = "Returns \"B\"", Quantity = "5", StartDate = Day.AddHours(1), PrintDate = Day.AddHours(1) });
            // A record on another printer that must stay out of the lists and the export.
            await audits.AddPrintAuditAsync(new PrintAudit { PrinterId = "SN-2", PrintJob = "Other printer", StartDate = Day.AddHours(2), PrintDate = Day.AddHours(2) });
            return (engine, settings, audits);
        }

        private static async Task<double> StoredLabelPrice()
        {
            // A new repository reads what was stored in the file.
            var reloaded = new SettingsRepo();
            await reloaded.AddOrLoadSettingsAsync();
            return (await reloaded.GetOrAddPricesAsync("SN-1", "LS-4x6")).LabelSupplyPrice;
        }

        [Fact]
        public async Task The_calculator_tab_lists_the_selected_printers_history_and_saves_entered_prices()
        {
            using (new TestDatabase())
            {
                var aggregator = new EventAggregator();
                var (engine, settings, audits) = await SelectedPrinterWithHistory(aggregator);
                var history = new PrintHistoryService(audits, engine, new FileService(engine));

                var calculator = await Task.Run(() => new PrintCalculatorViewModel(history, engine, settings, aggregator, null));

                // Jobs are listed newest first, and the newest is selected.
                Assert.Equal(new[] { "Returns \"B\"", "Shipping" }, calculator.Jobs.Select(j => j.PrintJob));
                Assert.Equal("Returns \"B\"", calculator.SelectedJob.PrintJob);
                Assert.True(calculator.IsExportActive);

                calculator.LabelPrice = "12.5";
                // The price is saved asynchronously, hence the wait below.
                calculator.PriceEnteredCommand.Execute(new[] { "12.5", "Label" });
                // Read back from the database by a new repository.
                await Printers.WaitUntil(() => StoredLabelPrice().Result == 12.5);
                Assert.Equal(12.5, await StoredLabelPrice());
            }
        }

        [Fact]
        public async Task History_is_exported_as_quoted_csv_and_an_empty_range_writes_nothing()
        {
            using (var database = new TestDatabase())
            {
                var aggregator = new EventAggregator();
                var (engine, _, audits) = await SelectedPrinterWithHistory(aggregator);
                var history = new PrintHistoryService(audits, engine, new FileService(engine));
                string folder = Path.Combine(database.Folder, "Exports");

                Assert.Equal(Day, await history.RetrieveEarliestDateAsync());
                // The latest date is SN-1's 10:00 job, not SN-2's later one.
                Assert.Equal(Day.AddHours(1), await history.RetrieveLatestDateAsync());

                SaveResult saved = await history.ExportPrintHistory(folder, Day.Date, Day.Date, ExportFormats.CSV);
                Assert.True(saved.IsSuccessful, saved.Message);
                string[] lines = File.ReadAllLines(saved.Path);
                // A header plus one line per SN-1 job.
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("\"Print Job\",\"Qty\",", lines[0]);
                Assert.StartsWith("\"Shipping\",\"10\",", lines[1]);
                // A value containing a comma stays one quoted field.
                Assert.Contains(",\"1,024 mL\",", lines[1]);
                // Quotes inside a value are doubled.
                Assert.StartsWith("\"Returns \"\"B\"\"\",\"5\",", lines[2]);

                // A range with no jobs fails and writes no file, so only the CSV remains.
                SaveResult empty = await history.ExportPrintHistory(folder, Day.Date.AddDays(1), Day.Date.AddDays(2), ExportFormats.PDF);
                Assert.False(empty.IsSuccessful);
                Assert.Single(Directory.GetFiles(folder));
            }
        }
    }
}
