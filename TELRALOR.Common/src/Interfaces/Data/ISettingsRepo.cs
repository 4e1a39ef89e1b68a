using System.Threading.Tasks;

namespace TELRALOR.Common.Interfaces.Data
{
   /// <summary>
   /// Settings and prices store, loaded once and then kept in memory.
   /// </summary>
   public interface ISettingsRepo
   {
      ISettings SavedSettings { get; set; }

      /// <summary>
      /// Saves all three settings at once and notifies listeners.
      /// </summary>
      Task AddOrUpdateSettingsAsync(bool isPrinterHistoryHidden, string selectedUnits, string selectedLanguageCode);

      /// <summary>
      /// Get prices related to a specific printer.
      /// </summary>
      /// <returns>Parts prices.</returns>
      Task<IPartsPrices> GetOrAddPricesAsync(string printerId, string labelSupplyId);

      /// <summary>
      /// Updates the prices using the parts prices key, or creates if not in the dictionary.
      /// </summary>
      /// <param name="printerId">Printer id.</param>
      /// <param name="prices">Parts and label supply prices.</param>
      Task UpdateOrAddPricesAsync(string printerId, IPartsPrices prices);
   }
}
