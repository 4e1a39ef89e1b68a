using PrintEngine.UDF.Enumerations;
using System.ComponentModel;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Values are shown through the localizing converter, so renaming a member affects its display
    /// text.
    /// </summary>
    [TypeConverter(typeof (UDFEnumLocalizeConverter))]
    public enum LabelProcessingDirection
    {
        Horizontal,
        Vertical,
        /// <summary>Along a row from right to left.</summary>
        RightToLeft,

        // Other names the callers use for the same directions: label order across the rows
        // first, or down the columns first.
        HorizontalFirst = Horizontal,
        Forward = Horizontal,
        LeftToRight = Horizontal,
        VerticalFirst = Vertical,
        Down = Vertical
    }

    /// <summary>
    /// How an object copy is spread over the labels; stored by name in the entity's
    /// "ObjectCopyLayoutType" property.
    /// </summary>
    public enum ObjectCopyLayoutType
    {
        AllLabels,
        AllLabelsEveryX,
        DiscreteSet,
        /// <summary>On the other labels the original was shared with (within the copy width).</summary>
        AllOtherLabels,
        /// <summary>On the target labels, adding labels up to them where the design is shorter.</summary>
        ExtendLabelCount,
        /// <summary>Each copy is the previous one incremented.</summary>
        Increment_As_You_Copy,

        // Other names the callers use for the same layouts.
        ToAllLabels = AllLabels,
        StepLabel = AllLabelsEveryX,
        ToAllLabelsWithinCopyWidth = AllOtherLabels
    }

    public enum ObjectSlant
    {
        SlantNeeded,
        RotationNeeded
    }

    public enum PageOrientation
    {
        Default,
        Portrait,
        Landscape,
        /// <summary>Portrait, the labels following each other down a continuous tape (columns from the vertical quantity).</summary>
        Portrait_VertContinuous,
        /// <summary>Portrait turned upside down (180 degrees); width and height are not swapped.</summary>
        InvertedPortrait,

        /// <summary>Width and height swapped, as Landscape.</summary>
        EastWest = Landscape
    }

    /// <summary>
    /// Placement point on an entity; stored designs may hold these values by position, so keep the
    /// member order.
    /// </summary>
    public enum PositionPoint
    {
        None,
        TopLeft,
        TopLeftInner,
        TopMiddle,
        TopRight,
        TopRightInner,
        MiddleLeft,
        MiddleRight,
        BottomLeft,
        BottomLeftInner,
        BottomMiddle,
        BottomRight,
        BottomRightInner,
        BaseLeft,
        /// <summary>
        /// Inner points use character offsets rather than the bounding rectangle.
        /// </summary>
        BaseLeftInner, // for characters, offsets only, e.g. top of T
        BaseMiddle,
        BaseRight,
        BaseRightInner, // see above
        TopOfCharLeft, // for characters, caps height
        TopOfCharLeftInner, // for characters, caps height
        TopOfCharRight, // for characters, caps height
        TopOfCharRightInner, // for characters, caps height
        BottomOfDescenderLeft, // for characters, offsets only, e.g. bottom of p
        BottomOfDescenderLeftInner, // for characters, offsets only, e.g. bottom of p
        BottomOfDescenderRight, // for characters, offsets only, e.g. bottom of p
        BottomOfDescenderRightInner, // for characters, offsets only, e.g. bottom of p
        TopOfNotchLeft, //  for characters, offsets only, e.g. top of T (serif part)
        TopOfNotchRight, //  for characters, offsets only, e.g. top of T (serif part)
        /// <summary>
        /// HR points mirror the plain points but allow fractional width and height.
        /// </summary>
        HRTopLeft, //High Resolution(HR) points for handling decimal width and height points
        HRTopLeftInner,
        HRTopMiddle,
        HRTopRight,
        HRTopRightInner,
        HRMiddleLeft,
        HRMiddleRight,
        HRBottomLeft,
        HRBottomLeftInner,
        HRBottomMiddle,
        HRBottomRight,
        HRBottomRightInner,
        HRBaseLeft,
        HRBaseLeftInner,            // offsets only, e.g. top of T
        HRBaseMiddle,
        HRBaseRight,
        HRBaseRightInner,           // see above
        HRBottomOfDescenderLeft,        // offsets only, e.g. bottom of p
        HRBottomOfDescenderLeftInner,   // offsets only, e.g. bottom of p
        HRBottomOfDescenderRight,       // offsets only, e.g. bottom of p
        HRBottomOfDescenderRightInner,  // offsets only, e.g. bottom of p
        HRTopOfNotchLeft, //  offsets only, e.g. top of T (serif part)
        HRTopOfNotchRight, //  offsets only, e.g. top of T (serif part)
        Center,
        /// <summary>
        /// Members before LAST form the range to enumerate; members after it are context based.
        /// </summary>
        LAST,             // LAST has no meaning in UDF except as a placeholder to limit the items when enumerating through the enum

        // Placement points based on context instead of rectangle size
        BeginMiddle, // Left Start

        EndMiddle, // Right Start

        BeginInnerMiddle, // Left End

        EndInnerMiddle, // Right End

        // Followings are Context Based Placement Points and will provide information for context based scale and resize during label fitment
        BeginLeft, // Left - context start,  default vertical top, can be vertical bottom for appropriate label, can be left
        BeginRight, // Right - context start,  default vertical top, can be vertical bottom for appropriate label, can be left
        EndLeft, // Left - context end, default vertical bottom, can be vertical top for appropriate label
        EndRight, // Right - context end, default vertical bottom, can be vertical top for appropriate label

        /// <summary>
        /// Used when none of the other points applies to the entity.
        /// </summary>
        Free, //when there is no valid point for the entity

        /// <summary>
        /// Barcode human-readable text that stands as its own text objects (free text) instead of
        /// being drawn by the barcode.
        /// </summary>
        Forced,

        // Other names the callers use for the same points.
        UpperLeft = TopLeft,
        Upperleft = TopLeft,
        LeftTop = TopLeft,
        TOP_LEFT = TopLeft,
        RightMiddle = MiddleRight,
        Global_Free = Forced,
        Embedded = Forced,
        Embed_Background = Forced,
        /// <summary>No human-readable text.</summary>
        Off = None
    }

    /// <summary>
    /// QR code error correction levels, from lowest (L) to highest (H).
    /// </summary>
    public enum QRErrorCorrection
    {
        L,
        M,
        Q,
        H
    }

    /// <summary>
    /// Which resize handles an entity offers in the designer.
    /// </summary>
    public enum ResizeHandleType
    {
        Both,
        HorizontalOnly,
        VerticalOnly,
        RightOnly,
        DownOnly,
        DownAndRightOnly,
        None,

        /// <summary>Rotated: the end points move the shape but do not resize it.</summary>
        RotatedResize,
        /// <summary>No side or corner handle resizes.</summary>
        DirectionalFreeRotate,
        /// <summary>Resized from the top and bottom handles only.</summary>
        TopRight,
        /// <summary>Resized from the left and right handles only.</summary>
        BottomRight,
        Corners,
        CornersOnly,
        AllSides,

        // Other names the callers use for the same patterns.
        All = Both,
        AnyScale = Both,
        Horizontal = HorizontalOnly,
        NoResizing = None,
        ResizeDisabled = None,
        /// <summary>Anchored at the top left: resized down and to the right.</summary>
        TopLeft = DownAndRightOnly
    }

    /// <summary>
    /// How RFID input data is read: as ASCII text or as hexadecimal.
    /// </summary>
    public enum RfidInputDataType
    {
        Ascii,
        Hex,
        /// <summary>Decimal digits.</summary>
        Decimal,

        // The names the print data (parsed by name) and the generators use.
        Text = Ascii,
        Hexadecimal = Hex
    }

    /// <summary>
    /// Lock state to apply to an RFID tag.
    /// </summary>
    public enum RfidSecurityType
    {
        Open,
        Lock,
        Unlock,
        PermaLock,
        PermaUnlock,

        // The names the print data (parsed by name) and the processors use.
        None = Open,
        TempLock = Lock,
        TempUnlock = Unlock,
        PermanentLock = PermaLock,
        PermanentUnlock = PermaUnlock
    }

    public enum SizingType
    {
        KeepOriginalSize,
        AllowSizing,
        AllowStretching,
        // Sized with its container (grid cells), not by the user.
        Relative,

        // Other names the callers use for the same sizing: a locked size, a frame that keeps the
        // picture's aspect ratio (shrunk to fit it), and a frame sized freely (the picture stretched).
        LockSize = KeepOriginalSize,
        Aspect = AllowSizing,
        WidthToHeight = AllowSizing,
        Shrink = AllowSizing,
        Fill = AllowSizing,
        Stretch = AllowStretching,
        FreeSize = AllowStretching,
        Crop = AllowStretching
    }

    public enum StartLabelPos
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    /// <summary>
    /// Kept only so that older design files still deserialize; the explicit numbers must not
    /// change.
    /// </summary>
    [System.Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    public enum SubWizardType
    {
        None = 0,
        LM110Block = 1,
        Datacomm = 2,
        Fusebox = 3
    }

    /// <summary>
    /// Explicit values must not change, since they may be stored in design files.
    /// </summary>
    public enum Type110Block
    {
        Backbone = 0,
        Horizontal = 1
    }

	/// <summary>
	/// Explicit values must not change, since they may be stored in design files.
	/// </summary>
	public enum VisualElementType
	{
		Text = 0,
		Barcode = 1
   }
}
