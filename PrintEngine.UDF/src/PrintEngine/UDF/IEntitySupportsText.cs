/*
 * Exposes an entity's text value as an untyped, settable object.
 */
namespace PrintEngine.UDF
{
    public interface IEntitySupportsText
    {
        object ValueAsObject { get; set; }
    }
}
