/*
 * Keeps the app's settings and per-printer parts prices both in memory and in the database.
 * Constructing with an event aggregator loads the single settings row, creating defaults if it is
 * absent, and applies its language as the process culture. It then fills the PartsPrices cache
 * from the cartridge and label supply price rows and sets the offered language list. Price lookups
 * check the cache first; on a miss they add a new entry to both the cache and the database.
 * Cartridge prices are kept per printer, so updates copy them to every cached label supply of that
 * printer, and settings saves publish SettingsChangedEvent.
 */
using TELRALOR.Common.Extensions;
using TELRALOR.Common.Interfaces.Data;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using TELRALOR.Common.Objects.Events;
using Microsoft.EntityFrameworkCore;


namespace TELRALOR.Common.Data
{
   public class SettingsRepo : RepositoryBase, ISettingsRepo
   {
      #region Constants

      /// <summary>
      /// Defaults written by AddOrLoadSettingsAsync when no settings row exists yet.
      /// </summary>
      public const bool DEFAULT_IS_PRINTER_HISTORY_HIDDEN = false;
      public const string DEFAULT_SELECTED_UNITS = "Imperial";
      public const string DEFAULT_SELECTED_LANGUAGE_CODE = "en-US";

      #endregion Constants

      #region Properties

      /// <summary>
      /// Replaced by the database entity on each load or save.
      /// </summary>
      public ISettings SavedSettings { get; set; }
      /// <summary>
      /// Cache keyed by (printer ID, label supply ID). It stays null until AddOrLoadSettingsAsync
      /// runs, and every price method needs it loaded.
      /// </summary>
      public Dictionary<(string printerId, string labelSupplyId), IPartsPrices> PartsPrices { get; set; }
      /// <summary>
      /// Null with the parameterless constructor, in which case settings saves publish no event.
      /// </summary>
      private IEventAggregator EventAggregator { get; set; }

      #endregion Properties

      #region Constructor

      /// <summary>
      /// Loads nothing, so SavedSettings and PartsPrices stay null until AddOrLoadSettingsAsync is
      /// called.
      /// </summary>
      public SettingsRepo()
      {
      }

      /// <summary>
      /// Blocks until settings and prices are loaded, because the language list below is assigned
      /// onto the SavedSettings that this load sets.
      /// </summary>
      public SettingsRepo(IEventAggregator eventAggregator)
      {
         EventAggregator = eventAggregator;

         // Load settings so that the program has the same languages and units as the last time the program was used.
         AddOrLoadSettingsAsync().Wait();

         // Replaces any list on the loaded settings; the default code is part of it, so the
         // fallback language is offered too.
         SavedSettings.LanguageCodes = new List<string>()
         {
            "id-ID",
            "ms-MY",
            "bg",
            "zh-CN",
            "zh-TW",
            "hr",
            "cs",
            "da",
            "nl",
            DEFAULT_SELECTED_LANGUAGE_CODE,
            "et",
            "fi",
            "fr-FR",
            "de",
            "hu",
            "it",
            "ja",
            "ko",
            "no",
            "pl",
            "pt-PT",
            "ro",
            "ru",
            "sk",
            "sl",
            "es-ES",
            "sv",
            "th-TH",
            "tr",
            "vi"
         };


         // True only when the IsProduction setting is present, non-empty and parses to false; a
         // missing key counts as production, and a value other than true or false makes bool.Parse
         // throw. The cast to List<string> below works because LanguageCodes was just set to one.
         bool isConfigDev = !string.IsNullOrEmpty(ConfigurationManager.AppSettings["IsProduction"])
                            && !bool.Parse(ConfigurationManager.AppSettings["IsProduction"]);
         // Add Galician in development
         if (isConfigDev)
         {
            ((List<string>)SavedSettings.LanguageCodes).Add("gl-ES");
         }
      }

      #endregion Constructor

      #region Public Methods

      /// <summary>
      /// Writes the single settings row, creating it on the first save, then reloads it into
      /// SavedSettings and notifies subscribers. It does not change the culture; only
      /// AddOrLoadSettingsAsync does that.
      /// </summary>
      public async Task AddOrUpdateSettingsAsync(bool isPrinterHistoryHidden,
         string selectedUnits,
         string selectedLanguageCode)
      {
         this.GetLogger().Info("Updating settings:"
                          + $"{Environment.NewLine}\tHide Print History: {isPrinterHistoryHidden}"
                          + $"{Environment.NewLine}\tUnits: {selectedUnits}"
                          + $"{Environment.NewLine}\tSelected Language: {selectedLanguageCode}");

         var db = new AuroraDataContext(DbPath);
         try
         {
            // Only the first row is read, since settings are kept as one record.
            Settings settings = await db.Settings
                                        .FirstOrDefaultAsync()
                                        .ConfigureAwait(false);

            if (settings == null)
            {
               settings = new Settings
               {
                  IsPrinterHistoryHidden = isPrinterHistoryHidden,
                  SelectedUnits = selectedUnits,
                  SelectedLanguageCode = selectedLanguageCode
               };
               db.Settings.Add(settings);
            }
            else
            {
               settings.IsPrinterHistoryHidden = isPrinterHistoryHidden;
               settings.SelectedUnits = selectedUnits;
               settings.SelectedLanguageCode = selectedLanguageCode;
            }

            await db.SaveChangesAsync().ConfigureAwait(false);
            // Read back after the save so SavedSettings holds the stored entity; a row exists by
            // now because the save above succeeded.
            SavedSettings = await db.Settings.FirstAsync().ConfigureAwait(false);
            this.GetLogger().Info("Settings updated.");

            // Reached only after a successful save; if either the aggregator or the event is null,
            // publishing is skipped quietly.
            EventAggregator?.GetEvent<SettingsChangedEvent>()?.Publish();
         }
         finally
         {
            db?.Dispose();
         }
      }

      /// <summary>
      /// Returns the cached entry for the pair, or creates one holding just the two IDs plus the
      /// printer's cached cartridge prices, stored in the cache and the database.
      /// </summary>
      public async Task<IPartsPrices> GetOrAddPricesAsync(string printerId, string labelSupplyId)
      {
         // Null becomes empty so a missing supply ID always maps to one key, such as ("P1", "").
         labelSupplyId ??= string.Empty;
         if (PartsPrices.ContainsKey((printerId, labelSupplyId)))
         {
            this.GetLogger().Info($"Retrieving prices for printer {printerId} and label supply {labelSupplyId}.");
            return PartsPrices[(printerId, labelSupplyId)];
         }

         var newPrices = new PartsPrices
         {
            PrinterId = printerId,
            LabelSupplyId = labelSupplyId
         };

         return await AddPricesAsync(printerId, labelSupplyId, newPrices)
            .ConfigureAwait(false);
      }

      /// <summary>
      /// Adds newPrices to the cache first, then to the database, and returns newPrices either way.
      /// Dictionary.Add throws if the pair is already cached, so callers check the cache before
      /// calling.
      /// </summary>
      private async Task<IPartsPrices> AddPricesAsync(string printerId, string labelSupplyId, IPartsPrices newPrices)
      {
         this.GetLogger().Info($"Attempting to add new prices for printer {printerId} and label supply {labelSupplyId}...");

         // Check for prices with the same printer ID.
         // They should be the same.
         var existingKey = PartsPrices.Keys.FirstOrDefault(k => k.printerId == printerId);
         // When no key has this printer, FirstOrDefault gives (null, null), which is not cached,
         // so the new entry keeps the cartridge prices it came with. Example: with ("P1","A")
         // cached at K 30, adding ("P1","B") copies K 30 onto the new entry.
         if (PartsPrices.ContainsKey(existingKey))
         {
            // Update the parts prices if the printer prices already exist.
            newPrices.KCartridgePrice = PartsPrices[existingKey]?.KCartridgePrice ?? 0;
            newPrices.CmyCartridgePrice = PartsPrices[existingKey]?.CmyCartridgePrice ?? 0;
         }
         PartsPrices.Add((printerId, labelSupplyId), newPrices);

         this.GetLogger().Info($"Added {newPrices} to the dictionary.");

         // Add to the database.
         try
         {
            this.GetLogger().Info($"Attempting to add {newPrices} to the database...");
            using (var db = new AuroraDataContext(DbPath))
            {
               CartridgePrices cartridgePrices = await db.CartridgePrices
                                                         .FirstOrDefaultAsync(p => p.PrinterId == printerId)
                                                         .ConfigureAwait(false);
               // A cartridge row is created only for a printer that has none; an existing row
               // keeps its stored prices.
               if (cartridgePrices == null)
               {
                  cartridgePrices = newPrices.ToCartridgePrices();
                  await db.AddAsync(cartridgePrices).ConfigureAwait(false);
               }

               // A new cartridge row has no saved ID yet; the navigation lets EF Core supply the
               // foreign key on save.
               LabelSupplyPrice labelSupplyPrice = newPrices.ToLabelSupplyPrices(cartridgePrices.ID);
               labelSupplyPrice.CartridgePrices = cartridgePrices;
               await db.AddAsync(labelSupplyPrice).ConfigureAwait(false);
               await db.SaveChangesAsync().ConfigureAwait(false);
               this.GetLogger().Info($"Successfully added {newPrices} to the database.");
            }
         }
         catch (Exception exception)
         {
            // Logged, not rethrown, so the entry stays cached even though it was not saved, and
            // callers cannot tell the two cases apart.
            this.GetLogger().Error($"Error adding {newPrices} to the database.",
                              exception);
         }

         return newPrices;
      }

      /// <summary>
      /// A cached pair gets its label supply price and the printer's cartridge prices updated in
      /// the cache and the database. An unknown pair is added through AddPricesAsync, where prices
      /// itself becomes the cached object. The key uses prices.LabelSupplyId as given, without the
      /// null-to-empty step.
      /// </summary>
      public async Task UpdateOrAddPricesAsync(string printerId, IPartsPrices prices)
      {
         if (PartsPrices.ContainsKey((printerId, prices.LabelSupplyId)))
         {
            this.GetLogger().Info($"Updating from {PartsPrices[(printerId, prices.LabelSupplyId)]}"
                             + $"{Environment.NewLine}\tto {prices}.");

            // Stores the caller's object itself as the cached entry.
            PartsPrices[(printerId, prices.LabelSupplyId)] = prices;
            // Every cached label supply of the printer shares its cartridge prices.
            foreach (IPartsPrices printerPrices in PartsPrices.Where(p => p.Key.printerId == printerId).Select(p => p.Value))
            {
               // Example: with ("P1","A") and ("P1","B") cached, updating A with K 30 sets K 30 on
               // B too.
               printerPrices.KCartridgePrice = prices.KCartridgePrice;
               printerPrices.CmyCartridgePrice = prices.CmyCartridgePrice;
            }

            // Update the database.
            using (var db = new AuroraDataContext(DbPath))
            {
               // FirstAsync here and below throws if the printer's cartridge row or the label
               // supply row is missing; nothing is saved then, though the cache was already
               // changed above.
               CartridgePrices cartridgePrices = await db.CartridgePrices
                                                      .FirstAsync(p => p.PrinterId == printerId).ConfigureAwait(false);
               // Cartridge prices are per printer, so this changes them for every label supply of
               // that printer in the database, as above in the cache.
               cartridgePrices.KCartridgePrice = prices.KCartridgePrice;
               cartridgePrices.CmyCartridgePrice = prices.CmyCartridgePrice;

               LabelSupplyPrice currentPrices = await db.LabelSupplyPrices
                  .FirstAsync(p => p.CartridgePricesID == cartridgePrices.ID
                                   && p.LabelSupplyId == prices.LabelSupplyId).ConfigureAwait(false);
               currentPrices.Price = prices.LabelSupplyPrice;

               await db.SaveChangesAsync().ConfigureAwait(false);
               this.GetLogger().Info($"{prices} updated.");
            }
         }
         else
         {
            await AddPricesAsync(printerId, prices.LabelSupplyId, prices)
               .ConfigureAwait(false);
         }
      }

      /// <summary>
      /// Loads the single settings row, saving defaults if none exists, applies its language to the
      /// culture, and rebuilds PartsPrices from the database. The constructor calls it before
      /// setting the language list.
      /// </summary>
      public async Task AddOrLoadSettingsAsync()
      {
         var db = new AuroraDataContext(DbPath);
         try
         {
            Settings settings = await db.Settings
                                        .FirstOrDefaultAsync()
                                        .ConfigureAwait(false);

            // Label supply rows are included so ToPartsPrices can expand each cartridge row
            // together with its label supplies.
            var cartridgePrices = await db.CartridgePrices
                                   .Include(p => p.LabelSupplyPrices)
                                   .ToArrayAsync().ConfigureAwait(false);
            var partsPrices = cartridgePrices.SelectMany(cp => cp.ToPartsPrices());

            // First run: defaults are saved now, so later saves update this row instead of adding
            // another.
            if (settings == null)
            {
               settings = new Settings
               {
                  IsPrinterHistoryHidden = DEFAULT_IS_PRINTER_HISTORY_HIDDEN,
                  SelectedUnits = DEFAULT_SELECTED_UNITS,
                  SelectedLanguageCode = DEFAULT_SELECTED_LANGUAGE_CODE
               };
               db.Settings.Add(settings);
               await db.SaveChangesAsync().ConfigureAwait(false);
            }

            // Set before the culture is built; an unrecognized stored language code makes the
            // CultureInfo constructor throw, leaving SavedSettings set but prices not loaded.
            SavedSettings = settings;

            // Update the culture.
            var cultureInfo = new CultureInfo(SavedSettings.SelectedLanguageCode);
            // Sets culture for this flow and as the default of every thread, so formatting and
            // resource lookups use the saved language also on the caller's thread, which a culture
            // set inside this async method alone does not reach.
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
            CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;

            this.GetLogger().Info("Loaded settings:"
                             + $"{Environment.NewLine}\tHide Print History: {SavedSettings.IsPrinterHistoryHidden}"
                             + $"{Environment.NewLine}\tUnits: {SavedSettings.SelectedUnits}"
                             + $"{Environment.NewLine}\tSelected Language: {SavedSettings.SelectedLanguageCode}");

            // Rebuilt, not merged, so entries held only in memory are dropped. OfType skips items
            // that are not IPartsPrices, and ToDictionary throws if two items share a printer and
            // label supply pair.
            PartsPrices =
               partsPrices.OfType<IPartsPrices>()
                          .ToDictionary(p => (p.PrinterId, p.LabelSupplyId), p => p);
            this.GetLogger()
               .Info($"Loaded prices for {PartsPrices.Count:N0} printer/label supply combinations.");
         }
         finally
         {
            db?.Dispose();
         }
      }

      #endregion Public Methods
   }
}
