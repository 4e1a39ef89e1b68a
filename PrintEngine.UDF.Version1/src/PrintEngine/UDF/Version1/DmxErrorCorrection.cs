/*
 * Enumerates six error correction levels, ECC000 through ECC200, implicitly numbered 0 to 5.
 */
namespace PrintEngine.UDF.Version1
{
    public enum DmxErrorCorrection
    {
        ECC000,
        ECC050,
        ECC080,
        ECC100,
        ECC140,
        ECC200,
    }
}
