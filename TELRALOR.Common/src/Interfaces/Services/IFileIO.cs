/*
 * File services: checks whether a path is writable or a valid folder, loads third-party info, and
 * saves CSV, PDF and printer log files, each save returning a string.
 */
using System.Threading.Tasks;
using TELRALOR.Common.Objects.Calculator;
using TELRALOR.Common.Objects.ServiceHelpers;

namespace TELRALOR.Common.Interfaces.Services
{
   public interface IFileIO
   {
      bool IsPathWriteEnabled(string path);
      bool IsValidFolderPath(string path);
      Task<ThirdPartyInfo> LoadThirdPartyInfoAsync();
      Task<string> SaveCsvFileAsync(string folderPath, string fileName, string contents);
      Task<string> SavePdfFileAsync(string folderPath, string fileName, ExportReport report);
      Task<string> SavePrinterLogsAsync(string folderPath);
   }
}
