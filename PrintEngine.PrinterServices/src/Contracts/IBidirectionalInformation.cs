// Written for the build: the status and supplies a printer reports back (implemented by piclBidirectionalInfo,
// BeldeRixBidirectionalInfo and SyranexJ4000BidirectionalInfo), read by printing, preview and the applications.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.LabelPartsDB;

namespace PrintEngine.PrinterServices
{
    public interface IBidirectionalInformation
    {
        IPrinter Owner { get; set; }

        bool IsInitialized { get; set; }

        bool IsCustomPartSupported { get; }

        string FirmwareVersion { get; }

        string LabelLibraryVersion { get; }

        string BluetoothMacAddress { get; }

        string SubstrateBNumber { get; }

        string SerialNumber { get; }

        string WirelessFwVersion { get; }

        string ReportedUserError { get; }

        int PostPrintAccessoryType { get; }

        int DotsPerInch { get; }

        int MaximumPrinterSupportedPrintSpeedInMilsPerSec { get; }

        int MaximumSmartCellSupportedPrintSpeedInMilsPerSec { get; }

        int UserPrintSpeedInMilsPerSec { get; }

        int UserPrintDensityAdjustment { get; }

        string SubstrateROMIdentifier { get; }

        string UserPostPrintOperation { get; }

        int PrinterAccessoryMode { get; }

        int PeelAndPresentMode { get; }

        int SubstrateMode { get; }

        int EndCutterSubAssembly { get; }

        bool EncodeRfidDataSupported { get; }

        bool SubstrateIsRfidMedia { get; }

        string[] AvailablePrintQualityModes { get; }

        bool PrinterLowMemoryThresholdExceeded { get; }

        void Refresh(List<PrinterCommunicationError> printerCommunicationErrors);

        void Refresh(out bool refreshed, List<PrinterCommunicationError> printerCommunicationErrors, bool transactional = false);

        void StartBidirectionalFunctionality();

        void StopBidirectionalFunctionality();

        LabelPartInfo GetLabelPartInfo(PartsDatabase PartsDB);

        LabelPartInfo GetOrMakeLabelPartInfo(PartsDatabase PartsDB, bool isPiclLitePrinter = false, bool isBcsUsbPrinter = false);

        TapeColor GetTapeColor(PartsDatabase PartsDB);

        IEnumerable<double> GetRibbonPanelLengthInInches();

        double GetMultiColorRibbonPanelLength();

        double GetTapePrintableWidth();

        bool CanPrinterDoXYCutting();

        bool IsInstalledTapeXYCuttable();

        string GetRibbonPartName();

        string GetRibbonYNumber();

        Collection<Color> GetRibbonPanelColors();

        byte GetRibbonPanelIndex();

        ECutCapability GetCutCapability();

        bool? DoesCuttingCauseDrift();

        int GetErrorStatus();

        void ExecutePiclPrinterPropertyOperation(PiclPrinterDataObject dto);

        bool GetPrintJobComplete();
    }
}
