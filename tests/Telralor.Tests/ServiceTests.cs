using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ME.MonitoringEngineShared;
using PrintEngine.PrinterServices.PICL.PiclPrinter;
using Prism.Events;
using TELRALOR.Common.Data;
using TELRALOR.Common.Interfaces.Data;
using TELRALOR.Common.Objects.Calculator;
using TELRALOR.Common.Objects.Enums;
using TELRALOR.Common.Objects.Events;
using TELRALOR.Common.Objects.Events.Args;
using TELRALOR.Common.Objects.Printer;
using TELRALOR.Common.Services;
using Xunit;

namespace Telralor.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel; the logs test sets the static
    /// TelralorHelper.LogsPath, so these tests must not overlap.
    /// </summary>
    [Collection("Serial")]
    public class ServiceTests
    {
        /// <summary>
        /// Every record carries serial SN-1, which is the key the notification and audit repos are
        /// queried by below; the levels are percentages given as strings.
        /// </summary>
        private static BidiUpdatedEventArgs Levels(string printer, string mono, string cmy, string labels) => new BidiUpdatedEventArgs
        {
            PrinterId = printer,
            DeviceRecords = new[]
            {
                Printers.Property(PropertyKeys.SerialNumberPropertyKey, "SN-1"),
                Printers.Property(PropertyKeys.InkRemainingPercentMonoPropertyKey, mono),
                Printers.Property(PropertyKeys.InkRemainingPercentCmyPropertyKey, cmy),
                Printers.Property(PropertyKeys.FirmwareDriverSubstrateRemainingPercentPropertyKey, labels)
            }
        };

        [Fact]
        public async Task A_low_ink_level_raises_an_alert_that_is_dismissed_and_passes()
        {
            using (new TestDatabase())
            {
                var aggregator = new EventAggregator();
                // Holds the last severity published, starting from None.
                NotificationSeverity highest = NotificationSeverity.None;
                aggregator.GetEvent<HighestNotificationSeverityUpdatedEvent>().Subscribe(s => highest = s);
                var engine = new PrintEngineService(new SettingsRepo(aggregator), aggregator, new ListedPrinters(), null);
                var repo = new NotificationRepo();
                // The service clears the stored alerts at construction, without awaiting it: wait for
                // that first pass (it ends by publishing NotificationAvailableEvent) before the test's
                // own alert is stored, or the clear may remove it.
                var firstPass = new TaskCompletionSource<bool>();
                // Subscribed before the service is built, otherwise the first publish could come
                // before anyone listens.
                aggregator.GetEvent<NotificationAvailableEvent>().Subscribe(() => firstPass.TrySetResult(true));
                var notifications = new NotificationService(repo, engine, aggregator, null);
                // The 30 s delay only caps the wait; on timeout the test goes on rather than
                // failing here.
                await Task.WhenAny(firstPass.Task, Task.Delay(TimeSpan.FromSeconds(30)));
                // The printer must be in the list before it can be selected by name.
                engine.Printers.Add(Printers.Record("Printer A"));
                engine.UpdateSelectedPrinter("Printer A");

                // Mono at 10 % is low; CMY at 60 and labels at 80 raise nothing, which
                // Assert.Single below relies on.
                aggregator.GetEvent<BidiUpdatedEvent>().Publish(Levels("Printer A", "10", "60", "80"));
                // The bidi event is handled asynchronously, so poll until the MONO alert has been
                // stored.
                await Printers.WaitUntil(() => repo.EnumerateNotificationsAsync("SN-1").Result.Any(n => n.NotificationPropertyKey == "MONO"));

                var shown = await notifications.ReloadNotifications();
                INotification mono = Assert.Single(shown);
                Assert.Equal("MONO", mono.NotificationPropertyKey);
                Assert.Equal(NotificationSeverity.Warning, mono.Severity);
                // The highest-severity event follows the stored alerts: one warning makes it
                // Warning.
                Assert.Equal(NotificationSeverity.Warning, highest);

                // Dismissing hides the alert from ReloadNotifications; the stored alert is removed
                // only once the level recovers, below.
                await notifications.DismissNotification(mono);
                Assert.Empty(await notifications.ReloadNotifications());

                // Back above 15 %, the passing alert is deleted.
                aggregator.GetEvent<BidiUpdatedEvent>().Publish(Levels("Printer A", "90", "60", "80"));
                await Printers.WaitUntil(() => !repo.EnumerateNotificationsAsync("SN-1").Result.Any(n => n.NotificationPropertyKey == "MONO"));
                Assert.DoesNotContain(await repo.EnumerateNotificationsAsync("SN-1"), n => n.NotificationPropertyKey == "MONO");
            }
        }

        [Fact]
        public async Task Low_black_ink_stays_a_warning_when_colour_ink_is_out()
        {
            using (new TestDatabase())
            {
                var aggregator = new EventAggregator();
                var engine = new PrintEngineService(new SettingsRepo(aggregator), aggregator, new ListedPrinters(), null);
                var repo = new NotificationRepo();
                var firstPass = new TaskCompletionSource<bool>();
                aggregator.GetEvent<NotificationAvailableEvent>().Subscribe(() => firstPass.TrySetResult(true));
                var notifications = new NotificationService(repo, engine, aggregator, null);
                await Task.WhenAny(firstPass.Task, Task.Delay(TimeSpan.FromSeconds(30)));
                // Both inks are past a band in one pass: CMY is out, black is low.
                engine.Printers.Add(Printers.Record("Printer A", Levels("Printer A", "10", "0", "80").DeviceRecords.ToArray()));
                engine.UpdateSelectedPrinter("Printer A");
                // Only MONO is awaited; CMY is stored in the same pass.
                await Printers.WaitUntil(() => repo.EnumerateNotificationsAsync("SN-1").Result.Any(n => n.NotificationPropertyKey == "MONO"));
                var stored = (await repo.EnumerateNotificationsAsync("SN-1")).ToDictionary(n => n.NotificationPropertyKey, n => n.Severity);
                // Each key keeps its own severity: CMY being out does not raise MONO to critical.
                Assert.Equal(NotificationSeverity.Critical, stored["CMY"]);
                Assert.Equal(NotificationSeverity.Warning, stored["MONO"]);
            }
        }

        [Fact]
        public async Task A_test_label_print_ends_and_reports_maintenance_complete()
        {
            using (new TestDatabase())
            using (var cancel = new CancellationTokenSource())
            {
                var aggregator = new EventAggregator();
                bool complete = false;
                aggregator.GetEvent<MaintenanceCompleteEvent>().Subscribe(() => complete = true);
                var engine = new PrintEngineService(new SettingsRepo(aggregator), aggregator, new ListedPrinters(), null);

                // Capped at 30 s so a print that never ends cannot hang the test.
                await Task.WhenAny(engine.PrintTestLabelAsync(cancel.Token), Task.Delay(TimeSpan.FromSeconds(30)));
                // Stops a print still running when the delay won the race.
                cancel.Cancel();
                Assert.True(complete);
            }
        }

        [Fact]
        public async Task The_cost_of_a_finished_job_comes_from_ink_and_label_prices()
        {
            using (new TestDatabase())
            {
                var aggregator = new EventAggregator();
                bool calculated = false;
                aggregator.GetEvent<PrintCalculationCompleteEvent>().Subscribe(() => calculated = true);
                var settings = new SettingsRepo(aggregator);
                var engine = new PrintEngineService(settings, aggregator, new ListedPrinters(), null);
                var audits = new PrintAuditRepo(aggregator);
                var calculator = new PrintCalculatorService(engine, audits, settings, aggregator);

                // Creates the price row for this serial and label supply before it is updated.
                await settings.GetOrAddPricesAsync("SN-1", "LS-4x6");
                await settings.UpdateOrAddPricesAsync("SN-1", new PartsPrices { PrinterId = "SN-1", LabelSupplyId = "LS-4x6", LabelSupplyPrice = 50, KCartridgePrice = 30, CmyCartridgePrice = 45 });

                PrinterInfo printer = Printers.Record("Printer A",
                    Printers.Property(PropertyKeys.SerialNumberPropertyKey, "SN-1"),
                    Printers.Property(PropertyKeys.FirmwareDriverSubstratePartNumberPropertyKey, "LS-4x6"),
                    Printers.Property(PropertyKeys.FirmwareDriverSubstrateAvailableInTheSubstrateRemainingPropertySUnitsPropertyKey, "1000"),
                    Printers.Property(PropertyKeys.FirmwareDriverSubstrateRemainingMilsPropertyKey, "600"),
                    Printers.Property(PropertyKeys.InkRemainingPercentMonoPropertyKey, "50"),
                    Printers.Property(PropertyKeys.InkRemainingPercentCmyPropertyKey, "40"),
                    Printers.Property(PropertyKeys.MonoPreviousJobPropertyKey, "1000000"),
                    Printers.Property(PropertyKeys.CyanPreviousJobPropertyKey, "2000000"),
                    Printers.Property(PropertyKeys.MagentaPreviousJobPropertyKey, "1000000"),
                    Printers.Property(PropertyKeys.YellowPreviousJobPropertyKey, "1000000"));

                Calculation calculation = await calculator.CalculateAsync(new PrintJobCompleteEventArgs
                {
                    Printer = printer,
                    Job = new PiclJobData { Name = "Shipping", PageCount = 100 }
                });

                // Labels: 50.00 x 100 / 1000; K: 10^7 pL of 31.5 mL at 30.00; CMY: the dearest
                // colour, 8 x 10^6 pL at 45.00.
                Assert.Equal("5.0000", calculation.LabelCostPerPrint);
                // 30.00 × 10^7 / 3.15 × 10^10 pL ≈ 0.00952.
                Assert.Equal("0.0095", calculation.KCostPerPrint);
                Assert.Equal("0.0114", calculation.CmyCostPerPrint);
                // 5.0000 + 0.0095 + 0.0114 = 5.0209, shown to two places.
                Assert.Equal("5.02", calculation.TotalCost);
                Assert.StartsWith("315", calculation.KFullCount);
                // Mono is at 50 %, so the remaining count is half of the 315 full count.
                Assert.StartsWith("157", calculation.KRemaining);
                // The calculation is also stored as one audit under serial SN-1.
                IPrintAudit stored = Assert.Single(await audits.EnumerateRecentPrintHistoryAsync("SN-1"));
                Assert.Equal("Shipping", stored.PrintJob);
                Assert.Equal("5.02", stored.TotalCost);
                // The completion event has been published by the time CalculateAsync returns.
                Assert.True(calculated);
            }
        }

        [Fact]
        public async Task Reports_are_written_as_csv_and_pdf_and_logs_are_zipped()
        {
            using (var database = new TestDatabase())
            {
                var aggregator = new EventAggregator();
                var engine = new PrintEngineService(new SettingsRepo(aggregator), aggregator, new ListedPrinters(), null);
                var files = new FileService(engine);
                string folder = Path.Combine(database.Folder, "Exports");

                string csv = await files.SaveCsvFileAsync(folder, "History.csv", "Print Job,Total Cost\nShipping,5.02\n");
                // The text is written as given; "\n" is not turned into "\r\n".
                Assert.Equal("Print Job,Total Cost\nShipping,5.02\n", File.ReadAllText(csv));

                var report = new ExportReport
                {
                    PrinterName = "Printer A",
                    StartDate = new DateTime(2024, 3, 1),
                    EndDate = new DateTime(2024, 3, 31),
                    Audit = new[] { new PrintAudit { PrintJob = "Shipping", Quantity = "100", TotalCost = "5.02", LabelSupplyId = "LS-4x6" } }
                };
                string pdf = await files.SavePdfFileAsync(folder, "History.pdf", report);
                // Every PDF file begins with "%PDF".
                Assert.StartsWith("%PDF", File.ReadAllText(pdf).Substring(0, 4));

                TelralorHelper.LogsPath = Path.Combine(database.Folder, "Logs");
                Directory.CreateDirectory(TelralorHelper.LogsPath);
                File.WriteAllText(Path.Combine(TelralorHelper.LogsPath, "utility.log"), "started");
                string zip = await files.SavePrinterLogsAsync(folder);
                using (ZipArchive archive = ZipFile.OpenRead(zip))
                {
                    // Zip entry names may use either separator, so they are compared with "/".
                    Assert.Contains(archive.Entries, e => e.FullName.Replace('\\', '/') == "Syranex Print Utility Logs/utility.log");
                }
            }
        }
    }
}
