using ME.MonitoringEngineShared.Commands;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.PICL.PiclPrinter;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TELRALOR.Common.Extensions;
using TELRALOR.Common.Interfaces;
using TELRALOR.Common.Interfaces.PrinterCommunications;
using TELRALOR.Common.Objects.Enums;
using TELRALOR.Common.Objects.Events.Args;
using TELRALOR.Common.PrinterCommunications;

namespace TELRALOR.Common.Objects.Printer
{
    /// <summary>
    /// The utility's record of one printer: its printer object, the state read from its PICL
    /// property updates, and the PICL clients that talk to it. Two records are equal when they
    /// name the same printer.
    /// </summary>
    public class PrinterInfo : IEquatable<PrinterInfo>
    {
        /// <summary>
        /// Cancelled when SetupPiclClients replaces the clients, which signals the subscription and
        /// health check started with its token.
        /// </summary>
        private CancellationTokenSource _clientsCancellation;
        private ISyranexPrintUtilityBidiInfo _bidiInfo;

        public string PrinterName { get; set; }
        public string DriverPrinterName { get; set; }

        /// <summary>
        /// The printer's serial number, once its properties have been read.
        /// </summary>
        public string PrinterID { get; set; }

        /// <summary>
        /// One physical printer's identity (network host or USB serial number), shared by every
        /// name it is listed under.
        /// </summary>
        public string PrinterListID { get; set; }
        /// <summary>
        /// Uses the default comparer, which is case-sensitive, while Equals compares PrinterName
        /// ignoring case.
        /// </summary>
        public HashSet<string> PrinterAliases { get; } = new HashSet<string>();
        public bool ShouldTrackAnalytics { get; set; }
        public bool ShouldLogConnectionError { get; set; } = true;
        /// <summary>
        /// Null until the first property update or Reset. A property update sets it to true and
        /// Reset sets it to false.
        /// </summary>
        public bool? IsConnected { get; set; }

        public IPrinter Printer { get; set; }

        /// <summary>
        /// The printer's PICL properties, refreshed from each property update.
        /// </summary>
        public ISyranexPrintUtilityBidiInfo BidiInfo
        {
            // Cached on the first non-null read. While Printer is null, or its info is not
            // ISyranexPrintUtilityBidiInfo, it stays null and is looked up again on the next read.
            // Assigning a new Printer later does not replace a cached value.
            get => _bidiInfo ??= Printer?.BidirectionalInfo as ISyranexPrintUtilityBidiInfo;
            set => _bidiInfo = value;
        }

        public PrinterInfoModelButton ModelButton { get; set; }
        public IPiclClient PropertiesPiclClient { get; private set; }
        public IPiclClient HealthCheckPiclClient { get; private set; }
        public IPiclClient UploadPiclClient { get; private set; }

        public PiclJobData StreamingJob { get; set; }
        public PiclJobData LastCompletedJob { get; set; }
        public bool UsageCountsUpdated { get; set; }
        public DateTime? PreviousJobStartTime { get; private set; }

        public bool IsAlignPrintheadsComplete { get; private set; }
        public bool IsCleanPrintheadsComplete { get; private set; }
        /// <summary>
        /// Starts true, so cleaning counts as unavailable until a property update says otherwise.
        /// </summary>
        public bool IsCleanPrintheadsDisabled { get; private set; } = true;

        /// <summary>
        /// Holds one entry per LevelTypes value, all starting at 0, so indexing by any defined
        /// level never throws.
        /// </summary>
        public Dictionary<LevelTypes, int> LevelsRemaining { get; } = NewLevels();
        /// <summary>
        /// Empty rather than null, so bindings and loops can enumerate it before the first update.
        /// </summary>
        public PrintJobStatusInformation[] Jobs { get; private set; } = new PrintJobStatusInformation[0];
        public AboutInformation AboutInformation { get; private set; } = new AboutInformation();
        public IPartsInfo InstalledParts { get; private set; } = new InstalledPartsInfo();

        /// <summary>
        /// Works out PrinterListID from the printer object.
        /// </summary>
        public async Task CalculatePrinterListID()
        {
            // The network or USB lookup runs on a thread-pool thread. PrinterListID and
            // PrinterAliases are written from that thread.
            await Task.Run(() =>
            {
                var helper = new NetworkHelper();
                if (helper.IsNetworkPrinter(Printer))
                {
                    PrinterListID = helper.HostName;
                }
                else
                {
                    helper.GetUsbInformation(Printer, out _, out string serialNumber, out _, out _, out _, out _, out _);
                    PrinterListID = serialNumber;
                }

                // With no host name or serial number, for example a USB printer reporting a blank
                // serial, the printer name stands in as the identity.
                if (string.IsNullOrWhiteSpace(PrinterListID))
                {
                    PrinterListID = PrinterName;
                }
                // Calling this more than once adds nothing new, because the set ignores repeats.
                PrinterAliases.Add(PrinterName);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Replaces the PICL clients: one subscribed to property updates, one keeping the
        /// connection alive, and one for file uploads. Earlier clients are stopped first.
        /// </summary>
        public void SetupPiclClients(IEventAggregator eventAggregator)
        {
            // The old token is cancelled before the old clients are disposed, so work started with
            // it is signalled to stop first.
            _clientsCancellation?.Cancel();
            PropertiesPiclClient?.Dispose();
            HealthCheckPiclClient?.Dispose();
            UploadPiclClient?.Dispose();

            _clientsCancellation = new CancellationTokenSource();
            CancellationToken token = _clientsCancellation.Token;
            // Three separate clients are created, so subscription, health checks and uploads never
            // share one client.
            PropertiesPiclClient = PiclClientFactory.Create(this, eventAggregator);
            HealthCheckPiclClient = PiclClientFactory.Create(this, eventAggregator);
            UploadPiclClient = PiclClientFactory.Create(this, eventAggregator);

            // The returned tasks are discarded. This method returns without waiting for them and
            // does not observe their failures.
            _ = PropertiesPiclClient.Subscribe(token);
            _ = HealthCheckPiclClient.BeginHealthCheck(token);
        }

        /// <summary>
        /// Reads a property update into this record and marks the groups it touches. True when
        /// this update first identifies a printer whose connection is still to be reported.
        /// </summary>
        public bool UpdatePropertiesFromBidi(DeviceRecord[] deviceRecords, FunctionalGroupUpdateEventArgs args)
        {
            ISyranexPrintUtilityBidiInfo bidi = BidiInfo;
            // When there is no bidi info or no records, nothing changes, args is left untouched
            // and the result is false.
            if (bidi == null || deviceRecords == null)
            {
                return false;
            }

            bidi.Refresh(deviceRecords);
            IsConnected = true;

            // A blank serial number in this update keeps the PrinterID already known.
            if (!string.IsNullOrWhiteSpace(bidi.SerialNumber))
            {
                PrinterID = bidi.SerialNumber;
            }

            // For example, "42.6" becomes 43 and "42.5" becomes 42 (Math.Round rounds to even).
            // Null or unparsable text gives 0.
            LevelsRemaining[LevelTypes.K] = ToLevel(bidi.InkRemainingPercentMonoPropertyKey);
            LevelsRemaining[LevelTypes.CMY] = ToLevel(bidi.InkRemainingPercenCmyPropertyKey);
            LevelsRemaining[LevelTypes.Label] = ToLevel(bidi.RemainingSubstratePercent);

            IsAlignPrintheadsComplete = bidi.IsAutoAlignComplete;
            IsCleanPrintheadsComplete = bidi.IsCleanPrintheadsSuccessful;
            IsCleanPrintheadsDisabled = bidi.IsCleanPrintheadsDisabled;

            // A blank timestamp becomes null; otherwise the text is read as Unix time.
            PreviousJobStartTime = string.IsNullOrWhiteSpace(bidi.PreviousJobStartTimestamp)
                ? (DateTime?)null
                : bidi.PreviousJobStartTimestamp.ToDateTimeFromUnix();

            // A null job map gives an empty queue. Jobs are ordered by QueuePosition. PrintMode
            // and IsPrintOnDemand are printer-wide values, copied the same onto every job.
            Jobs = (bidi.Jobs ?? new Dictionary<string, PiclJobData>()).Values
                .OrderBy(j => j.QueuePosition)
                .Select(j => new PrintJobStatusInformation
                {
                    FileToPrintName = j.Name,
                    Status = j.Status,
                    LabelQuantity = j.PageCount,
                    PrintMode = bidi.PrintMode,
                    IsActiveJob = j.IsPrinting || j.IsStreaming,
                    QueuePosition = j.QueuePosition,
                    IsPrintOnDemand = bidi.IsPrintOnDemandOn
                })
                .ToArray();

            // New objects are built on each update instead of mutating the old ones. A view keeps
            // showing the old object until it reads the property again. AppVersion is this
            // assembly's version.
            AboutInformation = new AboutInformation
            {
                PrintDriverName = Printer?.PrinterInfo?.DriverName,
                PrintDriverVersion = DriverPrinterName?.GetDriverVersion(),
                FirmwareVersion = bidi.FirmwareVersion,
                LabelLibraryVersion = bidi.LabelLibraryVersion,
                PrinterSerialNumber = bidi.SerialNumber,
                AppVersion = typeof(PrinterInfo).Assembly.GetName().Version.ToString()
            };

            InstalledParts = new InstalledPartsInfo
            {
                LabelSupplyId = bidi.SubstratePartNumber,
                KCartridgeNumber = bidi.KPartNumber,
                CmyCartridgeNumber = bidi.CmyPartNumber,
                KSerialNumber = bidi.KSerialNumber,
                CmySerialNumber = bidi.CmySerialNumber
            };

            // Every update that gets this far marks all four groups, whatever properties actually
            // changed.
            args.NotificationsGroup = true;
            args.FuelGaugesGroup = true;
            args.PrintCalculatorGroup = true;
            args.MaintenanceGroup = true;

            // True on every update while ShouldTrackAnalytics is set and a PrinterID is known.
            // Nothing here clears ShouldTrackAnalytics.
            return ShouldTrackAnalytics && !string.IsNullOrWhiteSpace(PrinterID);
        }

        /// <summary>
        /// The page to send next for a print-on-demand job.
        /// </summary>
        public int GetNextPrintOnDemandPage() => (BidiInfo?.CurrentPrintingPage ?? -1) + 1;

        /// <summary>
        /// Forgets the state read from the printer after it disconnected.
        /// </summary>
        public void Reset()
        {
            // Only the state below is cleared. Identity, aliases, clients, BidiInfo,
            // AboutInformation, InstalledParts and the printhead flags keep their last values.
            IsConnected = false;
            Jobs = new PrintJobStatusInformation[0];
            // The keys are copied first, so the dictionary is not written while its key collection
            // is being enumerated.
            foreach (LevelTypes level in LevelsRemaining.Keys.ToArray())
            {
                LevelsRemaining[level] = 0;
            }
            StreamingJob = null;
            LastCompletedJob = null;
            UsageCountsUpdated = false;
        }

        /// <summary>
        /// Equality uses PrinterName ignoring case and ignores PrinterListID. Two names for the
        /// same physical printer are therefore different records.
        /// </summary>
        public bool Equals(PrinterInfo other) =>
            other != null && string.Equals(PrinterName, other.PrinterName, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => Equals(obj as PrinterInfo);

        /// <summary>
        /// Upper-casing keeps the hash consistent with the case-insensitive Equals. Records with a
        /// null name hash to 0 and compare equal.
        /// </summary>
        public override int GetHashCode() => PrinterName?.ToUpperInvariant().GetHashCode() ?? 0;

        public override string ToString() => PrinterName;

        private static int ToLevel(string percent) =>
            double.TryParse(percent, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double value)
                ? (int)Math.Round(value)
                : 0;

        private static Dictionary<LevelTypes, int> NewLevels() =>
            Enum.GetValues(typeof(LevelTypes)).Cast<LevelTypes>().ToDictionary(l => l, _ => 0);
    }
}
