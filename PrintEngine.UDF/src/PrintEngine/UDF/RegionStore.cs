/*
 * Writes payload regions and then template regions as one block: a 4-byte total length, both
 * counts, then each region as a uint byte count followed by its serialized bytes. Reading reverses
 * this, creating each Region, adding it to the matching design list in stored order and setting
 * its OwnerDesign. PagePropertiesStore looks regions up by ID, so this store has to be built
 * before that one.
 */
using System.IO;

namespace PrintEngine.UDF
{
    internal class RegionStore : StoreBase
    {
        public override void BuildFromStore(UdfSerializationContext context, Design design)
        {
            var reader = new UdfBinaryReader(StoreStream);

            // Skips the length prefix that ReadFromStream kept at the start of the buffer.
            StoreStream.Seek(4, System.IO.SeekOrigin.Begin);

            // Counts come in the order written: payload first, then template.
            var payloadRegionCount = reader.ReadInt32();
            var templateRegionCount = reader.ReadInt32();

            for (int i = 0; i < payloadRegionCount; i++)
            {
                // The byte count is only skipped; Region.Deserialize reads the body.
                var length = reader.ReadUInt32();
                var region = new Region();
                region.Deserialize(reader, context);
                design.Regions.Add(region);
                region.OwnerDesign = design;
            }

            for (int i = 0; i < templateRegionCount; i++)
            {
                var length = reader.ReadUInt32();
                var region = new Region();
                region.Deserialize(reader, context);
                design.TemplateRegions.Add(region);
                region.OwnerDesign = design;
            }
        }
        public override void WriteToStream(Design design, UdfSerializationContext fileContext)
        {
            StoreStream = new MemoryStream();

            var writer = new UdfBinaryWriter(StoreStream);
            // Leaves room for the total length, written last.
            writer.Seek(4, SeekOrigin.Begin);
            writer.Write(design.Regions.Count);
            writer.Write(design.TemplateRegions.Count);

            foreach (var region in design.Regions)
            {
                // Serialized separately so the byte count can go in front of the bytes.
                using var regionStream = new UdfBinaryWriter(new MemoryStream());
                region.Serialize(regionStream, fileContext);
                writer.Write((uint) regionStream.BaseStream.Length);
                regionStream.Seek(0, SeekOrigin.Begin);
                writer.WriteRawData(regionStream.BaseStream);
            }

            foreach (var region in design.TemplateRegions)
            {
                using var regionStream = new UdfBinaryWriter(new MemoryStream());
                region.Serialize(regionStream, fileContext);
                writer.Write((uint)regionStream.BaseStream.Length);
                regionStream.Seek(0, SeekOrigin.Begin);
                writer.WriteRawData(regionStream.BaseStream);
            }

            // Overwrites the reserved prefix with the final block size, prefix included.
            var storeLength = (uint)writer.BaseStream.Length;
            writer.BaseStream.Seek(0, SeekOrigin.Begin);
            writer.Write(storeLength);
        }
    }
}
