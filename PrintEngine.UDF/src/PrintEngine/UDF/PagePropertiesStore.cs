/*
 * Saves the page properties of every payload and template region into one block keyed by region
 * ID: a 4-byte total length, then for each region its Guid, a uint byte count and the property
 * bytes. Reading matches each record to a region already in the design, so RegionStore must be
 * built first.
 */
using System.IO;
using System.Linq;

namespace PrintEngine.UDF
{
    internal class PagePropertiesStore : StoreBase
    {
        public override void WriteToStream(Design design, UdfSerializationContext fileContext)
        {
            StoreStream = new MemoryStream();

            var writer = new UdfBinaryWriter(StoreStream);
            // Reserves the 4-byte total length, which is filled in at the end.
            writer.Seek(4, SeekOrigin.Begin);

            foreach (var region in design.Regions.Concat(design.TemplateRegions))
            {
                // Serialized separately so its byte count is known before it is copied.
                using var valuesStream = new UdfBinaryWriter(new MemoryStream());
                region.PageProperties.Serialize(valuesStream, fileContext);
                writer.Write(region.ID);

                writer.Write((uint) valuesStream.BaseStream.Length);
                valuesStream.Seek(0, SeekOrigin.Begin);
                writer.WriteRawData(valuesStream.BaseStream);
            }

            // The total includes the 4-byte prefix, so the reading loop stops at this offset.
            var storeLength = (uint) writer.BaseStream.Length;
            writer.BaseStream.Seek(0, SeekOrigin.Begin);
            writer.Write(storeLength);
        }

        public override void BuildFromStore(UdfSerializationContext fileContext, Design design)
        {
            var reader = new UdfBinaryReader(StoreStream);

            StoreStream.Seek(0, SeekOrigin.Begin);
            var storeLength = reader.ReadUInt32();

            while (reader.BaseStream.Position < storeLength)
            {
                var regionId = reader.ReadGuid();
                var region = design.Regions.Union(design.TemplateRegions).Where(x => x.ID == regionId).FirstOrDefault();

                // A record for a region missing from the design throws.
                if (region == null)
                    throw new System.InvalidOperationException();

                // Read to move past the count field; Deserialize then consumes the properties
                // itself.
                var length = reader.ReadUInt32();
                region.PageProperties.Deserialize(reader, fileContext);
            }
        }
    }
}
