/*
 * Holds the enumerations the print engine shares for barcode settings, check digits, data display
 * and placement, date units, DataMatrix options, SQL notation, sorting and filter building. Every
 * member has an explicit number, and several barcode names are aliases that share a number with
 * another member.
 */
using System.ComponentModel;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Default is 0, so a field left unset reads as Default rather than as any quadrant or axis.
    /// </summary>
    public enum AngleSlantType
    {
        Default = 0,
        FirstQuadrant = 1,
        SecondQuadrant = 2,
        ThirdQuadrant = 3,
        FourthQuadrant = 4,
        Horizontal = 5,
        Vertical = 6
    }

    public enum BarcodeCategory
    {
        Linear = 0,
        TwoDimensional = 1,
        GS1 = 2
    }

    /// <summary>
    /// Values are likely persisted; values from 1000 form a separate range, so new entries must not
    /// reuse existing numbers.
    /// </summary>
    public enum BarcodeType
    {
        /// <summary>
        /// Disabled has the same value, so a test for None also matches Disabled, and turning 0
        /// into text may give either name.
        /// </summary>
        None = 0,
        MSI = 1,
        ITF14 = 2,
        Ext2 = 3,
        Ext5 = 4,
        EAN8 = 5,
        EAN8Ext2 = 6,
        EAN8Ext5 = 7,
        EAN13 = 8,
        EAN13Ext2 = 9,
        EAN13Ext5 = 10,
        UPCA = 11,
        UPCAExt2 = 12,
        UPCAExt5 = 13,
        UPCE = 14,
        UPCEExt2 = 15,
        UPCEExt5 = 16,
        Interleaved2of5 = 17,
        Code128 = 18,
        Code128A = 19,
        Code128B = 20,
        Code128C = 21,
        GS1128 = 22,
        Code39 = 23,
        Code39FullASCII = 24,
        Code93 = 25,
        Code93FullASCII = 26,
        Postnet = 27,
        IntelligentMail = 28,
        DataMatrix = 29,
        PDF417 = 30,
        CodablockF = 31,
        HIBC = 32,
        QR = 33,
        JAN13 = 34,
        GS1DataMatrix = 35,
        MicroPDF417 = 36,
        UPCE1 = 1000,
        UPCE1Ext2 = 1001,
        UPCE1Ext5 = 1002,
        Aztec = 1003,
        Codabar = 1004,
        GS1QR = 1005,
        MaxiCode = 1006,
        GS1_DataBarExpanded = 1007,
        PostalRoyal = 1008,

        // Other names the callers use for the same symbologies.
        PostalPostnet = Postnet,
        Pdf417 = PDF417,
        MicroPdf417 = MicroPDF417,
        Gs1DatamatrixCode = GS1DataMatrix,
        MAXICODE_MODE_2_AND_3 = MaxiCode,

        // A barcode with no symbology chosen (the batch print app, TORVOVO.BatchPrint.App, does not print it).
        Disabled = None
    }

    /// <summary>
    /// Numeric values may be stored, so existing members keep their numbers.
    /// </summary>
    public enum CheckDigitAlgorithm
    {
        None = 0,
        MOD10 = 1,
        MOD10IBM = 2,
        BIMOD10IBM = 3,
        MOD10Pattern212 = 4,
        MOD11 = 5,
        MOD1110IBM = 6,
        MOD11IBM = 7,
        BIMOD11 = 8,
        MOD43 = 9,
        MOD47 = 10,
        BIMOD47 = 11,
        MOD103 = 12,
        POSTNET = 13,
        CodablockF = 14,
        MOD10103 = 15
    }

    public enum DataMode
    {
        Name = 0,
        MaxLength = 1,
        LiveData = 2,
        InternalData = 3
    }

    /// <summary>
    /// The converter supplies localized display names for these values.
    /// </summary>
    [TypeConverter(typeof(PrintEngine.UDF.Enumerations.UDFEnumLocalizeConverter))]
    public enum DataPlacementSide
    {
        /// <summary>
        /// These values are not bit flags: combining Side1 and Side2 with a bitwise or gives 1,
        /// which is Side2, not Both.
        /// </summary>
        Side1 = 0,
        Side2 = 1,
        Both = 2
    }

    public enum DateTimeUnits
    {
        /// <summary>
        /// Values rise with the size of the unit, from Seconds at 0 to Years at 6, so comparing the
        /// numbers orders units by length.
        /// </summary>
        Seconds = 0,
        Minutes = 1,
        Hours = 2,
        Days = 3,
        Weeks = 4,
        Months = 5,
        Years = 6
    }

    public enum DmxErrorCorrection
    {
        /// <summary>
        /// The number is the member's place in the list, not the level in its name: ECC200 is 5.
        /// </summary>
        ECC000 = 0,
        ECC050 = 1,
        ECC080 = 2,
        ECC100 = 3,
        ECC140 = 4,
        ECC200 = 5
    }

    public enum DmxShape
    {
        Auto = 0,
        Square = 1,
        Rectangular = 2
    }

    public enum FieldSQLQueryNotation
    {
        SqlServer = 0,
        Oracle = 1,
        Other = 2
    }

    public enum FieldSortOrder
    {
        Ascending = 0,
        Descending = 1
    }

    public enum FilterCriteriaBoolean
    {
        /// <summary>
        /// None is 0, the default, so a criterion with no joiner set carries neither And nor Or.
        /// </summary>
        None = 0,
        And = 1,
        Or = 2
    }

    public enum FilterOperator
    {
        Equal = 0,
        NotEqual = 1,
        GreaterThan = 2,
        LessThan = 3,
        GreaterThanOrEqual = 4,
        LessThanOrEqual = 5,
        In = 6,
        Like = 7
    }
}
