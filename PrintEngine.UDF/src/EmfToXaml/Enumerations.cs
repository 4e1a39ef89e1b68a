/*
 * Groups the integer-backed enumerations the EmfToXaml code uses for EMF record types and for
 * graphics-state values such as background, brush, pen, hatch, map, fill, selection and drawing
 * modes. The types hold no logic; each member's number is its meaning, so changing one changes
 * what any cast between an integer and the enum yields. Several types mix implicit and explicit
 * values, so a member's number often comes from its predecessor plus one rather than from anything
 * written beside it. Some names share a number.
 */
using System;

namespace EmfToXaml
{

    #region Enums
    // ***************************************
    // Background modes
    // ***************************************
    public enum BackModes
    {
        /// <summary>
        /// Opaque follows as 2; no member has 0, so a zero cast to this type has no name.
        /// </summary>
        Transparent = 1,
        Opaque
    }

    // ***************************************
    // Brush Styles
    // ***************************************
    public enum BrushStyles
    {
        /// <summary>
        /// Solid is 0 and Null is 1; Hollow aliases Null, so both are 1, and Hatched continues from
        /// that as 2.
        /// </summary>
        Solid,
        Null,
        Hollow = Null,
        Hatched,
        Pattern,
        Indexed,
        DibPattern,
        /// <summary>
        /// Pattern is 3, Indexed 4 and DibPattern 5; the explicit members fill 6 through 9 out of
        /// declared order, so DibPatternPt is 6, Pattern8X8 7, DibPattern8X8 8 and MonoPattern 9.
        /// </summary>
        DibPattern8X8 = 8,
        MonoPattern = 9,
        Pattern8X8 = 7,
        DibPatternPt = 6
    }

    // ***************************************
    // Draw modes
    // ***************************************
    public enum DrawModes
    {
        /// <summary>
        /// Members run consecutively from Black at 1 to White at 16, so inserting a member anywhere
        /// shifts every later number.
        /// </summary>
        Black = 1,
        NotMergePen,
        MaskNotPen,
        NotCopyPen,
        MaskPenNot,
        Not,
        XOrPen,
        NotMaskPen,
        MaskPen,
        NotXOrPen,
        NOP,
        MergeNotPen,
        CopyPen,
        MergePenNot,
        MergePen,
        White
    }

    // ***************************************
    // EMF Record Types
    // ***************************************
    public enum EmfMetaRecordTypes
    {
        // Control records
        Header = 0x00000001,
        /// <summary>
        /// Values are grouped by purpose rather than sorted, and the type is int-backed, so a cast
        /// from any integer succeeds even when no member has that value; code switching on this
        /// type needs a default branch for such values.
        /// </summary>
        Eof = 0x0000000E,
        GDIComment = 0x00000046,

        // Graphics drawing records
        Arc = 0x0000002D,
        Chord = 0x0000002E,
        Ellipse = 0x0000002A,
        LineTo = 0x00000036,
        MoveToEx = 0x0000001B,
        PaintRgn = 0x0000004A,
        FillRgn = 0x00000047,
        FrameRgn = 0x00000048,
        InvertRgn = 0x00000049,
        Pie = 0x0000002F,
        Polygon = 0x00000003,
        Polygon16 = 0x00000056,
        Polyline = 0x00000004,
        PolyLine16 = 0x00000057,
        PolyLineTo = 0x00000006,
        PolyLineTo16 = 0x00000059,
        PolyPolygon = 0x00000008,
        PolyPolygon16 = 0x0000005B,
        PolyPolyLine = 0x00000007,
        PolyPolyLine16 = 0x0000005A,
        PolyBezier16 = 0x00000055,
        PolyTextOutA = 0x00000060,
        PolyTextOutW = 0x00000061,
        Rectangle = 0x0000002B,
        RoundRect = 0x0000002C,
        SetPixelv = 0x0000000F,

        // Bitmap records
        AlphaBlend = 0x00000072,
        BitBlt = 0x0000004C,
        MaskBlt = 0x0000004E,
        PlgBlt = 0x0000004F,
        SetDiBitsToDevice = 0x00000050,
        StretchBlt = 0x0000004D,
        StretchDiBits = 0x00000051,
        TransparentBlt = 0x00000074,

        // Clipping records
        ExcludeClipRect = 0x0000001D,
        IntersectClipRect = 0x0000001E,
        OffSetClipRgn = 0x0000001A,
        SelectClipPath = 0x00000043,
        SetMetaRgn = 0x0000001C,

        // Object creation records
        CreateBrushIndirect = 0x00000027,
        CreateColorSpace = 0x00000063,
        CreateColorSpaceW = 0x0000007A,
        CreateDibPatternBrushPt = 0x0000005E,
        CreateMonoBrush = 0x0000005D,
        CreatePalette = 0x00000031,
        CreatePen = 0x00000026,
        DeleteColorSpace = 0x00000065,
        DeleteObject = 0x00000028,
        ExtCreateFontIndirectW = 0x00000052,

        // Object manipulation records
        ColorCorrectPalette = 0x0000006F,
        RealizePalette = 0x00000034,
        ResizePalette = 0x00000033,
        SelectObject = 0x00000025,
        SelectPalette = 0x00000030,
        SetBrushOrgEx = 0x0000000D,
        SetColorAdjustment = 0x00000017,
        SetColorSpace = 0x00000064,
        SetPaletteEntries = 0x00000032,
        SetTextColor = 0x00000018,
        SetViewPortExtEx = 0x0000000B,
        SetViewPortOrgEx = 0x0000000C,
        SetWindowExtEx = 0x00000009,
        SetWindowOrgEx = 0x0000000A,

        // State records
        ColorMatchToTargetW = 0x00000079,
        ModifyWorldTransform = 0x00000024,
        RestoreDC = 0x00000022,
        SaveDC = 0x00000021,
        ScaleViewPortExtEx = 0x0000001F,
        ScaleWindoeExtEx = 0x00000020,
        SetBkColor = 0x00000019,
        SetBkMode = 0x00000012,
        SetICMMode = 0x00000062,
        SetICMProfileA = 0x00000070,
        SetICMProfileW = 0x00000071,
        SetLayout = 0x00000073,
        SetMapMode = 0x00000011,
        SetMapPerFlags = 0x00000010,
        SetMiterLimit = 0x0000003A,
        SetPolyFillMode = 0x00000013,
        SetROP2 = 0x00000014,
        SetStretchBltMode = 0x00000015,
        SetTextAlign = 0x00000016,
        SetWorldTransform = 0x00000023,

        // Path records
        AbortPath = 0x00000044,
        BeginPath = 0x0000003B,
        CloseFigure = 0x0000003D,
        EndPath = 0x0000003C,
        FillPath = 0x0000003E,
        FlattenPath = 0x00000041,
        StrokeAndFillPath = 0x0000003F,
        StrokePath = 0x00000040,
        WidenPath = 0x00000042,

        // OpenGL records
        GLSRecord = 0x00000066,
        GLSBoundedRecord = 0x00000067,
        PixelFormat = 0x00000068,

        // Extended graph records
        AngleArc = 0x00000029,
        ArcTo = 0x00000037,
        ExtCreatePen = 0x0000005F,
        ExtFloodFill = 0x00000035,
        ExtSelectClipRgn = 0x0000004B,
        ExtTextOutA = 0x00000053,
        ExtTextOutW = 0x00000054,
        GradientFill = 0x00000076,
        PolyBezier = 0x00000002,
        PolyBezierTo = 0x00000005,
        PolyBezierTo16 = 0x00000058,
        PolyDraw = 0x00000038,
        PolyDraw16 = 0x0000005C,
        SetArcDirection = 0x00000039
    }

    // ***************************************
    // Hatch Styles
    // ***************************************
    public enum HatchStyles
    {
        /// <summary>
        /// Numbering starts at 0 with Horizontal and ends with DiagCross at 5.
        /// </summary>
        Horizontal,
        Vertical,
        FDiagonal,
        BDiagonal,
        Cross,
        DiagCross
    }

    // ***************************************
    // Map modes
    // ***************************************
    public enum MapModes
    {
        /// <summary>
        /// Text is 1 and the rest follow in order up to Anisotropic at 8.
        /// </summary>
        Text = 1,
        LoMetric,
        HiMetric,
        LoEnglish,
        HiEenglish,
        Twips,
        Isotropic,
        Anisotropic
    }

    // ***************************************
    // Palette Entry Flags
    // ***************************************
    public enum PaletteEntryFlags
    {
        /// <summary>
        /// Each value is a distinct power of two, so members can be combined with bitwise OR and
        /// tested with AND; without a Flags attribute, ToString of a combination such as 3 prints
        /// the number.
        /// </summary>
        Reserved = 1,
        Explicit = 2,
        NoCollapse = 4
    }

    // ***************************************
    // Pen Styles
    // ***************************************
    public enum PenStyle
    {
        /// <summary>
        /// Solid through InsideFrame take 0 to 6; Alternate is set to 8, leaving 7 without a
        /// member.
        /// </summary>
        Solid,
        Dash,
        Dot,
        DashDot,
        DashDotDot,
        Null,
        InsideFrame,
        Alternate = 8
    }

    // ***************************************
    // Poly Fill modes
    // ***************************************
    public enum PolyFillMode
    {
        /// <summary>
        /// Alternate is 1 and Winding 2; this Alternate is a separate member from
        /// PenStyle.Alternate, which is 8.
        /// </summary>
        Alternate = 1,
        Winding
    }

    // ***************************************
    // Region selection modes
    // ***************************************
    public enum RegionSelectionMode
    {
        /// <summary>
        /// And is 1 and the modes run consecutively to Copy at 5.
        /// </summary>
        And = 1,
        Or,
        Xor,
        Diff,
        Copy
    }

    // ***************************************
    // Stock Objects
    // ***************************************
    public enum StockObjectType
    {
        /// <summary>
        /// None at -1 lies below every other member here, so it never collides with an object
        /// number.
        /// </summary>
        None = -1,

        // Fonts
        SystemFont = 13,
        /// <summary>
        /// DeviceDefaultFont takes 14; after SystemFixedFont at 16, DefaultGuiFont takes 17.
        /// </summary>
        DeviceDefaultFont,
        SystemFixedFont = 16,
        DefaultGuiFont,

        // Brushes
        WhiteBrush = 0,
        /// <summary>
        /// LightGrayBrush through NullBrush run 1 to 5, and HollowBrush aliases NullBrush, so both
        /// are 5.
        /// </summary>
        LightGrayBrush = 1,
        GrayBrush,
        DarkGrayBrush,
        BlackBrush,
        NullBrush,
        HollowBrush = NullBrush,

        // Pens
        WhitePen = 6,
        BlackPen = 7,
        NullPen = 8,

        // Palettes
        DefaultPalette = 15,

        // Codepage-specific fonts
        OemFixedFont = 10,
        /// <summary>
        /// AnsiFixedFont and AnsiVarFont continue from OemFixedFont as 11 and 12.
        /// </summary>
        AnsiFixedFont,
        AnsiVarFont,

        // Device Contexts - Reserved for future use
        DcBrush = 18,
        DcPen = 19,

        /// <summary>
        /// StockLast2 shares 17 with DefaultGuiFont and StockLast3 shares 19 with DcPen, so
        /// converting those numbers back to a name cannot tell the pair apart.
        /// </summary>
        StockLast2 = 17,
        StockLast3 = 19
    }
    #endregion
}
