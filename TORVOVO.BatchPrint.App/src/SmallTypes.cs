// Written for the build: the small types the job view model, the preview and the advanced settings
// pass around.
using System;
using PrintEngine.PrinterServices;
using TORVOVO.Common.Components;
using TORVOVO.Presentation;

namespace TORVOVO.BatchPrint.App
{
    /// <summary>The supplies read from a printer when Supply Saver was switched on for its group.</summary>
    public class SupplySaverInfo
    {
        public SupplySaverInfo(string printerName, string driverName, SupplyInfo supplyInfo)
        {
            PrinterName = printerName;
            DriverName = driverName;
            SupplyInfo = supplyInfo;
        }

        public string PrinterName { get; set; }

        public string DriverName { get; }

        public SupplyInfo SupplyInfo { get; }
    }

    /// <summary>A printer group's printer changed: picked by the user, or matched again after the printer list changed.</summary>
    public class JobPrinterChangedEventArgs : EventArgs
    {
        public JobPrinterChangedEventArgs(PrinterComboBoxModel oldPrinter, PrinterComboBoxModel newPrinter, bool isManualChange)
        {
            OldPrinter = oldPrinter;
            NewPrinter = newPrinter;
            IsManualChange = isManualChange;
        }

        public PrinterComboBoxModel OldPrinter { get; }

        public PrinterComboBoxModel NewPrinter { get; }

        public bool IsManualChange { get; }
    }

    /// <summary>How the preview lays a label out.</summary>
    public enum PreviewControlDisplayMode
    {
        Landscape,
        Portrait
    }

    /// <summary>Why the advanced settings show a printer.</summary>
    public enum StateChangeAction
    {
        EditStateOfCurrentLoadedJob
    }

    /// <summary>The printer picked in the advanced settings of a job file.</summary>
    public class PrinterSelectionStatus
    {
        public PrinterSelectionStatus(PrinterComboBoxModel printerModel, StateChangeAction stateChangeAction)
        {
            PrinterModel = printerModel;
            StateChangeAction = stateChangeAction;
        }

        public PrinterComboBoxModel PrinterModel { get; }

        public StateChangeAction StateChangeAction { get; }
    }

    /// <summary>Which advanced settings page fits the printer (direct or driver) and the part (die-cut or continuous, colour).</summary>
    public enum AdvancedSettingsType
    {
        DirectDieCutFullColor,
        DirectDieCutSpotAndMonoColor,
        DirectContinuousFullColor,
        DirectContinuousSpotAndMonoColor,
        DriverDieCut,
        DriverContinuous
    }

    /// <summary>The advanced settings of one job file.</summary>
    public class BPAdvancedSettingsModel : AdvancedSettingsModel
    {
        public JobFileItem JobFileItem { get; set; }

        public ReversablePrintRange PrintRange { get; set; }
    }
}
