/*
 * Enumerates barcode symbologies as int values. None is 0 and the main set runs contiguously from
 * 1 to 32. The UPCE1 variants sit apart at 1000 to 1002.
 */
namespace PrintEngine.UDF.Version1
{
    public enum BarcodeType : int
    {
        None                        = 0,
        MSI                         = 1,
        ITF14                       = 2,
        /// <summary>
        /// Ext2 and Ext5 stand alone. Each of the EAN8, EAN13, UPCA and UPCE families then repeats
        /// as base, Ext2 and Ext5 in consecutive values.
        /// </summary>
        Ext2                        = 3,
        Ext5                        = 4,
        EAN8                        = 5,
        EAN8Ext2                    = 6,
        EAN8Ext5                    = 7,
        EAN13                       = 8,
        EAN13Ext2                   = 9,
        EAN13Ext5                   = 10,
        UPCA                        = 11,
        UPCAExt2                    = 12,
        UPCAExt5                    = 13,
        UPCE                        = 14,
        UPCEExt2                    = 15,
        UPCEExt5                    = 16,
        Interleaved2of5             = 17,
        Code128                     = 18,
        Code128A                    = 19,
        Code128B                    = 20,
        Code128C                    = 21,
        GS1128                      = 22,
        Code39                      = 23,
        Code39FullASCII             = 24,
        Code93                      = 25,
        Code93FullASCII             = 26,
        Postnet                     = 27,
        IntelligentMail             = 28,
        DataMatrix                  = 29,
        PDF417                      = 30,
        CodablockF                  = 31,
        HIBC                        = 32,
        /// <summary>
        /// These values start at 1000, outside the contiguous 0 to 32 range, so any range check
        /// over 0 to 32 excludes them.
        /// </summary>
        UPCE1                       = 1000,
        UPCE1Ext2                   = 1001,
        UPCE1Ext5                   = 1002,
    }
}
