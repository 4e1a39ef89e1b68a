/*
 * Holds the absolute offsets of the file's stores and writes or reads them as a table of 32-bit
 * values. Writing lays the stores out back to back after the 44-byte index, in the order design,
 * region, label, page properties, object and application data. Each offset is the previous one
 * plus that store's stream length. The group, wiremark, 110-block and data entries are written as
 * they stand. Reading takes the first value as the table size and shifts the relocatable offsets
 * when the stored design offset differs from where the index was found.
 */
using System;
using System.IO;

namespace PrintEngine.UDF
{
    internal class FileIndex : StoreBase
    {
        internal uint DesignStore { get; private set; }
        internal uint RegionStore { get; private set; }
        internal uint LabelStore { get; private set; }
        internal uint GroupStore { get; private set; }
        internal uint WiremarkStore { get; private set; }
        internal uint PagePropertiesStore { get; private set; }
        internal uint LabelInfoFor110BlockStore { get; private set; }
        internal uint ObjectStore { get; private set; }
        internal uint DataStore { get; private set; }
        internal uint AppDataStore { get; private set; }

        internal void WriteToStream(long streamOffset, UdfSerializationContext context)
        {
            // 44 is the size of the 11 four-byte values written below (the size value plus ten
            // offsets), so DesignStore points just past the index.
            uint offset = 44;
            DesignStore = offset;
            // Example: a 100-byte design store puts RegionStore at 144, and each later store
            // follows by the same rule.
            RegionStore = DesignStore + (uint)context.DesignStore.StoreStream.Length;
            LabelStore = RegionStore + (uint)context.RegionStore.StoreStream.Length;
            PagePropertiesStore = LabelStore + (uint)context.LabelStore.StoreStream.Length;
            ObjectStore = PagePropertiesStore + (uint)context.PagePropertiesStore.StoreStream.Length;
            AppDataStore = ObjectStore + (uint)context.ObjectStore.StoreStream.Length;

            StoreStream = new MemoryStream();
            UdfBinaryWriter writer = new UdfBinaryWriter(StoreStream);

            writer.Write(offset);
            writer.Write(DesignStore);
            writer.Write(RegionStore);
            writer.Write(LabelStore);
            writer.Write(GroupStore);
            writer.Write(WiremarkStore);
            writer.Write(PagePropertiesStore);
            writer.Write(LabelInfoFor110BlockStore);
            writer.Write(ObjectStore);
            writer.Write(DataStore);
            writer.Write(AppDataStore);
        }

        internal void BuildFromStore(uint positionInStream)
        {
            UdfBinaryReader reader = new UdfBinaryReader(StoreStream);
            StoreStream.Seek(0, SeekOrigin.Begin);

            // The first value is the table size in bytes, so dividing by 4 gives the entry count.
            // 44 gives 11, while a 40-byte table gives 10 and has no application-data entry.
            uint offset = reader.ReadUInt32() / 4; // Num store sections
            uint storeOffset = 0;
            DesignStore = reader.ReadUInt32();
            // Example: a stored design offset of 44 found at position 144 gives storeOffset 100.
            // That is added to the region, label, page-properties, object and application-data
            // offsets, while the group, wiremark, 110-block and data values are read unshifted.
            if (DesignStore != positionInStream)   // If index is embedded, the file doesn't care about offset.
            {
                storeOffset = positionInStream - DesignStore;
                DesignStore = positionInStream;
            }

            RegionStore = reader.ReadUInt32() + storeOffset;
            LabelStore = reader.ReadUInt32() + storeOffset;
            GroupStore = reader.ReadUInt32();
            WiremarkStore = reader.ReadUInt32();
            PagePropertiesStore = reader.ReadUInt32() + storeOffset;
            LabelInfoFor110BlockStore = reader.ReadUInt32();
            ObjectStore = reader.ReadUInt32() + storeOffset;
            DataStore = reader.ReadUInt32();

            if (offset >= 11)
                AppDataStore = reader.ReadUInt32() + storeOffset;
        }

        public override void BuildFromStore(UdfSerializationContext fileContext, Design design)
        {
            // The index is read and written through the offset-based overloads above; these
            // base-class entry points throw.
            throw new NotSupportedException();
        }

        public override void WriteToStream(Design design, UdfSerializationContext fileContext)
        {
            throw new NotSupportedException();
        }
    }
}
