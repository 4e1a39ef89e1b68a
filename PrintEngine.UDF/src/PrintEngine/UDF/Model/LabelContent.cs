using System;
using System.Collections.Generic;
using System.Linq;

namespace PrintEngine.UDF
{
    /// <summary>
    /// The entities placed on one label of a region, with the per-label settings (length
    /// override, copies, RFID data, graphic pick-lists). The label store writes the label number
    /// and settings; the object store writes the entities under the label number.
    /// </summary>
    [Serializable]
    public class LabelContent : IUdfSerializable
    {
        private readonly ContentEntityCollection m_labelEntities;
        private readonly Dictionary<string, GraphicPicklistEntry> m_graphicPicklists = new Dictionary<string, GraphicPicklistEntry>();
        private int m_labelCopies = 1;

        public LabelContent()
        {
            ID = Guid.NewGuid();
            m_labelEntities = new ContentEntityCollection(this);
        }

        public LabelContent(int labelNumber)
            : this()
        {
            LabelNumber = labelNumber;
        }

        public Guid ID { get; set; }

        /// <summary>Zero-based number of the label in its region.</summary>
        public int LabelNumber { get; set; }

        /// <summary>The entities on this label, back to front.</summary>
        public EntityCollection LabelEntities
        {
            get { return m_labelEntities; }
        }

        /// <summary>Label length for continuous media in thousandths of an inch; null keeps the part length.</summary>
        public int? OverrideLabelLength { get; set; }

        /// <summary>Number of copies printed of this label (at least 1).</summary>
        public int LabelCopies
        {
            get { return m_labelCopies; }
            set { m_labelCopies = Math.Max(1, value); }
        }

        /// <summary>
        /// The copies of a sheet row when rows are printed as a whole (slit sleeves): the label
        /// copies of the row's first label, the one value the data import sets per row.
        /// </summary>
        public int RowCopies
        {
            get { return LabelCopies; }
            set { LabelCopies = value; }
        }

        public RFIDLabelDataDTO RfidData { get; set; }

        /// <summary>Wire-mark settings of the zones on this label in the version-1 model, written by its wire-mark store.</summary>
        public Obsolete.WiremarkInfoCollection WiremarkInfoCollection { get; } = new Obsolete.WiremarkInfoCollection();

        /// <summary>The graphic pick-list images by key.</summary>
        public IDictionary<string, GraphicPicklistEntry> GraphicPicklists
        {
            get { return m_graphicPicklists; }
        }

        public void SetGraphicPicklistEntry(string key, GraphicPicklistEntry entry)
        {
            if (entry == null)
                m_graphicPicklists.Remove(key);
            else
                m_graphicPicklists[key] = entry;
        }

        /// <summary>True when the label holds no entity, RFID data or length override.</summary>
        public bool IsEmpty
        {
            get { return LabelEntities.Count == 0 && RfidData == null && !OverrideLabelLength.HasValue; }
        }

        /// <summary>
        /// A copy of the label with copies of its entities; withID keeps the IDs of the label and
        /// of the entities.
        /// </summary>
        /// <summary>True when the label is built of text lines in zone containers.</summary>
        public bool IsLineMode()
        {
            return LabelEntities.OfType<ZoneContainerEntity>().Any();
        }

        /// <summary>Moves the entity to the front (drawn last) on this label.</summary>
        public void PullEntityToFront(EntityBase entity)
        {
            if (LabelEntities.Contains(entity))
                LabelEntities.SetIndexToItem(LabelEntities.Count - 1, entity);
        }

        /// <summary>Moves the entity to the back (drawn first) on this label.</summary>
        public void DropEntityToBack(EntityBase entity)
        {
            if (LabelEntities.Contains(entity))
                LabelEntities.SetIndexToItem(0, entity);
        }

        public LabelContent DeepClone(bool withID = true)
        {
            var clone = new LabelContent(LabelNumber)
            {
                OverrideLabelLength = OverrideLabelLength,
                LabelCopies = LabelCopies,
                RfidData = RfidData?.Clone()
            };
            if (withID)
                clone.ID = ID;

            foreach (var pair in m_graphicPicklists)
                clone.m_graphicPicklists[pair.Key] = pair.Value.Clone();

            foreach (var entity in LabelEntities)
            {
                var entityClone = entity is ZoneContainerEntity ? ((ZoneContainerEntity)entity).Clone(withID) : entity.Clone();
                if (withID)
                    entityClone.ID = entity.ID;
                clone.LabelEntities.Add(entityClone);
            }

            return clone;
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(ID);
            writer.Write(LabelNumber);
            writer.Write(OverrideLabelLength.HasValue);
            writer.Write(OverrideLabelLength ?? 0);
            writer.Write(LabelCopies);
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            ID = reader.ReadGuid();
            LabelNumber = reader.ReadInt32();
            bool hasOverride = reader.ReadBoolean();
            int overrideLength = reader.ReadInt32();
            OverrideLabelLength = hasOverride ? overrideLength : (int?)null;
            LabelCopies = reader.ReadInt32();
        }

        public override string ToString()
        {
            return string.Format("Label {0} ({1} entities)", LabelNumber, LabelEntities.Count);
        }
    }
}
