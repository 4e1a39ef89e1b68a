namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// Context of writing version-1 objects in the store layout that the current reader (PrintEngine.UDF)
    /// reads: the objects' Serialize overloads taking it write that layout instead of the version-1 one.
    /// </summary>
    public class UdfStoreSerializationContext : UdfSerializationContext
    {
    }
}
