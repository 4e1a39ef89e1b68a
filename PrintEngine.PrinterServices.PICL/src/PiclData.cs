/*
 * Holds the latest state a printer reports as device records and exposes it through typed
 * properties. There are two read paths. ReadPiclDeviceRecords routes each successful record by its
 * (Component, GUID) pair into three seeded dictionaries of string, numeric and boolean values, or
 * into per-job entries in the Jobs map. ReadPiclLiteDeviceRecords routes records by ID into
 * private fields and a few of the same string entries. Stored values persist across calls, so each
 * read changes only what its records mention, while IsValid and IsPiclLite describe the most
 * recent read.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Runtime.ExceptionServices;
using ME.MonitoringEngineShared;
using ME.MonitoringEngineShared.Commands;



namespace PrintEngine.PrinterServices.PICL
{
    public class PiclData
    {
        /// <summary>
        /// These flags and texts are written only by ProcessPiclLiteDeviceRecords. A full read
        /// never touches them, so they keep their last Lite values, or their defaults of false and
        /// null, afterwards.
        /// </summary>
        private bool _isCutError;
        private bool _jobPrintingComplete;
        private bool _mediaIsInvalid;
        private bool _substrateRemaingOut;
        private bool _lowPowerError;
        private bool _leadingEdgeError;
        private bool _substrateStallError;
        private bool _substrateOutError;
        private string _fatalError;
        private string _printJobError;
        private bool _headOpenError;
        private string _shutdownTimeoutMin;
        /// <summary>
        /// Backing field for Owner; nothing else in this class reads it.
        /// </summary>
        private IPrinter _owner;

        /// <summary>
        /// Keyed by the job identifier taken from the part of a record GUID before the first colon.
        /// ProcessPiclDeviceRecords adds or updates entries, and nothing in this class removes
        /// them, so jobs accumulate across reads.
        /// </summary>
        readonly Dictionary<string, PiclPrinter.PiclJobData> _jobs = new Dictionary<string, PiclPrinter.PiclJobData>();

        /// <summary>
        /// Every string value a full read can store must be seeded here, because
        /// ProcessPiclDeviceRecords only updates keys already present. The empty-string defaults
        /// are what the getters return before any record arrives. Two entries with an equal
        /// MatchingKey would make the collection initializer throw ArgumentException when the
        /// object is built.
        /// </summary>
        private Dictionary<ValueTuple<string, string>, string> PiclStringProperties { get; set; } = 
	        new Dictionary<ValueTuple<string, string>, string>
	        {
		        {PropertyKeys.FirmwareDriverSubstrateROMIdentifier.MatchingKey, string.Empty},
		        {PropertyKeys.FirmwareDriverSubstratePartNumberPropertyKey.MatchingKey, string.Empty},
		        {PropertyKeys.FirmwareDriverSubstrateYNumberPropertyKey.MatchingKey, string.Empty},
		        {PropertyKeys.FirmwareDriverSubstrateBNumberPropertyKey.MatchingKey, string.Empty},
		        {PropertyKeys.FirmwareDriverSubstrateIsTearoffPropertyKey.MatchingKey, string.Empty},
		        {PropertyKeys.FirmwareDriverReportedUserErrorPropertyKey.MatchingKey, string.Empty},
		        {PropertyKeys.FirmwareVersionPropertyKey.MatchingKey, string.Empty},
		        {PropertyKeys.SerialNumberPropertyKey.MatchingKey, string.Empty},
		        {PropertyKeys.LabelLibraryVersionPropertyKey.MatchingKey, string.Empty},
		        {PropertyKeys.LabelLibraryVersionPropertyKeyS3700.MatchingKey, string.Empty},
		        {PropertyKeys.BluetoothMacAddressPropertyKey.MatchingKey, string.Empty},
                {PropertyKeys.FirmwareDriverSubstrateRemainingPercentPropertyKey.MatchingKey, string.Empty},
		        {PropertyKeys.InkRemainingPercentMonoPropertyKey.MatchingKey, string.Empty},
		        {PropertyKeys.InkRemainingPercentCmyPropertyKey.MatchingKey, string.Empty},
		        {PropertyKeys.PrintQualityModePropertyKey.MatchingKey, string.Empty},
		        {PropertyKeys.InkPartNumberMonoPropertyKey.MatchingKey, string.Empty},
		        {PropertyKeys.InkPartNumberCmyPropertyKey.MatchingKey, string.Empty},
		        {PropertyKeys.ProductNamePropertyKey.MatchingKey, string.Empty},
		        {PropertyKeys.FirmwareDriverRibbonColorPropertyKey.MatchingKey, string.Empty},
		        {PropertyKeys.PrintEngineVersionPropertyKey.MatchingKey, string.Empty},
		        {PropertyKeys.PrintEngineSupportedFontsPropertyKey.MatchingKey, string.Empty},
		        {PropertyKeys.WirelessFwVersionPropertyKey.MatchingKey, string.Empty},
		        {PropertyKeys.PrintheadSerialNumberMonoPropertyKey.MatchingKey, string.Empty},
		        {PropertyKeys.PrintheadSerialNumberCmyPropertyKey.MatchingKey, string.Empty},
				{PropertyKeys.PerMainAndAppsDisplayedErrorShortTitlePropertyKey.MatchingKey, string.Empty},
				{PropertyKeys.PerMainAndAppsDisplayedErrorSeverityPropertyKey.MatchingKey, string.Empty},
				{PropertyKeys.PerMainAndAppsDisplayedErrorBodyPropertyKey.MatchingKey, string.Empty},
				{PropertyKeys.PerMainAndAppsDisplayedErrorRemedyPropertyKey.MatchingKey, string.Empty},
				{PropertyKeys.PreviousJobStartTimestampPropertyKey.MatchingKey, string.Empty},
				{PropertyKeys.PerMainAndAppsDisplayedErrorTitlePropertyKey.MatchingKey, string.Empty},
				{PropertyKeys.UserPostPrintOperationPropertyKey.MatchingKey, string.Empty},
				{PropertyKeys.AvailablePrintQualityModesPropertyKey.MatchingKey, string.Empty }
	        };

		/// <summary>
		/// Follows the same seeding rule as the string map. Every default is false except
		/// DisableCleanPrintheads, which starts true, so IsCleanPrintheadsDisabled reports true
		/// until a record says otherwise.
		/// </summary>
		private Dictionary<ValueTuple<string, string>, bool> PiclBooleanProperties { get; set; }  =
			new Dictionary<ValueTuple<string, string>, bool>
			{
				{PropertyKeys.FirmwareDriverSubstrateIsCustomPropertyKey.MatchingKey, false},
				{PropertyKeys.FirmwareDriverSubstrateIsPreprintedPropertyKey.MatchingKey, false},
				{PropertyKeys.FirmwareDriverSubstrateIsDiecutPropertyKey.MatchingKey, false },
				{PropertyKeys.FirmwareDriverSubstrateIsContinuousPropertyKey.MatchingKey, false },
				{PropertyKeys.FirmwareDriverSubstrateIsGapSensedPropertyKey.MatchingKey, false },
				{PropertyKeys.FirmwareDriverSubstrateIsEdgeNotchedPropertyKey.MatchingKey, false },
				{PropertyKeys.CleanPrintheadPropertyKey.MatchingKey, false },
				{PropertyKeys.CleanPrintheadSuccessfulPropertyKey.MatchingKey, false },
				{PropertyKeys.DisableCleanPrintheadsPropertyKey.MatchingKey, true },
				{PropertyKeys.JobPrintingCompletePropertyKey.MatchingKey, false },
				{PropertyKeys.AutoAlignCompletedPropertyKey.MatchingKey, false },
				{PropertyKeys.AutoAlignPrintheadsPropertyKey.MatchingKey, false},
				{PropertyKeys.UsagePropertiesUpdatedPropertyKey.MatchingKey, false },
				{PropertyKeys.PrintOnDemandTogglePropertyKey.MatchingKey, false },
				{PropertyKeys.AutoAlignProcessErrorPropertyKey.MatchingKey, false },
				{PropertyKeys.JobHandlerPrintPortFlowControlPropertyKey.MatchingKey, false },
				{PropertyKeys.EncodeRfidDataSupportedPropertyKey.MatchingKey, false },
				{PropertyKeys.SubstrateIsRfidMediaPropertyKey.MatchingKey, false }
			};

		/// <summary>
		/// Numbers are stored as double whatever type the getters return. The int, uint and long
		/// casts in the getters drop any fraction, so a stored 12.9 reads as 12 from Height.
		/// </summary>
		private Dictionary<ValueTuple<string, string>, double> PiclNumericProperties { get; set; } =
			new Dictionary<ValueTuple<string, string>, double>
			{
				{PropertyKeys.FirmwareDriverSubstratePrintableWidthPropertyKey.MatchingKey, 0},
				{PropertyKeys.FirmwareDriverSubstrateHeightPropertyKey.MatchingKey, 0},
				{PropertyKeys.FirmwareDriverSubstrateWidthPropertyKey.MatchingKey, 0},
				{PropertyKeys.FirmwareDriverSubstratePartsAcrossPropertyKey.MatchingKey, 0},
				{PropertyKeys.FirmwareDriverSubstrateVerticalGapPropertyKey.MatchingKey, 0},
				{PropertyKeys.FirmwareDriverSubstrateHorizontalGapPropertyKey.MatchingKey, 0},
				{PropertyKeys.FirmwareDriverSubstrateLinerWidthPropertyKey.MatchingKey, 0},
				{PropertyKeys.FirmwareDriverNumberOfAreasPropertyKey.MatchingKey, 0},
				{PropertyKeys.FirmwareDriverRibbonPanelLengthPropertyKey.MatchingKey, 0},
				{PropertyKeys.FirmwareDriverRibbonNumberOfColorsPropertyKey.MatchingKey, 0},
				{PropertyKeys.FirmwareDriverSubstrateRemainingMilsPropertyKey.MatchingKey, 0},
				{PropertyKeys.CurrentPrintingPagePropertyKey.MatchingKey, 0 },
				{PropertyKeys.FirmwareDriverSubstrateAvailableInTheSubstrateRemainingPropertySUnitsPropertyKey.MatchingKey, 0},
				{PropertyKeys.CyanPreviousJobPropertyKey.MatchingKey, 0},
				{PropertyKeys.MagentaPreviousJobPropertyKey.MatchingKey, 0},
				{PropertyKeys.YellowPreviousJobPropertyKey.MatchingKey, 0},
				{PropertyKeys.MonoPreviousJobPropertyKey.MatchingKey, 0},
				{PropertyKeys.SubstratePreviousJobPropertyKey.MatchingKey, 0},
				{PropertyKeys.PostPrintAccessoryTypePropertyKey.MatchingKey, 0 },
				{PropertyKeys.PreviousJobDurationPropertyKey.MatchingKey, 0},
				{PropertyKeys.MaximumPrinterSupportedPrintSpeedPropertyKey.MatchingKey, 0},
				{PropertyKeys.MaximumSmartCellPrintSpeedInMilsPerSecPropertyKey.MatchingKey, 0},
				{PropertyKeys.UserPrintSpeedInMilsPerSecPropertyKey.MatchingKey, 0},
				{PropertyKeys.UserDensityAdjustmentPropertyKey.MatchingKey, 0},
				{PropertyKeys.PrinterAccessoryModePropertyKey.MatchingKey, 0},
				{PropertyKeys.PeelAndPresentModePropertyKey.MatchingKey, 0},
				{PropertyKeys.SubstrateModePropertyKey.MatchingKey, 0},
				{PropertyKeys.DotsPerInchPropertyKey.MatchingKey, 0},
				{PropertyKeys.EndCutterSubAssemblyPropertyKey.MatchingKey, 0}
			};

		public string SubstrateYNumber => PiclStringProperties[PropertyKeys.FirmwareDriverSubstrateYNumberPropertyKey.MatchingKey];

		public string SubstrateBNumber => PiclStringProperties[PropertyKeys.FirmwareDriverSubstrateBNumberPropertyKey.MatchingKey];

		public string SubstratePartNumber => PiclStringProperties[PropertyKeys.FirmwareDriverSubstratePartNumberPropertyKey.MatchingKey];

		public string SubstrateROMIdentifier => PiclStringProperties[PropertyKeys.FirmwareDriverSubstrateROMIdentifier.MatchingKey];

		public bool IsCustomPart => PiclBooleanProperties[PropertyKeys.FirmwareDriverSubstrateIsCustomPropertyKey.MatchingKey];

		public bool IsPrePrinted => PiclBooleanProperties[PropertyKeys.FirmwareDriverSubstrateIsPreprintedPropertyKey.MatchingKey];

		public int Height => (int)PiclNumericProperties[PropertyKeys.FirmwareDriverSubstrateHeightPropertyKey.MatchingKey];

		public int Width => (int)PiclNumericProperties[PropertyKeys.FirmwareDriverSubstrateWidthPropertyKey.MatchingKey];

		public int ColumnPerSheet => (int)PiclNumericProperties[PropertyKeys.FirmwareDriverSubstratePartsAcrossPropertyKey.MatchingKey];

		public int VerticalGap => (int)PiclNumericProperties[PropertyKeys.FirmwareDriverSubstrateVerticalGapPropertyKey.MatchingKey];

		public int HorizontalGap => (int)PiclNumericProperties[PropertyKeys.FirmwareDriverSubstrateHorizontalGapPropertyKey.MatchingKey];

		public int LinerWidth => (int)PiclNumericProperties[PropertyKeys.FirmwareDriverSubstrateLinerWidthPropertyKey.MatchingKey];

		public int PostPrintAccessoryType => (int)PiclNumericProperties[PropertyKeys.PostPrintAccessoryTypePropertyKey.MatchingKey];

		public int EndCutterSubAssembly => (int)PiclNumericProperties[PropertyKeys.EndCutterSubAssemblyPropertyKey.MatchingKey];

		public bool EncodeRfidDataSupported => PiclBooleanProperties[PropertyKeys.EncodeRfidDataSupportedPropertyKey.MatchingKey];

		public bool SubstrateIsRfidMedia => PiclBooleanProperties[PropertyKeys.SubstrateIsRfidMediaPropertyKey.MatchingKey];

		public int DotsPerInch => (int)PiclNumericProperties[PropertyKeys.DotsPerInchPropertyKey.MatchingKey];

		public string UserPostPrintOperation => PiclStringProperties[PropertyKeys.UserPostPrintOperationPropertyKey.MatchingKey];

		/// <summary>
		/// Splits on commas and drops empty pieces but does not trim. For example, "Best,,Normal,"
		/// yields ["Best", "Normal"], "Best, Normal" yields a second item with a leading space, and
		/// the empty default yields an empty array. A new array is built on every access.
		/// </summary>
		public string[] AvailablePrintQualityModes => 
			PiclStringProperties[PropertyKeys.AvailablePrintQualityModesPropertyKey.MatchingKey].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

		public int PrinterAccessoryMode => (int)PiclNumericProperties[PropertyKeys.PrinterAccessoryModePropertyKey.MatchingKey];

		public int PeelAndPresentMode => (int)PiclNumericProperties[PropertyKeys.PeelAndPresentModePropertyKey.MatchingKey];

		public int MaximumPrinterSupportedPrintSpeedInMilsPerSec => (int)PiclNumericProperties[PropertyKeys.MaximumPrinterSupportedPrintSpeedPropertyKey.MatchingKey];

		public int MaximumSmartCellSupportedPrintSpeedInMilsPerSec => (int)PiclNumericProperties[PropertyKeys.MaximumSmartCellPrintSpeedInMilsPerSecPropertyKey.MatchingKey];

		public int UserPrintSpeedInMilsPerSec => (int)PiclNumericProperties[PropertyKeys.UserPrintSpeedInMilsPerSecPropertyKey.MatchingKey];

		public int UserPrintDensityAdjustment => (int)PiclNumericProperties[PropertyKeys.UserDensityAdjustmentPropertyKey.MatchingKey];

		public int SubstrateMode => (int)PiclNumericProperties[PropertyKeys.SubstrateModePropertyKey.MatchingKey];



		public bool IsDieCut => PiclBooleanProperties[PropertyKeys.FirmwareDriverSubstrateIsDiecutPropertyKey.MatchingKey];

		public bool IsContinuous => PiclBooleanProperties[PropertyKeys.FirmwareDriverSubstrateIsContinuousPropertyKey.MatchingKey];

		public bool UsesGapSensor => PiclBooleanProperties[PropertyKeys.FirmwareDriverSubstrateIsGapSensedPropertyKey.MatchingKey];

		public bool UsesNotchSensor => PiclBooleanProperties[PropertyKeys.FirmwareDriverSubstrateIsEdgeNotchedPropertyKey.MatchingKey];

		/// <summary>
		/// Reports the job-handler print-port flow-control boolean under this name.
		/// </summary>
		public bool PrinterMemoryLowThresholdExceeded =>
			PiclBooleanProperties[PropertyKeys.JobHandlerPrintPortFlowControlPropertyKey.MatchingKey];

		public int NumberOfAreas => (int)PiclNumericProperties[PropertyKeys.FirmwareDriverNumberOfAreasPropertyKey.MatchingKey];

		public string ReportedUserError => PiclStringProperties[PropertyKeys.FirmwareDriverReportedUserErrorPropertyKey.MatchingKey];

		public string FirmwareVersion => PiclStringProperties[PropertyKeys.FirmwareVersionPropertyKey.MatchingKey];

		public string SerialNumber => PiclStringProperties[PropertyKeys.SerialNumberPropertyKey.MatchingKey];

		public string LabelLibraryFileVersion
		{
			get
			{
				// Prefers the primary label-library key. When that value is null, empty or
				// whitespace, the S3700 key is returned instead, even if it is empty too.
				if (!string.IsNullOrWhiteSpace(PiclStringProperties[PropertyKeys.LabelLibraryVersionPropertyKey.MatchingKey]))
				{
					return PiclStringProperties[PropertyKeys.LabelLibraryVersionPropertyKey.MatchingKey];
				}
				return PiclStringProperties[PropertyKeys.LabelLibraryVersionPropertyKeyS3700.MatchingKey];
			}
		}

		public string PrintEngineVersion => PiclStringProperties[PropertyKeys.PrintEngineVersionPropertyKey.MatchingKey];

		public string PrintEngineSupportedFonts => PiclStringProperties[PropertyKeys.PrintEngineSupportedFontsPropertyKey.MatchingKey];

		public uint SubstratePrintableWidth => (uint)PiclNumericProperties[PropertyKeys.FirmwareDriverSubstratePrintableWidthPropertyKey.MatchingKey];

		public uint NumberOfPanelRibbonColors => (uint)PiclNumericProperties[PropertyKeys.FirmwareDriverRibbonNumberOfColorsPropertyKey.MatchingKey];

		public int RibbonPanelLength => (int)PiclNumericProperties[PropertyKeys.FirmwareDriverRibbonPanelLengthPropertyKey.MatchingKey];

		public string ErrorShortTitle => PiclStringProperties[PropertyKeys.PerMainAndAppsDisplayedErrorShortTitlePropertyKey.MatchingKey];

		public string ErrorFullTitle => PiclStringProperties[PropertyKeys.PerMainAndAppsDisplayedErrorTitlePropertyKey.MatchingKey];

		public string ErrorSeverity => PiclStringProperties[PropertyKeys.PerMainAndAppsDisplayedErrorSeverityPropertyKey.MatchingKey];

		public bool? FirmwareDriverSubstrateIsTearoff
		{
			get
			{
				// Has three outcomes: null while the stored string is blank, true when it equals
				// "true" in any letter case (so "True" gives true), and false for any other text
				// such as "yes" or "1".
				if (!string.IsNullOrWhiteSpace(PiclStringProperties[PropertyKeys.FirmwareDriverSubstrateIsTearoffPropertyKey.MatchingKey]))
					return PiclStringProperties[PropertyKeys.FirmwareDriverSubstrateIsTearoffPropertyKey.MatchingKey].ToLower() == "true";
				return null;
			}
		}

		public string BluetoothMacAddress => PiclStringProperties[PropertyKeys.BluetoothMacAddressPropertyKey.MatchingKey];

		public string WirelessFwVersion => PiclStringProperties[PropertyKeys.WirelessFwVersionPropertyKey.MatchingKey];

		/// <summary>
		/// Set false at the start of each read. It becomes true only when the record array was
		/// non-null and non-empty and processing finished without throwing.
		/// </summary>
		public bool IsValid { get; internal set; }

		public string RemainingSubstratePercent => PiclStringProperties[PropertyKeys.FirmwareDriverSubstrateRemainingPercentPropertyKey.MatchingKey];

		public string InkRemainingPercentMonoPropertyKey => PiclStringProperties[PropertyKeys.InkRemainingPercentMonoPropertyKey.MatchingKey];

		public string InkRemainingPercentCmyPropertyKey => PiclStringProperties[PropertyKeys.InkRemainingPercentCmyPropertyKey.MatchingKey];

		/// <summary>
		/// Nullable only in type: the value comes from a bool entry, so it is never null.
		/// </summary>
		public bool? CleanPrinthead => PiclBooleanProperties[PropertyKeys.CleanPrintheadPropertyKey.MatchingKey];

		public string PrintMode => PiclStringProperties[PropertyKeys.PrintQualityModePropertyKey.MatchingKey];

		public bool IsPrintJobComplete => PiclBooleanProperties[PropertyKeys.JobPrintingCompletePropertyKey.MatchingKey];

		public string KPartNumber => PiclStringProperties[PropertyKeys.InkPartNumberMonoPropertyKey.MatchingKey];

		public string CmyPartNumber => PiclStringProperties[PropertyKeys.InkPartNumberCmyPropertyKey.MatchingKey];

		public string KSerialNumber => PiclStringProperties[PropertyKeys.PrintheadSerialNumberMonoPropertyKey.MatchingKey];

		public string CmySerialNumber => PiclStringProperties[PropertyKeys.PrintheadSerialNumberCmyPropertyKey.MatchingKey];

		/// <summary>
		/// Returns the live dictionary, not a copy. Callers see later reads' changes, and any
		/// change they make alters this instance's job data.
		/// </summary>
		public Dictionary<string, PiclPrinter.PiclJobData> Jobs => _jobs;

		public string ProductName => PiclStringProperties[PropertyKeys.ProductNamePropertyKey.MatchingKey];

		/// <summary>
		/// Returned as the raw stored double, with no cast.
		/// </summary>
		public double SubstrateRemaining => PiclNumericProperties[PropertyKeys.FirmwareDriverSubstrateRemainingMilsPropertyKey.MatchingKey];

		public string RibbonColor => PiclStringProperties[PropertyKeys.FirmwareDriverRibbonColorPropertyKey.MatchingKey];

		/// <summary>
		/// Builds a new snapshot object on each access, casting each stored double to long so
		/// fractions are dropped.
		/// </summary>
		public PiclPrinter.PreviousJobUseCounts PreviousJobUseCounts =>
			new PiclPrinter.PreviousJobUseCounts()
			{
				Cyan = (long)PiclNumericProperties[PropertyKeys.CyanPreviousJobPropertyKey.MatchingKey],
				Magenta = (long)PiclNumericProperties[PropertyKeys.MagentaPreviousJobPropertyKey.MatchingKey],
				Yellow = (long)PiclNumericProperties[PropertyKeys.YellowPreviousJobPropertyKey.MatchingKey],
				Mono = (long)PiclNumericProperties[PropertyKeys.MonoPreviousJobPropertyKey.MatchingKey],
				Substrate = (long)PiclNumericProperties[PropertyKeys.SubstratePreviousJobPropertyKey.MatchingKey],
			};

		public bool UsagePropertiesUpdated
		{
			// This is the only dictionary-backed property with a setter. A caller can reset the
			// flag, and a later successful record for the same key overwrites it again.
			get => PiclBooleanProperties[PropertyKeys.UsagePropertiesUpdatedPropertyKey.MatchingKey];
			set => PiclBooleanProperties[PropertyKeys.UsagePropertiesUpdatedPropertyKey.MatchingKey] = value;
		}

		public string PreviousJobStartTimestamp => PiclStringProperties[PropertyKeys.PreviousJobStartTimestampPropertyKey.MatchingKey];

		public double PreviousJobDuration => PiclNumericProperties[PropertyKeys.PreviousJobDurationPropertyKey.MatchingKey];

		/// <summary>
		/// Reads the substrate-available entry as a raw double.
		/// </summary>
		public double TotalLabelSupply => PiclNumericProperties[PropertyKeys.FirmwareDriverSubstrateAvailableInTheSubstrateRemainingPropertySUnitsPropertyKey.MatchingKey];

		public int CurrentPrintingPage => (int) PiclNumericProperties[PropertyKeys.CurrentPrintingPagePropertyKey.MatchingKey];

		public bool IsAutoAlignComplete => PiclBooleanProperties[PropertyKeys.AutoAlignCompletedPropertyKey.MatchingKey];

		/// <summary>
		/// Never null, since it wraps a bool entry.
		/// </summary>
		public bool? IsAutoAlignPrintheads => PiclBooleanProperties[PropertyKeys.AutoAlignPrintheadsPropertyKey.MatchingKey];

		public bool IsAutoAlignProcessError => PiclBooleanProperties[PropertyKeys.AutoAlignProcessErrorPropertyKey.MatchingKey];

		public bool IsCleanPrintheadsSuccessful => PiclBooleanProperties[PropertyKeys.CleanPrintheadSuccessfulPropertyKey.MatchingKey];

		public bool IsCleanPrintheadsDisabled => PiclBooleanProperties[PropertyKeys.DisableCleanPrintheadsPropertyKey.MatchingKey];

		public bool IsPrintOnDemandOn => PiclBooleanProperties[PropertyKeys.PrintOnDemandTogglePropertyKey.MatchingKey];

		/// <summary>
		/// True after the most recent ReadPiclLiteDeviceRecords call and false after
		/// ReadPiclDeviceRecords. It is set before the empty-input check, so it changes even when
		/// nothing is read.
		/// </summary>
		public bool IsPiclLite { get; internal set; }

		/// <summary>
		/// These getters expose the fields that only the Lite read path fills.
		/// </summary>
		public bool IsCutError => _isCutError;

		public bool JobPrintingComplete => _jobPrintingComplete;

		public bool MediaIsInvalid => _mediaIsInvalid;

		public bool SubtrateRemaingOut => _substrateRemaingOut;

		public bool LowPowerError => _lowPowerError;

		public bool LeadingEdgeError => _leadingEdgeError;

		public bool SubstrateStallError => _substrateStallError;

		public bool SubtrateOutError => _substrateOutError;

		public string FatalError => _fatalError;

		public string PrintJobError => _printJobError;

		public bool HeadOpenError => _headOpenError;

		public string ShutdownTimeoutMin => _shutdownTimeoutMin;

		/// <summary>
		/// Plain get and set with no validation.
		/// </summary>
		public IPrinter Owner
		{
			get => _owner;
			set => _owner = value;
		}

		[Obsolete("ReadDeviceRecords is deprecated, use ReadPiclDeviceRecords instead.")]
		public void ReadDeviceRecords(CollectedDeviceRecords collectedDeviceRecords, out bool ok)
		{
			// Forwards unchanged, including the out flag.
			ReadPiclDeviceRecords(collectedDeviceRecords, out ok);
		}

		public void ReadPiclDeviceRecords(CollectedDeviceRecords collectedDeviceRecords, out bool ok)
		{
			// Cleared first, so a null or empty input, or an exception during processing, leaves
			// both IsValid and ok false.
			IsValid = ok = false;
			IsPiclLite = false;
			// Returns early when the container or its array is null, or the array is empty,
			// leaving earlier stored values untouched. The brace block after this line is an
			// ordinary scope that runs only when records exist.
			if (collectedDeviceRecords?.DeviceRecords == null || collectedDeviceRecords.DeviceRecords.Length < 1) return;
			{
				ProcessPiclDeviceRecords(collectedDeviceRecords.DeviceRecords);

				// Reached only if processing did not throw. Records that fail or match no key do
				// not make ok false.
				IsValid = ok = true;
			}
		}

		/// <summary>
		/// Can be called directly without changing IsValid. Records are applied in array order, so
		/// a later record for the same key overwrites an earlier one. Lookup tries the string map,
		/// then the numeric map, then the boolean map by the exact (Component, GUID) pair, and only
		/// then the colon-split fallback.
		/// </summary>
		public void ProcessPiclDeviceRecords(DeviceRecord[] deviceRecords)
		{
			foreach (var record in deviceRecords)
			{
				// Records that fail IsSuccess are skipped entirely and leave the stored values as
				// they were.
				if (record.IsSuccess())
				{
					if (PiclStringProperties.ContainsKey((record.Component, record.GUID)))
					{
						PiclStringProperties[(record.Component, record.GUID)] = record.Value;
					}
					else if (PiclNumericProperties.ContainsKey((record.Component, record.GUID)))
					{
						// A value that double.TryParse rejects keeps the old number rather than
						// resetting to 0. For example, "abc" after a stored 40 leaves 40. Parsing
						// uses the current culture.
						PiclNumericProperties[(record.Component, record.GUID)] = double.TryParse(record.Value, out var d) ? d : PiclNumericProperties[(record.Component, record.GUID)];
					}
					else if (PiclBooleanProperties.ContainsKey((record.Component, record.GUID)))
					{
						// bool.TryParse accepts only true or false in any case, with surrounding
						// whitespace allowed. A value such as "1" or "yes" leaves the old value.
						PiclBooleanProperties[(record.Component, record.GUID)] = bool.TryParse(record.Value, out var b) ? b : PiclBooleanProperties[(record.Component, record.GUID)];
					}
					else
					{
						// For unseeded pairs the GUID is split on every colon: "job7:prop" gives
						// tokens[0] "job7" and tokens[1] "prop", and any further segments are
						// ignored. A GUID with no colon gives one token, so the record is dropped.
						var tokens = record.GUID.Split(new char[] { ':' });
						if (tokens.Length >= 2)
						{
							// Lets a string property arrive with a prefix before its GUID. Only
							// the string map is checked this way, not the numeric or boolean maps.
							if (PiclStringProperties.ContainsKey((record.Component, tokens[1])))
							{
								PiclStringProperties[(record.Component, tokens[1])] = record.Value;
							}
							else if (PropertyKeys.PrintSpoolerJobNamePropertyKey.Matches(record.Component, record.GUID) && !string.IsNullOrWhiteSpace(tokens[0]))
							{
								// A job's fields can arrive in any order. The first record for an
								// identifier creates the entry with only that field set, and later
								// records update it.
								if (_jobs.ContainsKey(tokens[0]))
								{
									_jobs[tokens[0]].Name = record.Value;
								}
								else
								{
									_jobs.Add(tokens[0], new PiclPrinter.PiclJobData { Name = record.Value });
								}
							}
							else if (PropertyKeys.PrintSpoolerNumberOfPagesPropertyKey.Matches(record.Component, record.GUID) && !string.IsNullOrWhiteSpace(tokens[0]))
							{
								// An unparsable page count is stored as 0, unlike the numeric map,
								// which keeps its old value on a parse failure.
								var pageCount = int.TryParse(record.Value, out var i) ? i : 0;
								if (_jobs.ContainsKey(tokens[0]))
								{
									_jobs[tokens[0]].PageCount = pageCount;
								}
								else
								{
									_jobs.Add(tokens[0], new PiclPrinter.PiclJobData { PageCount = pageCount });
								}

							}
							else if (PropertyKeys.PrintSpoolerExternalJobStatusPropertyKey.Matches(record.Component, record.GUID) && !string.IsNullOrWhiteSpace(tokens[0]))
							{
								if (_jobs.ContainsKey(tokens[0]))
								{
									_jobs[tokens[0]].Status = record.Value;
								}
								else
								{
									_jobs.Add(tokens[0], new PiclPrinter.PiclJobData { Status = record.Value });
								}
							}
							else if (PropertyKeys.PrintSpoolerPrintJobQueuePositionPropertyKey.Matches(record.Component, record.GUID) && !string.IsNullOrWhiteSpace(tokens[0]))
							{
								// The fallback is one past the highest position among all known
								// jobs, including this job if it already exists, or 0 when there
								// are none. For example, positions 0 and 4 give 5. It is computed
								// before any add and used only if the value does not parse as an
								// int.
								var nextPos = _jobs.Count > 0 ? _jobs.Values.Max(job => job.QueuePosition) + 1 : 0;
								var queuePosition = int.TryParse(record.Value, out var pos) ? pos : nextPos;
								if (_jobs.ContainsKey(tokens[0]))
								{
									_jobs[tokens[0]].QueuePosition = queuePosition;
								}
								else
								{
									_jobs.Add(tokens[0], new PiclPrinter.PiclJobData { QueuePosition = queuePosition });
								}

							}
							else if (PropertyKeys.PrintSpoolerJobTimePropertyKey.Matches(record.Component, record.GUID) && !string.IsNullOrWhiteSpace(tokens[0]))
							{
								if (_jobs.ContainsKey(tokens[0]))
								{
									// Time parsing is delegated to ParseTime for both existing and
									// newly created jobs.
									_jobs[tokens[0]].ParseTime(record.Value);
								}
								else
								{
									var newJob = new PiclPrinter.PiclJobData();
									newJob.ParseTime(record.Value);
									_jobs.Add(tokens[0], newJob);
								}
							}
						}
					}

				}
			}
		}

		public void ReadPiclLiteDeviceRecords(CollectedDeviceRecords collectedDeviceRecords, out bool ok)
		{
			IsValid = ok = false;
			// Mirrors ReadPiclDeviceRecords but marks the data as Lite. The same reset-first and
			// early-return rules apply to IsValid and ok.
			IsPiclLite = true;
			if (collectedDeviceRecords?.DeviceRecords == null || collectedDeviceRecords.DeviceRecords.Length < 1) return;
			{
				ProcessPiclLiteDeviceRecords(collectedDeviceRecords.DeviceRecords);

				IsValid = ok = true;
			}
		}
		/// <summary>
		/// Can be called directly without changing IsValid or IsPiclLite. Records that fail
		/// IsSuccess are skipped, and records are applied in array order.
		/// </summary>
		public void ProcessPiclLiteDeviceRecords(DeviceRecord[] deviceRecords)
		{
			foreach (var record in deviceRecords)
			{
				if (record.IsSuccess())
				{
					// Dispatches on record.ID rather than on Component and GUID. IDs not listed
					// are ignored, and a later record with the same ID overwrites an earlier one.
					switch (record.ID)
					{
						// Convert.ToBoolean returns false for a null string and accepts true or
						// false in any case. Any other text throws FormatException, which stops
						// processing of the remaining records and, through the Read method, leaves
						// IsValid false.
						case "0005": _isCutError = Convert.ToBoolean(record.Value); break;
						case "001C": _substrateRemaingOut = Convert.ToBoolean(record.Value); break;
						case "0025": _substrateOutError = Convert.ToBoolean(record.Value); break;
						// Error, timeout and similar values are kept as raw strings with no
						// parsing.
						case "0006": _fatalError = record.Value; break;
						case "0009": _printJobError = record.Value; break;
						case "0021": _lowPowerError = Convert.ToBoolean(record.Value); break;
						case "0066": _headOpenError = Convert.ToBoolean(record.Value); break;
						case "000A": _mediaIsInvalid = Convert.ToBoolean(record.Value); break;
						case "0061": _substrateStallError = Convert.ToBoolean(record.Value); break;
						case "005A": _leadingEdgeError = Convert.ToBoolean(record.Value); break;
						case "001F": _jobPrintingComplete = Convert.ToBoolean(record.Value); break;
						case "0026": _shutdownTimeoutMin = record.Value; break;
						// These five IDs write into the shared string map. As a result,
						// FirmwareVersion, SerialNumber, SubstrateYNumber, SubstratePartNumber and
						// RemainingSubstratePercent return data after either kind of read.
						case "0020": PiclStringProperties[PropertyKeys.FirmwareVersionPropertyKey.MatchingKey] = record.Value; break;
						case "0008": PiclStringProperties[PropertyKeys.SerialNumberPropertyKey.MatchingKey] = record.Value; break;
						case "004D": PiclStringProperties[PropertyKeys.FirmwareDriverSubstrateYNumberPropertyKey.MatchingKey] = record.Value; break;
						case "007D": PiclStringProperties[PropertyKeys.FirmwareDriverSubstratePartNumberPropertyKey.MatchingKey] = record.Value; break;
						case "0016": PiclStringProperties[PropertyKeys.FirmwareDriverSubstrateRemainingPercentPropertyKey.MatchingKey] = record.Value; break;
					}
				}
			}
		}
	}
}
