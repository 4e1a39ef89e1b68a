/*
 * Builds a fixed-size index of absolute offsets for the nine stores that follow it, laid out back
 * to back in a fixed order starting right after the index. WriteToStream must run only after every
 * other store in the context has produced its StoreStream, since each offset adds the previous
 * store's length. BuildFromStore reads the same ten values back in the same order, after
 * StoreBase.ReadFromStream has filled StoreStream.
 */
using System.IO;
using System.Linq;

namespace PrintEngine.UDF.Version1
{
  internal class FileIndex : StoreBase
  {
    internal uint DesignStore {get; private set;}
    internal uint RegionStore {get; private set;}
    internal uint LabelStore {get; private set;}
    internal uint GroupStore { get; private set; }
    internal uint WiremarkStore { get; private set; }
    internal uint PagePropertiesStore { get; private set; }
    internal uint LabelInfoFor110BlockStore { get; private set; }
    internal uint ObjectStore { get; private set; }
    internal uint DataStore { get; private set; }

    /// <summary>
    /// streamOffset is where the index itself begins. For example, offset 8 and a 120-byte design
    /// store put DesignStore at 48 and RegionStore at 168. The data store's own length is not
    /// needed because nothing follows it.
    /// </summary>
    internal void WriteToStream(long streamOffset, UdfStoreSerializationContext context)
    {
      //FileIndex is always 40 bytes
      uint fileIndexLength = 40;
      DesignStore = (uint)(streamOffset) + fileIndexLength;
      RegionStore = DesignStore + (uint)context.DesignStore.StoreStream.Length;
      LabelStore = RegionStore + (uint)context.RegionStore.StoreStream.Length;
      GroupStore = LabelStore + (uint)context.LabelStore.StoreStream.Length;
      WiremarkStore = GroupStore + (uint)context.GroupStore.StoreStream.Length;
      PagePropertiesStore = WiremarkStore + (uint)context.WiremarkStore.StoreStream.Length;
      LabelInfoFor110BlockStore = PagePropertiesStore + (uint)context.PagePropertiesStore.StoreStream.Length;
      ObjectStore = LabelInfoFor110BlockStore + (uint)context.LabelInfoFor110BlockStore.StoreStream.Length;
      DataStore = ObjectStore + (uint)context.ObjectStore.StoreStream.Length;

      //write to the memory stream.
      StoreStream = new MemoryStream();
      UdfBinaryWriter writer = new UdfBinaryWriter(StoreStream);
      // The leading 40 is the index's own total length: ten 4-byte values. This matches the header
      // StoreBase.ReadFromStream expects, which then copies the remaining 36 bytes.
      writer.Write(fileIndexLength);
      writer.Write(DesignStore);
      writer.Write(RegionStore);
      writer.Write(LabelStore);
      writer.Write(GroupStore);
      writer.Write(WiremarkStore);
      writer.Write(PagePropertiesStore);
      writer.Write(LabelInfoFor110BlockStore);
      writer.Write(ObjectStore);
      writer.Write(DataStore);
    }

    //build from store.
    internal void BuildFromStore()
    {
      UdfBinaryReader reader = new UdfBinaryReader(StoreStream);
      StoreStream.Seek(0, System.IO.SeekOrigin.Begin);
      // The first value is the index length. The nine offsets follow in the order WriteToStream
      // wrote them.
      uint fileIndexLength = reader.ReadUInt32();
      DesignStore = reader.ReadUInt32();
      RegionStore = reader.ReadUInt32();
      LabelStore = reader.ReadUInt32();
      GroupStore = reader.ReadUInt32();
      WiremarkStore = reader.ReadUInt32();
      PagePropertiesStore = reader.ReadUInt32();
      LabelInfoFor110BlockStore = reader.ReadUInt32();
      ObjectStore = reader.ReadUInt32();
      DataStore = reader.ReadUInt32();
    }
  }
}
