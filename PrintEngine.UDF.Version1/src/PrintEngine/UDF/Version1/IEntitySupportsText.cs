/*
 * Exposes an entity's value as an untyped object for reading and writing.
 */
namespace PrintEngine.UDF.Version1
{
    public interface IEntitySupportsText
    {
        object ValueAsObject { get; set; }
    }
}
