/*
 * Writes and reads every label entity of every region as a flat, length-prefixed list of records.
 * Like the label store, it starts with a region list whose order defines one-byte indices. Each
 * record then carries the region index, label number, whether the entity sits directly on the
 * label, its type ID, its ID and a body length followed by the body. Writing keeps the current
 * region index, label number, context and writer in private properties, so WriteEntity and
 * WriteChildEntity can emit records while entities are written. Reading resolves empty bodies from
 * the context and creates the rest through the entity factory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PrintEngine.UDF
{
    internal class ObjectStore : StoreBase
    {
        /// <summary>
        /// These four properties hold the state of the write in progress; WriteEntity stamps every
        /// record with the region index and label number set here.
        /// </summary>
        private byte RegionIdx { get; set; }
        private int LabelNumber { get; set; }
        private UdfSerializationContext SerializationContext { get; set; }
        private UdfBinaryWriter Writer { get; set; }

        public override void BuildFromStore(UdfSerializationContext fileContext, Design design)
        {
            UdfBinaryReader reader = new UdfBinaryReader(StoreStream);
            StoreStream.Seek(0, SeekOrigin.Begin);

            // Length
            uint storeLength = reader.ReadUInt32();

            // Region map
            Dictionary<byte, Guid> regionIdxMap = new Dictionary<byte, Guid>();
            byte regionIdx = 0;
            int regionCount = reader.ReadInt32();
            for (int i = 0; i < regionCount; i++)
            {
                Guid regionID = reader.ReadGuid();
                regionIdxMap.Add(regionIdx, regionID);
                regionIdx++;
            }

            // Label contents
            while (reader.BaseStream.Position < storeLength)
            {
                byte idx = reader.ReadByte();
                // An index whose region is not in the design ends reading with
                // InvalidOperationException.
                Region region = design.Regions.Union(design.TemplateRegions).Where(x => x.ID == regionIdxMap[idx]).FirstOrDefault();
                if (region == null)
                    throw new InvalidOperationException();

                // The label must already exist in the region; otherwise InvalidOperationException
                // is thrown.
                int lblNbr = reader.ReadInt32();
                LabelContent label = region.LabelContents.Find(lblNbr);
                if (label == null)
                    throw new InvalidOperationException();

                bool parentIsLabel = reader.ReadBoolean();
                Guid typeID = reader.ReadGuid();
                Guid entityID = reader.ReadGuid();

                // A length is used in the scenario where the entity has a special case (field, or relink). Preserves unknown entities.
                uint length = reader.ReadUInt32();

                bool skipDeserialize = false;
                EntityBase entity = null;
                // A zero length means no body was written, so the entity is looked up by ID in the
                // context instead of being created.
                if (length == 0)
                {
                    entity = fileContext.GetEntity(entityID);
                    skipDeserialize = true;
                }
                else
                {
                    // Otherwise the type ID selects the concrete class, which is initialized
                    // before it reads its own fields from the body.
                    entity = EntityFactory.GetLabelObject(typeID);
                    entity.Initialize();
                    entity.Deserialize(reader, fileContext);
                }

                // Only records written with the label-parent flag are attached to the label and
                // region; records written through WriteChildEntity are created but not attached
                // here.
                if (parentIsLabel)
                {
                    label.LabelEntities.Add(entity);
                    if (!region.LabelEntities.Contains(entity))
                    {
                        region.LabelEntities.Add(entity);
                    }
                }

                // Entities taken from the context keep their existing ParentRegion; only newly
                // created ones are assigned this region.
                if (!skipDeserialize)
                {
                    entity.ParentRegion = region;
                }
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
            // Count() enumerates the concatenated lists separately from the loops below, and the
            // indices rely on every pass seeing the same order.
            writer.Write(regions.Count());
            foreach (Region region in regions)
            {
                writer.Write(region.ID);
                regionKeyMap.Add(region.ID, regionIdx);
                regionIdx++;
            }

            // Must be set before any WriteEntity call, because WriteEntity writes through Writer
            // and checks entities against SerializationContext.
            SerializationContext = fileContext;
            Writer = writer;

            foreach (Region region in regions)
            {
                RegionIdx = regionKeyMap[region.ID];
                foreach (LabelContent label in region.LabelContents)
                {
                    LabelNumber = label.LabelNumber;
                    foreach (EntityBase entity in label.LabelEntities)
                    {
                        WriteEntity(true, entity);
                    }
                }
            }

            // Write entire stream length at the begining
            uint length = (uint)writer.BaseStream.Length;
            writer.BaseStream.Seek(0, SeekOrigin.Begin);
            writer.Write(length);
        }

        internal void WriteEntity(bool isEntityChildOfLabel, EntityBase entity)
        {
            using (UdfBinaryWriter itemWriter = new UdfBinaryWriter(new MemoryStream()))
            {
                // An entity the context already knows gets a header with a zero body length, which
                // the reader recognizes and resolves by ID.
                if (SerializationContext.GetEntity(entity.ID) == null)
                {
                    entity.Serialize(itemWriter, SerializationContext);
                }

                Writer.Write(RegionIdx);
                Writer.Write(LabelNumber);
                Writer.Write(isEntityChildOfLabel);
                Writer.Write(entity.TypeId);
                Writer.Write(entity.ID);
                // The body is buffered first so its length can precede it. Example: a 120-byte
                // body is written as the header, then 120, then the 120 bytes.
                Writer.Write((uint)itemWriter.BaseStream.Length);
                itemWriter.Seek(0, SeekOrigin.Begin);

                // Buffer for reading and writing data
                byte[] buffer = new byte[1024];
                int read = 0;
                // Copies the rewound buffer into the store in chunks of up to 1024 bytes.
                while ((read = itemWriter.BaseStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    Writer.Write(buffer, 0, read);
                }
            }
        }

        internal void WriteChildEntity(EntityBase entity)
        {
            // Records written this way carry false for the label-parent flag, so reading creates
            // them without attaching them to the label.
            WriteEntity(false, entity);
        }
    }
}
