// Written for the build: the print page's "view logs" (offered in its print error messages) zips the
// log folder into the logs folder of the documents folder that it then opens; the error itself has
// already been shown by the message that offered the button.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;

namespace TORVOVO.Common.Components
{
    public partial class PrintControl
    {
        private void ZipUpLogsAndDisplayUnhandledErrorMessage()
        {
            if (_productEnvironmentService == null)
                return;

            try
            {
                var zipFolder = Path.Combine(_productEnvironmentService.DocumentsPath, "Contoso Workstation Logs");
                Directory.CreateDirectory(zipFolder);
                var zipPath = Path.Combine(zipFolder, string.Format(CultureInfo.InvariantCulture, "PrintLogs_{0:yyyyMMdd_HHmmss}.zip", DateTime.Now));
                using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                {
                    foreach (var file in Directory.GetFiles(_productEnvironmentService.LogsPath))
                    {
                        // Open with sharing so the files log4net still holds can be read.
                        using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var target = archive.CreateEntry(Path.GetFileName(file)).Open())
                        {
                            source.CopyTo(target);
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                this._logger.Error("The logs could not be zipped.", ex);
            }
        }
    }
}
