// Written for the build: the print history service that the calculator tab and the export dialog
// use, over the print audit repository, the selected printer and the file service.
using TELRALOR.Common.Extensions;
using TELRALOR.Common.Interfaces.Data;
using TELRALOR.Common.Interfaces.Services;
using TELRALOR.Common.Objects.Calculator;
using TELRALOR.Common.Objects.Enums;
using TELRALOR.Common.Objects.ServiceHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace TELRALOR.Common.Services;

/// <summary>
/// Print history of the selected printer; with no printer selected, of all printers.
/// </summary>
public class PrintHistoryService : IPrintHistoryService
{
    private IPrintAuditRepo PrintAuditRepo { get; set; }
    private IPrintEngineService PrintEngineService { get; set; }
    private IFileIO FileIO { get; set; }

    public PrintHistoryService(IPrintAuditRepo printAuditRepo, IPrintEngineService printEngineService, IFileIO fileIO)
    {
        PrintAuditRepo = printAuditRepo;
        PrintEngineService = printEngineService;
        FileIO = fileIO;
    }

    private string PrinterId => PrintEngineService.SelectedPrinterInfo?.PrinterID;

    public Task<IEnumerable<IPrintAudit>> EnumerateRecentPrintHistoryAsync() =>
        PrintAuditRepo.EnumerateRecentPrintHistoryAsync(PrinterId);

    /// <summary>
    /// Without any history the earliest and latest dates are today.
    /// </summary>
    public async Task<DateTime> RetrieveEarliestDateAsync() =>
        await PrintAuditRepo.RetrieveEarliestDateOrDefaultAsync(PrinterId).ConfigureAwait(false) ?? DateTime.Today;

    public async Task<DateTime> RetrieveLatestDateAsync() =>
        await PrintAuditRepo.RetrieveLatestDateOrDefaultAsync(PrinterId).ConfigureAwait(false) ?? DateTime.Today;

    /// <summary>
    /// Writes the jobs between the two dates (whole days) to a CSV or PDF file in the folder. Fails,
    /// writing nothing, when the folder can't be written or holds no job in that range.
    /// </summary>
    public async Task<SaveResult> ExportPrintHistory(string folderPath, DateTime startDate, DateTime endDate, ExportFormats format)
    {
        if (!FileIO.IsValidFolderPath(folderPath) || !FileIO.IsPathWriteEnabled(folderPath))
        {
            return new SaveResult { IsSuccessful = false, Path = folderPath, Message = $"The folder {folderPath} can't be written." };
        }

        try
        {
            IPrintAudit[] audits = (await PrintAuditRepo.EnumeratePrintHistoryAsync(PrinterId, startDate, endDate).ConfigureAwait(false)).ToArray();
            if (audits.Length == 0)
            {
                return new SaveResult { IsSuccessful = false, Message = $"No print history between {startDate:d} and {endDate:d}." };
            }

            string fileName = $"Print_History_{startDate:yyyy_MM_dd}-{endDate:yyyy_MM_dd}";
            string path = format == ExportFormats.PDF
                ? await FileIO.SavePdfFileAsync(folderPath, fileName + ".pdf", new ExportReport
                {
                    PrinterName = PrintEngineService.SelectedPrinterInfo?.PrinterName,
                    StartDate = startDate,
                    EndDate = endDate,
                    Audit = audits
                }).ConfigureAwait(false)
                : await FileIO.SaveCsvFileAsync(folderPath, fileName + ".csv", ToCsv(audits)).ConfigureAwait(false);

            return new SaveResult { IsSuccessful = true, Path = path };
        }
        catch (Exception e)
        {
            this.GetLogger().Error("Error exporting print history.", e);
            return new SaveResult { IsSuccessful = false, Message = e.Message };
        }
    }

    /// <summary>
    /// One header line, then one line a job; every field is quoted, since values such as
    /// "1,024 mL" hold commas.
    /// </summary>
    private static string ToCsv(IPrintAudit[] audits)
    {
        var csv = new StringBuilder();
        csv.AppendLine(ToCsvLine(audits[0].ToHeadersArray()));
        foreach (IPrintAudit audit in audits)
        {
            csv.AppendLine(ToCsvLine(audit.ToValuesArray()));
        }
        return csv.ToString();
    }

    private static string ToCsvLine(IEnumerable<string> fields) =>
        string.Join(",", fields.Select(f => "\"" + (f ?? string.Empty).Replace("\"", "\"\"") + "\""));
}
