namespace PrintEngine.UDF.Version1
{
    // important: Any breaking changes to this interface need to be reverted since this will break the ability to open/import and serialize/deserialize older designs.
    public interface IUdfSerializable
    {
        void Deserialize(UdfBinaryReader reader, UdfSerializationContext context);
        void Serialize(UdfBinaryWriter writer, UdfSerializationContext context);
    }
}
