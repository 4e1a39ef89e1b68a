using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Prism.Events;
using TELRALOR.Common.Data;
using TELRALOR.Common.Interfaces.Data;
using TELRALOR.Common.Objects.Events;
using Xunit;

namespace Telralor.Tests
{
    /// <summary>
    /// A new SQLite file migrated as the utility does at start, for each test.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "telralor-" + Guid.NewGuid().ToString("N"));
        public string DbPath => Path.Combine(Folder, "aurora.db");

        public TestDatabase()
        {
            Directory.CreateDirectory(Folder);
            using (var db = new MigratingContext(DbPath))
            {
                db.Database.Migrate();
            }
            RepositoryBase.DefaultDbPath = DbPath;
        }

        public void Dispose()
        {
            // The saved language loaded by a test becomes every thread's default; later tests start without it.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = null;
            try { Directory.Delete(Folder, true); } catch { }
        }
    }

    [Collection("Serial")]
    public class DatabaseTests
    {
        [Fact]
        public async Task Settings_and_prices_are_saved_and_read_back()
        {
            using (var database = new TestDatabase())
            {
                var aggregator = new EventAggregator();
                int settingsChanged = 0;
                aggregator.GetEvent<SettingsChangedEvent>().Subscribe(() => settingsChanged++);

                var repo = new SettingsRepo(aggregator);
                Assert.Equal(SettingsRepo.DEFAULT_SELECTED_UNITS, repo.SavedSettings.SelectedUnits);

                await repo.AddOrUpdateSettingsAsync(true, "Metric", "fr-FR");
                Assert.Equal(1, settingsChanged);

                IPartsPrices prices = await repo.GetOrAddPricesAsync("PRN-1", "LS-4x6");
                Assert.Equal(0, prices.LabelSupplyPrice);
                await repo.UpdateOrAddPricesAsync("PRN-1", new PartsPrices
                {
                    PrinterId = "PRN-1", LabelSupplyId = "LS-4x6", LabelSupplyPrice = 40, KCartridgePrice = 30, CmyCartridgePrice = 45
                });
                // A second supply on the same printer takes the printer's cartridge prices.
                IPartsPrices second = await repo.GetOrAddPricesAsync("PRN-1", "LS-2x1");
                Assert.Equal(30, second.KCartridgePrice);

                var reloaded = new SettingsRepo();
                await reloaded.AddOrLoadSettingsAsync();
                Assert.True(reloaded.SavedSettings.IsPrinterHistoryHidden);
                Assert.Equal("Metric", reloaded.SavedSettings.SelectedUnits);
                Assert.Equal("fr-FR", reloaded.SavedSettings.SelectedCulture.Name);
                IPartsPrices stored = await reloaded.GetOrAddPricesAsync("PRN-1", "LS-4x6");
                Assert.Equal(40, stored.LabelSupplyPrice);
                Assert.Equal(30, stored.KCartridgePrice);
                Assert.Equal(45, stored.CmyCartridgePrice);
                Assert.Equal(2, reloaded.PartsPrices.Count);
            }
        }

        [Fact]
        public async Task New_cartridge_prices_reach_every_cached_label_supply_of_the_printer()
        {
            using (new TestDatabase())
            {
                var repo = new SettingsRepo(new EventAggregator());
                IPartsPrices first = await repo.GetOrAddPricesAsync("PRN-1", "LS-4x6");
                await repo.GetOrAddPricesAsync("PRN-1", "LS-2x1");

                await repo.UpdateOrAddPricesAsync("PRN-1", new PartsPrices { PrinterId = "PRN-1", LabelSupplyId = "LS-2x1", KCartridgePrice = 30, CmyCartridgePrice = 45 });
                Assert.Equal(30, first.KCartridgePrice);
                Assert.Equal(45, first.CmyCartridgePrice);
            }
        }

        [Fact]
        public async Task The_saved_language_is_the_callers_culture_once_the_settings_load()
        {
            using (new TestDatabase())
            {
                await new SettingsRepo(new EventAggregator()).AddOrUpdateSettingsAsync(false, "Metric", "fr-FR");

                new SettingsRepo(new EventAggregator());
                Assert.Equal("fr-FR", CultureInfo.CurrentCulture.Name);
                Assert.Equal("fr-FR", CultureInfo.CurrentUICulture.Name);
            }
        }

        [Fact]
        public async Task Print_history_is_recorded_numbered_and_listed()
        {
            using (var database = new TestDatabase())
            {
                var aggregator = new EventAggregator();
                bool cleared = false;
                aggregator.GetEvent<PrintHistoryClearedEvent>().Subscribe(() => cleared = true);
                var repo = new PrintAuditRepo(aggregator);
                DateTime day = new DateTime(2024, 3, 5, 9, 0, 0);

                await repo.AddPrintAuditAsync(new PrintAudit { PrinterId = "PRN-1", PrintJob = "Label", StartDate = day, PrintDate = day.AddMinutes(1), TotalCost = "1.00" });
                await repo.AddPrintAuditAsync(new PrintAudit { PrinterId = "PRN-1", PrintJob = "Label", StartDate = day.AddHours(1), PrintDate = day.AddHours(1).AddMinutes(1) });
                await repo.AddPrintAuditAsync(new PrintAudit { PrinterId = "PRN-1", PrintJob = "Label", StartDate = day.AddHours(2), PrintDate = day.AddHours(2).AddMinutes(1) });
                // The same printer and start again is the same job, and is not stored twice.
                await repo.AddPrintAuditAsync(new PrintAudit { PrinterId = "PRN-1", PrintJob = "Label", StartDate = day, PrintDate = day.AddMinutes(1) });
                await repo.AddPrintAuditAsync(new PrintAudit { PrinterId = "PRN-2", PrintJob = "Label", StartDate = day.AddDays(1), PrintDate = day.AddDays(1) });

                var history = (await repo.EnumeratePrintHistoryAsync("PRN-1", day.Date, day.Date)).ToArray();
                Assert.Equal(new[] { "Label", "Label_001", "Label_002" }, history.Select(a => a.PrintJob));
                Assert.Equal("1.00", history[0].TotalCost);

                Assert.Single(await repo.EnumeratePrintHistoryAsync(null, day.Date.AddDays(1), day.Date.AddDays(1)));
                Assert.Equal(4, (await repo.EnumerateRecentPrintHistoryAsync(null)).Count());
                Assert.Equal(day, await repo.RetrieveEarliestDateOrDefaultAsync("PRN-1"));
                Assert.Equal(day.AddDays(1), await repo.RetrieveLatestDateOrDefaultAsync(null));

                await repo.ClearHistoryAsync();
                Assert.True(cleared);
                Assert.Empty(await repo.EnumerateRecentPrintHistoryAsync(null));
            }
        }
    }
}
