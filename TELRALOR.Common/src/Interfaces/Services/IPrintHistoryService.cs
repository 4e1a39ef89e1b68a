using TELRALOR.Common.Interfaces.Data;
using TELRALOR.Common.Objects.Enums;
using TELRALOR.Common.Objects.ServiceHelpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TELRALOR.Common.Interfaces.Services
{
   /// <summary>
   /// Print history for the selected printer.
   /// </summary>
   public interface IPrintHistoryService
   {
      /// <summary>
      /// Gets the most recent set of print history.
      /// </summary>
      /// <returns>Most recent print history for the selected printer.</returns>
      Task<IEnumerable<IPrintAudit>> EnumerateRecentPrintHistoryAsync();

      /// <summary>
      /// Exports the print history file.
      /// </summary>
      /// <param name="folderPath">The path to the folder.</param>
      /// <param name="startDate">The start date.</param>
      /// <param name="endDate">The end date.</param>
      /// <param name="format">Export file format.</param>
      Task<SaveResult> ExportPrintHistory(string folderPath, DateTime startDate, DateTime endDate,
         ExportFormats format);

      /// <summary>
      /// Gets the earliest date of print history for the stored printer.
      /// </summary>
      /// <returns>Earliest date of print history.</returns>
      Task<DateTime> RetrieveEarliestDateAsync();

      /// <summary>
      /// Gets the latest date of print history for the stored printer.
      /// </summary>
      /// <returns>Latest date of print history.</returns>
      Task<DateTime> RetrieveLatestDateAsync();
   }
}
