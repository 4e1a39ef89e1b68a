/*
 * Declares the view of a printer's bidirectional state that callers read: identity and firmware
 * strings, printhead cleaning and alignment flags, substrate and ink cartridge details, job
 * tracking and the current error. Owner and UsagePropertiesUpdated are the only settable members.
 * Two methods take input: one takes a PiclPrinterDataObject and Refresh takes device records.
 */
using ME.MonitoringEngineShared;
using ME.MonitoringEngineShared.Commands;
using System.Collections.Generic;

namespace PrintEngine.PrinterServices.PICL.PiclPrinter
{
    public interface ISyranexPrintUtilityBidiInfo
    {
        // IPrintUtilityBidiInfo
        IPrinter Owner { get; set; }
        /// <summary>
        /// Takes a data object describing a property operation; what it does with it is left to the
        /// implementing class.
        /// </summary>
        void ExecutePiclPrinterPropertyOperation(PiclPrinterDataObject dto);
        string LabelLibraryVersion { get; }
        string FirmwareVersion { get; }
        string SerialNumber { get; }
        string ProductName { get; }
        bool IsAutoAlignComplete { get; }
        bool IsCleanPrintheadsSuccessful { get; }
        bool IsCleanPrintheadsDisabled { get; }
        /// <summary>
        /// These two are nullable, so an implementation may report no value at all, unlike the
        /// plain flags around them.
        /// </summary>
        bool? IsAutoAlignPrintheads { get; }
        bool? CleanPrinthead { get; }
        bool IsAutoAlignProcessError { get; }
        void Refresh(DeviceRecord[] deviceRecords);
        /// <summary>
        /// The percentage comes back as a string, not a number.
        /// </summary>
        string RemainingSubstratePercent { get; }

        // IPrinterBidirectionalInfo
        string SubstratePartNumber { get; }
        double SubstratePrintableWidth { get; }
        bool IsSubstrateContinuous { get; }
        int Height { get; }
        double TotalLabelSupply { get; }
        double SubstrateRemaining { get; }

        /// <returns>The percentage of ink remaining for black ink</returns>
        string InkRemainingPercentMonoPropertyKey { get; }
        
        /// <returns>The percentage of ink remaining for CMY ink</returns>
        string InkRemainingPercenCmyPropertyKey { get; }
        string KPartNumber { get; }
        string CmyPartNumber { get; }
        string KSerialNumber { get; }
        string CmySerialNumber { get; }

        // PiclBidirectinalInfo
        Dictionary<string, PiclJobData> Jobs { get; }
        string PrintMode { get; }
        string[] AvailablePrintQualityModes { get; }
        int CurrentPrintingPage { get; }
        PreviousJobUseCounts PreviousJobUseCounts { get; }
        /// <summary>
        /// Alongside Owner, this is the only member a caller can set.
        /// </summary>
        bool UsagePropertiesUpdated { get; set; }
        bool IsPrintJobComplete { get; }
        string PreviousJobStartTimestamp { get; }
        double PreviousJobDuration { get; }

        bool IsPrintOnDemandOn { get; }

        //Errors
        string ErrorShortTitle { get; }
        string ErrorFullTitle { get; }
        string ErrorSeverity { get; }
    }
}
