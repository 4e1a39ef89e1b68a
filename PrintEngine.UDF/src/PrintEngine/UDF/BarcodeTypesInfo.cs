/*
 * Answers per-BarcodeType questions as extension methods: which types draw human-readable text,
 * which count as 2D, which cannot be resized, which have middle text, and three numeric lookups.
 * The set queries test membership in static arrays or lists with a linear scan. The numeric
 * lookups are switch tables whose default branch returns the same value as their largest group, so
 * an enum member not named in a table still gets a number rather than an error.
 */
using System.Collections.Generic;
using System.Linq;

namespace PrintEngine.UDF
{
    public static class BarcodeTypesInfo
    {
        /// <summary>
        /// Only DataMatrix and QR are listed, so IsRenderHumanReadableText returns true for every
        /// other type, including the other types in Barcodes2D such as PDF417 and Aztec.
        /// </summary>
        public static readonly IEnumerable<BarcodeType> TypesWithoutHumanReadableText = new[]
        {
            BarcodeType.DataMatrix,
            BarcodeType.QR
        };

        /// <summary>
        /// Is2DBarcode returns true only for these seven types.
        /// </summary>
        public static readonly IEnumerable<BarcodeType> Barcodes2D = new[]
        {
            BarcodeType.DataMatrix,
            BarcodeType.QR,
            BarcodeType.GS1QR,
            BarcodeType.PDF417,
            BarcodeType.GS1DataMatrix,
            BarcodeType.MicroPDF417,
            BarcodeType.Aztec
        };

        /// <summary>
        /// Starts empty, so IsNonResizable returns false for every type until entries are placed in
        /// it.
        /// </summary>
        public static readonly IEnumerable<BarcodeType> NonResizableBarcodes = new List<BarcodeType>();

        /// <summary>
        /// Holds the EAN, UPC-A, UPC-E and UPC-E1 types with their Ext2 and Ext5 forms. JAN13 and
        /// the plain Ext2 and Ext5 types are not in it, although they share the EAN/UPC group in
        /// the numeric tables.
        /// </summary>
        public static readonly IEnumerable<BarcodeType> TypesWithMiddleHRT = new[]
        {
            BarcodeType.EAN13,
            BarcodeType.EAN13Ext2,
            BarcodeType.EAN13Ext5,
            BarcodeType.EAN8,
            BarcodeType.EAN8Ext2,
            BarcodeType.EAN8Ext5,
            BarcodeType.UPCA,
            BarcodeType.UPCAExt2,
            BarcodeType.UPCAExt5,
            BarcodeType.UPCE,
            BarcodeType.UPCE1,
            BarcodeType.UPCE1Ext2,
            BarcodeType.UPCE1Ext5,
            BarcodeType.UPCEExt2,
            BarcodeType.UPCEExt5,
        };

        /// <summary>
        /// Negated membership, so any type not in the list, including enum values added later,
        /// counts as rendering text.
        /// </summary>
        public static bool IsRenderHumanReadableText(this BarcodeType barcodeType)
        {
            return !TypesWithoutHumanReadableText.Contains(barcodeType);
        }

        public static bool Is2DBarcode(this BarcodeType barcodeType)
        {
            return Barcodes2D.Contains(barcodeType);
        }

        public static bool IsNonResizable(this BarcodeType barcodeType)
        {
            return NonResizableBarcodes.Contains(barcodeType);
        }

        /// <summary>
        /// Cases are grouped by return value. Example: Code128C is in the first group and returns
        /// 11, EAN13Ext5 returns 7, and Code39 returns 14.5. Codabar has its own case returning 11,
        /// and the listed 2D and postal types fall through to the default, so both give the same 11
        /// as Code128.
        /// </summary>
        public static double GetModulesPerCharacter(this BarcodeType type)
        {
            switch (type)
            {
                case BarcodeType.Code128:
                case BarcodeType.Code128A:
                case BarcodeType.Code128B:
                case BarcodeType.Code128C:
                case BarcodeType.GS1128:
                case BarcodeType.HIBC:
                    return 11;
                case BarcodeType.Ext2:
                case BarcodeType.Ext5:
                case BarcodeType.EAN8:
                case BarcodeType.EAN8Ext2:
                case BarcodeType.EAN8Ext5:
                case BarcodeType.EAN13:
                case BarcodeType.EAN13Ext2:
                case BarcodeType.EAN13Ext5:
                case BarcodeType.UPCA:
                case BarcodeType.UPCAExt2:
                case BarcodeType.UPCAExt5:
                case BarcodeType.UPCE:
                case BarcodeType.UPCEExt2:
                case BarcodeType.UPCEExt5:
                case BarcodeType.JAN13:
                case BarcodeType.UPCE1:
                case BarcodeType.UPCE1Ext2:
                case BarcodeType.UPCE1Ext5:
                    return 7;
                case BarcodeType.ITF14:
                case BarcodeType.Interleaved2of5:
                    return 8;
                case BarcodeType.Code93:
                case BarcodeType.Code93FullASCII:
                    return 9;
                case BarcodeType.Codabar:
                    return 11;
                case BarcodeType.MSI:
                    return 12;
                case BarcodeType.Code39:
                case BarcodeType.Code39FullASCII:
                    return 14.5;
                case BarcodeType.None:
                case BarcodeType.Postnet:
                case BarcodeType.IntelligentMail:
                case BarcodeType.DataMatrix:
                case BarcodeType.PDF417:
                case BarcodeType.CodablockF:
                case BarcodeType.QR:
                case BarcodeType.GS1DataMatrix:
                case BarcodeType.MicroPDF417:
                case BarcodeType.Aztec:
                case BarcodeType.GS1QR:
                default:
                    return 11;
            }
        }

        /// <summary>
        /// Every listed type except QR returns 10, and so does the default, which makes QR the only
        /// type with a different value, 1. Types not listed here, such as Codabar, Aztec, GS1QR and
        /// the UPCE1 forms, get 10 from the default.
        /// </summary>
        public static double GetMinMilSize(this BarcodeType type)
        {
            switch (type)
            {
                case BarcodeType.None:
                case BarcodeType.MSI:
                case BarcodeType.ITF14:
                case BarcodeType.Ext2:
                case BarcodeType.Ext5:
                case BarcodeType.EAN8:
                case BarcodeType.EAN8Ext2:
                case BarcodeType.EAN8Ext5:
                case BarcodeType.EAN13:
                case BarcodeType.EAN13Ext2:
                case BarcodeType.EAN13Ext5:
                case BarcodeType.UPCA:
                case BarcodeType.UPCAExt2:
                case BarcodeType.UPCAExt5:
                case BarcodeType.UPCE:
                case BarcodeType.UPCEExt2:
                case BarcodeType.UPCEExt5:
                case BarcodeType.Interleaved2of5:
                case BarcodeType.Code128:
                case BarcodeType.Code128A:
                case BarcodeType.Code128B:
                case BarcodeType.Code128C:
                case BarcodeType.GS1128:
                case BarcodeType.Code39:
                case BarcodeType.Code39FullASCII:
                case BarcodeType.Code93:
                case BarcodeType.Code93FullASCII:
                case BarcodeType.Postnet:
                case BarcodeType.IntelligentMail:
                case BarcodeType.CodablockF:
                case BarcodeType.HIBC:
                case BarcodeType.JAN13:
                case BarcodeType.DataMatrix:
                case BarcodeType.PDF417:
                case BarcodeType.GS1DataMatrix:
                case BarcodeType.MicroPDF417:
                    return 10;
                case BarcodeType.QR:
                    return 1;
                default:
                    return 10;
            }
        }

        /// <summary>
        /// Returns one of five values: 30 for the linear and postal group and the default, 26 for
        /// the EAN/UPC/JAN group, 37 for GS1128, 40 for ITF14, and 59 for the 2D group. GS1128 is
        /// separated here from the Code128 types, although all three tables treat them alike
        /// otherwise.
        /// </summary>
        public static double GetMaxMilSize(this BarcodeType type)
        {
            switch (type)
            {
                case BarcodeType.None:
                case BarcodeType.MSI:
                case BarcodeType.Interleaved2of5:
                case BarcodeType.Code128:
                case BarcodeType.Code128A:
                case BarcodeType.Code128B:
                case BarcodeType.Code128C:
                case BarcodeType.Code39:
                case BarcodeType.Code39FullASCII:
                case BarcodeType.Code93:
                case BarcodeType.Code93FullASCII:
                case BarcodeType.Postnet:
                case BarcodeType.IntelligentMail:
                case BarcodeType.CodablockF:
                case BarcodeType.HIBC:
                case BarcodeType.Codabar:
                    return 30;
                case BarcodeType.Ext2:
                case BarcodeType.Ext5:
                case BarcodeType.EAN8:
                case BarcodeType.EAN8Ext2:
                case BarcodeType.EAN8Ext5:
                case BarcodeType.EAN13:
                case BarcodeType.EAN13Ext2:
                case BarcodeType.EAN13Ext5:
                case BarcodeType.UPCA:
                case BarcodeType.UPCAExt2:
                case BarcodeType.UPCAExt5:
                case BarcodeType.UPCE:
                case BarcodeType.UPCEExt2:
                case BarcodeType.UPCEExt5:
                case BarcodeType.JAN13:
                case BarcodeType.UPCE1:
                case BarcodeType.UPCE1Ext2:
                case BarcodeType.UPCE1Ext5:
                    return 26;
                case BarcodeType.GS1128:
                    return 37;
                case BarcodeType.ITF14:
                    return 40;
                case BarcodeType.DataMatrix:
                case BarcodeType.PDF417:
                case BarcodeType.QR:
                case BarcodeType.GS1DataMatrix:
                case BarcodeType.MicroPDF417:
                case BarcodeType.Aztec:
                case BarcodeType.GS1QR:
                    return 59;
                default:
                    return 30;
            }
        }
    }
}
