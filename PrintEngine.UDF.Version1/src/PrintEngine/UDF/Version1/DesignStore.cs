using System.IO;

namespace PrintEngine.UDF.Version1
{
  internal class DesignStore : StoreBase
  {
    internal override void WriteToStream(Design design, UdfStoreSerializationContext fileContext)
    {
      // Block layout: a 4-byte total length, including itself, followed by the serialized design.
      StoreStream = new System.IO.MemoryStream();
      UdfBinaryWriter writer = new UdfBinaryWriter(StoreStream);

      //Store extra 4 bytes for Total Written Bytes 
      writer.Seek(4, System.IO.SeekOrigin.Begin);
      design.Serialize(writer, fileContext);

      //get total bytes written
      //that we can return
      uint totalBytesWritten = (uint)writer.BaseStream.Length;
      //Seek to begging of memory array and write the Total Bytes Written.
      writer.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
      writer.Write(totalBytesWritten);
    }
  }
}
