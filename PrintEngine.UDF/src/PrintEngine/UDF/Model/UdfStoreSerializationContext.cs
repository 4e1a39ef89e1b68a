namespace PrintEngine.UDF
{
    /// <summary>
    /// Context of writing objects in the store layout (the one the stores of PrintEngine.UDF read), as the
    /// version-1 code writes it: the Serialize overloads taking it write that layout instead of their stream one.
    /// </summary>
    public class UdfStoreSerializationContext : UdfSerializationContext
    {
    }
}
