// Written for the build: the post-print (finishing) choices of a print job, in the namespace that their
// callers (PrintEngine.Printing.Direct, TORVOVO.BatchPrint.App, TORVOVO.Common.Components) name.
namespace PrintEngine.PrinterServices
{
    /// <summary>What the printer does with a label after printing it.</summary>
    public enum PostPrintUserSelectedMode
    {
        None = 0,
        PostPrintOff = 1,
        Standard = 2,
        PrinterSettings = 3,
        UsePrinterSettings = PrinterSettings,
        TearOff = 4,
        PeelAndPresent = 5,
        PostPrintPeel = PeelAndPresent,
        InternalRewind = 6,
        Cutter = 7,
        UserCanSelectCutType = 8,
        PostPrintManualSide1 = 9,
        PostPrintManualSide2 = 10,
        StoreOnMachine = 11,
        NoAccessoryPresent = 12,
    }

    public enum PostPrintUserSelectedPeelMode
    {
        None = 0,
        Disabled = None,
        Auto = 1,
        AutomaticPeel = Auto,
        Manual = 2,
        ManualPeel = Manual,
        OfflineManual = 3,
        PeelOff = 4,
    }

    /// <summary>The finishing accessory that the printer reports as installed.</summary>
    public enum PostPrintAccessoryInstalled
    {
        None = 0,
        NotInstalled = None,
        LabelCutter = 1,
        AUTO_CUTTER = 2,
        PERF_99_CUTTER = 3,
        HasPostPrintCutter = 4,
        Rewind = 5,
        RewindWithLaminator = 6,
        WINDER = 7,
        WithLabelTakenSensor = 8,
        WithLabelTakenSensorAndFlag = 9,
        AccessoryCarrierHMI = 10,
        Smart = 11,
    }
}
