/*
 * Record of one print job for history and export. It holds job, quantity, mode and total cost,
 * plus price, cost per print, time per print and remaining level for the label supply, K cartridge
 * and CMY cartridge. Most values are stored as text; only the dates and the continuous flag are
 * typed.
 */
using System;

namespace TELRALOR.Common.Interfaces.Data
{
   public interface IPrintAudit
   {
      #region Properties

      public string PrintJob { get; set; }
      public string Quantity { get; set; }
      public string Mode { get; set; }
      public string TotalCost { get; set; }
      public DateTime PrintDate { get; set; }
      /// <summary>
      /// Nullable, unlike PrintDate, so a record may have no start date.
      /// </summary>
      public DateTime? StartDate { get; set; }
      public string PrinterId { get; set; }
      public string LabelSupplyId { get; set; }
      public string LabelSupplyPrice { get; set; }
      public string LabelCostPerPrint { get; set; }
      public string LabelTimePerPrint { get; set; }
      public string LabelLengthOrCount { get; set; }
      public string LabelRemaining { get; set; }
      public string Dimensions { get; set; }
      public bool IsContinuous { get; set; }
      public string KPrice { get; set; }
      public string KCostPerPrint { get; set; }
      public string KTimePerPrint { get; set; }
      public string KFullCount { get; set; }
      public string KRemaining { get; set; }
      public string CmyPrice { get; set; }
      public string CmyCostPerPrint { get; set; }
      public string CmyTimePerPrint { get; set; }
      public string CmyFullCount { get; set; }
      public string CmyRemaining { get; set; }

      #endregion Properties
   }
}
