/*
 * Identifies a printer's consumables: label supply ID plus part and serial numbers of the K and
 * CMY cartridges.
 */
namespace TELRALOR.Common.Interfaces;

public interface IPartsInfo
{
   #region Properties

   public string LabelSupplyId { get; set; }
   public string KCartridgeNumber { get; set; }
   public string CmyCartridgeNumber { get; set; }
   public string KSerialNumber { get; set; }
   public string CmySerialNumber { get; set; }

   #endregion Properties
}
