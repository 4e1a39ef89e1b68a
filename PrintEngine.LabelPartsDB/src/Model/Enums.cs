// Enumerations of the parts model. Several members are other names for the same value: the
// callers use them interchangeably (e.g. Landscape, LANDSCAPE, Horizontal).
using System;
using System.ComponentModel;

namespace PrintEngine.LabelPartsDB
{
    /// <summary>
    /// How the label is fed out of the printer: Portrait (0) or Landscape (1), under its other names.
    /// </summary>
    [TypeConverter(typeof(LabelPartsDbEnumLocalizeConverter))]
    public enum LabelOutputOrientation
    {
        Portrait = 0,
        Landscape = 1,

        PORTRAIT = Portrait,
        PortraitMode = Portrait,
        Vertical = Portrait,
        Standard = Portrait,
        Straight = Portrait,
        Normal = Portrait,
        SingleLine = Portrait,
        ShortSideFirst = Portrait,
        TopEdgeLeft = Portrait,
        TopToBottom = Portrait,
        UpsideDown = Portrait,

        LANDSCAPE = Landscape,
        LandscapeMode = Landscape,
        Horizontal = Landscape,
        Rotated90degrees = Landscape,
        Rotate90 = Landscape,
        Across = Landscape,
        LongSideFirst = Landscape,
        LeftToRight = Landscape,
        LeftEdgeUp = Landscape,
        Reference = Landscape,
        OutputWidth = Landscape,
        LabelCoordinates = Landscape,
        DownTheRoll = Landscape,
        PortraitCCW = Landscape,
        Reverse = Landscape,
        RightReadingLongEdgeLeading = Landscape,
    }

    /// <summary>
    /// The media sensor a part is detected with. -2 is kept free: the binary cache uses it for "not set".
    /// </summary>
    [TypeConverter(typeof(LabelPartsDbEnumLocalizeConverter))]
    public enum PartSensorType
    {
        None = -1,
        Continuous = 0,
        Gap = 1,
        Notch = 2,
        Bar = 3,
        Slot = 4,
        Primary = 5,
        Secondary = 6,
        Both = 7,

        UNKNOWN = None,
        CONTINUOUS = Continuous,
        DIECUT = Gap,
        NOTCH = Notch,
    }

    /// <summary>
    /// Kind of a zone on a part: printable (1) or not (2), as in the printers' own zone records.
    /// </summary>
    [TypeConverter(typeof(LabelPartsDbEnumLocalizeConverter))]
    public enum ZoneType
    {
        Printable = 1,
        NonPrintable = 2,
        Barcode = 3,
        StackedText = 4,

        Print = Printable,
        PrintZone = Printable,
        PrintableZone = Printable,
        Standard = Printable,
        Default = Printable,
        Normal = Printable,
        Label = Printable,
        Body = Printable,
        Color = Printable,
        Image = Printable,
        View = Printable,
        Stock = Printable,
        VariableData = Printable,

        Nonprintable = NonPrintable,
        Unprintable = NonPrintable,
        Unprint = NonPrintable,
        ClearZone = NonPrintable,

        MatrixCode5x5 = Barcode,
    }

    [TypeConverter(typeof(LabelPartsDbEnumLocalizeConverter))]
    public enum ZoneShape
    {
        Rectangle = 0,
        Ellipse = 1,
        RoundRectangle = 2,

        Rectangular = Rectangle,
        Oval = Ellipse,
        Circle = Ellipse,
        Round = Ellipse,
        Rounded = RoundRectangle,
        RoundedRectangle = RoundRectangle,
    }

    /// <summary>
    /// What the installed supply or printer can cut.
    /// </summary>
    [Flags]
    public enum ECutCapability
    {
        None = 0,
        CutCapable = 1,
        Continuous12InMicroCut = 2,
        SupportsAnyEndcut = 4,
        SupportsXAxisInside = 8,
        SupportsXAxisOutside = 16,

        NoCut = None,
        FullNoCutEntity = None,
        Cuttable = CutCapable,
        CutOnly = CutCapable,
        FullSupportsCutEntity = CutCapable,
    }

    [TypeConverter(typeof(LabelPartsDbEnumLocalizeConverter))]
    public enum RibbonType
    {
        Standard = 0,
        Thermal = 1,
        YmckColor = 2,

        Monochrome = Standard,
    }

    /// <summary>
    /// How many colour objects a design prints, a key of the label length limits.
    /// </summary>
    public enum NumberOfColorObjects
    {
        None = 0,
        One = 1,
        ColorBorder = 2,
        ColorTag = 3,
        Four = 4,
    }
}
