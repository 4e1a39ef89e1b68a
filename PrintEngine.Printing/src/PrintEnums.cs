// Written for the build: the print-job choices that the print dialog (TORVOVO.Common.Components), the
// batch print app (TORVOVO.BatchPrint.App), the preview (LabelPreview) and the print processor
// (PrintEngine.Printing.Direct) read and set. Names that callers use for the same
// choice share one value.
namespace PrintEngine.Printing
{
    public enum PrintProcessorType
    {
        DirectPrint = 0,
        Direct = DirectPrint,
        /// <summary>WpfPrintProcessor: a Windows driver through WPF.</summary>
        Wpf = 1,
        /// <summary>GdiPrintProcessor: a Windows driver through GDI.</summary>
        Gdi = 2,
    }

    /// <summary>Which sides of the media are printed.</summary>
    public enum SideToPrint
    {
        Side1 = 0,
        Front = Side1,
        TopOnly = Side1,
        Side2 = 1,
        BottomOnly = Side2,
        Both = 2,
        BothSides = Both,
        DoubleSided = Both,
        Duplex = Both,
        TopAndBottom = Both,
        TwoSidedFlipLongEdge = Both,
    }

    /// <summary>How the second side of a two-sided job is laid out.</summary>
    public enum Side2PrintType
    {
        Standard = 0,
        OriginalOrientation = Standard,
        Mirror = 1,
        MirroredImage = Mirror,
        UpsideDown = 2,
        SaveAndRotate = 3,
    }

    /// <summary>The page corner at which the printer starts processing a rendered page.</summary>
    public enum RenderDataPageProcessingStartLocation
    {
        LeftTopCorner = 0,
        RightTopCorner = 1,
        RightBottomCorner = 2,
        LeftBottomCorner = 3,
    }

    public enum PrintJobType
    {
        Direct = 0,
        Discrete = 1,
        Saved = 2,
    }

    /// <summary>Which labels of the design are printed.</summary>
    public enum LabelsToPrint
    {
        All = 0,
        AllLabels = All,
        Printable = All,
        Selection = 1,
        Selected = Selection,
        SelectedLabels = Selection,
        SelectLabelsToPrint = Selection,
        PrintSelectedLabels = Selection,
        Range = 2,
        Counter = 3,
        CustomPrintRanges = 4,
        Custom = CustomPrintRanges,
        Current = 5,
        Revision = 6,
        PreviouslyPrintedLabels = 7,
        FirstOnly = 8,
    }

    /// <summary>How copies are made.</summary>
    public enum CopiesToPrint
    {
        Collated = 0,
        AllForms = 1,
        PrintContentCopies = 2,
    }
}
