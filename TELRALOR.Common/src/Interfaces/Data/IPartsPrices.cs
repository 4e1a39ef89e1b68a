/*
 * Price record for one printer and label supply pair; SettingsRepo caches these by both IDs and
 * shares cartridge prices across a printer's supplies.
 */
namespace TELRALOR.Common.Interfaces.Data
{
   public interface IPartsPrices
   {
      #region Properties

      public string PrinterId { get; set; }
      public string LabelSupplyId { get; set; }
      public double LabelSupplyPrice { get; set; }
      public double KCartridgePrice { get; set; }
      public double CmyCartridgePrice { get; set; }

      #endregion Properties
   }
}
