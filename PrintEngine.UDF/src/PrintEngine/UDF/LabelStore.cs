/*
 * Writes and reads per-region label contents as one length-prefixed store. The writer lists every
 * region and template region once, giving each a one-byte index in that order, together with its
 * last printable label number and trailing-content flag. It then writes each label as that index,
 * its byte length and its serialized body. The reader rebuilds the index-to-region map from the
 * same list, restores the two per-region settings, and reads label records until the stored length
 * is reached. Each label is added to the region its index names, so the regions must already exist
 * in the design.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PrintEngine.UDF
{
    internal class LabelStore : StoreBase
    {
        public override void BuildFromStore(UdfSerializationContext fileContext, Design design)
        {
            UdfBinaryReader reader = new UdfBinaryReader(StoreStream);
            StoreStream.Seek(0, SeekOrigin.Begin);

            // Length
            uint labelStoreLength = reader.ReadUInt32();

            // Region mapping
            Dictionary<byte, Guid> regionIdxMap = new Dictionary<byte, Guid>();

            // Indices follow the written region order, so index 0 is the first listed region.
            byte regionIdx = 0;
            int regionCount = reader.ReadInt32();
            for (int i = 0; i < regionCount; i++)
            {
                Guid regionID = reader.ReadGuid();
                regionIdxMap.Add(regionIdx, regionID);
                regionIdx++;

                // The listed ID is matched against both region lists, so template regions get
                // their settings restored too.
                var region = design.Regions.Union(design.TemplateRegions).Where(x => x.ID == regionID).FirstOrDefault();
                region.LabelContents.LastPrintableLabelNbr = reader.ReadInt32();
                region.LabelContents.PreserveTrailingContent = reader.ReadBoolean();
            }

            // Labels
            while (reader.BaseStream.Position < labelStoreLength)
            {
                byte idx = reader.ReadByte();
                // An index whose region is not in the design ends reading with
                // InvalidOperationException.
                Region region = design.Regions.Union(design.TemplateRegions).Where(x => x.ID == regionIdxMap[idx]).FirstOrDefault();
                if (region == null)
                    throw new InvalidOperationException();

                // The length is read only to move past it. LabelContent.Deserialize must consume
                // exactly that many bytes for the next record's index to line up.
                uint labelLength = reader.ReadUInt32();

                // Label data appears in the same order as regions
                LabelContent labelContent = new LabelContent();
                labelContent.Deserialize(reader, fileContext);
                region.LabelContents.Add(labelContent);
            }
        }

        public override void WriteToStream(Design design, UdfSerializationContext fileContext)
        {
            StoreStream = new MemoryStream();
            UdfBinaryWriter writer = new UdfBinaryWriter(StoreStream);
            writer.Seek(4, SeekOrigin.Begin);

            Dictionary<Guid, byte> regionKeyMap = new Dictionary<Guid, byte>();
            byte regionIdx = 0;
            var regions = design.Regions.Concat(design.TemplateRegions);
            // regions is a lazy sequence, so this count and both loops each enumerate Regions then
            // TemplateRegions afresh. They must yield the same order for the indices to match.
            writer.Write(regions.Count());
            foreach (Region region in regions)
            {
                writer.Write(region.ID);
                regionKeyMap.Add(region.ID, regionIdx);
                regionIdx++;
                writer.Write(region.LabelContents.LastPrintableLabelNbr);
                writer.Write(region.LabelContents.PreserveTrailingContent);
            }

            foreach (Region region in regions)
            {
                byte idx = regionKeyMap[region.ID];
                foreach (LabelContent label in region.LabelContents)
                {
                    // Each label is serialized into its own buffer first, so its byte length can
                    // be written ahead of its body.
                    using (UdfBinaryWriter labelWriter = new UdfBinaryWriter(new MemoryStream()))
                    {
                        label.Serialize(labelWriter, fileContext);
                        writer.Write(idx);
                        writer.Write((uint)labelWriter.BaseStream.Length);
                        // Rewinds the buffer so the label bytes are copied from its start.
                        labelWriter.Seek(0, SeekOrigin.Begin);
                        writer.WriteRawData(labelWriter.BaseStream);
                    }
                }
            }

            // Write stream length at the begining
            uint length = (uint)writer.BaseStream.Length;
            // Overwrites the four reserved bytes with a value that counts them too, matching the
            // reader's comparison with absolute positions.
            writer.BaseStream.Seek(0, SeekOrigin.Begin);
            writer.Write(length);
        }
    }
}
