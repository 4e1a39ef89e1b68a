/*
 * Prints generated label designs for a channel and holds work back while the target Windows print
 * queue looks unhealthy. Init resolves the configured printer and seeds the per-printer queue
 * status. ProcessWorkItem sends each regular or child work item to SoPrintAlready. That method
 * refreshes the queue status and parks the item in _delayedWorkItems when the queue is paused,
 * erroring, slow or busy; otherwise it checks the loaded label part and prints on the dispatch
 * thread. ProcessInternalWorkItems re-polls the tracked queues and releases parked items one at a
 * time once their printer is clear, while the shared status dictionary, keyed by lower-case
 * printer name, also drives one-shot notifications.
 */
using DaEventViewerRuntime;
using DaEventViewerRuntime.SharedState;
using DaEventViewerRuntime.UI;
using SolriVia.Extensions;
using LumenWorks.Framework.IO.Csv;
using TORVOVO.CommonData.Models;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using PrintEngine;
using PrintEngine.BarcodeLibrary;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.LabelPartsDB;
using PrintEngine.Printing;
using PrintEngine.PrinterServices;
using PrintEngine.UDF;
using PrintEngine.WDP.VariableDataTypes;
using SimpleChannels;
using SimpleChannels.Exceptions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Printing;
using System.Runtime.InteropServices;
using System.Threading;
using PrintOptions = PrintEngine.Printing.PrintOptions;

namespace SolriVia
{
    /// <summary>
    /// Pairs a work item that could not print yet with the printer it was meant for, so
    /// ProcessInternalWorkItems can re-check that printer before handing the item back.
    /// </summary>
    class DelayedWorkItem
    {
        /// <summary>
        /// Kept in its original case; lookups lower-case it to match the keys of
        /// _notificationStatuses.
        /// </summary>
        public string PrinterName { get; set; }
        public WorkItem WorkItem { get; set; }
    }

    /// <summary>
    /// Health snapshot of one print queue, rewritten by UpdatePrintQueueChecks. Each Detected flag
    /// has a Sent partner, so SendNotifications reports a condition once and can report it again
    /// after it clears and later returns.
    /// </summary>
    class NotificationStatus
    {
        internal bool DetectedLongRunningPrintJob { get; set; }
        internal bool SentLongRunningPrintJobNotification { get; set; }

        internal bool DetectedPrintJobErrors { get; set; }
        internal bool SentPrintJobErrorsNotification { get; set; }

        internal bool DetectedPausedPrintQueue { get; set; }
        internal bool SentPausedPrintQueueNotification { get; set; }

        /// <summary>
        /// Number of jobs found in the queue at the last successful check; ProcessInternalWorkItems
        /// drops the entry when this is below 1 and no parked item uses the printer.
        /// </summary>
        internal int Count { get; set; }

        /// <summary>
        /// True only when no condition is detected and at most one job is queued: a queue holding
        /// one ordinary job is OK, but two jobs make it not OK even with every flag false.
        /// </summary>
        internal bool OK
        {
            get
            {
                return !(DetectedLongRunningPrintJob ||
                    DetectedPrintJobErrors ||
                    DetectedPausedPrintQueue ||
                    Count > 1);
            }
        }
    }

    public class PrintLabelsStep : ChannelStepBase
    {
        /// <summary>
        /// Static, so printer lookup, part checks and the print itself run one at a time across
        /// every instance of this step in the process.
        /// </summary>
        static readonly Object PrintLock = new Object();
        private const String UnitTestPrinterName = "ForUnitTest";
        /// <summary>
        /// Compared with PrintQueueException.HResult in UpdatePrintQueueChecks; a match while
        /// printing becomes a ChannelRuntimeException saying the queue was not found.
        /// </summary>
        private const int PQueue_E_PRINTER_NOT_FOUND = -2147023095;
        /// <summary>
        /// Compared with the HResult of a COMException thrown while reading the installed part from
        /// a bidirectional printer.
        /// </summary>
        private const int E_INVALID_DATA = -2147024883;
        string _printerName;
        bool _printReverseOrder;
        bool _printerDuplicateData;
        bool _printerSide2Reverse;
        uint _channelNumber;
        string _channelName;
        string _errorFolderPath;
        Guid _channelGuid;
        bool _verifyInstalledPart;
        bool _isEPlanUser;
        string _ePlanCategory;
        /// <summary>
        /// Items parked by SoPrintAlready while their printer is not OK; cleared in Init and
        /// drained one per call by ProcessInternalWorkItems.
        /// </summary>
        private List<DelayedWorkItem> _delayedWorkItems = new List<DelayedWorkItem>();
        /// <summary>
        /// Thread on which print jobs are started; started in PrepareBeforeRun and stopped in
        /// DoCleanup.
        /// </summary>
        private readonly DispatchThread _dispatchThread;

        /// <summary>
        /// Per-printer queue status keyed by lower-case printer name; created fresh in Init, so the
        /// other methods rely on Init having run past its printer checks.
        /// </summary>
        Dictionary<string, NotificationStatus> _notificationStatuses;
        IAnalyticsService _analyticsService;

        public PrintLabelsStep(string name, IWorkQueue inq, IWorkQueue outq) :
            base(name, Properties.Resources.PrintLabelsStepReportName, inq, outq)
        {
            // May be null; SoPrintAlready skips analytics in that case.
            _analyticsService = TORVOVO.Core.ServiceLocatorExtension.GetAnalyticsService(BWServiceLocator.Current);
            _dispatchThread = new DispatchThread();
        }

        /// <summary>
        /// Polls the Windows print queue of each named printer, or of every tracked printer when
        /// printerNames is null, rewrites its NotificationStatus, then sends any notifications that
        /// became due. With isPrinterOfflineOrErrorState set, every job found in the queue is
        /// cancelled and recorded as an error. The mode decides what happens when a queue cannot be
        /// read.
        /// </summary>
        private void UpdatePrintQueueChecks(string[] printerNames, NotificationStatusUpdateMode mode, bool isPrinterOfflineOrErrorState = false)
        {
            if (printerNames == null)
            {
                // The keys are copied to an array first because the loop below may add or remove
                // dictionary entries.
                printerNames = _notificationStatuses.Keys.ToArray();
            }

            foreach (var printerName in printerNames)
            {
                // Keys are lower-case so the same printer spelled with different casing shares one
                // entry.
                var lowerCasePrinterName = printerName.ToLowerInvariant();

                if (!_notificationStatuses.ContainsKey(lowerCasePrinterName))
                {
                    _notificationStatuses[lowerCasePrinterName] = new NotificationStatus();
                }

                NotificationStatus notificationStatus = _notificationStatuses[lowerCasePrinterName];

                Uri fullPrinterName = null;
                string localMachineName = null;
                string localPrinterName = printerName;

                try
                {
                    // See if this is a network resource based printer  
                    if (printerName.StartsWith(@"\\"))
                    {
                        fullPrinterName = new Uri(printerName);
                    }
                }
                catch (Exception ex)
                {
                    // A name that starts with two backslashes but is not a valid URI is logged and
                    // then treated as a local queue name.
                    Registrar.GetInstance().Log.Info(0, ex);
                }

                // For a UNC name such as \\host\queue, the host becomes the print server path
                // \\host and Segments[1] (Segments[0] is the leading slash) becomes the queue
                // name; both are unescaped, so %20 turns back into a space.
                if (fullPrinterName != null && fullPrinterName.IsUnc)
                {
                    localMachineName = "\\\\" + Uri.UnescapeDataString(fullPrinterName.Host);
                    localPrinterName = Uri.UnescapeDataString(fullPrinterName.Segments[1]);
                }

                // Local printers keep a null machine name here and use the full printer name as
                // the queue name.
                using (PrintServer printServer = new PrintServer(localMachineName))
                {
                    try
                    {
                        using (PrintQueue queue = new PrintQueue(printServer, localPrinterName))
                        {
                            // Refresh pulls the current queue properties before IsPaused and the
                            // job list are read.
                            queue.Refresh();
                            notificationStatus.DetectedPausedPrintQueue = queue.IsPaused;
                            // The counter and job flags are reset before the loop so they reflect
                            // only the jobs present now; the paused flag comes straight from the
                            // queue.
                            notificationStatus.Count = 0;
                            notificationStatus.DetectedPrintJobErrors = false;
                            notificationStatus.DetectedLongRunningPrintJob = false;
                            var printJobs = queue.GetPrintJobInfoCollection();
                            foreach (PrintSystemJobInfo job in printJobs)
                            {
                                notificationStatus.Count++;
                                notificationStatus.DetectedPrintJobErrors |= job.IsInError;
                                // A job counts as long-running once more than five minutes have
                                // passed since it was submitted; because of |=, one such job is
                                // enough to flag the queue.
                                notificationStatus.DetectedLongRunningPrintJob |=
                                    DateTime.UtcNow.Subtract(job.TimeJobSubmitted) > new TimeSpan(0, 5, 0);

                                // Used when the printer reported an error status: each queued job
                                // is cancelled and the error flag is forced on, so OK is false
                                // after this pass whenever a job was present.
                                if (isPrinterOfflineOrErrorState)
                                {
                                    job.Cancel();
                                    notificationStatus.DetectedPrintJobErrors = true;
                                }
                            }

                            // Clearing a Sent flag once its condition is gone lets
                            // SendNotifications report the condition again if it comes back.
                            if (!notificationStatus.DetectedPrintJobErrors)
                                notificationStatus.SentPrintJobErrorsNotification = false;
                            if (!notificationStatus.DetectedLongRunningPrintJob)
                                notificationStatus.SentLongRunningPrintJobNotification = false;
                            if (!notificationStatus.DetectedPausedPrintQueue)
                                notificationStatus.SentPausedPrintQueueNotification = false;
                        }
                    }
                    catch (PrintQueueException ex)
                    {
                        // With the entry removed, CheckPrinterStatus treats the printer as fine
                        // and ProcessInternalWorkItems releases any item parked for it.
                        Registrar.GetInstance().Log.Error(0, ex);

                        // Remove it if we can't observe it.
                        if (_notificationStatuses.ContainsKey(lowerCasePrinterName))
                        {
                            _notificationStatuses.Remove(lowerCasePrinterName);
                        }

                        // This indicates the printer is not found in the local machine
                        if (ex.HResult == PQueue_E_PRINTER_NOT_FOUND &&
                            mode == NotificationStatusUpdateMode.Printing)
                        {
                            // Only in Printing mode does a missing queue fail the work item; in
                            // Startup and Refresh modes the error is just logged and the entry
                            // dropped.
                            throw new ChannelRuntimeException(string.Format(Properties.Resources.PrinterQueueNotFoundFormat,
                                printerName, _channelName));
                        }

                        // If we are in the printing situation, let's assume that the failure to check on on the printer
                        // is transient and just let the dispatch attempt detect a more actionable problem.
                        if (mode == NotificationStatusUpdateMode.Printing)
                            continue;
                    }
                }
            }

            // Runs after every printer was checked, so all due notifications go out in one pass.
            SendNotifications();
        }

        /// <summary>
        /// Returns true and leaves notificationStatus null when the printer has no tracked status,
        /// either never checked or dropped after a failed check; otherwise hands out the entry and
        /// returns its OK value.
        /// </summary>
        bool CheckPrinterStatus(string printerName, out NotificationStatus notificationStatus)
        {
            string keyName = printerName.ToLowerInvariant();

            notificationStatus = null;

            if (!_notificationStatuses.ContainsKey(keyName))
                return true;

            notificationStatus = _notificationStatuses[keyName];
            return notificationStatus.OK;
        }

        /// <summary>
        /// Walks every tracked printer and, for each of the three conditions, sends a message only
        /// when it is detected and not yet sent, then marks it sent. A paused queue goes out as a
        /// warning; a long-running job or job errors go out as errors.
        /// </summary>
        void SendNotifications()
        {
            foreach (var kvp in _notificationStatuses)
            {
                string printerName = kvp.Key; //lower case

                if (kvp.Value.DetectedLongRunningPrintJob && !kvp.Value.SentLongRunningPrintJobNotification)
                {
                    string message = string.Format(Properties.Resources.PrintQueueLongRunningFormat,
                                printerName, _channelName);
                    DoSendNotification(printerName, message, false);
                    kvp.Value.SentLongRunningPrintJobNotification = true;
                }

                if (kvp.Value.DetectedPausedPrintQueue && !kvp.Value.SentPausedPrintQueueNotification)
                {
                    string message = string.Format(Properties.Resources.PrintQueuePausedFormat,
                                printerName, _channelName);
                    DoSendNotification(printerName, message, true);
                    kvp.Value.SentPausedPrintQueueNotification = true;

                }

                if (kvp.Value.DetectedPrintJobErrors && !kvp.Value.SentPrintJobErrorsNotification)
                {
                    string message = string.Format(Properties.Resources.PrintQueueErrorsFormat,
                                printerName, _channelName);
                    DoSendNotification(printerName, message, false);
                    kvp.Value.SentPrintJobErrorsNotification = true;
                }
            }
        }

        void DoSendNotification(string printerName, string message, bool asWarning)
        {
            // Wraps the channel and printer identity in a log record whose trigger is
            // WarningRegistration for warnings and InformationRegistration otherwise, then
            // serializes it as binary data for the notification.
            var daServiceLogRecord = new DaServiceLogRecord(DisplayNameForReporting,
                                                            DateTime.Now,
                                                            asWarning ?
                                                                NotificationTrigger.WarningRegistration :
                                                                NotificationTrigger.InformationRegistration,
                                                            _channelNumber,
                                                            _channelName,
                                                            _channelGuid,
                                                            printerName,
                                                            null);
            var serializedState = daServiceLogRecord.SerializeToDaServiceBinaryData();
            // Warnings are sent with event id 2000 and Warning type; everything else with event id
            // 3000 and Error type.
            Registrar.GetInstance().SendNotification(message,
                                                    asWarning ? EventLogEntryType.Warning : EventLogEntryType.Error,
                                                    asWarning ? 2000 : 3000,
                                                    serializedState);
        }

        /// <summary>
        /// Prints one work item on printerName and returns it, or returns null after parking it in
        /// _delayedWorkItems when the queue status is not OK. The queue is checked once before
        /// PrintLock is taken and again under it after the printer's own status is read. Throws
        /// ChannelRuntimeException when the queue is missing or the installed part cannot be read
        /// or does not match the design.
        /// </summary>
        internal WorkItem SoPrintAlready(WorkItem workItem, string printerName, bool side2Duplicate, bool side2Reverse, LabelDesignFile labelDesignFile, string fileName)
        {
            UpdatePrintQueueChecks(new string[] { printerName }, NotificationStatusUpdateMode.Printing);

            // A printer without a status entry passes, so only a tracked queue that is paused,
            // erroring, slow or holding two or more jobs delays the item.
            if (!CheckPrinterStatus(printerName, out var notificationStatus) && notificationStatus != null)
            {
                _delayedWorkItems.Add(new DelayedWorkItem
                {
                    WorkItem = workItem,
                    PrinterName = printerName,
                });

                SendNotifications();
                return null;     // This causes the parent work item to not be considered printed.
                                 // It will go into the delayed queue.
            }

            lock (PrintLock)
            {
                // Excludes drivers with direct print support from the printer list, the same
                // filter Init uses.
                var args = new Dictionary<string, object>
                    {
                        { "IgnoreDriversWithDirectPrintSupport", PrintEngine.Common.Framework.IgnoreDriversWithDirectPrintSupport.True }
                    };
                var printers = new Printers();
                // Rebuilt on every print, so the interface reflects the printers installed at this
                // moment.
                printers.RefreshInstalledPrinters(args);
                IPrinter selectedPrinter = null;
                try
                {
                    selectedPrinter = printers.GetPrinterInterface(printerName);
                    var canReprintOnError = false;
                    // When the printer itself reports Error, the input file moves to the error
                    // folder and the second queue check cancels every queued job for this printer;
                    // printing then carries on below.
                    if (selectedPrinter != null &&
                        selectedPrinter.PrinterInfo?.Status == PrinterStatus.Error)
                    {
                        MoveFileToErrorFolder(workItem);
                        canReprintOnError = true;
                    }
                    UpdatePrintQueueChecks(new string[] { printerName }, NotificationStatusUpdateMode.Printing, canReprintOnError);
                }
                catch (InvalidOperationException e)
                {
                    // Logged here and rethrown unchanged to the caller.
                    Registrar.GetInstance().Log.Error(0, "Print Labels Step", e);
                    throw;
                }

                // Part verification runs only when the channel enables it; every failure in it
                // throws, so nothing is printed.
                if (_verifyInstalledPart)
                {
                    bool isValidPart = false;
                    string industrialPartNumber = String.Empty;
                    string partname = labelDesignFile.PartInfo.Name;

                    // A custom part on a printer without two-way communication is accepted only if
                    // the part lists the printer type that the parts database finds for the
                    // printer's driver name; an unknown driver rejects it.
                    if (labelDesignFile.PartInfo.IsCustom && !selectedPrinter.IsBidirectional)
                    {
                        var printerTypeInfo = PrintChannel.PartsDatabaseInstance.GetPrinterTypeInfoByName(selectedPrinter.PrinterInfo.DriverName);
                        if (printerTypeInfo != null)
                        {
                            var printerId = printerTypeInfo.Id;
                            if (labelDesignFile.PartInfo.PrinterTypes.FirstOrDefault(x => x.Id == printerId) != null)
                            {
                                isValidPart = true;
                            }
                        }
                        else
                        {
                            isValidPart = false;
                        }
                    }
                    else
                    {
                        // Standard parts, and custom parts on bidirectional printers, land here;
                        // only bidirectional printers have their installed part actually read.
                        if (selectedPrinter.IsBidirectional)
                        {
                            // Forces the engine to refresh its bidirectional cache so the
                            // installed part read below is current; the callback only records the
                            // cache age, the refresh result and any communication errors.
                            TimeSpan? bidiAge = null;
                            DesiredBidiCacheBehaviorSetting desiredBidiCacheBehavior =
                                DesiredBidiCacheBehaviorSetting.ForceRefreshCachefromEngine;
                            bool bidiRefreshed = false;
                            List<PrinterCommunicationError> printerCommunicationErrorsInternal = null;

                            void declareBidiCacheBehaviorBlockCallback(TimeSpan? _bidiAge, bool _bidiRefreshed, List<PrinterCommunicationError> _communicationErrors)
                            {
                                bidiAge = _bidiAge;
                                bidiRefreshed = _bidiRefreshed;
                                printerCommunicationErrorsInternal = _communicationErrors;
                            }

                            try
                            {
                                using (BidiCacheBehaviorHelper.DeclareBidiCacheBehaviorBlock(
                                    selectedPrinter,
                                    desiredBidiCacheBehavior,
                                    declareBidiCacheBehaviorBlockCallback))
                                {
                                    // The part is read inside the using block so the declared
                                    // cache behavior is in effect for the read.
                                    LabelPartInfo installedPart =
                                        selectedPrinter.BidirectionalInfo.GetOrMakeLabelPartInfo(PrintChannel.PartsDatabaseInstance);

                                    var originalPart = labelDesignFile?.PartInfo;
                                    if (originalPart != null && installedPart != null)
                                    {
                                        // Matches on a case-insensitive name or an equal Id;
                                        // failing both, related parts mapped through the
                                        // renamed-parts table can still make it valid. If either
                                        // part is null, the part stays invalid.
                                        isValidPart = string.Compare(originalPart.Name, installedPart.Name, true) == 0
                                            || installedPart.Id == originalPart.Id;

                                        if (!isValidPart)
                                            isValidPart = DoesInstalledPartMatchWithCurrentRelatedParts(originalPart, installedPart);
                                    }
                                }
                            }
                            catch (COMException c)
                            {
                                // E_INVALID_DATA means the installed part could not be retrieved;
                                // other COM errors propagate unchanged.
                                if (c.HResult == E_INVALID_DATA)
                                {
                                    throw new ChannelRuntimeException(string.Format(Properties.Resources.CannotRetrieveInstalledPartErrorFormat,
                                                                                                    printerName, _channelName));
                                }
                                throw;
                            }
                        }
                        else
                        {
                            isValidPart = true;   // Normal laser printers.
                        }
                    }

                    if (!isValidPart)
                    {
                        // Custom parts get a mismatch message without a part number; all others
                        // get the standard mismatch message.
                        if (labelDesignFile.PartInfo.IsCustom)
                        {
                            throw new ChannelRuntimeException(string.Format(Properties.Resources.PartMismatchCustomPartErrorMessage,
                                                                partname, printerName, _channelName));
                        }
                        throw new ChannelRuntimeException(string.Format(Properties.Resources.PartMismatchErrorMessage, industrialPartNumber, partname, printerName, _channelName));
                    }
                }

                // PrintLabelsInReverse follows the channel's ReverseOrder setting.
                var printOptions = new PrintOptions
                {
                    SelectedPrinter = selectedPrinter,
                    LabelPartInfo = labelDesignFile.PartInfo,
                    PrintLabelsInReverse = _printReverseOrder
                };
                var driveName = selectedPrinter.PrinterInfo.DriverName;

                // PrintJob needs name
                printOptions.DocumentName = fileName ?? "EPlan";

                // For the printer type recognized by IsSyranexJ7300Printer, the color type comes
                // from the part and the next-generation driver settings override is turned off.
                if (Common.IsSyranexJ7300Printer(driveName))
                {
                    printOptions.ColorType = labelDesignFile.PartInfo.ColorType;
                    printOptions.UseNextGenDriverSettingsOverride = false;
                }

                // Double-sided parts on a printer that passes IsBbp72 print both sides. With
                // duplication on, side 2 reuses the first region; otherwise it takes the last
                // region, so a design with two regions gives side 1 the first and side 2 the
                // second. Side 2 is mirrored when side2Reverse is set.
                if (labelDesignFile.PartInfo.IsDoubleSided && selectedPrinter.IsBbp72())
                {
                    labelDesignFile.UdfDesign.Regions.First().Side2RegionReference =
                        side2Duplicate ? labelDesignFile.UdfDesign.Regions.First() :
                        labelDesignFile.UdfDesign.Regions.Last();
                    printOptions.SideToPrint = SideToPrint.BothSides;
                    printOptions.DuplicateDataOnSecondSide = side2Duplicate;
                    printOptions.PrintSide2As = side2Reverse ? Side2PrintType.MirroredImage :
                        Side2PrintType.OriginalOrientation;
                }

                // These refreshes run just before printing, so date/time fields, combined fields
                // and barcode sizing reflect the current data.
                labelDesignFile.UdfDesign.RefreshDateTimeData(false);

                labelDesignFile.UdfDesign.UpdateCombinedFields();

                labelDesignFile.UdfDesign.UpdateBarcodeFitToFrameBounds();

                SetColorPrinterMonochromization(driveName, labelDesignFile.UdfDesign);

                // The factory result is cast to WpfPrintProcessor because its PrintCompleted event
                // is what tells this method that the asynchronous print finished.
                var printProcessor = (WpfPrintProcessor)PrintEngine.Printing.PrintProcessorFactory.CreateProcessor(PrintEngine.Common.Framework.Constants.WpfPrintProcessorID);
                // The calling thread blocks on this event until PrintCompleted fires or starting
                // the print throws; the event is set in both cases, and PrintLock stays held until
                // then.
                using (ManualResetEvent printCompletedEvent = new ManualResetEvent(false))
                {
                    printProcessor.PrintCompleted += ((sender, cancelled) =>
                    {
                        printCompletedEvent.Set();
                    });

                    // PrintAsync is started on the dispatch thread, not the worker thread; an
                    // exception there is logged, not rethrown, so SoPrintAlready still returns the
                    // work item.
                    _dispatchThread.InvokeAsync(() =>
                    {
                        try
                        {
                            printProcessor.PrintAsync(printOptions, labelDesignFile.UdfDesign.Regions[0]);
                        }
                        catch (Exception ex)
                        {
                            Registrar.GetInstance().Log.Error(0, ex);
                            printCompletedEvent.Set();
                        }
                    });
                    printCompletedEvent.WaitOne();
                }

                // Send analytics about this print
                if (_analyticsService != null)
                {
                    // Analytics run after the print wait ends, still under PrintLock.
                    PrintSuperEventAnalytics(labelDesignFile, printOptions);
                }

                // Returning the item rather than null tells ProcessWorkItem it printed.
                return workItem;
            }

        }

        /// <summary>
        /// Moves the input CSV file into _errorFolderPath; EPlan channels have no input file or
        /// error folder, so they return early. A name already taken in the error folder gets a
        /// suffix, and a missing source file leaves nothing to move.
        /// </summary>
        private void MoveFileToErrorFolder(WorkItem workItem)
        {
            // Only move file in case of CSV file input
            if (_isEPlanUser)
                return;

            Directory.CreateDirectory(_errorFolderPath);
            string fileName = workItem.GetField<string>("InputDataFilePath");
            var emptyFileName = Path.GetFileNameWithoutExtension(fileName);
            var filePath = Path.Combine(_errorFolderPath, emptyFileName);
            if (File.Exists(filePath + Path.GetExtension(fileName)))
            {
                // In case file exists in error folder already, create a new filename instead
                // overwriting error file from previous run
                char year = DateTime.Now.Year.ToString()[DateTime.Now.Year.ToString().Length - 1];
                string dayofYear = DateTime.Now.DayOfYear.ToString();
                // The suffix is the last digit of the year, the day of the year and the time as
                // HHmmss; for example, a year ending in 7, day 42 and 09:15:03 turn report.csv
                // into report742091503.csv.
                filePath += year.ToString() + dayofYear + DateTime.Now.ToString("HHmmss");
            }
            if (File.Exists(fileName))
            {
                // Copies and then deletes instead of moving, then gives the copy the current time
                // as its last write time.
                File.Copy(fileName, filePath + Path.GetExtension(fileName));
                File.Delete(fileName);
                File.SetLastWriteTime(filePath + Path.GetExtension(fileName), DateTime.Now);
            }
        }

        /// <summary>
        /// Logs the EPlan state and records one super event with print details. Any failure is
        /// logged as info and swallowed, so analytics cannot abort a print that already happened.
        /// </summary>
        private void PrintSuperEventAnalytics(LabelDesignFile labelDesignFile, PrintOptions po)
        {
            Registrar.GetInstance().Log.InfoFormat(0, "Print Super Event. _isEplanUser: {0}", _isEPlanUser);
            Registrar.GetInstance().Log.InfoFormat(0, "Print Super Event. Eplan Category: {0}", _ePlanCategory);
            try
            {
                using (_analyticsService.StartSuperEvent("DA Service Print Super Event"))
                {
                    // The category is tracked only when the last processed work item supplied one.
                    if (!String.IsNullOrEmpty(_ePlanCategory))
                    {
                        _analyticsService.TrackEvent("Print page. EPlan Category", _ePlanCategory.ToString());
                    }
                    _analyticsService.TrackEvent("Print page. EPlan User", _isEPlanUser.ToString());
                    _analyticsService.TrackEvent("Print page. Date Time", DateTime.UtcNow.ToString());
                    _analyticsService.TrackEvent("Print page. Channel Number", _channelNumber.ToString());
                    _analyticsService.TrackEvent("Print page. Template Name", labelDesignFile.Name);
                    _analyticsService.TrackEvent("Print page. File ID", labelDesignFile.LabelDesignFileId);
                    _analyticsService.TrackEvent("Print page. Number of Labels", po.TotalLabelCount.ToString());
                    _analyticsService.TrackEvent("Print page. Printer Name", po.SelectedPrinter.PrinterInfo.DriverName);
                }
            }
            catch (Exception ex)
            {
                Registrar.GetInstance().Log.Info(0, ex);
            }
        }

        /// <summary>
        /// This code monochromizes the indicated pictures for only the J7300 printer, since that printer's driver
        /// has no means to drive true color printing with images with transparency, dithered pictures,etc. This is
        /// the only supported way to make sure those images come out grayscale.
        /// </summary>
        /// <param name="driverName"></param>
        /// <param name="design"></param>
        void SetColorPrinterMonochromization(string driverName, PrintEngine.UDF.Design design)
        {
            // Returns at once for every other printer driver.
            if (!PrintEngine.Printing.Common.IsSyranexJ7300Printer(driverName))
                return;

            // For each image entity on the first template region, copy its MonochormizeImage setting
            // to the image entities of the first region that were created from it.

            foreach (var templateEntity in design.TemplateRegions[0].LabelEntities)
            {
                if (templateEntity is ImageEntity templateImageEntity)
                {
                    // Mark all image entities with this name as monochromized.
                    foreach (var labelEntity in design.Regions[0].LabelEntities)
                    {
                        // An entity belongs to a template image when its TemplateObjectId equals
                        // the template entity's ID; only the first template region and the first
                        // label region are matched.
                        if (labelEntity is ImageEntity imageEntity &&
                            templateEntity.ID == labelEntity.TemplateObjectId)
                        {
                            imageEntity.MonochormizeImage = templateImageEntity.MonochormizeImage;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the channel configuration, confirms the configured printer is installed and seeds
        /// the queue status. Configuration problems throw ChannelConfigurationException before the
        /// channel identity, error folder and status fields are set.
        /// </summary>
        public override void Init(ChannelConfigBase channelConfigBase)
        {
            var args = new Dictionary<string, object>
            {
                { "IgnoreDriversWithDirectPrintSupport", PrintEngine.Common.Framework.IgnoreDriversWithDirectPrintSupport.True }
            };

            ChannelConfig cfg = (ChannelConfig)channelConfigBase;
            // Trimmed so surrounding spaces in the configuration do not break the
            // installed-printer match.
            _printerName = cfg.PrinterName.Trim();
            // Null nullable settings count as false.
            _printerDuplicateData = (cfg.PrinterDuplicateData != null && cfg.PrinterDuplicateData.Value);
            _printerSide2Reverse = (cfg.PrinterSide2Reverse != null && cfg.PrinterSide2Reverse.Value);
            _printReverseOrder = cfg.ReverseOrder;
            // A non-empty IPAddress marks an EPlan channel; only channels without one get an error
            // folder below.
            _isEPlanUser = !String.IsNullOrEmpty(cfg.IPAddress);
            Registrar.GetInstance().Log.InfoFormat(0, "Print Label Step Init(), _isEplanUser: {0}, Channel: {1}",
                _isEPlanUser, cfg.ChannelName);

            if (string.IsNullOrEmpty(_printerName))
            {
                throw new ChannelConfigurationException(string.Format(Properties.Resources.PrintLabelsStep_PrinterNameRequiredFormat,
                                                                    cfg.ChannelName));
            }

            // Names starting with ForUnitTest, in any case, skip the installed-printer lookup and
            // everything after it, including the creation of _notificationStatuses.
            if (_printerName.StartsWith(UnitTestPrinterName, StringComparison.InvariantCultureIgnoreCase))
            {
                // only here for unit testing
                return;
            }

            var printers = new Printers();
            printers.RefreshInstalledPrinters(args);
            string printerName = null;
            if (printers.InstalledPrinterNames == null)
            {
                throw new ChannelConfigurationException(string.Format(Properties.Resources.PrintLabelsStep_NoInstalledPrinterListFormat,
                                                                        cfg.ChannelName));
            }
            // Compares case-insensitively and keeps the last installed name that matches; the
            // result only proves the printer exists, and _printerName keeps the configured
            // spelling.
            foreach (var p in printers.InstalledPrinterNames)
            {
                if (_printerName.Equals(p, StringComparison.InvariantCultureIgnoreCase))
                {
                    printerName = p;
                }
            }

            if (String.IsNullOrEmpty(printerName))
            {
                throw new ChannelConfigurationException(string.Format(Properties.Resources.PrintLabelsStep_PrinterNotFoundFormat,
                                                                        _printerName, cfg.ChannelName));
            }

            _channelNumber = cfg.ChannelId;
            _channelName = cfg.ChannelName;
            _channelGuid = cfg.ChannelGuid;

            if (string.IsNullOrEmpty(cfg.IPAddress))
            {
                _errorFolderPath = cfg.ErrorFolderPath;
            }

            _verifyInstalledPart = cfg.VerifyInstalledPart;

            // Dropping parked items makes a re-initialized channel start with no delayed work.
            _delayedWorkItems.Clear();

            // Clear & Reevaluate, we will add what we need
            _notificationStatuses = new Dictionary<string, NotificationStatus>();

            // Startup mode only logs a queue that cannot be read; SendNotifications then runs
            // again, but the Sent flags keep anything already reported from going out twice.
            UpdatePrintQueueChecks(new string[] { _printerName }, NotificationStatusUpdateMode.Startup);
            SendNotifications();
        }

        protected override int? NumberOfWorkQueueChecks
        {
            get
            {
                // Fixed value handed to the base class.
                return 20;
            }
        }

        /// <summary>
        /// Re-polls every tracked queue, then returns at most one parked work item per call: the
        /// first whose printer is no longer tracked or is OK again. Returns null when none is
        /// ready.
        /// </summary>
        protected override WorkItem ProcessInternalWorkItems()
        {
            UpdatePrintQueueChecks(null, NotificationStatusUpdateMode.Refresh);

            try
            {
                foreach (var delayedWorkItem in _delayedWorkItems)
                {
                    string lowerCasePrinterName = delayedWorkItem.PrinterName.ToLowerInvariant();
                    if (!_notificationStatuses.ContainsKey(lowerCasePrinterName))
                    {
                        // Returns right after Remove, so enumeration never continues over the
                        // changed list.
                        _delayedWorkItems.Remove(delayedWorkItem);
                        return delayedWorkItem.WorkItem;
                    }

                    var notificationStatus = _notificationStatuses[lowerCasePrinterName];
                    if (notificationStatus.OK)
                    {
                        _delayedWorkItems.Remove(delayedWorkItem);
                        return delayedWorkItem.WorkItem;
                    }
                }

                return null;
            }
            finally
            {
                // Runs on every exit and drops status entries whose queue had no jobs at the last
                // check and that no parked item still needs, so the tracked set shrinks once a
                // printer is idle.
                var noLongerNeededKeys = new List<string>();

                foreach (var kvp in _notificationStatuses)
                {
                    var printerName = kvp.Key.ToLowerInvariant();
                    bool containsKeyInWorkItems = false;
                    foreach (var delayedWorkItem in _delayedWorkItems)
                    {
                        if (delayedWorkItem.PrinterName.ToLowerInvariant() == printerName)
                        {
                            containsKeyInWorkItems = true;
                            break;
                        }
                    }

                    if (!containsKeyInWorkItems && kvp.Value.Count < 1)
                    {
                        noLongerNeededKeys.Add(printerName);
                    }
                }
                foreach (var noLongerNeededKey in noLongerNeededKeys)
                {
                    _notificationStatuses.Remove(noLongerNeededKey);
                }
            }
        }

        /// <summary>
        /// Parent items pass through unprinted. Regular items print on the channel printer or on
        /// ReprintPrinterName; child items print only when they carry a non-empty
        /// ChildWorkItemPrinterName and otherwise pass through untouched. A null return means
        /// SoPrintAlready delayed the item.
        /// </summary>
        protected override WorkItem ProcessWorkItem(WorkItem workItem)
        {
            // When the WorkItemType field is missing, eItemType keeps its default value, and that
            // value picks the branch below.
            if (workItem.TryGetField("WorkItemType", out WorkItemType eItemType))
            {
                // Do not Print the Parent Workitem
                if (eItemType == WorkItemType.Parent)
                    return workItem;
            }

            LabelDesignFile labelDesignFile = workItem.GetField<LabelDesignFile>("GeneratedLabelFile");

            // Stored in a field for PrintSuperEventAnalytics, so it reflects the most recently
            // processed item.
            workItem.TryGetField("EplanCategory", out _ePlanCategory);

            string fullpathFilename;
            // A reprint uses the original file's name as the print document name; otherwise the
            // input data file's name is used, both without extension.
            if (workItem.HasField("ReprintOriginalFileName"))
            {
                fullpathFilename = workItem.GetField<string>("ReprintOriginalFileName");
            }
            else
            {
                fullpathFilename = workItem.GetField<string>("InputDataFilePath");
            }
            string fileName = Path.GetFileNameWithoutExtension(fullpathFilename);

            if (eItemType == WorkItemType.Regular)
            {
                string printerName = _printerName;

                if (workItem.HasField("ReprintPrinterName"))
                {
                    printerName = workItem.GetField<string>("ReprintPrinterName");
                }

                workItem = SoPrintAlready(workItem, printerName, _printerDuplicateData, _printerSide2Reverse, labelDesignFile, fileName);
                // The null-conditional skips the flag when SoPrintAlready delayed the item.
                workItem?.SetField("ItemPrintedSuccesfully", true);
            }
            else // Child WorkItem
            {
                if (workItem.TryGetField("ChildWorkItemPrinterName", out string childWorkItemPrinterName) &&
                    !string.IsNullOrEmpty(childWorkItemPrinterName))
                {
                    workItem = SoPrintAlready(workItem, childWorkItemPrinterName, _printerDuplicateData, _printerSide2Reverse, labelDesignFile, fileName);
                    workItem?.SetField("ChildWorkItemPrintedSuccesfully", true);
                }
            }

            return workItem;
        }

        public override void PrepareBeforeRun()
        {
            // Must run before printing, because SoPrintAlready queues the print on this thread and
            // waits for it.
            _dispatchThread.Start();
        }

        // Cleanup at the end of a run of in progress work
        public override void CleanupAfterRun()
        {
            DoCleanup();
        }

        // Cleanup before any shutdown
        public override void CleanupBeforeShutDown()
        {
            DoCleanup();
        }

        /// <summary>
        /// Shared by end-of-run and pre-shutdown cleanup; it only stops the dispatch thread, so
        /// parked items and queue status are kept.
        /// </summary>
        private void DoCleanup()
        {
            _dispatchThread.Stop();
        }

        /// <summary>
        /// Check installed part is compatable with current original part loaded in the file. It includes current related parts
        /// that user added to the file with checking from renamed parts set by P&R team.
        /// </summary>
        /// <param name="originalPartInfo">this is parsed from file</param>
        /// <param name="installedPartInfo">Installed in printer</param>
        /// <returns>true of related parts equal with updated parts name</returns>
        private bool DoesInstalledPartMatchWithCurrentRelatedParts(LabelPartInfo originalPartInfo, LabelPartInfo installedPartInfo)
        {
            // Returns false when the file's part has no related parts; otherwise the installed
            // part is valid when the Y-number of any related part is listed as a rename of the
            // installed part's default Y-number.
            var relatedParts = originalPartInfo?.RelatedParts;

            if (relatedParts == null)
                return false;

            var relatedYNumbers = originalPartInfo?.RelatedParts;

            if (relatedYNumbers == null || relatedYNumbers.Count() == 0)
                return false;

            var relatedPartsYNumbers = relatedYNumbers.Select(c => c.YNumber);

            return !IsRelatedPartsMismatchedWithNewYNumber(relatedPartsYNumbers, installedPartInfo?.DefaultYNumber);
        }

        /// <summary>
        /// Compares two sets of y-numbers: (1) the set that comes from the file, and (2) the set that is embedded in the printer
        /// AND adjusted for parts that are indicated to be the same, but renamed.
        /// </summary>
        /// <param name="relatedPartsYNumbers"></param>
        /// <param name="installedPartYNumber"></param>
        /// <returns>Returns true if the sets don't match</returns>
        bool IsRelatedPartsMismatchedWithNewYNumber(IEnumerable<string> relatedPartsYNumbers, string installedPartYNumber)
        {
            // Looks up the installed Y-number, prefixed with Y, in RenamedPartsMap and reports a
            // match (false) as soon as any related Y-number, also prefixed, appears in that list.
            // For example, installed 123 finds key Y123, and a list holding Y456 matches a related
            // part with Y-number 456. No map entry or no hit returns true.
            if (relatedPartsYNumbers == null || relatedPartsYNumbers.Count() == 0) return true;

            if (PrintChannel.RenamedPartsMap.TryGetValue("Y" + installedPartYNumber,
                                                        out List<string> renamedPartsYNumbers))
            {
                foreach (string relatedPartYNumber in relatedPartsYNumbers)
                {
                    if (renamedPartsYNumbers.Any(s => s.Equals("Y" + relatedPartYNumber)))
                        return false;
                }
            }
            return true;
        }
    }
}
