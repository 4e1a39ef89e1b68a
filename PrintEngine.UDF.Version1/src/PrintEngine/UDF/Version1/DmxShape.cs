/*
 * Enumerates symbol shape choices Auto, Square and Rectangular, implicitly numbered 0 to 2.
 */
namespace PrintEngine.UDF.Version1
{
    public enum DmxShape
    {
        Auto,
        Square,
        Rectangular,
    }
}
