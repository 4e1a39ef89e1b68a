using System.IO;

namespace PrintEngine.UDF
{
    internal class DesignStore : StoreBase
    {

        public override void WriteToStream(Design design, UdfSerializationContext fileContext)
        {
            // Create UdfBinaryWriter and pass it to Design.Serialize
            StoreStream = new MemoryStream();
            UdfBinaryWriter writer = new UdfBinaryWriter(StoreStream);
            // Reserves a 4-byte length prefix; the reader skips these 4 bytes without checking
            // them.
            writer.Seek(4, SeekOrigin.Begin);
            design.Serialize(writer, fileContext);

            // Get size and write to stream start
            uint length = (uint)writer.BaseStream.Length;
            writer.BaseStream.Seek(0, SeekOrigin.Begin);
            writer.Write(length);
        }

        public override void BuildFromStore(UdfSerializationContext context, Design design)
        {
            // Use a binary reader to parse the store into a design
            UdfBinaryReader reader = new UdfBinaryReader(this.StoreStream);
            StoreStream.Seek(4, SeekOrigin.Begin);
            design.Deserialize(reader, context);
        }
    }
}
