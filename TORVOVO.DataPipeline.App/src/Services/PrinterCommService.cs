/*
 * Sends a local file to a named printer through the printer services wrapper and reports the
 * outcome as a status and a message. SendFileToPrinter runs a fixed sequence: find the printer,
 * get its bidirectional interface, send a disconnect, check free space in the remote folder, then
 * download the file there. Lookup and interface errors end the call early with a status. A failed
 * disconnect only logs a warning, and a failed free-space query skips the space check rather than
 * stopping the send. Each step is a PiclPrinterDataObject passed to
 * ExecutePiclPrinterPropertyOperation.
 */
using System;
using System.IO;
using log4net;
using TORVOVO.Common;
using TORVOVO.Common.Components;
using TORVOVO.Core;
using PrintEngine.PrinterServices;

namespace TORVOVO.DataPipeline.App.Services
{
    internal class PrinterCommService : IPrinterCommService
    {
        private ILog _logger;
        private PrinterServicesWrapper _printerServices;

        private const string RemoteDir = "/Store/DataPipeline";
        private const string AppInvoking = "DataPipeline";

        /// <summary>
        /// Both dependencies can be passed in; otherwise they are resolved from BWServiceLocator,
        /// and an unresolved wrapper stops construction with InvalidOperationException.
        /// </summary>
        public PrinterCommService(ILog logger = null, PrinterServicesWrapper printerServices = null)
        {
            _logger = logger ?? BWServiceLocator.Current.GetLogger<DataPipelineApp>();
            _ = _logger;

            _printerServices = printerServices ?? BWServiceLocator.Current.GetInstance<PrinterServicesWrapper>();
            if (_printerServices == null)
            {
                throw new InvalidOperationException("PrinterCommService cannot start: PrinterServicesWrapper is missing from the Service Locator.");
            }
        }

        /// <summary>
        /// Printer-side failures come back as a status. A missing local file makes FileInfo.Length
        /// throw FileNotFoundException, which propagates to the caller.
        /// </summary>
        public (PrinterOperationStatus Status, string Message) SendFileToPrinter(string printerName, string localFilePath)
        {
            string statusMessage;

            IPrinter printer = null;
            try
            {
                printer = _printerServices.GetPrinterByName(printerName);
            }
            catch (Exception exc)
            {
                _logger?.Error("Printer lookup failed", exc);
            }
            if (printer == null)
            {
                statusMessage = "Undisovered printer: Unable to find printer.";
                _logger?.Info(statusMessage);

                return (PrinterOperationStatus.PrinterNotFound, statusMessage);
            }

            IBidirectionalInformation bidi = null;

            printer.AppInvoking = AppInvoking;

            try
            {
                bidi = printer.BidirectionalInfo;
            }
            catch (Exception exc)
            {
                _logger?.Error("Bidi acquisition failed", exc);
            }
            if (bidi == null)
            {
                statusMessage = "No bidi: Unable to get printer properties.";
                _logger?.Info(statusMessage);

                return (PrinterOperationStatus.ConnectionError, statusMessage);
            }

            // As its message says, the disconnect ends any active subscriptions; the send
            // continues even if it fails.
            if (!SendDisconnect(bidi))
            {
                statusMessage = "Could not send picl disconnect to unsubscribe from any active picl subscriptions.";
                _logger?.Warn(statusMessage);
            }

            long? formattedBytesRemaining = GetFreeSpaceOnPrinter(bidi);
            FileInfo fileInfo = new FileInfo(localFilePath);

            // A null result means the free space is unknown, and the comparison is skipped.
            // Example: 1,000 bytes free and a 2,048-byte file gives InsufficientStorage.
            if (formattedBytesRemaining.HasValue && formattedBytesRemaining < fileInfo.Length)
            {
                var remainingFormatted = FormatBytes(fileInfo.Length);
                // The appended text is the size of the file being sent, formatted by FormatBytes,
                // not the free space.
                statusMessage = Properties.Resources.Deploy_SendToPrinter_InsufficientSpace + " " + remainingFormatted;
                _logger?.Info(statusMessage);

                return (PrinterOperationStatus.InsufficientStorage, statusMessage);
            }

            if (!TrySendFile(bidi, localFilePath))
            {
                statusMessage = "File transfer failed.";
                _logger?.Info(statusMessage);

                return (PrinterOperationStatus.OperationFailed, statusMessage);
            }

            statusMessage = "File sent successfully.";
            _logger?.Info(statusMessage);

            return (PrinterOperationStatus.Success, statusMessage);
        }

        private bool SendDisconnect(IBidirectionalInformation bidi)
        {
            var op = new PiclPrinterDataObject
            {
                PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.PiclPrinterSendDisconnect,
                SubscribeAllProperties = false,
                GetAllProperties = false
            };

            try
            {
                bidi.ExecutePiclPrinterPropertyOperation(op);
            }
            catch (Exception exc)
            {
                _logger?.Error("Send disconnect picl operation failed", exc);

                return false;
            }

            return true;
        }

        private long? GetFreeSpaceOnPrinter(IBidirectionalInformation bidi)
        {
            var op = new PiclPrinterDataObject
            {
                PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.PiclPrinterGetMemory,
                DirectoryLocationOnPrinter = RemoteDir
            };

            try
            {
                bidi.ExecutePiclPrinterPropertyOperation(op);
            }
            catch (Exception exc)
            {
                _logger?.Error("Get memory picl operation failed", exc);
            }

            // An exception above is only logged; the result is then read from whatever the object
            // holds, and anything other than the exact string "Successful" yields null.
            return op.OperationResult == "Successful" ? (long?)op.OperationValueNumber : (long?)null;
        }

        private bool TrySendFile(IBidirectionalInformation bidi, string filePath)
        {
            var op = new PiclPrinterDataObject
            {
                PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.PiclPrinterDownLoadFile,
                FilePathOne = filePath,
                DirectoryLocationOnPrinter = RemoteDir
            };

            try
            {
                bidi.ExecutePiclPrinterPropertyOperation(op);
            }
            catch (Exception exc)
            {
                // Any exception marks the transfer as failed; a call that returns without throwing
                // counts as success.
                _logger.Error("Download file to printer picl operation failed", exc);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Divides by 1024 while the value is at least 1024, moving to the next suffix each time,
        /// and prints up to two decimals. Example: 1,572,864 becomes 1536 with KB, then 1.5 with
        /// MB, giving "1.5 MB"; 500 stays "500 B".
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            string[] suffix = { "B", "KB", "MB", "GB", "TB" };
            int i;
            double dblSByte = bytes;
            // bytes is divided as an integer, so only the last step keeps a fraction: 1,600,000
            // becomes 1562 before the final division gives about 1.53 MB.
            for (i = 0; i < suffix.Length && bytes >= 1024; i++, bytes /= 1024)
            {
                dblSByte = bytes / 1024.0;
            }

            return string.Format("{0:0.##} {1}", dblSByte, suffix[i]);
        }
    }
}
