namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// Writes a reference to a version-1 object: -2 for null, the stack index of an object already written
    /// in this context (see UdfSerializationContextExtensions), or -1 followed by its class and its data.
    /// The objects stack themselves when they are written and read, so the indices agree on both sides.
    /// </summary>
    public class ReferenceSerializer<T> where T : class
    {
        private const int NullReference = -2;
        private const int NewObject = -1;

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context, T value)
        {
            if (value == null)
            {
                writer.Write(NullReference);
                return;
            }

            int index = context.GetStackIndex(value);
            writer.Write(index);
            if (index == NewObject)
            {
                writer.WriteObjectType(value);
                ((IUdfSerializable)value).Serialize(writer, context);
            }
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context, ref T value)
        {
            int index = reader.ReadInt32();
            if (index == NullReference)
            {
                value = null;
            }
            else if (index != NewObject)
            {
                value = (T)context.GetStackObject(index);
            }
            else
            {
                var created = reader.CreateObject();
                value = (T)created;
                ((IUdfSerializable)created).Deserialize(reader, context);
            }
        }
    }
}
