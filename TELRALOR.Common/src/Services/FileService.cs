/*
 * Exports history to disk as CSV or PDF, bundles diagnostic logs into a zip, and loads third-party
 * package details from an XML file. Both history savers share one retry rule: if the target file
 * is locked by another process, they try again under the base name plus "_1", "_2" and so on until
 * a write succeeds, and they wrap any other failure in an IOException. The log export runs four
 * collectors at the same time into a timestamped temp folder, zips that folder beside it, and then
 * deletes the folder. Package info is parsed once and cached on the instance.
 */
using TELRALOR.Common.Extensions;
using TELRALOR.Common.Interfaces.Services;
using TELRALOR.Common.Objects.Calculator;
using TELRALOR.Common.Objects.ServiceHelpers;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace TELRALOR.Common.Services
{
    public class FileService : IFileIO
    {
        #region Properties

        /// <summary>
        /// Used only when collecting printer logs, for the selected printer's firmware version and
        /// for the log uploads.
        /// </summary>
        private IPrintEngineService PrinterEngineService { get; set; }
        /// <summary>
        /// Stays null until a load succeeds, and nothing clears it afterwards, so later calls
        /// return this same object.
        /// </summary>
        private ThirdPartyInfo ThirdPartyInfo { get; set; }

        #endregion

        #region Constructor

        public FileService(IPrintEngineService printEngineService)
        {
            PrinterEngineService = printEngineService;
        }

        #endregion

        #region Is Path Valid

        /// <summary>
        /// Check if the path exists on the file system.
        /// 
        /// If it doesn't try creating the path and returning true if successful.
        /// </summary>
        /// <param name="path">The path to be validated or created.</param>
        /// <returns>True if valid, otherwise False.</returns>
        public bool IsValidFolderPath(string path)
        {
            try
            {
                // CreateDirectory does nothing for a folder that already exists, so existing and
                // newly created paths both return true. Invalid, null or inaccessible paths throw,
                // and the catch turns that into false.
                Directory.CreateDirectory(path);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tries creating a random file in the passed folder path.
        /// Returns True if the file was successfully created.
        /// </summary>
        /// <param name="path">The path where a random file will be created.</param>
        /// <returns>True if a random file was successfully created, otherwise False.</returns>
        public bool IsPathWriteEnabled(string path)
        {
            try
            {
                // Creates a file with a random name and a 1-byte buffer. DeleteOnClose removes it
                // when the using block disposes the stream, so a successful probe leaves nothing
                // behind.
                using (var fs = File.Create(
                    Path.Combine(path, Path.GetRandomFileName()),
                    1,
                    FileOptions.DeleteOnClose))
                    return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region csv file handling

        public async Task<string> SaveCsvFileAsync(string folderPath, string fileName, string contents)
        {
            var fullPath = Path.Combine(folderPath, fileName);

            // This should never fail since its validated before this call takes place,
            // but just in case a folder path still does exists.
            Directory.CreateDirectory(folderPath);

            // The loop has no attempt limit. It ends only when a write succeeds or a non-sharing
            // error is rethrown.
            var isTrying = true;
            var suffix = 0;
            while (isTrying)
            {
                try
                {
                    this.GetLogger().Info($"Attempting to save history to {fullPath}...");
                    // Passing false overwrites any existing file of that name. Encoding.UTF8
                    // writes a byte-order mark at the start.
                    using (var writer = new StreamWriter(fullPath, false, Encoding.UTF8))
                    {
                        await writer.WriteAsync(contents).ConfigureAwait(false);
                        isTrying = false;
                    }
                }
                catch (IOException ex) when (ex.Message.StartsWith("The process cannot access the file") && ex.Message.EndsWith("because it is being used by another process."))
                {
                    // Reached only when the exception message matches the English
                    // sharing-violation text. The new name is always built from the original
                    // fileName, so "history.csv" locked becomes "history_1.csv", then
                    // "history_2.csv", never "history_1_2.csv".
                    suffix++;

                    var newFileName = Path.ChangeExtension(
                        $"{Path.GetFileNameWithoutExtension(fileName)}_{suffix}",
                        Path.GetExtension(fileName));
                    fullPath = Path.Combine(folderPath, newFileName);
                }
                catch (Exception e)
                {
                    // The message carries the path of the attempt that failed, which may already
                    // carry a suffix.
                    throw new IOException($"Error saving history to {fullPath}.", e);
                }
            }

            // The returned path can differ from folderPath plus fileName when a suffix was needed.
            this.GetLogger().Info($"Successfully saved history to {fullPath}.");
            return fullPath;
        }

        #endregion

        #region pdf file handling

        public async Task<string> SavePdfFileAsync(string folderPath, string fileName, ExportReport report)
        {
            // Both building and saving the PDF run on the thread pool, so the caller's thread is
            // never blocked by rendering.
            var task = Task.Run(() =>
            {
                var fullPath = Path.Combine(folderPath, fileName);

                // This should never fail since its validated before this call takes place,
                // but just in case a folder path still does exists.
                Directory.CreateDirectory(folderPath);

                this.GetLogger().Info($"Attempting to build PDF for print history...");

                // Create the PDF
                PdfDocumentRenderer renderer;
                try
                {
                    var document = new Document();
                    var section = document.AddSection();
                    section.PageSetup = document.DefaultPageSetup.Clone();

                    var table = section.AddTable();
                    // Column headers come from the first audit entry. An empty Audit makes First
                    // throw, and the catch below wraps that as a build error before any file is
                    // written.
                    var headers = report.Audit.First().ToHeadersArray();
                    // The column count equals the header count, so each header and value row fills
                    // the table exactly.
                    var column = table.BuildColumns(headers.Length);

                    // Rows are appended in display order: logo, spacing, report header, spacing,
                    // column headings, data rows, then disclaimers spanning every column.
                    table
                        .BuildLogo()
                        .AddWhiteSpace(2)
                        .BuildHeader(report)
                        .AddWhiteSpace(2)
                        .BuildTableHeaderRow(headers)
                        .BuildTableValueRows(report)
                        .BuildLegalDisclaimers(headers.Length);

                    // The renderer returned here is the only thing kept from the build step, and
                    // the save loop reuses it.
                    renderer = document.UpdatePageWidth(column);
                }
                catch (Exception e)
                {
                    // Build failures surface as a plain Exception, which lets callers tell them
                    // apart from save failures, which are IOExceptions.
                    throw new Exception("Error building PDF for print history", e);
                }

                this.GetLogger().Info("Successfully built PDF for print history.");

                // The document is rendered once; only the Save call is retried, with the same
                // suffix naming as the CSV path.
                var isTrying = true;
                var suffix = 0;
                while (isTrying)
                {
                    try
                    {
                        this.GetLogger().Info($"Attempting to save history to {fullPath}...");
                        renderer.Save(fullPath);
                        isTrying = false;
                    }
                    catch (IOException ex) when (ex.Message.StartsWith("The process cannot access the file") && ex.Message.EndsWith("because it is being used by another process."))
                    {
                        suffix++;

                        var newFileName = Path.ChangeExtension(
                            $"{Path.GetFileNameWithoutExtension(fileName)}_{suffix}",
                            Path.GetExtension(fileName));
                        fullPath = Path.Combine(folderPath, newFileName);
                    }
                    catch (Exception e)
                    {
                        throw new IOException($"Error saving history to {fullPath}.", e);
                    }
                }

                return fullPath;
            });

            return await task.ConfigureAwait(false);
        }

        public async Task<string> SavePrinterLogsAsync(string folderPath)
        {
            return await Task.Run(async () =>
            {
                // The folder name comes from the local clock, down to the second.
                var tempFolder = $"Printer_Logs_{DateTime.Now:yyyy_MM_dd_hh_mm_ss}"; // Create folder name
                var tempPath = Path.Combine(folderPath, tempFolder); // Add time to path to avoid collisions
                // The zip sits next to the temp folder and has the same name plus ".zip".
                var zipPath = Path.Combine(folderPath, tempFolder + ".zip");
                // All four collectors write into separate subfolders of tempPath, so they can run
                // at once without clashing. Any failure from them or from zipping is logged here
                // rather than thrown.
                try
                {

                    //Create and zip
                    await Task.WhenAll(
                            CollectPrinterLogsAsync(tempPath),
                            CollectDriverLogsAsync(tempPath),
                            CollectTelralorLogsAsync(tempPath),
                            CollectBcsLogsAsync(tempPath)
                        )
                        .ConfigureAwait(false);

                    // The printer collector always creates its subfolder first, so tempPath exists
                    // here even if every collector finds nothing to copy.
                    ZipFile.CreateFromDirectory(tempPath, zipPath);

                }
                catch (Exception e)
                {
                    // The method still returns zipPath after this, so the caller may receive a
                    // path whose zip was never created.
                    this.GetLogger().Error("Error Exporting Print Logs", e);
                }
                finally
                {
                    //Cleanup
                    try
                    {
                        // Deletes the temp folder recursively. Failures are swallowed so cleanup
                        // cannot hide the result.
                        Directory.Delete(tempPath, true);
                    }
                    catch
                    {
                        // ignored
                    }
                }

                return zipPath;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs only in the standalone app. It copies the top-level files of the app's log folder;
        /// subfolders are not included.
        /// </summary>
        private async Task CollectTelralorLogsAsync(string tempPath)
        {
            await Task.Run(() =>
            {
                if (TelralorHelper.IsStandAloneApp)
                {
                    var telralorLogsPath = Path.Combine(tempPath, "Syranex Print Utility Logs");
                    Directory.CreateDirectory(telralorLogsPath);

                    var telralorSourceFiles = Directory.EnumerateFiles(TelralorHelper.LogsPath);
                    foreach (var currentFile in telralorSourceFiles)
                    {
                        var fileName = Path.GetFileName(currentFile);
                        var destFile = Path.Combine(telralorLogsPath, fileName);
                        // Passing true overwrites a file of the same name already in the
                        // destination.
                        File.Copy(currentFile, destFile, true);
                    }
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Skipped when the driver log folder is missing. Otherwise the whole folder is nested as
        /// its own zip inside the final zip.
        /// </summary>
        private async Task CollectDriverLogsAsync(string tempPath)
        {
            await Task.Run(() =>
            {
                if (Directory.Exists(Constants.SOURCE_DRIVER_LOGS_FOLDER))
                {
                    var driverLogsPath = Path.Combine(tempPath, "Driver Logs");
                    Directory.CreateDirectory(driverLogsPath);

                    ZipFile.CreateFromDirectory(Constants.SOURCE_DRIVER_LOGS_FOLDER, Path.Combine(driverLogsPath, "NextGenDriverLogs.zip"));
                }
            }).ConfigureAwait(false);
        }

        private async Task CollectPrinterLogsAsync(string tempPath)
        {
            await Task.Run(async () =>
            {
                var logPath = Path.Combine(tempPath, "Printer Logs");
                // The folder is created before the firmware check, so an empty "Printer Logs"
                // folder remains when printer logs are skipped.
                Directory.CreateDirectory(logPath);

                // A missing selected printer or missing about information yields null, which takes
                // the skip branch below.
                var firmwareVersion = PrinterEngineService.SelectedPrinterInfo?.AboutInformation?.FirmwareVersion;

                if (string.IsNullOrWhiteSpace(firmwareVersion))
                {
                    this.GetLogger().Info("Firmware version is null or empty, skipping printer logs.");
                    return;
                }

                this.GetLogger().Info($"Retrieving printer logs from {PrinterEngineService.SelectedPrinterInfo.PrinterName}, Firmware version {firmwareVersion}.");
                // Firmware such as "1.0.4" selects the 1.0 folder list; any other version, for
                // example "2.1", uses the general list.
                var isPrinter1_0 = firmwareVersion.StartsWith("1.0");

                string[] printerAnalyticsFolders = isPrinter1_0 ?
                    Constants.PRINTER_1_0_ANALYTICS_FOLDERS :
                    Constants.PRINTER_ANALYTICS_FOLDERS;

                foreach (var logFolder in printerAnalyticsFolders)
                {
                    // Maps each uploaded log to a file of the same name inside "Printer Logs". The
                    // folders are awaited one at a time, not in parallel.
                    string BuildNewLogFile(string logFile) => Path.Combine(logPath, Path.GetFileName(logFile));
                    await PrinterEngineService.UploadPrintLogAsync(logFolder, BuildNewLogFile).ConfigureAwait(false);
                }

            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Same copy pattern as the standalone-app logs, but gated on whether the communication
        /// service's log folder exists.
        /// </summary>
        private async Task CollectBcsLogsAsync(string tempPath)
        {
            await Task.Run(() =>
            {
                if (Directory.Exists(Constants.BCS_LOGS_FOLDER_PATH))
                {
                    var bcsLogsPath = Path.Combine(tempPath, "Syranex Communication Service");
                    Directory.CreateDirectory(bcsLogsPath);

                    var bcsSourceFiles = Directory.EnumerateFiles(Constants.BCS_LOGS_FOLDER_PATH);
                    foreach (var currentFile in bcsSourceFiles)
                    {
                        var fileName = Path.GetFileName(currentFile);
                        var destFile = Path.Combine(bcsLogsPath, fileName);
                        File.Copy(currentFile, destFile, true);
                    }
                }
            }).ConfigureAwait(false);
        }

        public async Task<ThirdPartyInfo> LoadThirdPartyInfoAsync()
        {
            return await Task.Run(() =>
            {
                try
                {
                    // Returns the cached result without reading the file again.
                    if (ThirdPartyInfo != null)
                    {
                        return ThirdPartyInfo;
                    }

                    var filePath = TelralorHelper.BuildPackageInfoPath();

                    // Expects a root whose child elements carry an AuthorName attribute, each
                    // holding package elements with PackageName, Version and Url attributes.
                    var originalDoc = XElement.Load(filePath);
                    // A missing attribute makes Value throw on null, and a repeated AuthorName
                    // makes ToDictionary throw. ToArray forces each package list to be built here,
                    // so these errors surface inside this try.
                    Dictionary<string, PackageInfo[]> packageAuthorMap = originalDoc.Elements().Select(author =>
                        new
                        {
                            Author = author.Attribute("AuthorName").Value,
                            Packages = author.Elements().Select(package => new PackageInfo
                            {
                                PackageName = package.Attribute("PackageName").Value,
                                Version = package.Attribute("Version").Value,
                                LicenseUrl = package.Attribute("Url").Value
                            })
                        }).ToDictionary(k => k.Author, v => v.Packages.ToArray());

                    // The cache is set only on success, so after a failure the next call reads the
                    // file again.
                    ThirdPartyInfo = new ThirdPartyInfo
                    {
                        Packages = packageAuthorMap
                    };
                    return ThirdPartyInfo;
                }
                catch (Exception e)
                {
                    this.GetLogger().Error("Error loading third-party package info from PackageInfo.xml.", e);
                    // Callers get null rather than an exception when the file is missing or
                    // malformed.
                    return null;
                }
            }).ConfigureAwait(false);
        }

        #endregion
    }
}
