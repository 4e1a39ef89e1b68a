using System;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Security;
using System.Windows;
using PrintEngine.Logging;
using PrintEngine.LabelPartsDB;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using System.Linq;
using System.Collections.Generic;
using PrintEngine.PrinterSpecificInfo;
using PICLSharp.PropertyStructs.Picl;

namespace PrintEngine.PrinterServices
{
    /// <summary>
    /// Contains the data needed to perform a call on a printer when the printer is in Lifetime Analytics.
    /// </summary>
    public class PiclPrinterDataObject
    {
        /// <summary>
        /// Holds the type of operation (read/write) that you can perform on the printer.
        /// </summary>
        public PiclPrinterPropertyOperation PiclPrinterPropertyOperation;
        /// <summary>
        /// The complete path of the first file you want to operate on the printer on.
        /// </summary>
        public string FilePathOne;
        /// <summary>
        /// Leave blank.
        /// </summary>
        public string FilePathTwo;
        /// <summary>
        /// Component Guid.
        /// </summary>
        public string ComponentGuid;
        /// <summary>
        /// Group and Name Guid
        /// </summary>
        public string GroupAndNameGuid;
        /// <summary>
        /// Directory location where the file you want to operate on lives on the printer FileSystem.
        /// </summary>
        public string DirectoryLocationOnPrinter;
        /// <summary>
        /// Locks the file specified so nothing else can operate on it.
        /// </summary>
        public bool LockFile;
        /// <summary>
        /// Indicates a PiclLite printer.
        /// </summary>
        public bool IsPiclLitePrinter;
        /// <summary>
        /// Indicates a BCS (USB Barcode scanner) device.
        /// </summary>
        public bool IsBcsUsbPrinter;
        /// <summary>
        /// Instructs PrintEngine to include a FRP bidirectional command response.
        /// </summary>
        public bool GetBidirectionalData;
        /// <summary>
        /// The name of the printer you are operating on.
        /// </summary>
        public string PrinterName;
        /// <summary>
        /// The property key (can be anything) for PiclLite printers that PE can recognize.
        /// </summary>
        public string PiclLitePropertyKey;
        /// <summary>
        /// Set to true for PiclLite Printers only.
        /// </summary>
        public bool BootmodeEnable;
        /// <summary>
        /// An operation value that is a number like 123.
        /// </summary>
        public long OperationValueNumber;
        /// <summary>
        /// An operation value that is a string like Hello World.
        /// </summary>
        public string OperationValueString;
        /// <summary>
        /// An operation value that is a boolean true or false.
        /// </summary>
        public bool OperationValueBoolean;
        /// <summary>
        /// A LabelPartInfo object (Source inside PrintEngine that defines how to talk to the printer's FileSystem).
        /// </summary>
        public LabelPartInfo OperationLabelPartInfo;
        /// <summary>
        /// Instructs PrintEngine to retrieve PiclLite Lifetime Analytics from the DeviceId property on the printer.
        /// </summary>
        public bool GetPiclLiteLifetimeAnalytics;
        /// <summary>
        /// The result data.
        /// </summary>
        public string OperationResult = @"Invalid";
        /// <summary>
        /// Whether the monitoring connection made for the operation subscribes to all printer properties.
        /// </summary>
        public bool SubscribeAllProperties;
        /// <summary>
        /// Whether the monitoring connection made for the operation gets all printer properties.
        /// </summary>
        public bool GetAllProperties;
        /// <summary>
        /// The properties a multiple-get request asks for; null asks for every known property.
        /// </summary>
        public List<PropertyGetRequest> PropertyGetRequests;
    }

    /// <summary>
    /// Print method information abstracts away the differences of getting information from a printer using
    /// different print methods like drivers or LPM (networked printers)
    /// </summary>
    public class PrinterInformation
    {
        #region Construction
        /// <summary>
        /// Starts uninitialized, with empty strings, no page sizes, zero resolution and
        /// NotAvailable status, until LoadPrinterInformation succeeds.
        /// </summary>
        public PrinterInformation()
        {
            IsInitialized = false;
            PMInformation = null;

            SupportedPageSizes = new Collection<Size>();
            Name = "";
            Status = PrinterStatus.NotAvailable;
            Location = "";
            Comment = "";
            DriverName = "";
            DriverVersion = null;
            SupportsColor = false;
            IsNetworkPrinter = false;
            NetworkHost = "";
            DeviceXUPI = 0;
            DeviceYUPI = 0;
        }
        #endregion Construction

        #region Properties

        public IPrintMethodInformation PMInformation { get; set; }

        public bool IsInitialized { get; set; }

        public PrintMethodType PrintMethodType { get; set; }

        public Collection<Size> SupportedPageSizes { get; set; }

        /// <summary>
        /// Returns if the printer supports the copy and collate operation by keying on the driver name
        /// Note: The copy and collate functionality is power button driven, not driver driven.
        /// The driver doesn't matter, its whats inside the printer that's sent to it through diagnostics that matters, 
        /// even the HP4315 supports copies/collate through the executive sequence but not the actual driver, so the potential list is the following:
        /// LX600
        /// MC200
        /// LX910
        /// PC41
        /// HP4315
        /// </summary>
        public bool SupportsCopiesAndCollating => PrinterSpecificInfoDataBase.Instance.SupportsCopiesAndCollating(DriverName);

        public string Name { get; set; }

        /// <summary>
        /// Named UserDefinedPrinterName because the DLL call returns a user defined printer name 
        /// (like the value you saw in the windows EPL driver or 2976).
        /// </summary>
        public string UserDefinedPrinterName { get; set; }

        public PrinterStatus Status { get; set; }

        public string Location { get; set; }

        public string Comment { get; set; }

        public string DriverName { get; set; }

        public Version DriverVersion { get; set; }

        public bool SupportsColor { get; set; }

        public bool IsNetworkPrinter { get; set; }

        public string NetworkHost { get; set; }

        public int DeviceXUPI { get; set; }

        public int DeviceYUPI { get; set; }

        /// <summary>
        /// The microprocessor for printers running this print process ignores DEVMODE. 
        /// Instead, these printers determine imageable area during processing of the page sequence for the print job.
        /// </summary>
        public bool ForcePrintProcessor { get; protected set; }

        /// <summary>
        /// If the print processor ignores DEVMODE then the GUID will identify 
        /// if the print processor ignore the XResolution.
        /// </summary>
        public Guid PrintProcessorId { get; protected set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Copies every value from the provider only when its Initialize succeeds. A null provider,
        /// or a failed Initialize, returns false and leaves the earlier values unchanged, but
        /// IsInitialized is still reset to false.
        /// </summary>
        [SecurityCritical]
        public bool LoadPrinterInformation(string printerName, string serialNumber, IPrintMethodInformation ipmi)
        {
            IsInitialized = false;

            // The provider is kept even when Initialize fails, so PMInformation may be set while
            // IsInitialized is false.
            PMInformation = ipmi;

            if (PMInformation != null)
            {
                IsInitialized = PMInformation.Initialize(printerName, serialNumber);

                if (IsInitialized)
                {
                    SupportedPageSizes = PMInformation.SupportedPageSizes;
                    Name = PMInformation.PrinterName;
                    UserDefinedPrinterName = PMInformation.UserDefinedPrinterName;
                    Status = PMInformation.Status;
                    Location = PMInformation.Location;
                    Comment = PMInformation.Comment;
                    DriverName = PMInformation.DriverName;
                    DriverVersion = PMInformation.DriverVersion;
                    SupportsColor = PMInformation.SupportsColor;
                    IsNetworkPrinter = PMInformation.IsNetworkPrinter;
                    NetworkHost = PMInformation.NetworkHost;
                    DeviceXUPI = PMInformation.DeviceXUPI;
                    DeviceYUPI = PMInformation.DeviceYUPI;
                    PrintMethodType = PMInformation.PrintMethodType;
                }
            }

            return IsInitialized;
        }

        /// <summary>
        /// Always uses the Windows driver provider, whatever print method the printer actually
        /// uses.
        /// </summary>
        public static string GetDriverName(string printerName)
        {
            string driverName = string.Empty;

            WindowsDriverMethodInformation windowsDriver = new WindowsDriverMethodInformation();
            driverName = windowsDriver.GetDriverName(printerName);

            return driverName;
        }

        #endregion Methods
    }

    /// <summary>
    /// Returns null when the context is not a DriverPrinterData.
    /// </summary>
    internal static class PrinterNameWithDriverContextExtensions
    {
        internal static DriverPrinterData WindowsDriverPrinterDataContext(this PrinterNameWithDriverContext printerNameWithDriverContext)
        {
            return printerNameWithDriverContext.Context as DriverPrinterData;
        }
    }

    /// <summary>
    /// Discovery entry for a printer found through a Windows driver; the data comes from the
    /// DriverPrinterData passed in as the context.
    /// </summary>
    public class PrinterNameWithDriverContext : PrinterNameWithContext, IDriverPrinterDiscoveryInfo, IDiscoveredPrinterProperties
    {
        internal PrinterNameWithDriverContext(string printerName, object context) : base(printerName, context)
        {
        }

        #region IDiscoveredPrinterProperties Members

        /// <summary>
        /// A new list is built on every read, so changes made by callers are not kept. It reports
        /// the provider label and the driver name.
        /// </summary>
        List<DiscoveredPrinterProperty> IDiscoveredPrinterProperties.Properties => new List<DiscoveredPrinterProperty>()
        {
            new DiscoveredPrinterProperty(PrintEngine.Common.Framework.Properties.Resources.PrinterPropertyLabelProviderName, Provider),
            new DiscoveredPrinterProperty(PrintEngine.Common.Framework.Properties.Resources.PrinterPropertyLabelDriverName, DriverName)
        };

        #endregion

        /// <summary>
        /// These overrides dereference the context without a null check, so the context must be a
        /// DriverPrinterData.
        /// </summary>
        protected override string DriverNameForPrinter()
        {
            return ContextAsDriverPrinterData.DriverName;
        }

        protected override bool IsPrinterOnline() => ContextAsDriverPrinterData.IsOnline;

        protected override string LocationForPrinter() => ContextAsDriverPrinterData.Location;

        /// <summary>
        /// Driver-based discovery supplies no user-defined name, so it is always empty here.
        /// </summary>
        protected override string UserDefinedPrinterName() => string.Empty;

        private DriverPrinterData ContextAsDriverPrinterData => Context as DriverPrinterData;
        private string DriverName => this.WindowsDriverPrinterDataContext().DriverName;
        /// <summary>
        /// A fixed resource label that marks these printers as coming from the Windows driver
        /// provider.
        /// </summary>
        private string Provider => PrintEngine.Common.Framework.Properties.Resources.PrinterPropertyLabelValueProviderNameWindowsDriver;
    }
}
