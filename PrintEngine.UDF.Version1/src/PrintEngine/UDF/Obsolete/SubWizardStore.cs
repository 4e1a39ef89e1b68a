/*
 * Packs every region's sub-wizard settings into one length-prefixed memory stream and restores
 * them onto the matching regions. The stream begins with a 4-byte total length. After it comes one
 * entry per region: the region ID, the payload length, the wizard type and the payload bytes.
 * WriteToStream fills in the total length only after all entries are written, and BuildFromStore
 * reads entries until it reaches that length.
 */
using System;
using System.Linq;
using System.IO;

namespace PrintEngine.UDF.Obsolete
{
    /// <summary>
    /// Contains the binary representation of the design's SubWizardInfo objects.
    /// </summary>
    public class SubWizardStore : StoreBase
    {
        /// <inheritdoc />
        public override void WriteToStream(Design design, UdfSerializationContext fileContext)
        {
            StoreStream = new MemoryStream();
            var writer = new UdfBinaryWriter(StoreStream);
            // Leaves 4 bytes at the start for the total length, which is only known once all
            // entries are written.
            writer.Seek(4, SeekOrigin.Begin);
            var all = design.Regions.Concat(design.TemplateRegions);
            foreach (var r in all)
            {
                if (r.SubWizardInfo != null)
                {
                    using (var subWizardDataWriter = new UdfBinaryWriter(new MemoryStream()))
                    {
                        // Each payload is serialized into its own buffer first, so its byte length
                        // can be written before it.
                        r.SubWizardInfo.Serialize(subWizardDataWriter, fileContext);
                        writer.Write(r.ID);
                        writer.Write((uint)subWizardDataWriter.BaseStream.Length);
                        writer.Write((uint)r.SubWizardInfo.SubWizardType);
                        // Rewinds the payload buffer before its bytes are copied into the store.
                        subWizardDataWriter.Seek(0, SeekOrigin.Begin);
                        writer.WriteRawData(subWizardDataWriter.BaseStream);
                    }
                }
            }

            // The total counts the 4-byte header too, so it equals the stream position at which
            // the reader stops.
            var totalLength = (uint)writer.BaseStream.Length;
            writer.BaseStream.Seek(0, SeekOrigin.Begin);
            writer.Write(totalLength);
        }

        /// <inheritdoc />
        public override void BuildFromStore(UdfSerializationContext fileContext, Design design)
        {
            var reader = new UdfBinaryReader(StoreStream);
            StoreStream.Seek(0, SeekOrigin.Begin);
            var totalLength = reader.ReadUInt32();
            while (reader.BaseStream.Position < totalLength)
            {
                var regionId = reader.ReadGuid();
                // Looks the ID up in both normal and template regions, the same set WriteToStream
                // walks.
                var region = (from r in design.Regions.Union(design.TemplateRegions)
                              where r.ID == regionId
                              select r).FirstOrDefault();
                if (region == null)
                {
                    // An entry whose region ID matches no region in the design stops the whole
                    // load.
                    throw new InvalidOperationException();
                }
                var dataLength = reader.ReadUInt32();
                // Entries written before schema version 14 carry no type field and are read as
                // LM110Block.
                SubWizardType subWizardType = SubWizardType.LM110Block;
                if (fileContext.UdfSchemaVersion >= 14)
                {
                    subWizardType = (SubWizardType)reader.ReadUInt32();
                }

                SubWizardInfo wizard = null;

                switch (subWizardType)
                {
                    case SubWizardType.Datacomm:
                        wizard = new DatacommInfo();
                        break;
                    case SubWizardType.LM110Block:
                        wizard = new Version1.LabelInfo110Block();
                        break;
                }

                // Unknown wizard types are skipped without reading their payload. dataLength is
                // used to step over it, so the stream position moves to the next entry.
                if (wizard != null)
                {
                    wizard.Deserialize(reader, fileContext);
                    region.SubWizardInfo = wizard;
                }
                else
                {
                    reader.BaseStream.Seek(dataLength, SeekOrigin.Current);
                }
            }
        }
    }
}
