using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TELRALOR.Common.Interfaces.Data
{
   /// <summary>
   /// Stores print history and answers date range queries per printer.
   /// </summary>
   public interface IPrintAuditRepo
   {
      /// <summary>
      /// Adds New Audit
      /// </summary>
      /// <param name="audit">new print audit</param>
      Task AddPrintAuditAsync(IPrintAudit audit);

      /// <summary>
      /// Clears all the audit trail
      /// </summary>
      Task ClearHistoryAsync();

      /// <summary>
      /// Gets all the histories
      /// </summary>
      /// <param name="printerId">Id of the printer</param>
      /// <returns>List of print audits</returns>
      Task<IEnumerable<IPrintAudit>> EnumeratePrintHistoryAsync(string printerId, DateTime startDate, DateTime endDate);

      /// <summary>
      /// Returns a recent subset of one printer's history.
      /// </summary>
      Task<IEnumerable<IPrintAudit>> EnumerateRecentPrintHistoryAsync(string printerId);

      /// <summary>
      /// Gets the earliest PrintDate in the Print History collection.
      /// </summary>
      /// <returns>Earliest PrintDate</returns>
      Task<DateTime?> RetrieveEarliestDateOrDefaultAsync(string printerId);

      /// <summary>
      /// Gets the latest PrintDate in the Print History collection.
      /// </summary>
      /// <returns>Latest PrintDate</returns>
      Task<DateTime?> RetrieveLatestDateOrDefaultAsync(string printerId);
   }
}
