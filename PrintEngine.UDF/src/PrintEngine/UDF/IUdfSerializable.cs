/*
 * Implemented by types that read and write themselves in binary form under a shared context.
 */
namespace PrintEngine.UDF
{
    public interface IUdfSerializable
    {
        void Deserialize(UdfBinaryReader reader, UdfSerializationContext context);
        void Serialize(UdfBinaryWriter writer, UdfSerializationContext context);
    }
}
