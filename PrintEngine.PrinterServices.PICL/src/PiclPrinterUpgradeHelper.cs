/*
 * Sends firmware (FW) and YB upgrade packages to PICL printers through an
 * IBidirectionalInformation object. It chooses on-printer paths, package types and property steps
 * by substrings of the printer name. SendUpgradeToPrinter picks the FW or YB path; both resolve a
 * target directory and the files to send, then call DownloadPrinterUpgradeFile, which checks free
 * memory, classifies the package and runs the download on a PiclPrinterDataObject. Printer
 * properties go through one helper that reads on a null value and writes otherwise. Some families
 * get a pre-flight handshake, fixed pauses and a trigger after download.
 */
using ME.MonitoringEngineShared;
using static ME.MonitoringEngineShared.PropertyKeys;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrintEngine.Logging;
using PrintEngine.PrinterServices.PICL.PiclPrinter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace PrintEngine.PrinterServices.PICL
{
    /// <summary>
    /// Declares only constants, so instances carry no state between calls; the YB extraction does
    /// use one fixed folder on disk.
    /// </summary>
    public class PiclPrinterUpgradeHelper
    {
        /// <summary>
        /// Driver-name markers: most checks look for them as substrings of the printer name, while
        /// GetLocationOnPrinterForUpgrade compares the whole name against them exactly.
        /// </summary>
        private const string I7500DriverName = "I7500";
        private const string I3311DriverName = "I3311"; 
        private const string I4311DriverName = "I4311"; 
        private const string I5311DriverName = "I5311";
        private const string M811JDriverName = "M811J";
        private const string J7300DriverName = "J7300";

        /// <summary>
        /// Looked for only in the connection-qualified printer name, to tell USB-connected I7500
        /// printers apart after a FW download.
        /// </summary>
        private const string UsbName = "USB";

        /// <summary>
        /// Sends upgrade to printer object.
        /// </summary>
        /// <param name="upgradePackagePath">package address</param>
        /// <param name="upgradeTypeEnum">Upgrade Type (FW / YB)</param>
        /// <param name="printerName">printer name</param>
        /// <param name="printerNameWithConnection">printer name with connection</param>
        /// <param name="fwUpgradeFileType">FwUpgradeFileType: file type filter</param>
        /// <param name="bidiInfo">bidirectional object</param>
        /// <param name="isBcsUsbPrinter">indicates when system uses local printer (true); false otherwise and for network printers as well</param>
        public void SendUpgradeToPrinter(string upgradePackagePath, UpgradeTypeEnum upgradeTypeEnum, string printerName, string printerNameWithConnection, string fwUpgradeFileType, IBidirectionalInformation bidiInfo, bool isBcsUsbPrinter)
        {
            // Any value other than FW, not just YB, takes the YB path.
            if (upgradeTypeEnum == UpgradeTypeEnum.FW)
            {
                this.SendFWUpgradeToPrinter(upgradePackagePath, upgradeTypeEnum, printerName, printerNameWithConnection, fwUpgradeFileType, bidiInfo, isBcsUsbPrinter);
            }
            else
            {
                this.SendYBUpgradeToPrinter(upgradePackagePath, upgradeTypeEnum, printerName, bidiInfo, isBcsUsbPrinter);
            }
        }

        /// <summary>
        /// Runs the FW sequence in order: target directory, full-package handshake for I7500 or
        /// J7300 names, extension check against the file-type filter, the download, and for I7500
        /// off USB a delayed re-trigger. The handshake has to come first because it throws when the
        /// printer reports an upgrade in progress or refuses the package, and then nothing is sent.
        /// </summary>
        private void SendFWUpgradeToPrinter(string upgradePackagePath, UpgradeTypeEnum upgradeTypeEnum, string printerName, string printerNameWithConnection, string fwUpgradeFileType, IBidirectionalInformation bidiInfo, bool isBcsUsbPrinter)
        {
            // note: printer upgrade location
            string downloadLocationOnPrinter = GetLocationOnPrinterForUpgrade(upgradeTypeEnum, printerName);

            // note: can qnx upgrade with full package where library exists within BIN package file - when true, test with printer if upgrade is already in progress, and if printer can support upgrades
            bool canQnxUpgradeFullPackage = printerName.Contains(I7500DriverName) || printerName.Contains(J7300DriverName);

            // The download is tagged with the upgrader component unless the full-package path
            // applies, in which case the trigger-firmware-upgrade component is used; the compound
            // key is the trigger key either way.
            string downloadComponentGuid = UpgraderComponentKey.Component;
            if (canQnxUpgradeFullPackage)
            {
                // Throws if the printer is already upgrading, is still in motion (I7500) or does
                // not allow the package, so the download below is never reached in those cases.
                this.CanQnxUpgradeFullPackageFW(upgradePackagePath, printerName, bidiInfo, isBcsUsbPrinter);
                downloadComponentGuid = TriggerFirmwareUpgradePropertyKey.ComponentKey.Component;
            }

            string ext = Path.GetExtension(upgradePackagePath).ToUpper();
            // Takes the text after the first '*' in the filter and keeps its first four
            // characters. Example: "Firmware (*.bin)|*.bin" splits into "Firmware (", ".bin)|" and
            // ".bin"; the second piece cut to four gives ".BIN", which must equal the upper-cased
            // package extension. A filter with no '*' makes the index throw.
            string filterExt = fwUpgradeFileType.Split('*')[1].Remove(4).ToUpper();
            if (ext != filterExt)
            {
                throw new FileNotFoundException($@"While downloading file to printer, firmware upgrade file does not have the required extension: {upgradePackagePath}, required: {filterExt}");
            }

            // Names containing I3311, I4311, I5311 or M811J get false here, which also makes the
            // download unsubscribe them first.
            bool subscribeAllProperties = this.ShouldSubscribeAllPropertiesForUpgrade(printerName);
            this.DownloadPrinterUpgradeFile(printerName, upgradePackagePath, null, downloadComponentGuid,
                TriggerFirmwareUpgradePropertyKey.CompoundKey, downloadLocationOnPrinter, bidiInfo, isBcsUsbPrinter, subscribeAllProperties);

            // note: for I7500 not connected over usb, wait and set the trigger firmware upgrade property to true again
            //       after the download, once the printer has come back up
            if (printerName.Contains(I7500DriverName) && !printerNameWithConnection.Contains(UsbName))
            {
                // Blocks 15 seconds, then writes "True" to the trigger-firmware-upgrade property;
                // a failure is rethrown with the given message and both keys.
                this.Wait(15000);
                this.ExecutePiclPrinterPropertyOperation(bidiInfo, TriggerFirmwareUpgradePropertyKey.ComponentKey.Component, TriggerFirmwareUpgradePropertyKey.CompoundKey, "True",  
                    $@"cannot upgrade - cannot set trigger firmware update property to true", isBcsUsbPrinter, subscribeAllProperties: true);
            }
        }

        /// <summary>
        /// Sends a YB package: J7300 and M811J names send the given file as is, other printers have
        /// the zip unpacked and its library files picked out. The YB data property key tags the
        /// download.
        /// </summary>
        private void SendYBUpgradeToPrinter(string upgradePackagePath, UpgradeTypeEnum upgradeTypeEnum, string printerName, IBidirectionalInformation bidiInfo, bool isBcsUsbPrinter)
        {
            // note: printer upgrade location
            string downloadLocationOnPrinter = GetLocationOnPrinterForUpgrade(upgradeTypeEnum, printerName);

            // Both start empty rather than null; for J7300 and M811J the second path stays empty,
            // which matters when DownloadPrinterUpgradeFile tests it for null.
            string yFilePath = string.Empty;
            string bFilePath = string.Empty;

            // note: for J7300 and M811J, the upgrade package is not zipped
            //       but is a tar file, just download and that is it
            if (printerName.Contains(J7300DriverName) || printerName.Contains(M811JDriverName))
            {
                // Single-file package; TestAvailableMemory skips these names, so the empty second
                // path is never sized.
                yFilePath = upgradePackagePath;
            }
            else
            {
                // Fills both paths from the unzipped package, or throws if no usable set of files
                // is found.
                this.GetYbFilePaths(upgradePackagePath, out yFilePath, out bFilePath);
            }

            bool subscribeAllProperties = this.ShouldSubscribeAllPropertiesForUpgrade(printerName);
            this.DownloadPrinterUpgradeFile(printerName, yFilePath, bFilePath, FirmwareDriverFileUpdateNewYBDataPropertyKey.ComponentKey.Component, 
                FirmwareDriverFileUpdateNewYBDataPropertyKey.CompoundKey, downloadLocationOnPrinter, bidiInfo, isBcsUsbPrinter, subscribeAllProperties);
        }

        /// <summary>
        /// Maps upgrade type and driver name to the directory the printer stores the download in.
        /// Matching is on the whole string, unlike the substring tests elsewhere, and unmatched
        /// names get the backslash defaults. Example: FW with "I3311" gives "/tmp/RemoteUpgrade";
        /// FW with an unlisted name gives "\Store\Upgrade"; YB with "J7300" gives
        /// "/ramdisk/RemoteUpgradePll".
        /// </summary>
        private string GetLocationOnPrinterForUpgrade(UpgradeTypeEnum upgradeTypeEnum, string printerDriverName)
        {
            if (upgradeTypeEnum == UpgradeTypeEnum.FW)
            {
                // note: lin5 + j7300 printers
                switch(printerDriverName)
                {
                    case J7300DriverName:
                    case I7500DriverName:
                        return "/RemoteUpgrade";
                    case I3311DriverName:
                    case I4311DriverName:
                    case I5311DriverName:
                    case M811JDriverName:
                        return "/tmp/RemoteUpgrade";                        
                }

                // Default FW folder for any name not matched above, in backslash form.
                return @"\Store\Upgrade";
            }

            // note: this is the YB package
            // note: lin5 + j7300 printers
            switch (printerDriverName)
            {
                case J7300DriverName:
                    return "/ramdisk/RemoteUpgradePll"; // note: do not remove ramdisk, this is intentional and not a typo
                case M811JDriverName:
                   return "/tmp/RemoteUpgradePll";                 
                case I7500DriverName:
                case I3311DriverName:
                case I4311DriverName:
                case I5311DriverName:
                    return "/Store/Config";
            }

            return @"\Store\Config";
        }

        /// <summary>
        /// Scans PrinterData.xml for the first PrinterType whose Name attribute is M611 in any
        /// letter case and whose FirmwareUpdateCutoffDate element parses as an int, returning true
        /// with that value. Returns false and -1 when the file is absent or no entry qualifies.
        /// Errors inside a single entry are logged and the scan moves on; errors loading the
        /// document are not caught here.
        /// </summary>
        public bool SetFirmwareUpdateCutoffDate(out int firmwareUpdateCutoffDate)
        {
            bool found = false;
            firmwareUpdateCutoffDate = -1;

            // The XML file is looked for in the folder of the executing assembly, not the working
            // directory.
            String prtTypesFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "PrinterData.xml");
            if (File.Exists(prtTypesFileName))
            {
                var prtTypesDoc = XElement.Load(prtTypesFileName).Element("PrinterTypes");
                // Descendants searches at every depth under PrinterTypes, not only direct
                // children.
                var itemList = prtTypesDoc.Descendants().Where(a => a.Name == "PrinterType").ToList();
                foreach (var item in itemList)
                {
                    try
                    {
                        var name = item.Attribute("Name")?.Value.ToString();
                        if (string.IsNullOrEmpty(name) || name.ToUpper() != "M611")
                        {
                            continue;
                        }

                        var cutoffDate = item.Element("FirmwareUpdateCutoffDate")?.Value.ToString();
                        if (string.IsNullOrEmpty(cutoffDate))
                        {
                            continue;
                        }

                        int parsedDate = -1;
                        // Text that is not a whole number, such as "abc", fails to parse and the
                        // loop tries the next entry, leaving the out value at -1 until a match.
                        if (int.TryParse(cutoffDate, out parsedDate))
                        {
                            found = true;
                            firmwareUpdateCutoffDate = parsedDate;
                            break;
                        }
                    }

                    catch(Exception ex)
                    {
                        ProxyLogger.Instance.Error("An error occured when parsing the M611's firmware cutoff date from xml.", ex);
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Reads the firmware version when the flag is true and the label library version
        /// otherwise; with a null bidiInfo both default to "0.0".
        /// </summary>
        public static string QueryVersions(IBidirectionalInformation bidiInfo, bool getFWelseLabelLibrary)
        {
            string[] versions = new string[2] { "0.0", "0.0" };
            if (bidiInfo != null)
            {
                versions[0] = bidiInfo.FirmwareVersion;
                versions[1] = bidiInfo.LabelLibraryVersion;
            }

            if (getFWelseLabelLibrary)
            {
                return versions[0];
            }

            return versions[1];
        }

        /// <summary>
        /// Returns an empty string when bidiInfo is null.
        /// </summary>
        public static string QuerySerial(IBidirectionalInformation bidiInfo)
        {
            string serialNum = string.Empty;
            if (bidiInfo != null)
            {
                serialNum = bidiInfo.SerialNumber;
            }

            return serialNum;
        }

        /// <summary>
        /// Returns 0 when bidiInfo is null, so callers cannot tell a missing object from a printer
        /// reporting zero.
        /// </summary>
        public static int QueryDpi(IBidirectionalInformation bidiInfo)
        {
            int dpi = 0;
            if (bidiInfo != null)
            {
                dpi = bidiInfo.DotsPerInch;
            }

            return dpi;
        }

        /// <summary>
        /// Gives an empty string for a null bidiInfo, otherwise the reported user error as the
        /// object returns it.
        /// </summary>
        public static string QueryUserReportedError(IBidirectionalInformation bidiInfo)
        {
            string userReportedError = string.Empty;
            if (bidiInfo != null)
            {
                userReportedError = bidiInfo.ReportedUserError;
            }

            return userReportedError;
        }

        /// <summary>
        /// Performs the actual send, in this order: families that do not subscribe all properties
        /// are unsubscribed, the memory check runs with the data object still set to PlfBinPackage,
        /// the operation is reclassified from the file names, the package is sent, an I7500 JSON
        /// pair gets a second send, and J7300 or M811J PLL/JSON packages are triggered afterwards.
        /// </summary>
        private void DownloadPrinterUpgradeFile(string printerName, string upgradeFilePathOne, string upgradeFilePathTwo, string downloadComponentGuid, string downloadGuid, string downloadLocationOnPrinter,
            IBidirectionalInformation bidiInfo, bool isBcsUsbPrinter = false, bool subscribeAllProperties = true, bool getAllProperties = false)
        {
            if (bidiInfo == null)
            {
                // A null bidiInfo is rejected before any printer call, as a NullReferenceException
                // carrying a message.
                throw new NullReferenceException($@"While downloading printer upgrade file, bidirectional information object cannot be equal to null");
            }

            // note: printers that do not subscribe all properties are unsubscribed before the download
            if (!this.ShouldSubscribeAllPropertiesForUpgrade(printerName))
            {
                try
                {
                    PiclPrinterDataObject unsubDto =
                        new PiclPrinterDataObject
                        {
                            PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.UnsubscribePrinterProperty,
                            IsBcsUsbPrinter = isBcsUsbPrinter,
                            SubscribeAllProperties = false,
                            GetAllProperties = false,
                            PrinterName = printerName
                        };
                    bidiInfo.ExecutePiclPrinterPropertyOperation(unsubDto);
                }
                catch (Exception ex)
                {
                    // Logged at debug level only, so the download proceeds even if the unsubscribe
                    // fails.
                    ProxyLogger.Instance.Debug($@"Preparing request failed: " + ex.Message);
                }
            }

            PiclPrinterDataObject dto = new PiclPrinterDataObject()
            {
                IsBcsUsbPrinter = isBcsUsbPrinter,
                SubscribeAllProperties = subscribeAllProperties,
                GetAllProperties = getAllProperties,
                PrinterName = printerName,
                PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.PlfBinPackage,
                FilePathOne = upgradeFilePathOne,
                FilePathTwo = upgradeFilePathTwo,
                ComponentGuid = downloadComponentGuid,
                GroupAndNameGuid = downloadGuid,
                DirectoryLocationOnPrinter = downloadLocationOnPrinter
            };

            // Executes this same data object as a memory query, leaving available bytes in
            // OperationValueNumber; I7500, J7300 and M811J names skip the query.
            TestAvailableMemory(printerName, dto, bidiInfo, "While downloading printer upgrade file");

            // Overwrites any result left by the memory query before the real send.
            dto.OperationResult = "Invalid";

            // note: additional logic to deal with the different file combos we support for downloading the upgrade to the printer...
            if (Path.GetFileName(dto.FilePathOne.Trim()).ToUpper().Contains("JSON") || Path.GetFileName(dto.FilePathOne.Trim()).ToUpper().Contains("PLL"))
            {
                // A first file name containing JSON or PLL in any letter case selects
                // PllJsonPackage, e.g. "lib.pll" or "Header.JSON", ahead of the other checks.
                dto.PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.PllJsonPackage;
            }
            else if (dto.FilePathTwo == null)
            {
                // No second file means a single-file PLF package, which covers every FW download
                // since the FW path passes null.
                dto.PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.PlfPackage;
            }
            else
            {
                // Any non-null second path, including an empty string, selects the two-file
                // package type.
                dto.PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.YlCsvPackage;
            }

            // note: ONLY FOR I7500, if this is *truely* a PLL json package upgrade, do not subscribe and do not get properties and act like a YB package downloader....
            bool subUnsubLater = printerName.Contains(I7500DriverName) && dto.PiclPrinterPropertyOperation == PiclPrinterPropertyOperation.PllJsonPackage && Path.GetFileName(dto.FilePathTwo).ToUpper().Contains("JSON");
            // True only for I7500 names with a PLL/JSON first file and a second file name
            // containing JSON; such pairs are sent with subscription and full property fetch both
            // off.
            if (subUnsubLater)
            {
                dto.GetAllProperties = false;
                dto.SubscribeAllProperties = false;
            }

            // Sends the first, or only, file; for an I7500 JSON pair the same object is then
            // resent with its second path copied into the first.
            bidiInfo.ExecutePiclPrinterPropertyOperation(dto);

            // note: ONLY FOR I7500, the second json file is downloaded as well
            if (subUnsubLater)
            {
                // note: overwrite the file path with the second file
                dto.FilePathOne = dto.FilePathTwo;

                // note: run piclprinter fw-op
                bidiInfo.ExecutePiclPrinterPropertyOperation(dto);
            }

            // note: after the download of a PLL json package, set the file name and trigger the upgrade for J7300 and M811J
            if (dto.PiclPrinterPropertyOperation == PiclPrinterPropertyOperation.PllJsonPackage) 
            {
                // Only J7300 and M811J names get the follow-up writes; dto.FilePathOne here is the
                // file just sent.
                if (printerName.Contains(J7300DriverName) || printerName.Contains(M811JDriverName))
                {
                    this.TriggerJ7300M811JYbPllFileUpgrade(printerName, dto, isBcsUsbPrinter, bidiInfo);
                }
            }
        }

        /// <summary>
        /// Skipped for I7500, J7300 and M811J names. Otherwise the caller's data object is executed
        /// as a query and its OperationValueNumber is taken as free bytes; zero or less throws, and
        /// a positive value is compared with the local file sizes.
        /// </summary>
        private void TestAvailableMemory (string printerName, PiclPrinterDataObject dto, IBidirectionalInformation bidiInfo, string errorPreamble)
        {
            if (!printerName.Contains(I7500DriverName) && !printerName.Contains(J7300DriverName) && !printerName.Contains(M811JDriverName))
            {
                bidiInfo.ExecutePiclPrinterPropertyOperation(dto);
                if (dto.OperationValueNumber <= 0)
                {
                    throw new Exception($@"{errorPreamble}, could not get available memory from printer, 0 bytes returned");
                }

                this.TestPrinterDownloadFileSize(dto.FilePathOne, dto.FilePathTwo, dto.OperationValueNumber, errorPreamble);
            }
        }

        /// <summary>
        /// Writes the on-printer path of the downloaded file to the file-name property, then "True"
        /// to the trigger property, in that order. Example: directory "/ramdisk/RemoteUpgradePll"
        /// and local file "C:\pkg\lib.pll" combine to "/ramdisk/RemoteUpgradePll\lib.pll" on
        /// Windows, and the replace turns it into "/ramdisk/RemoteUpgradePll/lib.pll".
        /// </summary>
        private void TriggerJ7300M811JYbPllFileUpgrade(string printerName, PiclPrinterDataObject dto, bool isBcsUsbPrinter, IBidirectionalInformation bidiInfo)
        {
            string pathPlusFileName = Path.Combine(dto.DirectoryLocationOnPrinter, Path.GetFileName(dto.FilePathOne)).Replace("\\", "/");
            bool subscribeAllProperties = this.ShouldSubscribeAllPropertiesForUpgrade(printerName);
            this.ExecutePiclPrinterPropertyOperation(bidiInfo, ME.MonitoringEngineShared.PropertyKeys.SetYbPllPackageFileNamePropertyKey.ComponentKey.Component, ME.MonitoringEngineShared.PropertyKeys.SetYbPllPackageFileNamePropertyKey.CompoundKey, pathPlusFileName, $@"while setting YB PLL upgrade file name in printer, name: " + pathPlusFileName, isBcsUsbPrinter, subscribeAllProperties);
            this.ExecutePiclPrinterPropertyOperation(bidiInfo, ME.MonitoringEngineShared.PropertyKeys.TriggerYbPllPackageUpgradePropertyKey.ComponentKey.Component, ME.MonitoringEngineShared.PropertyKeys.TriggerYbPllPackageUpgradePropertyKey.CompoundKey, "True", $@"while triggering YB PLL upgrade in printer", isBcsUsbPrinter, subscribeAllProperties);
        }

        /// <summary>
        /// Counts only the first file when there is no second one or the first is JSON, otherwise
        /// adds both sizes; a total equal to available memory passes. Example: 3,000,000 + 600,000
        /// = 3,600,000 bytes against 3,500,000 available throws.
        /// </summary>
        private void TestPrinterDownloadFileSize (string filePathOne, string filePathTwo, long printerAvailableMemory, string errorPreambleMsg)
        {
            long fileSizeInByte = 0;
            if (filePathTwo == null || Path.GetFileName(filePathOne.Trim()).ToUpper().Contains("JSON"))
            {
                FileInfo fileInfo = new FileInfo(filePathOne);
                fileSizeInByte = fileInfo.Length;
            }
            else
            {
                FileInfo labelLibraryFileInfo = new FileInfo(filePathOne);
                FileInfo packageDataFileInfo = new FileInfo(filePathTwo);
                fileSizeInByte = labelLibraryFileInfo.Length + packageDataFileInfo.Length;
            }

            if (fileSizeInByte > printerAvailableMemory)
            {
                throw new Exception(string.Format("{0}, could not download upgrade file, file size: {1}, is larger than available memory: {2}", errorPreambleMsg, fileSizeInByte, printerAvailableMemory));
            }
        }

        /// <summary>
        /// Unpacks the YB zip into a fixed temp folder, then looks for library files. If none
        /// qualify at a level, it steps into the only subdirectory and retries, so files wrapped in
        /// nested folders are still found; zero or several subdirectories at such a level throws.
        /// Example: a zip holding only "Lib/a.bin" and "Lib/a.csv" fails at the top, descends into
        /// Lib and succeeds.
        /// </summary>
        private void GetYbFilePaths (string package, out string yFilePath, out string bFilePath)
        {
            yFilePath = string.Empty;
            bFilePath = string.Empty;

            // A missing package throws before the extraction folder is touched.
            if (!File.Exists(package))
            {
                throw new FileNotFoundException($@"While downloading file to printer, Label Library file does not exist: {package}.");
            }

            // note: unzip the Label Library
            string exeDir = @"c:\temp\SyranexPrinterUpgrade\Files";

            if (Directory.Exists(exeDir))
            {
                // Removing the folder first keeps an earlier package's files out of the search and
                // stops ExtractToDirectory failing on files that already exist.
                Directory.Delete(exeDir, true);
            }

            System.IO.Compression.ZipFile.ExtractToDirectory(package, exeDir);

            // note: covers packages where a directory was zipped instead of just the files
            while (true)
            {
                if (this.GetLabelLibrariesFromDirectory(exeDir, out yFilePath, out bFilePath))
                {
                    break;
                }

                string[] directories = Directory.GetDirectories(exeDir);
                if (directories.Length == 0)
                {
                    throw new Exception($@"While downloading file to printer, Label Libraries cannot be found on path (unzipped): {exeDir}.");
                }

                if (directories.Length > 1)
                {
                    throw new Exception($@"While downloading file to printer, Label Library path (unzipped) contains unexpected directories when there should be no more than one: {exeDir}.");
                }

                exeDir = directories[0];
            }
        }

        /// <summary>
        /// Scans one directory's files, not subdirectories, by extension substring in any case. The
        /// first JSON goes to path one and later ones to path two; a BIN file always takes path one
        /// and a CSV path two, so the outcome depends on GetFiles order, which is not guaranteed.
        /// Success means path one is JSON or both are filled. Example: a.json then b.bin ends with
        /// b.bin and an empty path two, which fails.
        /// </summary>
        private bool GetLabelLibrariesFromDirectory(string directoryPath, out string filePathOne, out string filePathTwo)
        {
            filePathOne = string.Empty;
            filePathTwo = string.Empty;

            string[] files = Directory.GetFiles(directoryPath);
            foreach (var file in files)
            {
                if (Path.GetExtension(file).Trim().ToUpper().Contains("JSON"))
                {
                    if (filePathOne == string.Empty)
                    {
                        filePathOne = file;
                    }
                    else
                    {
                        filePathTwo = file;
                    }
                }

                // note: bin file is file one
                if (Path.GetExtension(file).Trim().ToUpper().Contains("BIN"))
                {
                    filePathOne = file;
                }

                // note: csv file is file two
                if (Path.GetExtension(file).Trim().ToUpper().Contains("CSV"))
                {
                    filePathTwo = file;
                }
            }

            // note: a json file is enough, otherwise both files are expected to exist
            if (Path.GetFileName(filePathOne.Trim()).ToUpper().Contains("JSON"))
            {
                if (filePathOne != string.Empty)
                {
                    return true;
                }
            }
            else if (filePathOne != string.Empty && filePathTwo != string.Empty)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Pre-flight for full-package FW upgrades: the upgrade-in-progress property must read
        /// "False"; for I7500 motion suspend is requested and must read back "True"; the header
        /// property is cleared, then rewritten from the package's header.json with the package size
        /// added, and the process-check property must read "2". Two-second pauses separate the
        /// steps. Any failure, including those from the helpers, is rethrown as one exception with
        /// the cannot-upgrade prefix.
        /// </summary>
        private void CanQnxUpgradeFullPackageFW(string upgradePackageFilePath, string printerName, IBidirectionalInformation bidiInfo, bool isBcsUsbPrinter)
        {
            try
            {
                // note: first test if another process is already upgrading the printer right now; if not, this should be false
                if (!this.ExecutePiclPrinterPropertyOperation(bidiInfo, UpgradeInProgressPropertyKey.ComponentKey.Component, UpgradeInProgressPropertyKey.CompoundKey, null,
                        "while testing status of upgrade already in progress", isBcsUsbPrinter, subscribeAllProperties: true).Equals("False"))
                {
                    throw new Exception("printer firmware upgrade is already in progress");
                }

                this.Wait(2000d);

                // note: ONLY for I7500, suspend printer motion before upgrading
                if (printerName.Contains(I7500DriverName))
                {
                    // These two calls pass isBcsUsbPrinter as false whatever the caller gave.
                    this.ExecutePiclPrinterPropertyOperation(bidiInfo, RequestMotionSuspendedPropertyKey.ComponentKey.Component, RequestMotionSuspendedPropertyKey.CompoundKey, "True",
                        $@"cannot request suspend printer motion property", isBcsUsbPrinter: false, subscribeAllProperties: true);

                    this.Wait(2000d);

                    if (!this.ExecutePiclPrinterPropertyOperation(bidiInfo, MotionSuspendedPropertyKey.ComponentKey.Component, MotionSuspendedPropertyKey.CompoundKey, null, "while testing printer is mechanically in motion status", isBcsUsbPrinter: false, subscribeAllProperties: true).Equals("True"))
                    {
                        throw new Exception("printer is mechanically in motion");
                    }
                }

                // note: clear the header json on the printer first
                this.ExecutePiclPrinterPropertyOperation(bidiInfo, UpgradeHeaderJsonPropertyKey.ComponentKey.Component, UpgradeHeaderJsonPropertyKey.CompoundKey, "", "unable to set header.json", isBcsUsbPrinter, subscribeAllProperties: true);
                // The clear above passes an empty string, not null, so the helper performs a set
                // rather than a get.
                this.Wait(2000d);

                // Reads header.json from the root of the extracted tar package; if it is not there
                // the read throws, and the catch below rewraps it.
                string headerJson = this.GetUpgradePackageHeaderJson(upgradePackageFilePath, "header.json");
                if (headerJson != null)
                {
                    // note: need to add package file size into header json so printer can determine if it has enough RAM to upgrade
                    this.SetRepoSizeIntoHeaderJson(ref headerJson, upgradePackageFilePath);

                    // note: set the header.json, then test if we can upgrade after header set
                    this.ExecutePiclPrinterPropertyOperation(bidiInfo, UpgradeHeaderJsonPropertyKey.ComponentKey.Component, UpgradeHeaderJsonPropertyKey.CompoundKey, headerJson, "cannot upgrade - unable to set header.json", isBcsUsbPrinter, subscribeAllProperties: true);
                    this.Wait(2000d);

                    // Any reply other than exactly "2" stops the upgrade before download.
                    if (!this.ExecutePiclPrinterPropertyOperation(bidiInfo, UpgradeProcessCheckPropertyKey.ComponentKey.Component, UpgradeProcessCheckPropertyKey.CompoundKey, null,
                           "cannot upgrade - did not get full package upgrade allowed indication from printer", isBcsUsbPrinter, subscribeAllProperties: true).Equals("2"))
                    {
                        throw new Exception("cannot upgrade - did not get full package upgrade allowed indication from printer");
                    }

                    this.Wait(2000d);
                }
            }
            catch(Exception ex)
            {
                throw new Exception($@"While sending upgrade to printer - cannot upgrade: " + ex.Message);
            }
        }

        /// <summary>
        /// Each call builds a fresh data object. A null setValue makes it a get; any other value,
        /// including "", a set. Either way the returned value is dto.OperationValueString as the
        /// bidi object left it after the call. Failures are rethrown with both keys and the
        /// caller's message.
        /// </summary>
        private string ExecutePiclPrinterPropertyOperation(IBidirectionalInformation bidiInfo, string componentGuid, string groupAndNameGuid, string setValue, string errorString, bool isBcsUsbPrinter = false, bool subscribeAllProperties = true, bool getAllProperties = false)
        {
            try
            {
                PiclPrinterDataObject dto = new PiclPrinterDataObject();
                dto.IsBcsUsbPrinter = isBcsUsbPrinter;
                dto.SubscribeAllProperties = subscribeAllProperties;
                dto.GetAllProperties = getAllProperties;
                dto.PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.SetGetPrinterProperty;

                if (setValue == null)
                {
                    dto.PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.GetPrinterProperty;
                }

                dto.ComponentGuid = componentGuid;
                dto.GroupAndNameGuid = groupAndNameGuid;
                dto.OperationValueString = setValue;

                bidiInfo.ExecutePiclPrinterPropertyOperation(dto);
                return dto.OperationValueString;
            }
            catch (Exception ex)
            {
                throw new Exception("cannot complete printer property operation, component: " + componentGuid + ", compound: " + groupAndNameGuid + ", error: " + errorString + ", exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Extracts the tar package into a temp folder named from the package name plus a new GUID,
        /// so concurrent calls do not share a folder, and returns the named file's text. The folder
        /// is deleted in finally whether the read succeeds or throws; a delete failure is only
        /// logged, leaving the read result or its exception to reach the caller.
        /// </summary>
        private string GetUpgradePackageHeaderJson(string upgradePackageFilePath, string jsonHeaderFileName)
        {
            string packageNameWithoutExtn = Path.GetFileNameWithoutExtension(upgradePackageFilePath);
            string uniqueExtractionDirName = $@"{packageNameWithoutExtn}_{Guid.NewGuid()}";
            string extractionDir = Path.Combine(Path.GetTempPath(), "SyranexPrinterUpgrade", uniqueExtractionDirName);

            try
            {
                this.ExtractTarDirectoryRepo(upgradePackageFilePath, extractionDir);
                string packageHeaderJsonPath = Path.Combine(extractionDir, jsonHeaderFileName);
                return this.ReadFileContent(packageHeaderJsonPath);
            }
            finally
            {
                // note: clean up the tar extraction directory
                try
                {
                    if (Directory.Exists(extractionDir))
                    {
                        Directory.Delete(extractionDir, true);
                    }
                }
                catch (Exception cleanupEx)
                {
                    ProxyLogger.Instance.Warn($"Failed to delete temp extraction folder {extractionDir}. {cleanupEx.Message}");
                }
            }
        }

        /// <summary>
        /// Expects header.json to be a flat JSON object; object or array values fail
        /// deserialization and are rethrown with the path. PackageSize is set to the local package
        /// length in bytes as a string. Example: {"Version":"1.2"} with a 52,428,800-byte package
        /// becomes an indented object with "Version":"1.2" and "PackageSize":"52428800".
        /// </summary>
        private void SetRepoSizeIntoHeaderJson(ref string json, string upgradePackageFilePath)
        {
            try
            {
                Dictionary<string, string> jsonMap = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                FileInfo fileInfo = new FileInfo(upgradePackageFilePath);
                long packageSize = fileInfo.Length;

                // Dictionary.Add throws on a duplicate key, so an existing entry is removed first.
                if (jsonMap.Keys.Contains("PackageSize"))
                {
                    jsonMap.Remove("PackageSize");
                }

                jsonMap.Add("PackageSize", packageSize.ToString());
                json = JsonConvert.SerializeObject(jsonMap, Formatting.Indented, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.None, TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple });
            }
            catch (Exception ex)
            {
                throw new Exception($@"when adding package size tag to 'header.json' file on path: " + upgradePackageFilePath + ", exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the whole file as text; any failure, such as a missing file, is rethrown with the
        /// path.
        /// </summary>
        private string ReadFileContent(string filePath)
        {
            try
            {
                using (var file = new StreamReader(filePath))
                {
                    return file.ReadToEnd();
                }
            }
            catch(Exception ex)
            {
                throw new Exception($@"when reading file, could not get file: {filePath} contents, exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Checks the file exists first so a missing package reports a not-found error instead of a
        /// wrapped tar error; other tar failures are rethrown with the path.
        /// </summary>
        private void ExtractTarDirectoryRepo(string filePath, string extractionDir)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException($@"when untarring directory repo file not found: {filePath}");
            }

            try
            {
                PiclPrinter.TarOperations tarOp = new TarOperations();
                tarOp.ExtractTarByEntry(filePath, extractionDir, true);
            }
            catch(Exception ex)
            {
                throw new Exception($@"when untarring directory repo: " + filePath + ", exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Blocks the calling thread for the given milliseconds; every pause in the upgrade flow
        /// goes through here.
        /// </summary>
        private void Wait(double timeoutMs)
        {
            Task.Delay(TimeSpan.FromMilliseconds(timeoutMs)).Wait();
        }

        /// <summary>
        /// True unless the name contains I3311, I4311, I5311 or M811J; false turns off
        /// full-property subscription for downloads and property writes and triggers the
        /// unsubscribe step in DownloadPrinterUpgradeFile.
        /// </summary>
        private bool ShouldSubscribeAllPropertiesForUpgrade(string printerName)
        {
            return !printerName.Contains(I3311DriverName) && !printerName.Contains(I4311DriverName) && !printerName.Contains(I5311DriverName) && !printerName.Contains(M811JDriverName);
        }
    }
}
