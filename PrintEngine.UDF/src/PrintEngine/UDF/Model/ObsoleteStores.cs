using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace PrintEngine.UDF.Obsolete
{
    /// <summary>
    /// A group of entities of an old file (before zone containers): the zone it belongs to and
    /// the per-label rotation and vertical alignment. UdfSerializer turns groups into zones.
    /// </summary>
    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    public class Group : IEnumerable<EntityBase>, IUdfSerializable
    {
        private readonly List<EntityBase> m_entities = new List<EntityBase>();
        private readonly Dictionary<int, double> m_rotations = new Dictionary<int, double>();
        private readonly Dictionary<int, VerticalAlignment> m_alignments = new Dictionary<int, VerticalAlignment>();

        public Guid ZoneHint { get; set; }
        public Rect ZoneBoundsHint { get; set; }
        public int GroupType { get; set; }

        public void Add(EntityBase entity)
        {
            // Each entity is kept only once.
            if (!m_entities.Contains(entity))
                m_entities.Add(entity);
        }

        public bool Remove(EntityBase entity)
        {
            return m_entities.Remove(entity);
        }

        public double GetRotationForLabel(int labelNumber)
        {
            double rotation;
            // A label without a stored value gets a rotation of 0; alignment likewise defaults to
            // Top.
            return m_rotations.TryGetValue(labelNumber, out rotation) ? rotation : 0d;
        }

        public void SetRotationForLabel(int labelNumber, double rotation)
        {
            m_rotations[labelNumber] = rotation;
        }

        public VerticalAlignment GetVerticalAlignmentForLabel(int labelNumber)
        {
            VerticalAlignment alignment;
            return m_alignments.TryGetValue(labelNumber, out alignment) ? alignment : VerticalAlignment.Top;
        }

        public void SetVerticalAlignmentForLabel(int labelNumber, VerticalAlignment alignment)
        {
            m_alignments[labelNumber] = alignment;
        }

        public IEnumerator<EntityBase> GetEnumerator()
        {
            return m_entities.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Zone hint, bounds, type, the member entity IDs (resolved through the context), then
        /// the per-label rotations and alignments.
        /// </summary>
        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(ZoneHint);
            writer.Write(ZoneBoundsHint);
            writer.Write(GroupType);
            writer.Write(m_entities.Count);
            foreach (var entity in m_entities)
                writer.Write(entity.ID);
            writer.Write(m_rotations.Count);
            foreach (var pair in m_rotations)
            {
                writer.Write(pair.Key);
                writer.Write(pair.Value);
            }
            writer.Write(m_alignments.Count);
            foreach (var pair in m_alignments)
            {
                writer.Write(pair.Key);
                writer.Write((int)pair.Value);
            }
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            ZoneHint = reader.ReadGuid();
            ZoneBoundsHint = reader.ReadRect();
            GroupType = reader.ReadInt32();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var id = reader.ReadGuid();
                // An entity not yet read is added through a callback once it is, so member order
                // can differ from the order in the file.
                var entity = context.GetEntity(id);
                if (entity != null)
                    Add(entity);
                else
                    context.RegisterCallback(id, Add);
            }
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                int label = reader.ReadInt32();
                m_rotations[label] = reader.ReadDouble();
            }
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                int label = reader.ReadInt32();
                // The stored int is cast without a range check.
                m_alignments[label] = (VerticalAlignment)reader.ReadInt32();
            }
        }
    }

    /// <summary>
    /// Wire-mark settings of a zone on one label of an old file.
    /// </summary>
    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    public class WiremarkInfo : IUdfSerializable
    {
        public Guid ZoneId { get; set; }
        public int LineNumberOfLastOriginalText { get; set; }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(ZoneId);
            writer.Write(LineNumberOfLastOriginalText);
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            ZoneId = reader.ReadGuid();
            LineNumberOfLastOriginalText = reader.ReadInt32();
        }
    }

    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    public class WiremarkInfoCollection : List<WiremarkInfo>
    {
    }

    /// <summary>
    /// Reads the group section of an old file: length, region IDs, then records of region
    /// index, payload length and group.
    /// </summary>
    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    internal class GroupStore : StoreBase
    {
        public Dictionary<Region, List<Group>> RegionToGroupMap { get; } = new Dictionary<Region, List<Group>>();

        public override void BuildFromStore(UdfSerializationContext fileContext, Design design)
        {
            var reader = new UdfBinaryReader(StoreStream);
            StoreStream.Seek(0, SeekOrigin.Begin);
            // The loop compares this length with the absolute stream position, so it is the end
            // offset measured from the start of the stream.
            uint length = reader.ReadUInt32();
            var regions = ReadRegionMap(reader, design);

            while (reader.BaseStream.Position < length)
            {
                // Region indexes take one byte, so only the first 256 regions of the map can be
                // addressed.
                byte idx = reader.ReadByte();
                // The payload length is consumed here; Group.Deserialize reads the payload by its
                // own format.
                uint groupLength = reader.ReadUInt32();
                var group = new Group();
                group.Deserialize(reader, fileContext);

                // An index missing from the region map throws KeyNotFoundException.
                var region = regions[idx];
                List<Group> groups;
                if (!RegionToGroupMap.TryGetValue(region, out groups))
                {
                    groups = new List<Group>();
                    RegionToGroupMap.Add(region, groups);
                }
                groups.Add(group);
            }
        }

        public override void WriteToStream(Design design, UdfSerializationContext fileContext)
        {
            // Writing is not supported; the old format is only read.
            throw new NotSupportedException();
        }

        internal static Dictionary<byte, Region> ReadRegionMap(UdfBinaryReader reader, Design design)
        {
            var map = new Dictionary<byte, Region>();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var id = reader.ReadGuid();
                // Both normal and template regions are searched. An unknown ID throws
                // InvalidFileFormatException, and more than 256 IDs make the byte index wrap so
                // that map.Add throws.
                var region = design.Regions.Concat(design.TemplateRegions).FirstOrDefault(x => x.ID == id);
                if (region == null)
                    throw new InvalidFileFormatException();
                map.Add((byte)i, region);
            }
            return map;
        }
    }

    /// <summary>
    /// Reads the wire-mark section of an old file: length, region IDs, then records of region
    /// index, label number, payload length and wire-mark info.
    /// </summary>
    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    internal class WiremarkStore : StoreBase
    {
        public Dictionary<Region, Dictionary<int, WiremarkInfoCollection>> RegionToWiremarkInfoMap { get; } = new Dictionary<Region, Dictionary<int, WiremarkInfoCollection>>();

        public override void BuildFromStore(UdfSerializationContext fileContext, Design design)
        {
            var reader = new UdfBinaryReader(StoreStream);
            StoreStream.Seek(0, SeekOrigin.Begin);
            uint length = reader.ReadUInt32();
            var regions = GroupStore.ReadRegionMap(reader, design);

            while (reader.BaseStream.Position < length)
            {
                byte idx = reader.ReadByte();
                // Infos are grouped by region and then by label number, keeping file order within
                // each label.
                int labelNumber = reader.ReadInt32();
                uint infoLength = reader.ReadUInt32();
                var info = new WiremarkInfo();
                info.Deserialize(reader, fileContext);

                var region = regions[idx];
                Dictionary<int, WiremarkInfoCollection> byLabel;
                if (!RegionToWiremarkInfoMap.TryGetValue(region, out byLabel))
                {
                    byLabel = new Dictionary<int, WiremarkInfoCollection>();
                    RegionToWiremarkInfoMap.Add(region, byLabel);
                }
                WiremarkInfoCollection infos;
                if (!byLabel.TryGetValue(labelNumber, out infos))
                {
                    infos = new WiremarkInfoCollection();
                    byLabel.Add(labelNumber, infos);
                }
                infos.Add(info);
            }
        }

        public override void WriteToStream(Design design, UdfSerializationContext fileContext)
        {
            throw new NotSupportedException();
        }
    }
}
