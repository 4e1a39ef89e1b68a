/*
 * Enumerates data modes Name, MaxLength, LiveData and InternalData, implicitly 0 to 3.
 */
namespace PrintEngine.UDF.Version1
{
    public enum DataMode
    {
        Name = 0,
        MaxLength,
        LiveData,
        InternalData,
    }
}
