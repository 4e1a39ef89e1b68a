namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// The explicit values are likely stored in designs, so they must not change.
    /// </summary>
    public enum CheckDigitAlgorithm : int
    {
        None                    = 0,
        MOD10                   = 1,
        MOD10IBM                = 2,
        BIMOD10IBM              = 3,
        MOD10Pattern212         = 4,
        MOD11                   = 5,
        MOD1110IBM              = 6,
        MOD11IBM                = 7,
        BIMOD11                 = 8,
        MOD43                   = 9,
        MOD47                   = 10,
        BIMOD47                 = 11,
        MOD103                  = 12,
        POSTNET                 = 13,
        CodablockF              = 14,
        // This algorithm would not be seen on the barcode as an actual check digit, but would actually
        // be the result of both MOD10 and MOD103 being added into the result being encoded.
        MOD10103                = 15,
    }
}
