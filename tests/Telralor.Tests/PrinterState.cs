using System.Collections.Generic;
using System.Linq;
using ME.MonitoringEngineShared;
using ME.MonitoringEngineShared.Commands;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.PICL.PiclPrinter;

namespace Telralor.Tests
{
    /// <summary>
    /// A PICL printer's state as the printer reports it. The PICL library's own reader cannot load
    /// under Mono (it carries WPF colour types), so this one reads the records the tests send.
    /// </summary>
    internal class PrinterState : ISyranexPrintUtilityBidiInfo
    {
        /// <summary>
        /// Values are keyed by component and GUID, the same pair as PropertyKey.MatchingKey.
        /// </summary>
        private readonly Dictionary<(string, string), string> _values = new Dictionary<(string, string), string>();

        /// <summary>
        /// An absent key reads as an empty string.
        /// </summary>
        private string Text(PropertyKey key) => _values.TryGetValue(key.MatchingKey, out string value) ? value : string.Empty;
        /// <summary>
        /// Text that does not parse, including an absent key, reads as 0.
        /// </summary>
        private double Number(PropertyKey key) => double.TryParse(Text(key), out double value) ? value : 0;

        public void Refresh(DeviceRecord[] deviceRecords)
        {
            // Failed records are skipped, so they never overwrite the last good value. A later
            // record replaces an earlier one.
            foreach (DeviceRecord record in deviceRecords.Where(r => r.IsSuccess()))
            {
                _values[(record.Component, record.GUID)] = record.Value;
            }
        }

        public IPrinter Owner { get; set; }
        public void ExecutePiclPrinterPropertyOperation(PiclPrinterDataObject dto) { }
        public string LabelLibraryVersion => string.Empty;
        public string FirmwareVersion => Text(PropertyKeys.FirmwareVersionPropertyKey);
        public string SerialNumber => Text(PropertyKeys.SerialNumberPropertyKey);
        public string ProductName => "PICL printer";
        public bool IsAutoAlignComplete => false;
        public bool IsCleanPrintheadsSuccessful => false;
        public bool IsCleanPrintheadsDisabled => false;
        public bool? IsAutoAlignPrintheads => null;
        public bool? CleanPrinthead => null;
        public bool IsAutoAlignProcessError => false;
        public string RemainingSubstratePercent => Text(PropertyKeys.FirmwareDriverSubstrateRemainingPercentPropertyKey);
        public string SubstratePartNumber => Text(PropertyKeys.FirmwareDriverSubstratePartNumberPropertyKey);
        /// <summary>
        /// Fixed values. Only the keyed properties reflect what the printer sent.
        /// </summary>
        public double SubstratePrintableWidth => 4;
        public bool IsSubstrateContinuous => false;
        public int Height => 6000;
        public double TotalLabelSupply => Number(PropertyKeys.FirmwareDriverSubstrateAvailableInTheSubstrateRemainingPropertySUnitsPropertyKey);
        public double SubstrateRemaining => Number(PropertyKeys.FirmwareDriverSubstrateRemainingMilsPropertyKey);
        public string InkRemainingPercentMonoPropertyKey => Text(PropertyKeys.InkRemainingPercentMonoPropertyKey);
        public string InkRemainingPercenCmyPropertyKey => Text(PropertyKeys.InkRemainingPercentCmyPropertyKey);
        public string KPartNumber => string.Empty;
        public string CmyPartNumber => string.Empty;
        public string KSerialNumber => string.Empty;
        public string CmySerialNumber => string.Empty;
        public Dictionary<string, PiclJobData> Jobs { get; } = new Dictionary<string, PiclJobData>();
        public string PrintMode => "Best";
        public string[] AvailablePrintQualityModes => new[] { "Best" };
        public int CurrentPrintingPage => 0;
        /// <summary>
        /// Counts are truncated to whole numbers by the cast, and read as 0 when absent.
        /// </summary>
        public PreviousJobUseCounts PreviousJobUseCounts => new PreviousJobUseCounts
        {
            Mono = (long)Number(PropertyKeys.MonoPreviousJobPropertyKey),
            Cyan = (long)Number(PropertyKeys.CyanPreviousJobPropertyKey),
            Magenta = (long)Number(PropertyKeys.MagentaPreviousJobPropertyKey),
            Yellow = (long)Number(PropertyKeys.YellowPreviousJobPropertyKey)
        };
        public bool UsagePropertiesUpdated { get; set; }
        public bool IsPrintJobComplete => false;
        public string PreviousJobStartTimestamp => Text(PropertyKeys.PreviousJobStartTimestampPropertyKey);
        public double PreviousJobDuration => 12.5;
        public bool IsPrintOnDemandOn => false;
        public string ErrorShortTitle => string.Empty;
        public string ErrorFullTitle => string.Empty;
        public string ErrorSeverity => string.Empty;
    }
}
