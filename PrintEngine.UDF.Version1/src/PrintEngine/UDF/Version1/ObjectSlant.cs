/*
 * Enumerates whether an object needs slanting or rotation, implicitly 0 and 1.
 */
namespace PrintEngine.UDF.Version1
{
    public enum ObjectSlant
    {
        SlantNeeded,
        RotationNeeded
    }
}
