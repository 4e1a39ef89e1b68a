/*
 * Reads a PICL printer's status and substrate data and runs single commands on it. Refresh fetches
 * device records through PiclBidiManager into a PiclData object, and nearly every public property
 * simply reads that object. ExecutePiclPrinterPropertyOperation sends one request over a separate
 * PICL-query connection. It waits on static ManualResetEvents that every instance shares, and then
 * parses the single reply into the PiclPrinterDataObject it was given. For a custom part, the
 * printer's substrate and area properties are collected into CustomPartSubstrateValues and checked
 * before a LabelPartInfo is built. Owner must be set before any method that talks to the printer,
 * because they read its name, driver name and app.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using PICLSharp;
using PICLSharp.PropertyStructs.Picl;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.LabelPartsDB;
using PrintEngine.Logging;
using PrintEngine.Common.Framework.Properties;
using ME.MonitoringEngineShared;
using ME.MonitoringEngineShared.Commands;
using PrintEngine.Common.Framework;
using static PrintEngine.Common.Framework.Constants;
using PrintEngine.PrinterServices.PICL.PiclPrinter;
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace PrintEngine.PrinterServices.PICL
{
    /// <summary>
    /// Serves two kinds of data. Cached bidi data sits in _piclData, which Refresh replaces or
    /// updates. Per-call operation results go back into the caller's PiclPrinterDataObject. The
    /// query events are static, so operations started from different instances at the same time
    /// share the same signals.
    /// </summary>
    public class piclBidirectionalInfo : IBidirectionalInformation, IAeppPrintEngineInfo, PiclPrinter.ISyranexPrintUtilityBidiInfo
    {
        #region Picl Connection Names
        /// <summary>
        /// Compared against Owner.AppInvoking in GetPiclSubscriptionMode. Together with
        /// DataPipelineAppName it decides whether some driver models get all properties once
        /// instead of subscribing to them.
        /// </summary>
        private const string NetworkPrintersAppName = "NetworkPrinters";

        private const string DataPipelineAppName = "DataPipeline";
        #endregion

        #region Picl Property Get GUIDs

        /// <summary>
        /// Built on first use and then reused. It holds one get request for every public static
        /// PropertyKey field declared on PropertyKeys. ExecutePiclGetMultipleRequest falls back to
        /// it when the caller names no properties of its own, so a multiple-get with no list asks
        /// for every mapped key.
        /// </summary>
        private static readonly System.Lazy<List<PropertyGetRequest>> _cachedAllMappedPropertyGetRequests = new System.Lazy<List<PropertyGetRequest>>(() =>
            {
                var response = new List<PropertyGetRequest>();

                // Only fields whose declared type is exactly PropertyKey pass this filter. Fields
                // typed as a derived class or as another key type are left out of the cached list.
                var allPropertyKeys = typeof(PropertyKeys)
                    .GetFields(BindingFlags.Public | BindingFlags.Static)
                    .Where(f => f.FieldType == typeof(PropertyKey));

                foreach (var propertyKey in allPropertyKeys)
                {
                    var currentProperty = (propertyKey.GetValue(null) as PropertyKey);
                    // A static field holding null yields no request. Each request pairs the key's
                    // component with the identifier chosen by GetPropertyGuid.
                    if (currentProperty != null) { response.Add(new PropertyGetRequest(currentProperty.ComponentKey.Component, GetPropertyGuid(currentProperty))); }
                }

                return response;
            });

        #endregion

        #region ME Picl Query Notification Manager and Picl Monitoring Engine Connection Manager
        /// <summary>
        /// Discovery request status event
        /// </summary>
        private static PiclQueryNotificationManager _piclQueryNotificationManager = new PiclQueryNotificationManager(OnConnectionStatusAvailableEvent, OnPiclQueryResponseAvailableEvent);
        /// <summary>
        /// Connection status request event
        /// </summary>
        private static ManualResetEvent _connectionStatusAvailableManualResetEvent = new ManualResetEvent(false);

        /// <summary>
        /// Device discovery results available event
        /// </summary>
        private static ManualResetEvent _runPiclQueryResponseAvailableManualResetEvent = new ManualResetEvent(false);

        private static ManualResetEvent _runPiclQueryErrorAvailableManualResetEvent = new ManualResetEvent(false);

        /// <summary>
        /// Callback handed to the notification manager. Setting the event wakes index 0 of the
        /// WaitAny in ExecutePiclPrinterPropertyRequest, which then drains every queued
        /// connection-status event.
        /// </summary>
        private static void OnConnectionStatusAvailableEvent()
        {
            _connectionStatusAvailableManualResetEvent.Set();
        }

        /// <summary>
        /// Callback for query replies. Setting the event wakes index 1 of the WaitAny once a query
        /// has been requested, which hands control to the response parser. Some request builders
        /// also set this event directly to end the wait without a reply.
        /// </summary>
        private static void OnPiclQueryResponseAvailableEvent()
        {
            _runPiclQueryResponseAvailableManualResetEvent.Set();
        }
       
        private static void OnPiclQueryErrorAvailableEvent()
        {
            _runPiclQueryErrorAvailableManualResetEvent.Set();
        }
       
        #endregion ME Picl Query Notification Manager and PiclManager Manager
        /// <summary>
        /// Scratch record filled by one of the two readers and checked by
        /// CreateLabelPartInfoFromPiclProperties. Each nullable field stays null when the printer
        /// did not report it, or when a PICL Lite reply was "Invalid Value". The builder uses that
        /// null to reject the part or to fall back to a default.
        /// </summary>
        class CustomPartSubstrateValues
        {
            public string name;
            public string ynumber;
            public bool? isFactoryDefined;
            public bool? isCustomPart;
            public bool? isPrePrinted;
            public int? height;
            public int? width;
            public int? columnsPerSheet;
            /// <summary>
            /// Neither reader assigns rowsPerSheet, so every part built here gets one row per
            /// sheet.
            /// </summary>
            public int? rowsPerSheet = 1;
            public int? verticalGap;
            public int? horizontalGap;
            public int? marginLeft;
            public int? linerWidth;
            public bool? isDieCut;
            public bool? isContinuous;
            public bool? usesGapSensor;
            public bool? usesNotchSensor;
            /// <summary>
            /// Starts as null. CreateLabelPartInfoFromPiclProperties reads .Value, so a reply
            /// without the area count makes that call throw InvalidOperationException.
            /// </summary>
            public int? numberOfAreas = null;

            /// <summary>
            /// One slot per area, indexed 0–3 by GroupIndexMap for PICL and by position for PICL
            /// Lite. The builder reads only the first numberOfAreas slots.
            /// </summary>
            public SubstrateArea[] areas = new SubstrateArea[Constants.MAX_NUMBER_OF_AREAS_PER_PART];
            public bool? isSubstrateInvalid;
            public bool?  isRfidPart;
            public bool? isWriteOnceMemory;
            public int? epcSize;
            public int? userMemorySize;

            /// <summary>
            /// Set only by the PICL reader, from the label colour property. PICL Lite parts keep
            /// null, and the value is copied straight onto LabelPartInfo.TapeColorArgb.
            /// </summary>
            public System.Drawing.Color ?tapeColorArgb;
        }

        /// <summary>
        /// Created in the constructor and passed to every CreatePiclConnection call.
        /// IsNetworkPrinter also uses it to classify Owner.
        /// </summary>
        private NetworkHelper _networkHelper { get; set; }
       
        /// <summary>
        /// Maps an area group's name to its slot in CustomPartSubstrateValues.areas. Any response
        /// whose GroupString is not one of these four names is treated by
        /// GetValuesForCustomPartFromPiclProperties as a substrate-level property.
        /// </summary>
        private static readonly Dictionary<string, int> GroupIndexMap = new Dictionary<string, int>
        {
            { PropertyKeys.SubstrateArea0GroupKey.Group, 0 },
            { PropertyKeys.SubstrateArea1GroupKey.Group, 1 },
            { PropertyKeys.SubstrateArea2GroupKey.Group, 2 },
            { PropertyKeys.SubstrateArea3GroupKey.Group, 3 }
        };
        /// <summary>
        /// Dynamic IPiclPrinterPropertyInfo binding object, will extract the general property request identifier from the base property key object
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string GetPropertyGuid(PropertyKey key)
        {
            // Picks the identifier a get request must carry for this key. Group-matched keys use
            // their group name and identifier-matched keys use their GUID. Every other match
            // method falls through to the compound key below.
            switch (key.MatchMethod)
            {
                case MatchMethodType.Group:
                    return key.GroupKey.Group;

                case MatchMethodType.Identifier:
                    return key.GUID;
            }
            return key.CompoundKey;
        }

        #region Public Properties
        /// <summary>
        /// Gets the substrate YNumber.
        /// </summary>
        /// <value>The substrate YNumber.</value>
        public string SubstrateYNumber
        {
            get
            {
                return _piclData.SubstrateYNumber;
            }
        }

        public string SubstrateBNumber
        {
            get
            {
                return _piclData.SubstrateBNumber;
            }
        }

        /// <summary>
        /// Gets the substrate part number.
        /// </summary>
        /// <value>The substrate part number.</value>
        public string SubstratePartNumber
        {
            get
            {
                return _piclData.SubstratePartNumber;
            }
        }

        /// <summary>
        /// Gets the ALN3 supported fonts.
        /// </summary>
        /// <value>The supported fonts.</value>
        public string PrintEngineSupportedFonts
        {
            get
            {
                return _piclData.PrintEngineSupportedFonts;
            }
        }

        /// <summary>
        /// Gets the printer's print engine version (driver version).
        /// </summary>
        /// <value>The firmware version.</value>
        public string PrintEngineVersion
        {
            get
            {
                return _piclData.PrintEngineVersion;
            }
        }

        /// <summary>
        /// Firmware version
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                return _piclData.FirmwareVersion;
            }
        }

        /// <summary>
        /// Gets the printer's serial number.
        /// </summary>
        /// <value>The serial number.</value>
        public string SerialNumber
        {
            get
            {
                return _piclData.SerialNumber;
            }
        }

        /// <summary>
        /// Gets the printer's label library file's version.
        /// </summary>
        /// <value>The label library version.</value>
        public string LabelLibraryVersion
        {
            get
            {
                return _piclData.LabelLibraryFileVersion;
            }
        }

        public string ReportedUserError
        {
            get
            {
                return _piclData.ReportedUserError;
            }
        }

        /// <summary>
        /// Gets or sets the owner printer of this info instance.
        /// </summary>
        /// <value>The owner.</value>
        public IPrinter Owner
        {
            get { return _owner; }
            set
            {
                // Keeps the owner on both this object and the current PiclData. The transactional
                // Refresh builds a new PiclData and copies Owner into it, so the two stay in step
                // after a swap.
                _piclData.Owner = value; _owner = value;
            }
        }
       
        /// <summary>
        /// Cleared by Refresh(List) before it fetches, and set to true only after data was actually
        /// read. It is also set by a successful PiclGetMultipleRequest.
        /// </summary>
        public bool IsInitialized
        {
            get { return _isInitialized; }
            set { _isInitialized = value; }
        }

        /// <summary>
        /// Print width computed to inches from mils
        /// </summary>
        public double SubstratePrintableWidth
        {
            get
            {
                // The stored width is divided by 1000. For example, 2000 becomes 2.0.
                return (_piclData.SubstratePrintableWidth / 1000.0);
            }
        }
        /// <summary>
        /// Gets the substrate (tape)'s height in dots.
        /// </summary>
        /// <value>Height in dots.</value>
        public int Height
        {
            get
            {
                return _piclData.Height;
            }
        }

        /// <summary>
        /// Gets the substrate (tape)'s width in dots.
        /// </summary>
        /// <value>Width in dots.</value>
        public int Width
        {
            get
            {
                return _piclData.Width;
            }
        }

        /// <summary>
        /// Gets whether customparts are supported by the printer
        /// </summary>
        public bool IsCustomPartSupported
        {
            get
            {
                return true;  //always true for PICL printers.
            }
        }


        public string BluetoothMacAddress
        {
            get { return _piclData.BluetoothMacAddress; }
        }

        public string RemainingSubstratePercent
        {
            get { return _piclData.RemainingSubstratePercent; }
        }

        public string InkRemainingPercentMonoPropertyKey
        {
            get { return _piclData.InkRemainingPercentMonoPropertyKey; }
        }

        public string InkRemainingPercenCmyPropertyKey
        {
            get { return _piclData.InkRemainingPercentCmyPropertyKey; }
        }


        public bool IsSubstrateContinuous
        {
            get { return _piclData.IsContinuous; }
        }

        public bool? CleanPrinthead
        {
            get { return _piclData.CleanPrinthead; }
        }

        public bool IsCleanPrintheadsSuccessful
        {
            get { return _piclData.IsCleanPrintheadsSuccessful; }
        }

        public bool IsCleanPrintheadsDisabled
        {
            get { return _piclData.IsCleanPrintheadsDisabled; }
        }

        public string PrintMode
        {
            get { return _piclData.PrintMode; }
        }


        public bool IsPrintJobComplete
        {
            get { return _piclData.IsPrintJobComplete; }
        }

        public bool IsPrintOnDemandOn
        {
            get { return _piclData.IsPrintOnDemandOn; }
        }

        public string KPartNumber
        {
            get { return _piclData.KPartNumber; }
        }

        public string CmyPartNumber
        {
            get { return _piclData.CmyPartNumber; }
        }

        public string KSerialNumber
        {
            get { return _piclData.KSerialNumber; }
        }

        public string CmySerialNumber
        {
            get { return _piclData.CmySerialNumber; }
        }

        public string ErrorShortTitle
        {
            get { return _piclData.ErrorShortTitle; }
        }
        public string ErrorFullTitle
        {
            get { return _piclData.ErrorFullTitle; }
        }
        public string ErrorSeverity
        {
            get { return _piclData.ErrorSeverity; }
        }

        /// <summary>
        /// This is a collection of all the Job on the printer. It is possible that it could contain nulls.
        /// </summary>
        public Dictionary<string, PiclJobData> Jobs
        {
            get { return _piclData.Jobs; }
        }
        public PreviousJobUseCounts PreviousJobUseCounts
        {
            get { return _piclData.PreviousJobUseCounts; }

        }

        public bool UsagePropertiesUpdated
        {
            get { return _piclData.UsagePropertiesUpdated; }
            set { _piclData.UsagePropertiesUpdated = value; }
        }
        public string PreviousJobStartTimestamp
        {
            get { return _piclData.PreviousJobStartTimestamp; }
        }

        public double PreviousJobDuration
        {
            get { return _piclData.PreviousJobDuration; }
        }

        /// <summary>
        /// Product name ID as reported by the printer
        /// </summary>
        public string ProductName
        {
            get { return _piclData.ProductName; }
        }

        /// <summary>
        /// Total label supply; converted to inches for continuous substrate.
        /// </summary>
        public double TotalLabelSupply
        {
            get
            {
                // The divide happens only for continuous substrate. For example, 25000 becomes
                // 25.0 on continuous stock, while die-cut stock returns 25000 as is.
                var totalLabelSupply = IsSubstrateContinuous
                    ? _piclData.TotalLabelSupply / 1000.0
                    : _piclData.TotalLabelSupply;

                return totalLabelSupply;
            }
        }

        /// <summary>
        /// Substrate remaining; converted to inches for continuous substrate.
        /// </summary>
        public double SubstrateRemaining
        {
            get
            {
                // Same rule as TotalLabelSupply. A continuous reading of 12500 returns 12.5, and a
                // die-cut reading of 40 returns 40.
                var substrateRemaining = IsSubstrateContinuous
                    ? _piclData.SubstrateRemaining / 1000.0
                    : _piclData.SubstrateRemaining;
                
                return substrateRemaining;
            }
        }

        /// <summary>
        /// Current printing page
        /// </summary>
        public int CurrentPrintingPage
        {
            get { return _piclData.CurrentPrintingPage; }
        }

        public bool IsAutoAlignComplete
        {
            get { return _piclData.IsAutoAlignComplete; }
        }

        public bool? IsAutoAlignPrintheads
        {
            // The null-conditional turns a null _piclData into null instead of throwing. The other
            // properties dereference _piclData directly.
            get { return _piclData?.IsAutoAlignPrintheads; }
        }

        public bool IsAutoAlignProcessError
        {
            get { return _piclData.IsAutoAlignProcessError; }
        }

        /// <summary>
        /// Installed wireless firmware version
        /// </summary>
        public string WirelessFwVersion
        {
            get { return _piclData.WirelessFwVersion; }
        }
       
        public int DotsPerInch
        {
            get
            {
                return _piclData.DotsPerInch;
            }
        }

        #region Picl Lite property information

        public string SubstrateROMIdentifier
        {
            get { return _piclData?.SubstrateROMIdentifier; }
        }

        /// <summary>
        /// Printer Accessory Type
        /// </summary>
        public int PostPrintAccessoryType
        {
           get { return _piclData.PostPrintAccessoryType; }
        }

        /// <summary>
        /// Integrated endcutter sub assembly
        /// </summary>
        public int EndCutterSubAssembly
        {
            get { return _piclData.EndCutterSubAssembly; }
        }

        /// <summary>
        /// Print speed configuration
        /// </summary>
        public int UserPrintSpeedInMilsPerSec
        {
            get { return _piclData.UserPrintSpeedInMilsPerSec; }
        }


        /// <summary>
        /// Print density adjustment configuration
        /// </summary>
        public int UserPrintDensityAdjustment
        {
            get { return _piclData.UserPrintDensityAdjustment; }
        }

        /// <summary>
        /// post print operation
        /// </summary>
        public string UserPostPrintOperation
        {
            get { return _piclData.UserPostPrintOperation; }
        }

        /// <summary>
        /// Plain label or Y ribbon label
        /// </summary>
        public int SubstrateMode
        {
            get { return _piclData.SubstrateMode; }
        }

        /// <summary>
        /// Maximum Printer Supported Print Speed in mils/sec
        /// </summary>
        public int MaximumPrinterSupportedPrintSpeedInMilsPerSec
        {
            get
            {
                return _piclData.MaximumPrinterSupportedPrintSpeedInMilsPerSec;
            }
        }

        /// <summary>
        /// Maximum Smartcell Supported Print Speed in mils/sec
        /// </summary>
        public int MaximumSmartCellSupportedPrintSpeedInMilsPerSec
        {
            get { return _piclData.MaximumSmartCellSupportedPrintSpeedInMilsPerSec; }
        }

        /// <summary>
        /// Printer Accessory Mode 
        /// </summary>
        public int PrinterAccessoryMode
        {
            get { return _piclData.PrinterAccessoryMode; }
        }

        /// <summary>
        /// Peel And Present Mode Operation
        /// </summary>
        public int PeelAndPresentMode
        {
            get { return _piclData.PeelAndPresentMode; }
        }

        /// <summary>
        /// Printer Accessory mode status
        /// </summary>
        public int PostPrintAccessoryOption
        {
            get { return _piclData.PrinterAccessoryMode; }
        }

        /// <summary>
        /// Printer memory low threshold status
        /// </summary>
        public bool PrinterLowMemoryThresholdExceeded
        {
            get { return _piclData.PrinterMemoryLowThresholdExceeded; }
        }


        /// <summary>
        /// Substrate information is encoded with RFID data on the printer
        /// </summary>
        public bool EncodeRfidDataSupported
        {
            get { return _piclData.EncodeRfidDataSupported; }
        }

        /// <summary>
        /// Whether RFID substrate is installed
        /// </summary>
        public bool SubstrateIsRfidMedia
        {
            get { return _piclData.SubstrateIsRfidMedia; }
        }

        public string[] AvailablePrintQualityModes
        {
            get { return _piclData.AvailablePrintQualityModes; }
        }

        #endregion Picl Lite property information
        #endregion
        /// <summary>
        /// Constructor.
        /// </summary>
        public piclBidirectionalInfo()
        {
           // Only the network helper is set up here. Owner must be assigned afterwards, before any
           // call that reads Owner.
           _networkHelper = new NetworkHelper();
        }


        #region IBidirectionalInformation methods implementation.

        /// <summary>
        /// Refreshes printer's bidirectional information.
        /// </summary>
        public void Refresh(ME.MonitoringEngineShared.Commands.DeviceRecord[] deviceRecords)
        {
            // An empty array changes nothing. The first record alone decides the format for the
            // whole batch.
            if (deviceRecords.Length != 0)
            {
                // A non-blank ID on the first record selects the PICL Lite processor. Records
                // built from a PICL multiple-get reply carry an empty ID, so they take the PICL
                // branch below.
                if (!string.IsNullOrWhiteSpace(deviceRecords[0].ID))
                {
                    _piclData.ProcessPiclLiteDeviceRecords(deviceRecords);
                }
                else
                {
                    _piclData.ProcessPiclDeviceRecords(deviceRecords);
                }
            }
        }

        public void Refresh(List<PrinterCommunicationError> printerCommunicationErrors)
        {
            // Clearing the flag first means IsInitialized ends true only if the refresh below
            // reads data. A failed or empty fetch leaves it false.
            IsInitialized = false;

            // The refreshed result is discarded. Callers of this overload learn about failure only
            // through IsInitialized and the errors added to the list.
            Refresh(out bool refreshed, printerCommunicationErrors);
        }

        /// <summary>
        /// Refreshes printer's bidirectional information.
        /// </summary>
        public void Refresh(out bool refreshed, List<PrinterCommunicationError> printerCommunicationErrors, bool transactional = false)
        {
            // The result starts false and becomes true only when data was read. The early return
            // below adds no error of its own, so errors for that case come only from
            // GetPrinterDataInfo.
            refreshed = false;

            GetPrinterDataInfo(out CollectedDeviceRecords collectedDeviceRecords, printerCommunicationErrors);

            var deviceRecords = collectedDeviceRecords?.DeviceRecords;
            if (deviceRecords == null || deviceRecords.Length < 1) { return; }

            // This keeps a reference to the current object, not a copy. Restoring it puts the
            // previous instance back exactly as it was, which is what lets a transactional refresh
            // be undone.
            var clonedDevice = _piclData;
            try
            {
                // In transactional mode the records are read into a new PiclData. Readers of the
                // properties keep seeing complete old data until the read succeeds. In
                // non-transactional mode the existing object is updated in place and is not rolled
                // back.
                if (transactional) { _piclData = new PiclData { Owner = Owner }; }

                var dataRefreshed = false;
                // Same format test as Refresh(DeviceRecord[]). A non-blank ID on the first record
                // means PICL Lite records.
                if (!string.IsNullOrWhiteSpace(collectedDeviceRecords.DeviceRecords[0].ID))
                {
                    _piclData.ReadPiclLiteDeviceRecords(collectedDeviceRecords, out dataRefreshed);
                }
                else
                {
                    _piclData.ReadPiclDeviceRecords(collectedDeviceRecords, out dataRefreshed);
                }

                if (dataRefreshed)
                {
                    refreshed = true;
                    IsInitialized = true;
                }
                else
                {
                    // Reaching here means records arrived but none produced data. A "no bidi data"
                    // error is recorded, and a transactional refresh puts the previous PiclData
                    // back.
                    var format = Resources.PrintEngineReadWriteErrorReasonNoBidiData;
                    printerCommunicationErrors.AddBidiDataError(format);
                    if (transactional) { _piclData = clonedDevice; }
                }
            }
            catch (Exception e)
            {
                // Any exception while reading is logged and recorded as a bidi error instead of
                // being rethrown. A transactional refresh also rolls back to the previous
                // PiclData.
                var reason = Resources.PrintEngineReadWriteErrorReasonException;
                printerCommunicationErrors.AddBidiDataError(reason, e);
                ProxyLogger.Instance.Error(e);
                if (transactional) { _piclData = clonedDevice; }
            }
        }

        /// <summary>
        /// Fills collectedDeviceRecords with a locked bidi read for Owner, or leaves it null when
        /// no PICL connection could be created. Problems found along the way are added to
        /// printerCommunicationErrors.
        /// </summary>
        public void GetPrinterDataInfo(out CollectedDeviceRecords collectedDeviceRecords, List<PrinterCommunicationError> printerCommunicationErrors)
        {
            collectedDeviceRecords = null;

            var serviceConnection = MonitoringEngineServiceClientFactory.MonitoringEngineServiceBidiConnection;
            if (serviceConnection == null)
            {
                // A missing bidi connection starts the bidi manager, and the factory is read again
                // afterwards. If it is still null, that null is passed on to CreatePiclConnection.
                PiclBidiManager.StartThePiclBidiManager();
                serviceConnection = MonitoringEngineServiceClientFactory.MonitoringEngineServiceBidiConnection;
            }

            // Chooses between subscribing to all properties and getting all of them once, based on
            // driver model and invoking app.
            GetPiclSubscriptionMode(out var subscribeAllProperties, out var getAllProperties);

            var function = PiclBidiManager.CreatePiclConnection(_networkHelper, serviceConnection, Owner, printerCommunicationErrors, default, default, subscribeAllProperties, getAllProperties);
            // A null connection function leaves collectedDeviceRecords null, which Refresh treats
            // as "no records" and returns from.
            if (function == null) {  return; }

            // The locked read is labelled with the owner's name.
            PiclBidiManager.GetBidiWithLocking(
                function,
                out collectedDeviceRecords,
                printerCommunicationErrors,
                Owner.Name);

        }

        #endregion

        #region Private Constants and fields
       
        private int BCS_ANALYTICS_FILE_TRANSFER_TIMEOUT = 3000;

        /// <summary>
        /// Member instance variable to hold the owner printer.
        /// </summary>
        private IPrinter _owner;

        private bool _isInitialized;
        /// <summary>
        /// Member variable to hold the internal
        /// </summary>
        private PiclData _piclData = new PiclData();

        #endregion

        #region Public Methods
        /// <summary>
        /// Starts to query the printer for bidirectional information and parses that information.
        /// </summary>
        public void StartBidirectionalFunctionality()
        {
            // Delegates to the owner's print-method interaction, so Owner and its
            // IPrintMethodInteraction must be set.
            IPrinter tempOwner = this.Owner;
            tempOwner.IPrintMethodInteraction.InitPrinterQueryForBidiVglData(tempOwner);
        }

        /// <summary>
        /// Stops querying the printer for bidirectional information.
        /// </summary>
        public void StopBidirectionalFunctionality()
        {
            IPrinter tempOwner = this.Owner;
            tempOwner.IPrintMethodInteraction.TerminatePrinterQueryForBidiVglData(tempOwner);
        }

        /// <summary>
        /// Determines whether this printer is in network.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this printer is on network; otherwise, <c>false</c>.
        /// </returns>
        public bool IsNetworkPrinter()
        {
            // The decision belongs to NetworkHelper, which is given the owner printer.
            return _networkHelper.IsNetworkPrinter(Owner);
        }

        /// <summary>
        /// Gets the label part info.
        /// </summary>
        /// <param name="PartsDB">The parts DB.</param>
        /// <returns></returns>
        public LabelPartInfo GetLabelPartInfo(PartsDatabase PartsDB)
        {
            var theCommonCode = new BidirectionalInformationCommonCode();
            // The comparison ignores case, so "m611" and "S3700" both make the search include the
            // part name. Every other driver searches without it.
            var includePartName = (Owner.PrinterInfo.DriverName.ToUpperInvariant() == "M611") || (Owner.PrinterInfo.DriverName.ToUpperInvariant() == "S3700");
            return theCommonCode.SearchForLabelPart(PartsDB, SubstrateYNumber, SubstratePartNumber, Owner.PrinterInfo.DriverName, includePartName);
        }


        /// <summary>
        /// Gets the label part info.
        /// </summary>
        /// <param name="PartsDB">The parts DB.</param>
        /// <returns></returns>
        public LabelPartInfo GetOrMakeLabelPartInfo(PartsDatabase PartsDB, bool isPiclLitePrinter = false, bool isBcsUsbPrinter = false)
        {
            var part = GetLabelPartInfo(PartsDB);
            // For the I7500 driver the printer is always queried, even when the parts database
            // already has a match. That lets printer-reported values be merged into the database
            // part.
            var forceRefreshAllProperties = Owner.PrinterInfo.DriverName.ToUpperInvariant() == "I7500";

            // A database match on any other driver returns without talking to the printer.
            if (part != null && !forceRefreshAllProperties) { return part; }

            // Asks the printer to describe its installed substrate. The PICL Lite and BCS USB
            // flags pass through to the connection and to the request builder.
            var partDetailsFromPrinter = new PiclPrinterDataObject
            {
                PiclPrinterPropertyOperation = PiclPrinterPropertyOperation.CreateCustomPartFromPrinter,
                IsPiclLitePrinter = isPiclLitePrinter,
                IsBcsUsbPrinter = isBcsUsbPrinter,
            };

            // Runs synchronously and throws on connection, status or timeout failures, so those
            // failures reach the caller of this method. On success OperationLabelPartInfo holds
            // the built part, or null when the printer's data failed validation.
            ExecutePiclPrinterPropertyOperation(partDetailsFromPrinter);

            if (part != null)
            {
                if (forceRefreshAllProperties)
                {
                    // On I7500 only the printer's MaxZoneRotation is copied onto the database
                    // part, and only when the printer reported one.
                    if (partDetailsFromPrinter.OperationLabelPartInfo?.MaxZoneRotation != null) { part.MaxZoneRotation = partDetailsFromPrinter.OperationLabelPartInfo.MaxZoneRotation; }
                }

                // An RFID flag from the printer overrides the database part's RFID data.
                // CreateLabelPartInfoFromPiclProperties always sets RfidInfo when it marks a part
                // as RFID, so the copy below has a source.
                if (partDetailsFromPrinter.OperationLabelPartInfo != null && partDetailsFromPrinter.OperationLabelPartInfo.IsRfidPart)
                {
                    part.IsRfidPart = true;
                    part.RfidInfo = new LabelRfidInfo
                    {
                        EPCBankLength = partDetailsFromPrinter.OperationLabelPartInfo.RfidInfo.EPCBankLength,
                        UserBankLength = partDetailsFromPrinter.OperationLabelPartInfo.RfidInfo.UserBankLength,
                        HasWriteOnceMemory = partDetailsFromPrinter.OperationLabelPartInfo.RfidInfo.HasWriteOnceMemory
                    };
                }
                return part;
            }

            // No database match. The result is whatever the printer produced, which can be null.
            return partDetailsFromPrinter.OperationLabelPartInfo;
        }

        /// <summary>
        /// Gets tape color.
        /// </summary>
        /// <param name="PartsDB">The parts DB.</param>
        /// <returns></returns>
        public TapeColor GetTapeColor(PartsDatabase PartsDB)
        {
            var theCommonCode = new BidirectionalInformationCommonCode();
            return theCommonCode.SearchForTapeColor(PartsDB, SubstrateYNumber, SubstratePartNumber);
        }

        /// <summary>
        /// Gets the ribbon panel length.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<double> GetRibbonPanelLengthInInches()
        {

            // A zero colour count or a zero panel length yields null rather than an empty list.
            if (_piclData.NumberOfPanelRibbonColors == 0 || _piclData.RibbonPanelLength == 0)
            {
                return null;
            }

            List<double> panelLens = new List<double>();
            // Every panel gets the same length. For example, 3 colours with a panel length of 1500
            // give [1.5, 1.5, 1.5].
            for (int i = 0; i < Convert.ToInt32(_piclData.NumberOfPanelRibbonColors); i++)
            {
                double val = _piclData.RibbonPanelLength / 1000.0;
                panelLens.Add(val);
            }
            return panelLens;
        }


        public double GetMultiColorRibbonPanelLength()
        {
            return 0;  //not using this value for PICL.
        }
        /// <summary>
        /// Gets the tape printable width.
        /// </summary>
        /// <returns></returns>
        public double GetTapePrintableWidth()
        {
          // Same value as SubstratePrintableWidth. For example, 2000 becomes 2.0.
          return ((double)_piclData.SubstratePrintableWidth) / 1000;
        }



        public bool CanPrinterDoXYCutting()
        {
            // Only the S3700 driver, in any letter case, reports XY cutting.
            return (Owner.PrinterInfo.DriverName.ToUpperInvariant() == "S3700");
        }

        public bool IsInstalledTapeXYCuttable()
        {
            return true; //will just return true.
        }





        /// <summary>
        /// Gets the name of the current ribbon part.
        /// </summary>
        /// <returns></returns>
        public string GetRibbonPartName()
        {
            return null; //always return empty.
        }

        /// <summary>
        /// Gets the ribbon YNumber.
        /// </summary>
        /// <returns></returns>
        public string GetRibbonYNumber()
        {
            return null; //always return empty;
        }

        /// <summary>
        /// gets the ribbon colors; broken out in panels that will map to the zones.
        /// </summary>
        /// <returns></returns>
        public System.Collections.ObjectModel.Collection<System.Windows.Media.Color> GetRibbonPanelColors()
        {
            // Holds at most one colour, taken from the ribbon colour string. An empty or
            // non-numeric string returns an empty collection.
            Collection<System.Windows.Media.Color> panelColors = new Collection<System.Windows.Media.Color>();
            int color;
            if (Int32.TryParse(_piclData.RibbonColor, out color))
            {

                // The parsed integer is split into bytes in machine order, which is little-endian
                // on common platforms. The highest byte becomes alpha and the lowest becomes blue.
                // For example, "-16776961" is 0xFF0000FF, giving A=255, R=0, G=0, B=255, an opaque
                // blue.
                byte[] b = BitConverter.GetBytes(color);
                panelColors.Add(System.Windows.Media.Color.FromArgb(b[3], b[2], b[1], b[0]));
            }
           

            return panelColors;
        }

        public byte GetRibbonPanelIndex()
        {
            return 0;
        }


        public bool GetPrintJobComplete()
        {
            return _piclData.JobPrintingComplete;
        }

        public virtual ECutCapability GetCutCapability() 
        {
            // Fixed for every PICL printer: any end cut plus X-axis inside and outside cuts. The
            // method is virtual so a subclass can report something else.
            return ECutCapability.SupportsAnyEndcut | ECutCapability.SupportsXAxisInside | ECutCapability.SupportsXAxisOutside;
        }

        public bool? DoesCuttingCauseDrift()
        {
            // Passes through the firmware tear-off flag, which may be null when the printer did
            // not report it.
            return _piclData.FirmwareDriverSubstrateIsTearoff;
        }

        #endregion Public Methods

        #region Picl Printer

        public void ExecutePiclPrinterPropertyOperation(PiclPrinterDataObject dto)
        {
            // Each operation pairs a request builder with the shared GetOperationResultFromPacket
            // parser. The builder sends the request once the connection is up, and the parser
            // fills dto from the reply.
            switch (dto.PiclPrinterPropertyOperation)
            {
                case PiclPrinterPropertyOperation.CreateCustomPartFromPrinter:
                    ExecutePiclPrinterPropertyRequest(dto, ExecuteCustomPartFromPrinterProperties, GetOperationResultFromPacket);
                    break;

                case PiclPrinterPropertyOperation.GetFreeMemory:
                    ExecutePiclPrinterPropertyRequest(dto, ExecuteDirectoryGetFreeMemory, GetOperationResultFromPacket);
                    break;

                case PiclPrinterPropertyOperation.DownloadFirmwareUpgradeFile:
                    ExecutePiclPrinterPropertyRequest(dto, ExecuteFwDownload, GetOperationResultFromPacket);
                    break;

                case PiclPrinterPropertyOperation.BootmodeEnable:
                    ExecutePiclPrinterPropertyRequest(dto, ExecutePiclLiteBootmodeEnable, GetOperationResultFromPacket);
                    break;

                case PiclPrinterPropertyOperation.GetBootmodeEnableStatus:
                    ExecutePiclPrinterPropertyRequest(dto, ExecutePiclLiteBootmodeEnableStatus, GetOperationResultFromPacket);
                    break;

                case PiclPrinterPropertyOperation.SelectSubstrate:
                    ExecutePiclPrinterPropertyRequest(dto, ExecuteYbDownload, GetOperationResultFromPacket);
                    break;

                case PiclPrinterPropertyOperation.SelectCompatSubstrate:
                    ExecutePiclPrinterPropertyRequest(dto, ExecuteYbDownload, GetOperationResultFromPacket);
                    break;

                case PiclPrinterPropertyOperation.DirectoryContents:
                    ExecutePiclPrinterPropertyRequest(dto, ExecuteDirectoryContents, GetOperationResultFromPacket);
                    break;

                case PiclPrinterPropertyOperation.DownloadLocalFile:
                    ExecutePiclPrinterPropertyRequest(dto, ExecuteFileDownload, GetOperationResultFromPacket);
                    break;

                case PiclPrinterPropertyOperation.UploadLocalFile:
                    ExecutePiclPrinterPropertyRequest(dto, ExecuteFileUpload, GetOperationResultFromPacket);
                    break;

                case PiclPrinterPropertyOperation.GetPiclLiteLifetimeAnalytics:
                    // The lifetime-analytics case sets a PICL Lite property key before using the
                    // generic single-property get. No parser case matches this operation, so dto
                    // gets no value back from the reply.
                    dto.PiclLitePropertyKey = "0099";
                    ExecutePiclPrinterPropertyRequest(dto, ExecutePiclLitePropertyRequest, GetOperationResultFromPacket);
                    break;

                case PiclPrinterPropertyOperation.DeleteFile:
                    ExecutePiclPrinterPropertyRequest(dto, ExecuteDeleteFile, GetOperationResultFromPacket);
                    break;

                case PiclPrinterPropertyOperation.CleanPrinthead:
                    ExecutePiclPrinterPropertyRequest(dto, ExecuteCleanPrinthead, GetOperationResultFromPacket);
                    break;

                case PiclPrinterPropertyOperation.GetPrintJobCompleteStatus:
                    ExecutePiclPrinterPropertyRequest(dto, ExecutePiclLitePrintJobCompleteStatus, GetOperationResultFromPacket);
                    break;

                case PiclPrinterPropertyOperation.GetSubstrateEndCutDistancePiclProperty:
                    // The key set here is read by ExecutePiclLitePropertyRequest. The reply value
                    // and status land in OperationValueString and OperationResult.
                    dto.PiclLitePropertyKey = "0085";
                    ExecutePiclPrinterPropertyRequest(dto, ExecutePiclLitePropertyRequest, GetOperationResultFromPacket);
                    break;

                case PiclPrinterPropertyOperation.SetSubstrateInitialFeedPiclProperty:
                    // The key set here goes to ExecutePiclLitePropertySetRequest together with
                    // dto.OperationValueString. The parser has no case for it, so no result is
                    // copied back.
                    dto.PiclLitePropertyKey = "0087";
                    ExecutePiclPrinterPropertyRequest(dto, ExecutePiclLitePropertySetRequest, GetOperationResultFromPacket);
                    break;

                //Pause printing is a synchronous operation
                case PiclPrinterPropertyOperation.PausePrinting:
                    ExecutePiclPrinterPropertyRequest(dto, ExecutePausePrinting, GetOperationResultFromPacket);
                    break;

                //Resume printing is a synchronous operation
                case PiclPrinterPropertyOperation.ResumePrinting:
                    ExecutePiclPrinterPropertyRequest(dto, ExecuteResumePrinting, GetOperationResultFromPacket);
                    break;

                //Auto-Align printheads is a synchronous operation
                case PiclPrinterPropertyOperation.AutoAlignPrintheads:
                    ExecutePiclPrinterPropertyRequest(dto, ExecuteAutoAlignPrintheads, GetOperationResultFromPacket);
                    break;

                case PiclPrinterPropertyOperation.CancelPrinting:
                    ExecutePiclPrinterPropertyRequest(dto, ExecuteCancelPrinting, GetOperationResultFromPacket);
                    break;

                case PiclPrinterPropertyOperation.PiclSetRequest:
                    ExecutePiclPrinterPropertyRequest(dto, ExecutePiclSetRequest, GetOperationResultFromPacket);
                    break;

                case PiclPrinterPropertyOperation.PiclGetRequest:
                    ExecutePiclPrinterPropertyRequest(dto, ExecutePiclGetRequest, GetOperationResultFromPacket);
                    break;

                case PiclPrinterPropertyOperation.PiclGetMultipleRequest:
                    ExecutePiclPrinterPropertyRequest(dto, ExecutePiclGetMultipleRequest, GetOperationResultFromPacket);
                    break;

                case PiclPrinterPropertyOperation.Disconnect:
                    ExecutePiclPrinterPropertyRequest(dto, ExecuteDisconnect, GetOperationResultFromPacket);
                    break;

                case PiclPrinterPropertyOperation.SetChangePrinterLanguage:
                    ExecutePiclPrinterPropertyRequest(dto, ExecuteSetChangePrinterLanguage, GetOperationResultFromPacket);
                    break;

                default:
                    // Any operation not listed fails before a connection is opened.
                    throw new ArgumentException($"While executing picl printer property request, unknown operation specified, operation: {dto.PiclPrinterPropertyOperation}");
            }
        }

        private void GetPiclSubscriptionMode(out bool? subscribeAllProperties, out bool? getAllProperties)
        {
            // Default mode subscribes to all properties without a one-off get.
            subscribeAllProperties = true;
            getAllProperties = false;

            var driverNameUpperInvariant = Owner.PrinterInfo.DriverName.ToUpperInvariant();
            // The driver name is upper-cased first, so "i3311" matches too. These four models
            // switch only when the next condition also holds.
            var isKiwiWithLitePicl = driverNameUpperInvariant == "I3311"
                                       || driverNameUpperInvariant == "I4311"
                                       || driverNameUpperInvariant == "I5311"
                                       || driverNameUpperInvariant == "M811J";

            // The app-name comparison is exact and case-sensitive.
            var isUsingNetworkOrPipeline = Owner.AppInvoking == NetworkPrintersAppName
                                           || Owner.AppInvoking == DataPipelineAppName;

            // For example, driver "I4311" invoked from "DataPipeline" gets all properties once
            // instead of subscribing. The same driver invoked from any other app keeps the
            // default.
            if (isKiwiWithLitePicl && isUsingNetworkOrPipeline)
            {
                subscribeAllProperties = false;
                getAllProperties = true;
            }
        }

        /// <summary>
        /// Runs one request/response exchange and blocks until the reply arrives or the timeout
        /// passes. It opens a query connection, waits for the printer to report connected, calls
        /// piclPropertyRequest once, and then waits for the reply event to call
        /// piclPropertyRequestResponse. It throws on communication errors, status errors, a failed
        /// start or a timeout. Monitoring of the connection is stopped on every exit once the
        /// connection request has been made.
        /// </summary>
        private void ExecutePiclPrinterPropertyRequest(PiclPrinterDataObject dto, Func<ConnectionIdentifier, ConnectionIdentifier, PiclPrinterDataObject, bool> piclPropertyRequest, Action<PiclPrinterDataObject> piclPropertyRequestResponse)
        {
            var queryRequested = false;
            var eventType = 0;
            ConnectionStatusEvent connectionStatusEvent = null;
            ConnectionStatus[] connectionStatus = null;
            double connectionRequestTimeTaken;
            var connectionRequestInitTime = DateTime.Now;
            // 10 × 60 × 1000 = 600000 ms. That ten-minute budget covers both getting connected and
            // getting the reply.
            var connectionRequestTimeout = 10 * 60 * 1000;

            const string errorMessagePrefix = "While executing PICL Printer property request";
            var methodName = MethodBase.GetCurrentMethod().Name;

            // Both events are static and shared. Resetting them here keeps signals left from an
            // earlier operation from waking this wait early.
            _connectionStatusAvailableManualResetEvent.Reset();
            _runPiclQueryResponseAvailableManualResetEvent.Reset();

            // The connection is named after the app domain and the operation. For example,
            // "app.exe - GetFreeMemory" when the domain's friendly name is "app.exe".
            MonitoringEngineServiceClientFactory.CreatePiclQueryMonitoringEngineServiceConnection(
                AppDomain.CurrentDomain.FriendlyName,
                AppDomain.CurrentDomain.FriendlyName + $" - {dto.PiclPrinterPropertyOperation}",
                _piclQueryNotificationManager
            );
            // Read after creation so the same client is used to open the printer connection, query
            // status and stop monitoring. The request builders reach it again through the factory.
            var serviceClient = MonitoringEngineServiceClientFactory.MonitoringEngineServiceRunPiclQueryConnection;

            var isPiclLitePrinter = (bool?)dto.IsPiclLitePrinter;
            var isBcsUsbPrinter = (bool?)dto.IsBcsUsbPrinter;
            var subscribeAllProperties = (bool?)dto.SubscribeAllProperties;
            var getAllProperties = (bool?)dto.GetAllProperties;

            var printerCommunicationErrors = new List<PrinterCommunicationError>();
            var connection = PiclBidiManager.CreatePiclConnection(this._networkHelper, serviceClient, Owner, printerCommunicationErrors, isPiclLitePrinter, isBcsUsbPrinter, subscribeAllProperties, getAllProperties);
            // Any error the connection factory recorded aborts the call. Only the first error's
            // message goes into the exception.
            if (printerCommunicationErrors.Count > 0)
            {
                throw new Exception(errorMessagePrefix + $", a printer communication error was encountered, error: {printerCommunicationErrors[0].Message}, operation: {dto.PiclPrinterPropertyOperation} - in {methodName}()");
            }
            if (connection == null) { throw new Exception(errorMessagePrefix + $", a PICL connection could not be established, operation: {dto.PiclPrinterPropertyOperation} - in {methodName}()"); }

            // The object from Run() is disposed when this block ends. That happens after the
            // finally below has already stopped monitoring the printer.
            using (_piclQueryNotificationManager.Run())
            {
                // Invoking the connection function starts the connection and returns the
                // identifier for this request. Statuses are matched against it, and it is also
                // passed to StopMonitoringPrinter.
                var connectionResult = connection();
                // A null identifier throws before the try block, so no stop-monitoring call is
                // made in that case.
                if (connectionResult == null) { throw new Exception(errorMessagePrefix + $", a PICL connection could not be established, operation: {dto.PiclPrinterPropertyOperation} - in {methodName}()"); }
                try
                {
                    while (true)
                    {
                        do
                        {
                            // Elapsed time is checked on every pass. For example, after 250000 ms
                            // the wait below is given at most 350000 ms more.
                            if ((connectionRequestTimeTaken = DateTime.Now.Subtract(connectionRequestInitTime).TotalMilliseconds) > connectionRequestTimeout) { throw new Exception(errorMessagePrefix + $", the operation timed out at the point of request, operation: {dto.PiclPrinterPropertyOperation} - in {methodName}()"); }

                            // Before the query is sent, only the connection-status event is waited
                            // on, so an early reply signal cannot skip the connect step. After
                            // sending, index 1 (a reply) becomes possible.
                            eventType = WaitHandle.WaitAny(queryRequested ? new WaitHandle[] { _connectionStatusAvailableManualResetEvent, _runPiclQueryResponseAvailableManualResetEvent } : new WaitHandle[] { _connectionStatusAvailableManualResetEvent }, connectionRequestTimeout - ((Int32)connectionRequestTimeTaken));

                            switch (eventType)
                            {
                                // A timeout falls out of the inner loop through the while
                                // condition, and that leads to the throw below.
                                case WaitHandle.WaitTimeout:
                                    break;

                                case 0:
                                    // Handles every queued status event before waiting again. One
                                    // wake-up can stand for several connection changes.
                                    while ((connectionStatusEvent = _piclQueryNotificationManager.GetNextConnectionStatusEvent(_connectionStatusAvailableManualResetEvent)) != null)
                                    {
                                        // A failed status query is only logged. connectionStatus
                                        // may still hold data from the call, or stay null so the
                                        // batch is skipped.
                                        if (!serviceClient.QueryConnectionStatus(connectionStatusEvent.ConnectionId, out connectionStatus)) { ProxyLogger.Instance.Debug(errorMessagePrefix + $", query connection status returned an error, operation: {dto.PiclPrinterPropertyOperation} - in {methodName}()"); }
                                        if (connectionStatus != null && connectionStatus.Length >= 1)
                                        {
                                            foreach (var status in connectionStatus)
                                            {
                                                // Statuses of other connections on the same service
                                                // are ignored.
                                                if (status.ConnectionRequestId != connectionResult) { continue; }

                                                if (status.Errors != null && status.Errors.Length != 0)
                                                {
                                                    var statusErrors = string.Empty;
                                                    foreach (var error in status.Errors) { statusErrors += "ERROR [" + error + "]"; }

                                                    // For PICL Lite bootmode enable and firmware
                                                    // download, status errors are tolerated. The break
                                                    // leaves this status list without throwing, and the
                                                    // loop keeps waiting for the reply signal or the
                                                    // timeout.
                                                    if (dto.IsPiclLitePrinter && (dto.PiclPrinterPropertyOperation == PiclPrinterPropertyOperation.BootmodeEnable || dto.PiclPrinterPropertyOperation == PiclPrinterPropertyOperation.DownloadFirmwareUpgradeFile)) { break; }
                                                    throw new Exception(errorMessagePrefix + $", connection status has error(s): {statusErrors}, operation: {dto.PiclPrinterPropertyOperation} - in {methodName}()");
                                                }

                                                // The request is sent only once, on the first
                                                // matching status that reports connected. Later
                                                // connected statuses are ignored because
                                                // queryRequested is then true.
                                                if (status.IsConnected && !queryRequested)
                                                {
                                                    // Replies that were queued before the request is
                                                    // sent are discarded, so the parser reads only the
                                                    // reply to this request.
                                                    while (_piclQueryNotificationManager.GetNextRunPiclQueryResponseEvent(_runPiclQueryResponseAvailableManualResetEvent) != null)
                                                    {
                                                    }

                                                    // The builder returns whether the request started.
                                                    // Most builders return true and throw on failure
                                                    // themselves.
                                                    queryRequested = piclPropertyRequest(connectionStatusEvent.ConnectionId, connectionResult, dto);

                                                    // After a successful start the rest of this status
                                                    // list is skipped. The next wait also listens for
                                                    // the reply event.
                                                    if (queryRequested) { break; }
                                                    throw new Exception(errorMessagePrefix + $", the query could not be started, operation: {dto.PiclPrinterPropertyOperation} - in {methodName}()");
                                                }
                                            }
                                        }
                                    }
                                    break;

                                // Index 1 means a reply was signalled, or that a builder set the
                                // event itself. The parser runs once and the method returns; the
                                // finally still stops monitoring.
                                case 1:
                                    piclPropertyRequestResponse(dto);
                                    return;
                            }
                        } while (eventType != WaitHandle.WaitTimeout);

                        // The outer loop runs only once. Leaving the inner loop on a wait timeout
                        // always reaches this break and then the timeout exception.
                        break;
                    }
                    throw new Exception(errorMessagePrefix + $", the operation timed out in the monitoring engine, operation: {dto.PiclPrinterPropertyOperation} - in {methodName}()");
                }
                finally
                {
                    // Runs after a reply, after a timeout and after any exception inside the try.
                    if (connectionResult != null) { serviceClient?.StopMonitoringPrinter(connectionResult); }
                }
            }
        }

        /// <summary>
        /// Builds a single property get from the DTO's component and group-and-name identifiers. It
        /// waits for a reply, so SendPiclRequest also sends the follow-up query that fetches the
        /// response data.
        /// </summary>
        private bool ExecutePiclGetRequest(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            var piclRequest = new PiclObject
            {
                PropertyGetRequests = new List<PropertyGetRequest>
                {
                    new PropertyGetRequest
                    {
                        Component = dto.ComponentGuid,
                        GUID = dto.GroupAndNameGuid
                    }
                }
            };

            SendPiclRequest(connectionStatusEventConnectionId, connectionIdentifier, PiclGuidIdentifier.JSON_Picl_GUID, piclRequest, true);
            return true;
        }

        private bool ExecutePiclGetMultipleRequest(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            // ToList makes a new list, so the query entry appended below never ends up in the
            // caller's list or in the shared cached list.
            var propertyList = (dto.PropertyGetRequests ?? _cachedAllMappedPropertyGetRequests.Value).ToList();
            // The extra entry asks for the response data of this connection. It is the same
            // follow-up query SendPiclRequest sends when waiting for a reply, but here it is sent
            // in the same packet.
            propertyList.Add(new PropertyGetRequest { Component = "MonitoringEngine.FileTransferQuery", GUID = connectionIdentifier.ToString() });
            var piclRequest = new PiclObject { PropertyGetRequests = propertyList };
            // The return value is the service's start result. A false result makes the caller
            // throw "the query could not be started".
            var successfullyStarted = MonitoringEngineServiceClientFactory.MonitoringEngineServiceRunPiclQueryConnection.RunPiclQuery(connectionStatusEventConnectionId, connectionIdentifier, piclRequest.ToByteArray<PiclObject>(PiclGuidIdentifier.JSON_Picl_GUID));
            return successfullyStarted;
        }

        private bool ExecutePiclSetRequest(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            // Sets one property to dto.OperationValueString. The value is sent as a string without
            // any check here.
            var piclSetRequest = new PropertySetRequest(dto.ComponentGuid, dto.GroupAndNameGuid, dto.OperationValueString);
            return SetProperties(connectionStatusEventConnectionId, connectionIdentifier, piclSetRequest);
        }

        private bool ExecuteDisconnect(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            var piclRequest = new PiclObject { Disconnect = true };
            // No reply is awaited. SendPiclRequest sets the reply event itself, so the caller
            // finishes as soon as the request is accepted.
            SendPiclRequest(connectionStatusEventConnectionId, connectionIdentifier, PiclGuidIdentifier.JSON_Picl_GUID, piclRequest, false);
            return true;
        }

        /// <summary>
        /// Requests all substrate and area properties the custom-part builder needs, in the
        /// printer's own dialect. The result of RunPiclQuery is not checked and true is always
        /// returned, so a request that failed to start ends in the waiter's timeout rather than an
        /// immediate error.
        /// </summary>
        private bool ExecuteCustomPartFromPrinterProperties(
            ConnectionIdentifier connectionStatusEventConnectionId,
            ConnectionIdentifier connectionIdentifier,
            PiclPrinterDataObject dto
        )
        {
            byte[] rawPropertyGetRequestString = null;
            // The PICL Lite request lists properties by ID.
            // GetValuesForCustomPartFromPiclLiteProperties reads the area values back by position,
            // so this order must match the indices used there.
            if (dto.IsPiclLitePrinter)
            {
                var propertyGetRequestBuilder = new PiclLiteObject
                {
                    PropertyGetRequests = new List<PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest>(new[] {
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "006B" },    ///PropertyKeys.SubstrateArea0Width
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "006F" },    ///PropertyKeys.SubstrateArea1Width
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "0073" },    ///PropertyKeys.SubstrateArea2Width
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "0077" },    ///PropertyKeys.SubstrateArea3Width
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "006A" },    ///PropertyKeys.SubstrateArea0Height
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "006E" },    ///PropertyKeys.SubstrateArea1Height
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "0072" },    ///PropertyKeys.SubstrateArea2Height
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "0076" },    ///PropertyKeys.SubstrateArea3Height
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "006C" },    ///PropertyKeys.SubstrateArea0HorizontalOffset
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "0070" },    ///PropertyKeys.SubstrateArea1HorizontalOffset
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "0074" },    ///PropertyKeys.SubstrateArea2HorizontalOffset
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "0078" },    ///PropertyKeys.SubstrateArea3HorizontalOffset
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "006D" },    ///PropertyKeys.SubstrateArea0VerticalOffset
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "0071" },    ///PropertyKeys.SubstrateArea1VerticalOffset
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "0075" },    ///PropertyKeys.SubstrateArea2VerticalOffset
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "0079" },    ///PropertyKeys.SubstrateArea3VerticalOffset
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "007A" },    ///PropertyKeys.SubstrateArea0Shape
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "007C" },    ///PropertyKeys.SubstrateArea1Shape
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "007B" },    ///PropertyKeys.SubstrateArea0Rotation
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "007D" },    ///PropertyKeys.SubstrateArea1Rotation
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "004D" },    ///PropertyKeys.SubstrateYNumber
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "0047" },    ///PropertyKeys.SubstrateIsCustom
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "0046" },    ///PropertyKeys.SubstrateIsPreprinted
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "0039" },    ///PropertyKeys.SubstrateHeight
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "0038" },    ///PropertyKeys.SubstrateWidth
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "003E" },    ///PropertyKeys.SubstratePartsAcross
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "005E" },    ///PropertyKeys.SubstrateVerticalGap
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "003D" },    ///PropertyKeys.SubstrateHorizontalGap
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "003B" },    ///PropertyKeys.SubstrateLinerWidth
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "0013" },    ///PropertyKeys.SubstrateIsDiecut
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "0045" },    ///PropertyKeys.SubstrateIsEdgeNotched
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "003F" },    ///PropertyKeys.NumberOfAreas
                        new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest { ID = "000A" }     ///PropertyKeys.SubstrateIsInvalid
                    })
                };

                rawPropertyGetRequestString = propertyGetRequestBuilder.ToByteArray<PiclLiteObject>(PiclGuidIdentifier.JSON_PiclLite_GUID);
                MonitoringEngineServiceClientFactory.MonitoringEngineServiceRunPiclQueryConnection.RunPiclQuery(connectionStatusEventConnectionId, connectionIdentifier, rawPropertyGetRequestString);
            }
            else
            {
                // The PICL request asks for the invalid flag, the substrate printer-properties
                // group and the four area groups. Group requests use the group name followed by
                // ":". The final entry fetches the response data for this connection. The reply
                // event is not set here, so the caller waits for a real reply.
                var propertyGetRequestBuilder = new PiclObject
                {
                    PropertyGetRequests = new List<PropertyGetRequest>(new[]
                    {
                        new PropertyGetRequest
                        {
                            Component = PropertyKeys.FirmwareDriverSubstrateIsInvalidPropertyKey.ComponentKey.Component,
                            GUID = PropertyKeys.FirmwareDriverSubstrateIsInvalidPropertyKey.CompoundKey
                        },
                        new PropertyGetRequest
                        {
                            Component = PropertyKeys.FirmwareDriverComponentKey.Component,
                            GUID = PropertyKeys.SubstratePrinterPropertiesGroupKey.Group + ":"
                        },
                        new PropertyGetRequest
                        {
                            Component = PropertyKeys.FirmwareDriverComponentKey.Component,
                            GUID = PropertyKeys.SubstrateArea0GroupKey.Group + ":"
                        },
                        new PropertyGetRequest
                        {
                            Component = PropertyKeys.FirmwareDriverComponentKey.Component,
                            GUID = PropertyKeys.SubstrateArea1GroupKey.Group + ":"
                        },
                        new PropertyGetRequest
                        {
                            Component = PropertyKeys.FirmwareDriverComponentKey.Component,
                            GUID = PropertyKeys.SubstrateArea2GroupKey.Group + ":"
                        },
                        new PropertyGetRequest
                        {
                            Component = PropertyKeys.FirmwareDriverComponentKey.Component,
                            GUID = PropertyKeys.SubstrateArea3GroupKey.Group + ":"
                        },
                        new PropertyGetRequest
                        {
                            Component = "MonitoringEngine.FileTransferQuery",
                            GUID = connectionIdentifier.ToString()
                        }
                    })
                };
                // Serialized with the PICL identifier and sent directly rather than through
                // SendPiclRequest.
                rawPropertyGetRequestString = propertyGetRequestBuilder.ToByteArray<PiclObject>(PiclGuidIdentifier.JSON_Picl_GUID);
                MonitoringEngineServiceClientFactory.MonitoringEngineServiceRunPiclQueryConnection.RunPiclQuery(connectionStatusEventConnectionId, connectionIdentifier, rawPropertyGetRequestString);
            }

            return true;
        }

        private bool ExecuteDirectoryGetFreeMemory(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            // A blank directory throws ArgumentException before anything is sent. The reply is
            // awaited, so the follow-up data query is sent too.
            if (string.IsNullOrWhiteSpace(dto.DirectoryLocationOnPrinter)) { throw new ArgumentException("While getting printer free memory available, get printer free memory available location on printer was not specified"); }
            var getFreeMemoryRequest = new PiclObject { GetFreeMemoryRequest = new GetFreeMemoryRequestStructure(dto.DirectoryLocationOnPrinter) };
            SendPiclRequest(connectionStatusEventConnectionId, connectionIdentifier, PiclGuidIdentifier.JSON_PiclFileTransfer_GUID, getFreeMemoryRequest, true);
            return true;
        }

        /// <summary>
        /// Sends a firmware file to the printer after checking the local path. PICL gets an
        /// MD5-checked download, which can also set a property to "True". PICL Lite gets a
        /// file-transfer request. No reply is awaited in either case, so SendPiclRequest sets the
        /// reply event right after sending.
        /// </summary>
        private bool ExecuteFwDownload(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            if (string.IsNullOrWhiteSpace(dto.FilePathOne)) { throw new ArgumentException("While downloading printer firmware upgrade, firmware upgrade file path was not specified"); }
            if (!File.Exists(dto.FilePathOne)) { throw new FileNotFoundException("While downloading printer firmware upgrade, firmware upgrade file does not exist on the path: " + dto.FilePathOne); }

            var uploadingFilePathOneFileInfo = new FileInfo(dto.FilePathOne);

            // Regular PICL
            if (!dto.IsPiclLitePrinter)
            {
                if (string.IsNullOrWhiteSpace(dto.DirectoryLocationOnPrinter)) { throw new ArgumentException("While downloading printer firmware upgrade, firmware upgrade location on printer was not specified"); }

                // Both the component GUID and the two halves of the group-and-name value must
                // parse as GUIDs. parsedGuid is only used for validation.
                if (!Guid.TryParse(dto.ComponentGuid, out var parsedGuid)) { throw new ArgumentException("While downloading printer firmware upgrade, firmware upgrade component GUID would not parse into GUID object type, component GUID: " + dto.ComponentGuid); }
                // Expects exactly one colon, as in "<guid>:<guid>". A value with no colon or with
                // two colons fails the length check below.
                var splitComponentGuid = dto.GroupAndNameGuid.Split(':');
                if (splitComponentGuid.Length != 2) { throw new ArgumentException("While downloading printer firmware upgrade, firmware upgrade compound GUID string will not split into two parts, GUID: " + dto.GroupAndNameGuid); }
                if (!Guid.TryParse(splitComponentGuid[0], out parsedGuid)) { throw new ArgumentException("While downloading printer firmware upgrade, firmware upgrade compound GUID (first guid) would not parse into GUID object type, GUID: " + splitComponentGuid[0]); }
                if (!Guid.TryParse(splitComponentGuid[1], out parsedGuid)) { throw new ArgumentException("While downloading printer firmware upgrade firmware upgrade compound GUID (second guid) would not parse into GUID object type, GUID: " + splitComponentGuid[1]); }

                // The hash is sent with the download as an upper-case hex string with no dashes.
                var hash = GetMd5FileHash(dto.FilePathOne);
                var piclRequest = new PiclObject { FileDownloadRequest = new FileDownloadRequestStructure(dto.FilePathOne, dto.DirectoryLocationOnPrinter, uploadingFilePathOneFileInfo.Length, "MD5", hash) };

                // The Contains check is case-sensitive. For a printer name containing "I4311", the
                // "True" property set is left out and only the download is sent.
                if (!dto.PrinterName.Contains("I4311"))
                {
                    var propertySets = new List<PropertySetRequest>(new[] { new PropertySetRequest(dto.ComponentGuid, dto.GroupAndNameGuid, "True") });
                    piclRequest.PropertySetRequests = propertySets;
                }

                SendPiclRequest(connectionStatusEventConnectionId, connectionIdentifier, PiclGuidIdentifier.JSON_PiclFileTransfer_GUID, piclRequest);
            }

            // PICL Lite
            else
            {
                var request = new PiclLiteObject();
                // The file length is cast to int for the PICL Lite transfer request, which is sent
                // with the PICL Lite identifier.
                request.FileTransferRequest = new PICLSharp.PropertyStructs.PiclLite.FileTransferRequest((int)uploadingFilePathOneFileInfo.Length, dto.FilePathOne);
                SendPiclRequest(connectionStatusEventConnectionId, connectionIdentifier, PiclGuidIdentifier.JSON_PiclLite_GUID, request);
            }
            return true;
        }

        private bool ExecutePiclLiteBootmodeEnable(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            // PICL Lite only. A PICL printer is rejected before anything is sent.
            if (!dto.IsPiclLitePrinter) { throw new Exception("While setting printer bootmode status, operation will not run on a PICL language printer, PICL Lite only"); }

            // The DTO's bootmode value is sent in its ToString form, for example "True" or "False"
            // for a bool.
            var value = dto.BootmodeEnable.ToString();

            var piclLiteRequest = new PiclLiteObject
            {
                PropertySetRequests = new List<PICLSharp.PropertyStructs.PiclLite.PropertySetRequest>
                {
                    new PICLSharp.PropertyStructs.PiclLite.PropertySetRequest("0037", value)
                }
            };
            // Pauses of two seconds come before and after the set request. The reply event is then
            // forced, so the waiter moves on even if the printer stays silent.
            Thread.Sleep(2000);
            SendPiclRequest(connectionStatusEventConnectionId, connectionIdentifier, PiclGuidIdentifier.JSON_PiclLite_GUID, piclLiteRequest);
            Thread.Sleep(2000);
            _runPiclQueryResponseAvailableManualResetEvent.Set(); // M800, when invalid property is written, does not reply, so need to bypass the wait
            return true;
        }

        private bool ExecutePiclLiteBootmodeEnableStatus(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            if (!dto.IsPiclLitePrinter) { throw new Exception("While getting printer bootmode status, operation will not run on a PICL language printer, PICL Lite only"); }

            // Reads a single PICL Lite property and waits for the reply. Value and status come
            // back through the GetBootmodeEnableStatus parser case.
            var piclLiteRequest = new PiclLiteObject { PropertyGetRequests = new List<PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest> { new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest("0037") } };
            SendPiclRequest(connectionStatusEventConnectionId, connectionIdentifier, PiclGuidIdentifier.JSON_PiclLite_GUID, piclLiteRequest, true);
            return true;
        }


        private bool ExecutePiclLitePrintJobCompleteStatus(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            if (!dto.IsPiclLitePrinter) { throw new Exception("While PICL Lite property request, operation will not run on a PICL language printer, PICL Lite only"); }

            // Reads one fixed PICL Lite property and waits for the reply. The parser copies its
            // value and status into dto.
            var piclLiteRequest = new PiclLiteObject { PropertyGetRequests = new List<PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest> { new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest("001F") } };
            SendPiclRequest(connectionStatusEventConnectionId, connectionIdentifier, PiclGuidIdentifier.JSON_PiclLite_GUID, piclLiteRequest, true);
            return true;
        }

        /// <summary>
        /// Generic PICL Lite single-property get. The property ID must already be in
        /// dto.PiclLitePropertyKey, as the dispatcher sets it for the end-cut-distance and
        /// lifetime-analytics operations.
        /// </summary>
        private bool ExecutePiclLitePropertyRequest(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            if (!dto.IsPiclLitePrinter) { throw new Exception("While executing picl lite property request, operation will not run on a PICL language printer, PICL Lite only"); }

            var piclLiteRequest = new PiclLiteObject
            {
                PropertyGetRequests = new List<PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest> {
                    new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest(
                        dto.PiclLitePropertyKey)
                }
            };
            SendPiclRequest(connectionStatusEventConnectionId, connectionIdentifier, PiclGuidIdentifier.JSON_PiclLite_GUID, piclLiteRequest, true);
            return true;
        }

        /// <summary>
        /// Generic PICL Lite property set using dto.PiclLitePropertyKey and
        /// dto.OperationValueString. No reply is awaited, so the reply event is set straight after
        /// sending.
        /// </summary>
        private bool ExecutePiclLitePropertySetRequest(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            if (!dto.IsPiclLitePrinter) { throw new Exception("While executing picl lite property set request, operation will not run on a PICL language printer, PICL Lite only"); }

            var piclLiteRequest = new PiclLiteObject
            {
                PropertySetRequests = new List<PICLSharp.PropertyStructs.PiclLite.PropertySetRequest>{
                    new PICLSharp.PropertyStructs.PiclLite.PropertySetRequest(dto.PiclLitePropertyKey, dto.OperationValueString)
                }
            };

            SendPiclRequest(connectionStatusEventConnectionId, connectionIdentifier, PiclGuidIdentifier.JSON_PiclLite_GUID, piclLiteRequest);
            return true;
        }


        /// <summary>
        /// Downloads substrate files: one file for SelectSubstrate, or two for
        /// SelectCompatSubstrate. Every path and identifier is checked first, so nothing is sent
        /// unless all of them are valid.
        /// </summary>
        private bool ExecuteYbDownload(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            if (string.IsNullOrWhiteSpace(dto.FilePathOne)) { throw new ArgumentException("While downloading printer Y/B file upgrade, Y(B) file upgrade file path was not specified"); }
            if (!File.Exists(dto.FilePathOne)) { throw new FileNotFoundException("While downloading printer Y/B file upgrade, Y(B) file upgrade file does not exist on the path: " + dto.FilePathOne); }
            // The second file is required only for the compat operation.
            if (dto.PiclPrinterPropertyOperation == PiclPrinterPropertyOperation.SelectCompatSubstrate)
            {
                if (string.IsNullOrWhiteSpace(dto.FilePathTwo)) { throw new ArgumentException("While downloading printer Y/B file upgrade, B file upgrade file path was not specified"); }
                if (!File.Exists(dto.FilePathTwo)) { throw new FileNotFoundException("While downloading printer Y/B file upgrade, B file upgrade file does not exist on the path: " + dto.FilePathTwo); }
            }

            if (string.IsNullOrWhiteSpace(dto.DirectoryLocationOnPrinter)) { throw new ArgumentException("While downloading printer Y/B file upgrade, Y/B file upgrade location on printer was not specified"); }

            if (!Guid.TryParse(dto.ComponentGuid, out var parsedGuid)) { throw new ArgumentException("While downloading printer Y/B file upgrade Y/B file upgrade component GUID would not parse into GUID object type, component GUID: " + dto.ComponentGuid); }
            var splitComponentGuid = dto.GroupAndNameGuid.Split(':');
            if (splitComponentGuid.Length != 2) { throw new ArgumentException("While downloading printer Y/B file upgrade, Y/B file upgrade GUID string will not split into two parts, GUID: " + dto.GroupAndNameGuid); }
            if (!Guid.TryParse(splitComponentGuid[0], out parsedGuid)) { throw new ArgumentException("While downloading printer Y/B file upgrade, Y/B file upgrade GUID (first guid) would not parse into GUID object type, GUID: " + splitComponentGuid[0]); }
            if (!Guid.TryParse(splitComponentGuid[1], out parsedGuid)) { throw new ArgumentException("While downloading printer Y/B file upgrade Y/B file upgrade GUID (second guid) would not parse into GUID object type, GUID: " + splitComponentGuid[1]); }

            // The same request object is reused for the second send in the compat case, with its
            // file replaced and a property set added.
            var piclRequest = new PiclObject { PropertySetRequests = new List<PropertySetRequest>() };

            var hash = GetMd5FileHash(dto.FilePathOne);
            var fileInfoObj = new FileInfo(dto.FilePathOne);
            piclRequest.FileDownloadRequest = new FileDownloadRequestStructure(dto.FilePathOne, dto.DirectoryLocationOnPrinter, fileInfoObj.Length, "MD5", hash);

            // For SelectSubstrate on a printer that is not BCS USB, the "True" set goes with the
            // only file. BCS USB printers get the download without it.
            if (dto.PiclPrinterPropertyOperation != PiclPrinterPropertyOperation.SelectCompatSubstrate
                && !dto.IsBcsUsbPrinter)
            {
                piclRequest.PropertySetRequests.Add(new PropertySetRequest(dto.ComponentGuid, dto.GroupAndNameGuid, "True"));
            }

            SendPiclRequest(connectionStatusEventConnectionId, connectionIdentifier, PiclGuidIdentifier.JSON_PiclFileTransfer_GUID, piclRequest);

            // Compat trace: the first send carries file one with an empty set list. This second
            // send carries file two plus the "True" set, which is the only entry because the first
            // condition skipped compat.
            if (dto.PiclPrinterPropertyOperation == PiclPrinterPropertyOperation.SelectCompatSubstrate)
            {
                hash = GetMd5FileHash(dto.FilePathTwo);
                fileInfoObj = new FileInfo(dto.FilePathTwo);
                piclRequest.FileDownloadRequest = new FileDownloadRequestStructure(dto.FilePathTwo, dto.DirectoryLocationOnPrinter, fileInfoObj.Length, "MD5", hash);
                piclRequest.PropertySetRequests.Add(new PropertySetRequest(dto.ComponentGuid, dto.GroupAndNameGuid, "True"));
                SendPiclRequest(connectionStatusEventConnectionId, connectionIdentifier, PiclGuidIdentifier.JSON_PiclFileTransfer_GUID, piclRequest);
            }

            // Matches "I7500" in any case. A null printer name is treated as no match.
            if (dto.PrinterName?.ToUpperInvariant().Contains("I7500") ?? false)
            {
                _runPiclQueryResponseAvailableManualResetEvent.Set();
            }

            return true;
        }

        /// <summary>
        /// Sends a local file to the printer. PICL gets an MD5-checked download into
        /// DirectoryLocationOnPrinter, and PICL Lite gets a length-and-path file-transfer request.
        /// No reply is awaited.
        /// </summary>
        private bool ExecuteFileDownload(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            if (string.IsNullOrWhiteSpace(dto.FilePathOne)) { throw new ArgumentException("While downloading printer file, file path was not specified"); }
            if (!File.Exists(dto.FilePathOne)) { throw new FileNotFoundException("While downloading printer file, file does not exist on the path: " + dto.FilePathOne); }

            var uploadingFilePathOneFileInfo = new FileInfo(dto.FilePathOne);

            // Regular PICL
            if (!dto.IsPiclLitePrinter)
            {
                if (string.IsNullOrWhiteSpace(dto.DirectoryLocationOnPrinter)) { throw new ArgumentException("While downloading printer file, location on printer was not specified"); }

                var hash = GetMd5FileHash(dto.FilePathOne);
                var piclRequest = new PiclObject { FileDownloadRequest = new FileDownloadRequestStructure(dto.FilePathOne, dto.DirectoryLocationOnPrinter, uploadingFilePathOneFileInfo.Length, "MD5", hash) };
                SendPiclRequest(connectionStatusEventConnectionId, connectionIdentifier, PiclGuidIdentifier.JSON_PiclFileTransfer_GUID, piclRequest);
            }

            // PICL Lite
            else
            {
                var request = new PiclLiteObject();
                request.FileTransferRequest = new PICLSharp.PropertyStructs.PiclLite.FileTransferRequest((int)uploadingFilePathOneFileInfo.Length, dto.FilePathOne);
                SendPiclRequest(connectionStatusEventConnectionId, connectionIdentifier, PiclGuidIdentifier.JSON_PiclLite_GUID, request);
            }
            return true;
        }

        /// <summary>
        /// Fetches a file or data from the printer and waits for the reply. PICL Lite asks for one
        /// of two fixed properties, and PICL asks for FilePathOne on the printer, optionally
        /// locked.
        /// </summary>
        private bool ExecuteFileUpload(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            IPiclObject serviceRequest = null;

            // PICL Lite
            if (dto.IsPiclLitePrinter)
            {
                serviceRequest = new PiclLiteObject();

                // The DTO flag picks which of the two PICL Lite properties is read.
                if (dto.GetPiclLiteLifetimeAnalytics)
                {
                    ((PiclLiteObject)serviceRequest).PropertyGetRequests = new List<PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest>(new[] { new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest("0099") });
                }
                else
                {
                    ((PiclLiteObject)serviceRequest).PropertyGetRequests = new List<PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest>(new[] { new PICLSharp.PropertyStructs.PiclLite.PropertyGetRequest("009A") });
                }
            }

            // Regular PICL
            else
            {
                // For PICL, FilePathOne names a file on the printer, not a local one. It must be
                // non-blank.
                if (string.IsNullOrWhiteSpace(dto.FilePathOne)) { throw new ArgumentException("While uploading printer file,  file location on printer was not specified"); }
                serviceRequest = new PiclObject
                {
                    FileUploadRequest = new FileUploadRequestStructure
                    {
                        FileName = dto.FilePathOne,
                        LockFile = dto.LockFile
                    }
                };
            }

            // Both dialects are serialized with the file-transfer identifier. Only PICL objects
            // get the follow-up data query from SendPiclRequest.
            SendPiclRequest(connectionStatusEventConnectionId, connectionIdentifier, PiclGuidIdentifier.JSON_PiclFileTransfer_GUID, serviceRequest, true);
            return true;
        }

        /// <summary>
        /// Lists a printer directory and waits for the reply. The parser returns the listing text
        /// in OperationValueString.
        /// </summary>
        private bool ExecuteDirectoryContents(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            if (string.IsNullOrWhiteSpace(dto.DirectoryLocationOnPrinter)) { throw new ArgumentException("While getting printer directory contents,  file location on printer was not specified"); }
            var browserRequest = new PiclObject
            {
                DirectoryBrowseRequest = new DirectoryBrowseRequestStructure
                {
                    Location = dto.DirectoryLocationOnPrinter
                }
            };
            SendPiclRequest(connectionStatusEventConnectionId, connectionIdentifier, PiclGuidIdentifier.JSON_PiclFileTransfer_GUID, browserRequest, true);
            return true;
        }

        /// <summary>
        /// Deletes FilePathOne on the printer and waits for the reply. The parser records its
        /// status in OperationResult.
        /// </summary>
        private bool ExecuteDeleteFile(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            if (string.IsNullOrWhiteSpace(dto.FilePathOne)) { throw new ArgumentException("While deleting printer file,  file location on printer was not specified"); }
            var deleteFileRequest = new PiclObject
            {
                FileDeleteRequest = new FileDeleteRequestStructure
                {
                    FileName = dto.FilePathOne
                }
            };

            SendPiclRequest(connectionStatusEventConnectionId, connectionIdentifier, PiclGuidIdentifier.JSON_PiclFileTransfer_GUID, deleteFileRequest, true);
            return true;
        }

        /// <summary>
        /// Writes dto.OperationValueBoolean, as text, to the clean-printhead property on the
        /// firmware driver component. Like every SetProperties call, it does not wait for a reply.
        /// </summary>
        private bool ExecuteCleanPrinthead(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            var piclSetRequest = new PropertySetRequest(PropertyKeys.FirmwareDriverComponentKey.Component, PropertyKeys.CleanPrintheadPropertyKey.CompoundKey, dto.OperationValueBoolean.ToString());
            return SetProperties(connectionStatusEventConnectionId, connectionIdentifier, piclSetRequest);
        }

        private bool ExecuteAutoAlignPrintheads(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            var piclSetRequest = new PropertySetRequest(PropertyKeys.FirmwareDriverComponentKey.Component, PropertyKeys.AutoAlignPrintheadsPropertyKey.CompoundKey, dto.OperationValueBoolean.ToString());
            return SetProperties(connectionStatusEventConnectionId, connectionIdentifier, piclSetRequest);
        }

        private bool ExecutePausePrinting(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            var piclSetRequest = new PropertySetRequest(PropertyKeys.FirmwareDriverComponentKey.Component, PropertyKeys.PausePrintingPropertyKey.CompoundKey, dto.OperationValueBoolean.ToString());
            return SetProperties(connectionStatusEventConnectionId, connectionIdentifier, piclSetRequest);
        }

        private bool ExecuteResumePrinting(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            // Sends two sets in one packet, in order: the page to resume from, taken from
            // OperationValueNumber, and then the resume flag.
            var piclSetRequest1 = new PropertySetRequest(PropertyKeys.FirmwareDriverComponentKey.Component, PropertyKeys.ResumePrintingFromPagePropertyKey.CompoundKey, dto.OperationValueNumber.ToString());
            var piclSetRequest2 = new PropertySetRequest(PropertyKeys.FirmwareDriverComponentKey.Component, PropertyKeys.ResumePrintingPropertyKey.CompoundKey, dto.OperationValueBoolean.ToString());
            return SetProperties(connectionStatusEventConnectionId, connectionIdentifier, piclSetRequest1, piclSetRequest2);
        }

        private bool ExecuteCancelPrinting(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            var piclSetRequest = new PropertySetRequest(PropertyKeys.FirmwareDriverComponentKey.Component, PropertyKeys.CancelPrintingPropertyKey.CompoundKey, dto.OperationValueBoolean.ToString());
            return SetProperties(connectionStatusEventConnectionId, connectionIdentifier, piclSetRequest);
        }

        private bool ExecuteSetChangePrinterLanguage(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, PiclPrinterDataObject dto)
        {
            var piclSetRequest = new PropertySetRequest(PropertyKeys.PerMainAndAppsComponentKey.Component, PropertyKeys.ChangePrinterLanguagePropertyKey.CompoundKey, dto.OperationValueString);
            return SetProperties(connectionStatusEventConnectionId, connectionIdentifier, piclSetRequest);
        }

        /// <summary>
        /// Packs one or more set requests into a single PICL packet. No reply is awaited, so
        /// SendPiclRequest sets the reply event and the caller returns at once. True is returned
        /// whenever sending did not throw.
        /// </summary>
        private bool SetProperties(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, params PropertySetRequest[] setRequests)
        {
            var piclRequest = new PiclObject { PropertySetRequests = new List<PropertySetRequest>(setRequests) };
            SendPiclRequest(connectionStatusEventConnectionId, connectionIdentifier, PiclGuidIdentifier.JSON_Picl_GUID, piclRequest, false);
            return true;
        }

        /// <summary>
        /// Serializes and starts one request, throwing if the service will not start it. When a
        /// reply is wanted for a PICL packet, a second query is sent for this connection's response
        /// data. When no reply is wanted, the reply event is set here so the waiting loop does not
        /// block.
        /// </summary>
        private void SendPiclRequest(ConnectionIdentifier connectionStatusEventConnectionId, ConnectionIdentifier connectionIdentifier, byte[] piclGuidIdentifier, IPiclObject piclRequest, bool waitForRequestResponse = false)
        {
            // Anything other than a PiclObject is cast to PiclLiteObject. Any other IPiclObject
            // type would throw InvalidCastException here.
            var rawRequest = (piclRequest is PiclObject) ? ((PiclObject)piclRequest).ToByteArray<PiclObject>(piclGuidIdentifier) : ((PiclLiteObject)piclRequest).ToByteArray<PiclLiteObject>(piclGuidIdentifier);
            if (MonitoringEngineServiceClientFactory.MonitoringEngineServiceRunPiclQueryConnection.RunPiclQuery(connectionStatusEventConnectionId, connectionIdentifier, rawRequest))
            {
                if (waitForRequestResponse)
                {
                    // PICL Lite requests that wait for a reply send nothing extra. They rely on
                    // the printer's own reply signal.
                    if (piclRequest is PiclObject)
                    {
                        // Issue picl query request to get the response data from monitoring engine
                        PiclObject requestPacket = new PiclObject
                        {
                            PropertyGetRequests = new List<PropertyGetRequest>()
                        };
                        requestPacket.PropertyGetRequests.Add(new PropertyGetRequest
                        {
                            Component = "MonitoringEngine.FileTransferQuery",
                            GUID = connectionIdentifier.ToString()
                        });

                        rawRequest = requestPacket.ToByteArray<PiclObject>(piclGuidIdentifier);
                        if (!MonitoringEngineServiceClientFactory.MonitoringEngineServiceRunPiclQueryConnection.RunPiclQuery(connectionStatusEventConnectionId, connectionIdentifier, rawRequest))
                        {
                            throw new Exception("While sending PICL request, query could not be started: SendPiclRequest() - 1");
                        }
                    }
                }
                else
                {
                    _runPiclQueryResponseAvailableManualResetEvent.Set(); // M800, when invalid property is written, does not reply, so need to bypass the wait
                    return;
                }
            }
            else
            {
                // Thrown when the first query could not be started. The second exception message
                // above covers the follow-up query.
                throw new Exception("While sending PICL request, query could not be started: SendPiclRequest() - 2");
            }
        }

        /// <summary>
        /// Takes the next queued reply and copies the relevant value and status into dto according
        /// to the operation. A null reply, which happens when a builder forced the event without a
        /// real reply, leaves dto unchanged. Operations without a case, such as the set-style
        /// commands, also leave it unchanged.
        /// </summary>
        private void GetOperationResultFromPacket(PiclPrinterDataObject dto)
        {
            var runPiclQueryResponseEvent = _piclQueryNotificationManager.GetNextRunPiclQueryResponseEvent(_runPiclQueryResponseAvailableManualResetEvent);
            if (runPiclQueryResponseEvent == null) { return; }
            IPiclObject responsePacket = null;
            // The DTO's PICL Lite flag picks the packet type used to decode the raw reply bytes.
            if (dto.IsPiclLitePrinter)
            {
                responsePacket = PiclObjectHelper.ToPiclObject<PiclLiteObject>(runPiclQueryResponseEvent.PiclResponseAsBytes);
            }
            else
            {
                responsePacket = PiclObjectHelper.ToPiclObject<PiclObject>(runPiclQueryResponseEvent.PiclResponseAsBytes);
            }

            switch (dto.PiclPrinterPropertyOperation)
            {
                case PiclPrinterPropertyOperation.CreateCustomPartFromPrinter:
                    dto.OperationLabelPartInfo = CreateLabelPartInfoFromPiclProperties(responsePacket);
                    break;

                case PiclPrinterPropertyOperation.GetFreeMemory:
                    // The free-memory value must parse as a long straight into
                    // OperationValueNumber. Any other text throws with the raw value in the
                    // message.
                    if (!long.TryParse(((PiclObject)responsePacket).PropertyGetResponses[0].Value, out dto.OperationValueNumber))
                    {
                        throw new Exception($"While getting printer free memory available, could not parse value from string to long, string value: {((PiclObject)responsePacket).PropertyGetResponses[0].Value}");
                    }
                    dto.OperationResult = ((PiclObject)responsePacket).PropertyGetResponses[0].Status;
                    break;

                case PiclPrinterPropertyOperation.DirectoryContents:
                    dto.OperationValueString = ((PiclObject)responsePacket).PropertyGetResponses[0].Value;
                    dto.OperationResult = ((PiclObject)responsePacket).PropertyGetResponses[0].Status;
                    break;

                // For bootmode enable, only the status of the first PICL Lite response is copied.
                case PiclPrinterPropertyOperation.BootmodeEnable:
                    dto.OperationResult = ((PiclLiteObject)responsePacket).PropertyGetResponses[0].Status;
                    break;

                case PiclPrinterPropertyOperation.SelectSubstrate:
                case PiclPrinterPropertyOperation.SelectCompatSubstrate:
                case PiclPrinterPropertyOperation.DeleteFile:
                case PiclPrinterPropertyOperation.DownloadFirmwareUpgradeFile:
                case PiclPrinterPropertyOperation.DownloadLocalFile:
                case PiclPrinterPropertyOperation.UploadLocalFile:
                    // All download, delete and upload operations return only the first response's
                    // status. The packet type follows the printer's dialect.
                    if (dto.IsPiclLitePrinter)
                    {
                        dto.OperationResult = ((PiclLiteObject)responsePacket).PropertyGetResponses[0].Status;
                    }
                    else
                    {
                        dto.OperationResult = ((PiclObject)responsePacket).PropertyGetResponses[0].Status;
                    }
                    break;

                case PiclPrinterPropertyOperation.PiclGetRequest:
                    dto.OperationValueString = ((PiclObject)responsePacket).PropertyGetResponses[0].Value;
                    dto.OperationResult = ((PiclObject)responsePacket).PropertyGetResponses[0].Status;
                    break;

                case PiclPrinterPropertyOperation.PiclGetMultipleRequest:
                    var responseAsPiclObject = responsePacket as PiclObject;
                    if (responseAsPiclObject?.PropertyGetResponses != null)
                    {
                        // Each response becomes a device record with an empty ID.
                        // Refresh(DeviceRecord[]) then sends the whole batch to the PICL processor
                        // and updates _piclData in place.
                        ME.MonitoringEngineShared.Commands.DeviceRecord[] deviceRecords = responseAsPiclObject.PropertyGetResponses.Select(r => new ME.MonitoringEngineShared.Commands.DeviceRecord(r.Component, r.GUID, string.Empty, r.Value, r.Status)).ToArray();
                        Refresh(deviceRecords);
                        IsInitialized = true;
                        ProxyLogger.Instance.Debug($"Targeted BiDi query retrieved {deviceRecords.Length} properties for printer: {Owner?.Name}");

                    }
                    break;

                // These PICL Lite reads return the first response's value as text along with its
                // status.
                case PiclPrinterPropertyOperation.GetBootmodeEnableStatus:
                case PiclPrinterPropertyOperation.GetPrintJobCompleteStatus:
                case PiclPrinterPropertyOperation.GetSubstrateEndCutDistancePiclProperty:
                    dto.OperationValueString = ((PiclLiteObject)responsePacket).PropertyGetResponses[0].Value;
                    dto.OperationResult = ((PiclLiteObject)responsePacket).PropertyGetResponses[0].Status;
                    break;
            }
        }

        /// <summary>
        /// Hashes the whole file at filePath and returns the digest as upper-case hex with no
        /// separators. A missing or unreadable file throws from File.OpenRead.
        /// </summary>
        private string GetMd5FileHash(string filePath)
        {
            var hash = string.Empty;

            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                using (var stream = File.OpenRead(filePath))
                {
                    hash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
                }
            }

            return hash;
        }

        /// <summary>
        /// Maps bidi query response to a LabelPartInfo object,
        /// if error condition is met, null is returned
        /// </summary>
        /// <returns></returns>
        internal virtual LabelPartInfo CreateLabelPartInfoFromPiclProperties(IPiclObject piclObject)
        {
            // The reader is chosen by the packet's runtime type. Both readers fill the same
            // CustomPartSubstrateValues, so the checks and mapping below are the same for PICL and
            // PICL Lite.
            var substrateValues = new CustomPartSubstrateValues();
            if (piclObject is PiclLiteObject)
            {
                GetValuesForCustomPartFromPiclLiteProperties((PiclLiteObject)piclObject, substrateValues);
            }
            else
            {
                GetValuesForCustomPartFromPiclProperties((PiclObject)piclObject, substrateValues);
            }
            // A printer that reports the substrate as invalid gets no part.
            if (substrateValues.isSubstrateInvalid.HasValue && substrateValues.isSubstrateInvalid.Value)
            {
                return null;
            }

            //these are required fields in FDriver api
            if (!substrateValues.isDieCut.HasValue && !substrateValues.isContinuous.HasValue)
            {
                return null;
            }


            // Both the name and the Y number must be non-blank.
            if (String.IsNullOrWhiteSpace(substrateValues.name) || String.IsNullOrWhiteSpace(substrateValues.ynumber))
            {
                return null;
            }

            // Width, height and liner width have to be reported, because they are read with .Value
            // below.
            if (!substrateValues.width.HasValue || !substrateValues.height.HasValue ||
                !substrateValues.linerWidth.HasValue)
            {
                return null;
            }

            // Reporting the die-cut flag at all, even as false, requires both gaps to be present.
            if (substrateValues.isDieCut.HasValue)
            {
                if (!substrateValues.horizontalGap.HasValue || !substrateValues.verticalGap.HasValue)
                {
                    return null;
                }
            }

            //now we can move to setting the values, we already know that the required values are there, and the optional ones may or may not.
            var customPart = new LabelPartInfo(Guid.NewGuid());

            customPart.Name = substrateValues.name;
            customPart.DefaultYNumber = substrateValues.ynumber;
            // Neither reader sets isFactoryDefined, so every part built here is marked
            // factory-defined.
            customPart.IsFactoryDefined = substrateValues.isFactoryDefined ?? true;
            customPart.IsCustom = substrateValues.isCustomPart ?? false;
            customPart.IsPrePrinted = substrateValues.isPrePrinted ?? false;
            // Every dimension from the printer is multiplied by 10. For example, a reported height
            // of 250 gives 2500.
            customPart.Height = substrateValues.height.Value * 10;
            customPart.Width = substrateValues.width.Value * 10;
            // columnsPerSheet is not among the checks above. A reply without the parts-across
            // value makes .Value throw InvalidOperationException here.
            customPart.ColumnsPerSheet = substrateValues.columnsPerSheet.Value;
            customPart.RowsPerSheet = substrateValues.rowsPerSheet.Value;
            // Gaps and left margin default to 0 when not reported. marginLeft is never set by
            // either reader, so it is always 0.
            customPart.GapHorizontal = substrateValues.horizontalGap.HasValue
                ? substrateValues.horizontalGap.Value * 10
                : 0;
            customPart.GapVertical = substrateValues.verticalGap.HasValue
                ? substrateValues.verticalGap.Value * 10
                : 0;
            customPart.MarginLeft = substrateValues.marginLeft.HasValue
                ? substrateValues.marginLeft.Value * 10
                : 0;
            customPart.MarginTop = 0;
            customPart.UnPrintableLeft = 0;
            customPart.UnPrintableTop = 0;
            customPart.Rotation = 0;
            customPart.TapeColorArgb = substrateValues.tapeColorArgb;
            // Missing RFID values default to false or 0. RfidInfo is created only for RFID parts.
            customPart.IsRfidPart = substrateValues.isRfidPart.GetValueOrDefault();
            if (customPart.IsRfidPart)
            {
                customPart.RfidInfo = new LabelRfidInfo
                {
                    EPCBankLength = substrateValues.epcSize.GetValueOrDefault(),
                    UserBankLength = substrateValues.userMemorySize.GetValueOrDefault(),
                    HasWriteOnceMemory = substrateValues.isWriteOnceMemory.GetValueOrDefault()
                };
            }
            // Sensor type is decided in a fixed order: continuous, then gap, then notch, then
            // unknown. The PICL Lite reader never sets usesGapSensor, so PICL Lite parts can only
            // come out CONTINUOUS, NOTCH or UNKNOWN.
            if (substrateValues.isContinuous.HasValue && substrateValues.isContinuous.Value)
            {
                customPart.SensorType = PartSensorType.CONTINUOUS;
            }
            else if (substrateValues.usesGapSensor.HasValue && substrateValues.usesGapSensor.Value)
            {
                customPart.SensorType = PartSensorType.DIECUT;
            }
            else if (substrateValues.usesNotchSensor.HasValue && substrateValues.usesNotchSensor.Value)
            {
                customPart.SensorType = PartSensorType.NOTCH;
            }
            else
            {
                customPart.SensorType = PartSensorType.UNKNOWN;
            }

            // IsContinuous is true only when the printer explicitly reported continuous. A missing
            // flag counts as not continuous.
            if (substrateValues.isContinuous.HasValue && substrateValues.isContinuous.Value)
            {
                customPart.IsContinuous = true;
            }
            else
            {
                customPart.IsContinuous = false;
            }

            // Continuous parts start in Portrait and die-cut parts in Landscape. The rotation
            // check after the zone loop can still switch a die-cut part to Portrait.
            if (customPart.IsContinuous)
            {
                customPart.OutputOrientation = LabelOutputOrientation.Portrait;
                customPart.FamilyInfo = new LabelFamilyInfo(LabelFamilyInfo.ContinuousPartFamilyId, "Continuous");
            }
            else
            {
                customPart.OutputOrientation = LabelOutputOrientation.Landscape;
                customPart.FamilyInfo = new LabelFamilyInfo(LabelFamilyInfo.DieCutPartFamilyId, "Die-Cut");
            }

            customPart.WebWidth = substrateValues.linerWidth.Value*10;

            // One zone is built per reported area, indexed into areas in order. A count larger
            // than the areas array throws IndexOutOfRangeException.
            var numberOfZones = substrateValues.numberOfAreas.Value;
            var maxZoneRotation = 0;
            // Zones are named "Zone1", "Zone2" and so on, using the invariant culture. Area values
            // missing from the reply become 0 after the ×10 scaling.
            for (var i = 0; i < numberOfZones; i++)
            {
                var laneInfo = new LabelZoneInfo(Guid.NewGuid(),
                    string.Format(CultureInfo.InvariantCulture, "Zone{0}", i + 1))
                {
                    Height = substrateValues.areas[i].Height.HasValue
                        ? substrateValues.areas[i].Height.Value*10
                        : 0,
                    Width = substrateValues.areas[i].Width.HasValue
                        ? substrateValues.areas[i].Width.Value*10
                        : 0,
                    OffsetX = substrateValues.areas[i].HorizontalOffset.HasValue
                        ? substrateValues.areas[i].HorizontalOffset.Value*10
                        : 0,
                    OffsetY = substrateValues.areas[i].VerticalOffset.HasValue
                        ? substrateValues.areas[i].VerticalOffset.Value*10
                        : 0
                };

                // A printable flag that is missing or false makes the zone non-printable.
                if (substrateValues.areas[i].IsPrintable.HasValue && substrateValues.areas[i].IsPrintable.Value)
                {
                    laneInfo.ZoneType = ZoneType.Printable;
                }
                else
                {
                    laneInfo.ZoneType = ZoneType.NonPrintable;
                }

                
                // "rectangle" and "oval" match in any case. Any other non-blank shape becomes
                // Rectangle, and a blank shape leaves the zone's default untouched.
                if (!string.IsNullOrWhiteSpace(substrateValues.areas[i].Shape))
                {
                    if (string.Compare(substrateValues.areas[i].Shape, "Rectangle",true) == 0)
                    {
                        laneInfo.Shape = ZoneShape.Rectangle;
                    }
                    else if (string.Compare(substrateValues.areas[i].Shape, "Oval", true) == 0)
                    {
                        laneInfo.Shape = ZoneShape.Oval;
                    }
                    else
                    {
                        laneInfo.Shape = ZoneShape.Rectangle;
                    }
                }

                // Tracks the largest rotation over all zones, starting from 0.
                if(substrateValues.areas[i].Rotation.HasValue)
                {
                    maxZoneRotation = Math.Max(maxZoneRotation, substrateValues.areas[i].Rotation.Value);
                }


                laneInfo.ParentLabelPart = customPart;
                customPart.Zones.Add(laneInfo);
            }

            // Only a maximum of exactly 90 switches to Portrait. For example, rotations {0, 90}
            // switch it, while {0, 180} leave the orientation unchanged.
            if (maxZoneRotation == 90)
            {
                customPart.OutputOrientation = LabelOutputOrientation.Portrait;
            }
            return customPart;
        }

        /// <summary>
        /// Fills substrateValues from a PICL Lite reply in two passes. The first matches responses
        /// by ID. The second reads the four areas by position, which relies on replies coming back
        /// in the order requested by ExecuteCustomPartFromPrinterProperties.
        /// </summary>
        private void GetValuesForCustomPartFromPiclLiteProperties(PiclLiteObject piclLiteObject, CustomPartSubstrateValues substrateValues)
        {
            foreach (var piclLiteObjectPropertyGetResponse in piclLiteObject.PropertyGetResponses)
            {
                // A value of exactly "Invalid Value" is skipped and its field stays null, which
                // can make the builder reject the part later. bool.Parse and int.Parse throw on
                // any other value that is not a valid bool or integer.
                if (piclLiteObjectPropertyGetResponse.Value == "Invalid Value") { continue; }
                // The value for ID "007D" becomes the part name. The builder requires the name to
                // be non-blank.
                if ("007D" == piclLiteObjectPropertyGetResponse.ID) { substrateValues.name = piclLiteObjectPropertyGetResponse.Value; }
                else if ("004D" == piclLiteObjectPropertyGetResponse.ID) { substrateValues.ynumber = piclLiteObjectPropertyGetResponse.Value; }
                else if ("0047" == piclLiteObjectPropertyGetResponse.ID) { substrateValues.isCustomPart = bool.Parse(piclLiteObjectPropertyGetResponse.Value); }
                else if ("0046" == piclLiteObjectPropertyGetResponse.ID) { substrateValues.isPrePrinted = bool.Parse(piclLiteObjectPropertyGetResponse.Value); }
                else if ("0039" == piclLiteObjectPropertyGetResponse.ID) { substrateValues.height = int.Parse(piclLiteObjectPropertyGetResponse.Value); }
                else if ("0038" == piclLiteObjectPropertyGetResponse.ID) { substrateValues.width = int.Parse(piclLiteObjectPropertyGetResponse.Value); }
                else if ("003E" == piclLiteObjectPropertyGetResponse.ID) { substrateValues.columnsPerSheet = int.Parse(piclLiteObjectPropertyGetResponse.Value); }
                else if ("005E" == piclLiteObjectPropertyGetResponse.ID) { substrateValues.verticalGap = int.Parse(piclLiteObjectPropertyGetResponse.Value); }
                else if ("003D" == piclLiteObjectPropertyGetResponse.ID) { substrateValues.horizontalGap = int.Parse(piclLiteObjectPropertyGetResponse.Value); }
                else if ("003B" == piclLiteObjectPropertyGetResponse.ID) { substrateValues.linerWidth = int.Parse(piclLiteObjectPropertyGetResponse.Value); }
                else if ("0013" == piclLiteObjectPropertyGetResponse.ID)
                {
                    substrateValues.isDieCut = bool.Parse(piclLiteObjectPropertyGetResponse.Value);
                    // One die-cut flag sets both fields. For example, "True" gives isDieCut true
                    // and isContinuous false, and "False" gives the reverse.
                    substrateValues.isContinuous = substrateValues.isDieCut == null ? null : !substrateValues.isDieCut;
                }
                else if ("0045" == piclLiteObjectPropertyGetResponse.ID) { substrateValues.usesNotchSensor = bool.Parse(piclLiteObjectPropertyGetResponse.Value); }
                else if ("003F" == piclLiteObjectPropertyGetResponse.ID) { substrateValues.numberOfAreas = int.Parse(piclLiteObjectPropertyGetResponse.Value); }
                else if ("000A" == piclLiteObjectPropertyGetResponse.ID) { substrateValues.isSubstrateInvalid = bool.Parse(piclLiteObjectPropertyGetResponse.Value); }
            }

            // Each area property appears in 4 consecutive positions. Width is at i, height at i+4,
            // horizontal offset at i+8 and vertical offset at i+12, so area 2 reads positions 2,
            // 6, 10 and 14.
            var numOfProperties = 4;
            for (var i = 0; i < 4; i++)
            {
                // Positions follow the request order, where widths come first and heights second.
                // So index i reads the area i width into Width, and index i + 4 reads the height
                // into Height.
                substrateValues.areas[i].Width = int.Parse(piclLiteObject.PropertyGetResponses[i].Value);
                substrateValues.areas[i].Height = int.Parse(piclLiteObject.PropertyGetResponses[i + numOfProperties].Value);
                // int.Parse throws on any value that is not an integer, so all 16 positional area
                // values must be numeric. The reply must also have at least 19 responses for the
                // reads below.
                substrateValues.areas[i].HorizontalOffset = int.Parse(piclLiteObject.PropertyGetResponses[i + 2 * numOfProperties].Value);
                substrateValues.areas[i].VerticalOffset = int.Parse(piclLiteObject.PropertyGetResponses[i + 3 * numOfProperties].Value);
                // Shape and rotation are read from fixed positions 17 and 18 of the reply for
                // every area. All four areas therefore get the same shape and rotation.
                substrateValues.areas[i].Shape = piclLiteObject.PropertyGetResponses[4 * numOfProperties + 1].Value;
                substrateValues.areas[i].Rotation =int.Parse (piclLiteObject.PropertyGetResponses[4 * numOfProperties + 2].Value);
                // Every area starts non-printable. The switch below then marks at most one.
                substrateValues.areas[i].IsPrintable = false;

                // Only the area whose index equals numberOfAreas − 1 becomes printable. For
                // example, numberOfAreas 2 marks area 1 and leaves area 0 non-printable. A missing
                // count reads as 0 and marks none.
                switch (i)
                {
                    case 0:
                        if (substrateValues.numberOfAreas.GetValueOrDefault() == 1)
                        {
                            substrateValues.areas[i].IsPrintable = true;
                        }
                        break;
                    case 1:
                        if (substrateValues.numberOfAreas.GetValueOrDefault() == 2)
                        {
                            substrateValues.areas[i].IsPrintable = true;
                        }
                        break;
                    case 2:
                        if (substrateValues.numberOfAreas.GetValueOrDefault() == 3)
                        {
                            substrateValues.areas[i].IsPrintable = true;
                        }
                        break;
                    case 3:
                        if (substrateValues.numberOfAreas.GetValueOrDefault() == 4)
                        {
                            substrateValues.areas[i].IsPrintable = true;
                        }
                        break;
                    default:
                        break;

                }


            }
        }

        /// <summary>
        /// Fills substrateValues from a PICL reply by matching each response's component and GUID
        /// against known property keys. Area properties go to the slot given by GroupIndexMap, and
        /// all other keys fill the substrate-level fields. Unmatched responses are ignored, and any
        /// bool or integer value that fails to parse throws.
        /// </summary>
        private void GetValuesForCustomPartFromPiclProperties(PiclObject piclObject, CustomPartSubstrateValues substrateValues)
        {
            foreach (var propertyGetResponse in piclObject.PropertyGetResponses)
            {
                // A response in one of the four area groups gets its slot index. Every other
                // response gets −1 and is treated as a substrate property.
                var groupIndex = GroupIndexMap.TryGetValue(propertyGetResponse.GroupString, out var index) ? index : -1;
                var propertyComponent = propertyGetResponse.Component;
                var propertyGuid = propertyGetResponse.GUID;

                if (groupIndex != -1)
                {
                    if (PropertyKeys.FirmwareDriverAreaWidthPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.areas[groupIndex].Width = int.Parse(propertyGetResponse.Value); }
                    else if (PropertyKeys.FirmwareDriverAreaHeightPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.areas[groupIndex].Height = int.Parse(propertyGetResponse.Value); }
                    else if (PropertyKeys.FirmwareDriverAreaHorizontalOffsetPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.areas[groupIndex].HorizontalOffset = int.Parse(propertyGetResponse.Value); }
                    else if (PropertyKeys.FirmwareDriverAreaVerticalOffsetPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.areas[groupIndex].VerticalOffset = int.Parse(propertyGetResponse.Value); }
                    else if (PropertyKeys.FirmwareDriverAreaShapePropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.areas[groupIndex].Shape = propertyGetResponse.Value; }
                    else if (PropertyKeys.FirmwareDriverAreaRotationPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.areas[groupIndex].Rotation = int.Parse(propertyGetResponse.Value); }
                    else if (PropertyKeys.FirmwareDriverAreaIsPrintablePropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.areas[groupIndex].IsPrintable = bool.Parse(propertyGetResponse.Value); }

                    // Area responses never fall through to the substrate checks, even when none of
                    // the area keys matched.
                    continue;
                }

                // The part-number property becomes the part's name.
                if (PropertyKeys.FirmwareDriverSubstratePartNumberPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.name = propertyGetResponse.Value; }
                else if (PropertyKeys.FirmwareDriverSubstrateYNumberPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.ynumber = propertyGetResponse.Value; }
                else if (PropertyKeys.FirmwareDriverSubstrateIsCustomPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.isCustomPart = bool.Parse(propertyGetResponse.Value); }
                else if (PropertyKeys.FirmwareDriverSubstrateIsPreprintedPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.isPrePrinted = bool.Parse(propertyGetResponse.Value); }
                else if (PropertyKeys.FirmwareDriverSubstrateHeightPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.height = int.Parse(propertyGetResponse.Value); }
                else if (PropertyKeys.FirmwareDriverSubstrateWidthPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.width = int.Parse(propertyGetResponse.Value); }
                else if (PropertyKeys.FirmwareDriverSubstratePartsAcrossPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.columnsPerSheet = int.Parse(propertyGetResponse.Value); }
                else if (PropertyKeys.FirmwareDriverSubstrateVerticalGapPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.verticalGap = int.Parse(propertyGetResponse.Value); }
                else if (PropertyKeys.FirmwareDriverSubstrateHorizontalGapPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.horizontalGap = int.Parse(propertyGetResponse.Value); }
                else if (PropertyKeys.FirmwareDriverSubstrateLinerWidthPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.linerWidth = int.Parse(propertyGetResponse.Value); }
                else if (PropertyKeys.FirmwareDriverSubstrateIsDiecutPropertyKey.Matches(propertyComponent, propertyGuid))
                {
                    substrateValues.isDieCut = bool.Parse(propertyGetResponse.Value);
                }
                else if (PropertyKeys.FirmwareDriverSubstrateIsContinuousPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.isContinuous = bool.Parse(propertyGetResponse.Value); }
                else if (PropertyKeys.FirmwareDriverSubstrateIsGapSensedPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.usesGapSensor = bool.Parse(propertyGetResponse.Value); }
                else if (PropertyKeys.FirmwareDriverSubstrateIsEdgeNotchedPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.usesNotchSensor = bool.Parse(propertyGetResponse.Value); }
                else if (PropertyKeys.FirmwareDriverNumberOfAreasPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.numberOfAreas = int.Parse(propertyGetResponse.Value); }
                else if (PropertyKeys.FirmwareDriverSubstrateLabelColorPropertyKey.Matches(propertyComponent, propertyGuid)) 
                {
                    //The color that is sent back is expected to be a Bgr System.UInt32 so we need to convert it to system color to ensure colors match in transparency ribbon
                    var byteArray = System.BitConverter.GetBytes(UInt32.Parse(propertyGetResponse.Value));
                    // The bytes come from BitConverter in machine order, which is little-endian on
                    // common platforms. Byte 2 becomes red and byte 0 becomes blue, with full
                    // alpha. For example, 16711680 (0x00FF0000) gives red 255, green 0 and blue 0.
                    System.Drawing.Color systemColor = System.Drawing.Color.FromArgb(Convert.ToInt32(byteArray[2]), Convert.ToInt32(byteArray[1]), Convert.ToInt32(byteArray[0]));

                    substrateValues.tapeColorArgb = systemColor; 
                }
                else if (PropertyKeys.FirmwareDriverSubstrateIsInvalidPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.isSubstrateInvalid = bool.Parse(propertyGetResponse.Value); }
                else if (PropertyKeys.SubstrateIsRfidMediaPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.isRfidPart = bool.Parse(propertyGetResponse.Value); }
                else if (PropertyKeys.SubstrateIsWriteOnceMemoryPropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.isWriteOnceMemory = bool.Parse(propertyGetResponse.Value); }
                else if (PropertyKeys.SubstrateEpcMemorySizePropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.epcSize = int.Parse(propertyGetResponse.Value); }
                else if (PropertyKeys.SubstrateUserMemorySizePropertyKey.Matches(propertyComponent, propertyGuid)) { substrateValues.userMemorySize = int.Parse(propertyGetResponse.Value); }
            }
        }

        /// <summary>
        /// Combines the cached error flags from _piclData into one PiclPrinterErrorCodeFlags value
        /// and returns it as an int. No flags gives None. For example, a cut error with the head
        /// open returns CutError | HeadOpenError.
        /// </summary>
        public int GetErrorStatus()
        {
            PiclPrinterErrorCodeFlags errorCodeFlags = PiclPrinterErrorCodeFlags.None;

            if (_piclData.IsCutError)
            {
                errorCodeFlags = errorCodeFlags | PiclPrinterErrorCodeFlags.CutError;
            }
            if (_piclData.MediaIsInvalid)
            {
                errorCodeFlags = errorCodeFlags | PiclPrinterErrorCodeFlags.MediaIsInvalid;
            }
            // These flags are compared with == true, so a flag counts only when it is true. A null
            // value of a nullable flag adds nothing.
            if (_piclData.LowPowerError == true)
            {
                errorCodeFlags = errorCodeFlags | PiclPrinterErrorCodeFlags.LowPowerError;
            }
            if (_piclData.LeadingEdgeError == true)
            {
                errorCodeFlags = errorCodeFlags | PiclPrinterErrorCodeFlags.LeadingEdgeError;
            }
            if (_piclData.SubstrateStallError == true)
            {
                errorCodeFlags = errorCodeFlags | PiclPrinterErrorCodeFlags.SubstateStallError;
            }
            if (_piclData.SubtrateOutError == true)
            {
                errorCodeFlags = errorCodeFlags | PiclPrinterErrorCodeFlags.SubstrateOutError;
            }
            if (_piclData.HeadOpenError == true)
            {
                errorCodeFlags = errorCodeFlags | PiclPrinterErrorCodeFlags.HeadOpenError;
            }
            // The combined flags go back as their integer value, so callers test bits rather than
            // a single code.
            return Convert.ToInt32(errorCodeFlags);
        }
        #endregion
    }
}
