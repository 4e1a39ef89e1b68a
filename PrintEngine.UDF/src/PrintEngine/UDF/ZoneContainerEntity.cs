using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Linq;
using PrintEngine.UDF.Extensions;
using System.Linq;

namespace PrintEngine.UDF
{
    /// <summary>
    /// A <see cref="ZoneContainerEntity"/> is an <see cref="EntityBase"/> that holds a container of label <see cref="EntityBase"/>'s contained within a zone.
    /// </summary>
    [Serializable]
    public class ZoneContainerEntity : EntityWithDynamicProperties, IEntityContainer
    {
        /// <summary>
        /// If set as the FixedLineCount value it indicates that the line count can vary.
        /// </summary>
        public static readonly int LINECOUNT_VARIES = -1;

        /// <summary>
        /// String property key of a line that is mirrored by lines of another zone: their IDs,
        /// comma separated.
        /// </summary>
        public const string MirrorLinksToEntitiesKey = "MirrorLinksToEntities";

        /// <summary>
        /// Type identifier assigned to both the entity type and the shape type in the constructor.
        /// </summary>
        public static readonly Guid TYPE_ID = new Guid("43186070-E858-4A40-AFBC-25245C4823F6");


        /// <summary>
        /// Holds the label entities owned by this zone; the collection is created with this zone as
        /// its owner.
        /// </summary>
        private ContainerEntityCollection<ZoneContainerEntity> m_entities;
        private Guid m_zoneId;
        private VerticalAlignment m_vertAlign;
        private Rect m_zoneBounds;
        private double m_lineHeightHint;
        private bool m_isWiremarked;
        private int m_lastLineOriginalText;

        public EntityCollection LabelEntities { get { return m_entities; } }

        /// <summary>
        /// Height, Width and Position are all views onto ZoneBounds; setting one rebuilds the whole
        /// Rect and keeps the other three values.
        /// </summary>
        public override double Height
        {
            get { return this.ZoneBounds.Height; }
            set { this.ZoneBounds = new Rect(ZoneBounds.X, ZoneBounds.Y, ZoneBounds.Width, value); }
        }

        /// <summary>
        /// The width of this zone container.
        /// </summary>
        public override double Width
        {
            get { return this.ZoneBounds.Width; }
            set { this.ZoneBounds = new Rect(ZoneBounds.X, ZoneBounds.Y, value, ZoneBounds.Height); }
        }

        /// <summary>
        /// The position of this zone container.
        /// </summary>
        public override Point Position
        {
            get { return this.ZoneBounds.TopLeft; }
            set { this.ZoneBounds = new Rect(value.X, value.Y, ZoneBounds.Width, ZoneBounds.Height); }
        }

        /// <summary>
        /// The <see cref="Guid"/> value representing the zone ID.
        /// </summary>
        public Guid ZoneId
        {
            get { return m_zoneId; }
            set
            {
                lock (m_lockObj)
                {
                    if (m_zoneId != value)
                    {
                        m_zoneId = value;
                        NotifyPropertyChanged("ZoneId");
                    }
                }
            }
        }

        /// <see cref="EntityBase.ParentRegion"/>
        public override Region ParentRegion
        {
            // Pushes the region down to every label entity before setting this zone's own region,
            // so the children never lag behind a region change.
            get { return base.ParentRegion; }
            set
            {
                foreach (EntityBase entity in this.LabelEntities)
                    entity.ParentRegion = value;
                base.ParentRegion = value;
            }
        }

        /// <summary>
        /// The <see cref="VerticalAlignment"/>.
        /// </summary>
        public VerticalAlignment VerticalAlignment
        {
            get { return m_vertAlign; }
            set
            {
                lock (m_lockObj)
                {
                    if (m_vertAlign != value)
                    {
                        m_vertAlign = value;
                        NotifyPropertyChanged("VerticalAlignment");
                    }
                }
            }
        }

        /// <summary>
        /// The zone bounds.
        /// </summary>
        public Rect ZoneBounds
        {
            // Unlike the other settable properties, this one takes no lock and raises no change
            // notification.
            get { return m_zoneBounds; }
            set
            {
                m_zoneBounds = value;
            }
        }

        /// <summary>
        /// Represents the default line height hint. 
        /// </summary>
        public double DefaultLineHeightHint
        {
            get { return m_lineHeightHint; }
            set
            {
                lock (m_lockObj)
                {
                    if (m_lineHeightHint != value)
                    {
                        m_lineHeightHint = value;
                        NotifyPropertyChanged("DefaultLineHeightHint");
                    }
                }
            }
        }

        /// <summary>
        /// Indicates whether this zone container is a wiremark.
        /// </summary>
        public bool IsWiremarked
        {
            get { return m_isWiremarked; }
            set
            {
                lock (m_lockObj)
                {
                    if (m_isWiremarked != value)
                    {
                        m_isWiremarked = value;
                        NotifyPropertyChanged("IsWiremarked");
                    }
                }
            }
        }

        /// <summary>
        /// If wiremarked, indicates the last line which is original printed matter.
        /// </summary>
        public int LineNumberOfLastOriginalText
        {
            get { return m_lastLineOriginalText; }
            set
            {
                lock (m_lockObj)
                {
                    if (m_lastLineOriginalText != value)
                    {
                        m_lastLineOriginalText = value;
                        NotifyPropertyChanged("LineNumberOfLastOriginalText");
                    }
                }
            }
        }

        /// <summary>
        /// Fixed line count. -1 if not used.
        /// </summary>
        public int FixedLineCount
        {
            get
            {
                // When the dynamic property is absent the value reads as LINECOUNT_VARIES (-1),
                // not as zero.
                var ret = ZoneContainerEntity.LINECOUNT_VARIES;
                if (this.ContainsIntPropertyKey("FixedLineCount"))
                {
                    ret = this.GetIntProperty("FixedLineCount");
                }

                return ret;  
            }

            set
            {
                // Also writes when the key is missing, so setting -1 on a fresh zone still stores
                // the key and makes IsFixedLineCountImplemented return true.
                if ((this.FixedLineCount != value) || !this.ContainsIntPropertyKey("FixedLineCount"))
                {
                    this.SetProperty("FixedLineCount", value);
                    this.NotifyPropertyChanged("FixedLineCount");
                }
            }
        }

        /// <summary>
        /// Indicates whether FixedLineCount has been implemented.
        /// </summary>
        public bool IsFixedLineCountImplemented
        {
            get { return this.ContainsIntPropertyKey("FixedLineCount"); }
        }

        /// <summary>
        /// Is the zone fixed size.
        /// </summary>
        public bool IsFixedSize
        {
            get
            {
                bool ret = false;

                // A missing key reads as not fixed size.
                if (this.ContainsBooleanPropertyKey("IsZoneContainerFixedSizeKey")) ret = this.GetBoolProperty("IsZoneContainerFixedSizeKey");

                return ret;
            }
            set
            {
                this.SetProperty("IsZoneContainerFixedSizeKey", value);
            }
        }

        public ZoneContainerEntity()
        {
            m_typeId = ZoneContainerEntity.TYPE_ID;
            m_shapeTypeId = ZoneContainerEntity.TYPE_ID;
            m_entities = new ContainerEntityCollection<ZoneContainerEntity>(this);
        }

        /// <summary>
        /// Adds the specified label entity to the zone's label entity collection.
        /// <para>FixedLineCount limitations are in effect while adding label entities via this method, so a <see cref="RichTextEntity"/> will not be added if doing so puts the current label over the FixedLineCount.</para>
        /// </summary>
        /// <param name="labelEntity">The label entity to add to the collection.</param>
        public void AddLabelEntity(EntityBase labelEntity)
        {
            // Anything that is not a RichTextEntity, null included, is rejected with
            // ArgumentNullException.
            RichTextEntity entity = labelEntity as RichTextEntity;
            if (entity == null)
                throw new ArgumentNullException("labelEntity", "The label entity cannot be null");
            // Adding an entity whose ID is already present does nothing, so repeated adds are
            // harmless.
            if (this.LabelEntities.FindLabelEntity(entity.ID) != null)
                return;

            // Returns silently when one more line would exceed FixedLineCount; the caller gets no
            // signal that nothing was added.
            if (!this.CanAddLinesWithinFixedLineCount(1))
                return;

            // Fills any gap below the entity's line number with blank clones so Insert lands at
            // the right index. For example, with 1 line present and LineNumber 3, blanks are added
            // at lines 1 and 2 and the entity goes at index 3.
            if (this.LabelEntities.Count < entity.LineNumber)
            {
                for (int i = this.LabelEntities.Count; i < entity.LineNumber; i++)
                {
                    RichTextEntity blankLine = (entity.Clone()) as RichTextEntity;                  
                    blankLine.LineNumber = i;
                    blankLine.Value.Text = string.Empty;
                    this.LabelEntities.Insert(blankLine.LineNumber, blankLine);
                }
            }

            this.LabelEntities.Insert(entity.LineNumber, entity);
            entity.Parent = this;
        }

        /// <summary>
        /// Bypasses the duplicate check, the FixedLineCount limit, the gap filling and the Parent
        /// assignment that AddLabelEntity performs.
        /// </summary>
        public void AppendEntityToEnd(EntityBase labelEntity)
        {
            LabelEntities.Add(labelEntity);
        }

        /// <summary>
        /// Removes the specified label entity from the collection, if it exists.
        /// </summary>
        /// <param name="labelEntity">The label entity to remove from the collection.</param>
        /// <returns>True if the operation results in a change, otherwise false.</returns>
        public bool RemoveLabelEntity(EntityBase labelEntity)
        {
            return RemoveLabelEntity(labelEntity, false);
        }

        /// <summary>
        /// Removes the specified label entity from the collection, if it exists.
        /// </summary>
        /// <param name="labelEntity">The label entity to remove from the collection.</param>
        /// <param name="replaceEntityWithEmpty">Indicates whether the label entity should be replaced with its empty, equivalent form.</param>
        /// <returns>True if the operation results in a change, otherwise false.</returns>
        public bool RemoveLabelEntity(EntityBase labelEntity, bool replaceEntityWithEmpty = false)
        {
            bool changed = false;
            // Matches by ID rather than by reference, so a copy of a held entity also removes the
            // held one.
            var entityToRemove = this.LabelEntities.FirstOrDefault(le => le.ID == labelEntity.ID);
            if (entityToRemove != null && !replaceEntityWithEmpty)
            {
                changed |= LabelEntities.Remove(entityToRemove);
            }
            else if (entityToRemove != null && replaceEntityWithEmpty)
            {
                // Keeps the line slot occupied with a blank copy so the following lines keep their
                // line numbers.
                RichTextEntity blankEntity = (entityToRemove.Clone()) as RichTextEntity;
                // A placeholder or pick-list line loses its hint and every dynamic property, so
                // the blank carries no leftover prompt.
                if (entityToRemove.IsPlaceholderOrHasPickList())
                {
                    blankEntity.HintText = null;
                    blankEntity.RemoveAllProperties();
                }
                else if ((entityToRemove is EntityWithDynamicProperties) && ((EntityWithDynamicProperties)entityToRemove).IsCopiedToAllLabels())
                {
                    blankEntity.SetProperty("CopyToAllLabels", false);
                }

                // The line is replaced only if its LineNumber is a valid index; otherwise nothing
                // changes and the method returns false.
                if (this.LabelEntities.Count > ((RichTextEntity)entityToRemove).LineNumber)
                {
                    blankEntity.Name = Properties.Resources.DefaultTextObjectName;
                    blankEntity.RemoveStringProperty("ObjectCopiedSetIdKey");
                    blankEntity.RemoveStringProperty("ObjectCopyLayoutType");
                    // The blank is sized to the zone's rotated width in inches.
                    blankEntity.Width = this.RotatedBoundsInInches().Width;
                    blankEntity.Value.Text = string.Empty;
                    blankEntity.DataSchemeId = Guid.Empty;
                    this.LabelEntities[this.LabelEntities.IndexOf(entityToRemove)] = blankEntity;
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Removes the label entities that match the filter criteria.
        /// </summary>
        /// <param name="filter"></param>
        public void RemoveLabelEntities(System.Func<EntityBase, bool> filter)
        {
            // ToArray takes a snapshot first, because the loop assigns into the same collection it
            // is filtering.
            foreach (var entityToRemove in this.LabelEntities.Where(filter).ToArray())
            {
                RichTextEntity blankEntity = (entityToRemove.Clone()) as RichTextEntity;
                if (entityToRemove.IsPlaceholderOrHasPickList())
                {
                    blankEntity.HintText = null;
                    blankEntity.RemoveAllProperties();
                }
                blankEntity.Value.Text = string.Empty;
                blankEntity.DataSchemeId = Guid.Empty;
                // The blank takes the matched entity's own position in the list.
                this.LabelEntities[this.LabelEntities.IndexOf(entityToRemove)] = blankEntity;
            }
        }

        /// <summary>
        /// Serializes the zone container entity.
        /// </summary>
        /// <param name="writer">The <see cref="UdfBinaryWriter"/> to use during serialization.</param>
        /// <param name="context">Additional serialization Context</param>
        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            base.Serialize(writer, context);
            // The field order here must match Deserialize exactly, since the format carries no
            // tags.
            writer.Write(this.m_zoneId);
            writer.Write(this.ZoneBounds);
            writer.Write(m_vertAlign.ToString());
            writer.Write(m_lineHeightHint);
            writer.Write(m_isWiremarked);
            writer.Write(m_lastLineOriginalText);

            writer.Write(LabelEntities.Count);
            // Only child IDs are written here; the child bodies go through the context so each
            // entity is stored once.
            foreach (EntityBase entity in LabelEntities)
            {
                writer.Write(entity.ID);
                context.WriteChildEntity(entity);
            }
        }

        /// <summary>
        /// Deserializes the zone container entity.
        /// </summary>
        /// <param name="reader">The <see cref="UdfBinaryReader"/> to use during deserialization.</param>
        /// <param name="context">Additional deserialization Context</param>
        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            base.Deserialize(reader, context);
            m_zoneId = reader.ReadGuid();
            m_zoneBounds = reader.ReadRect();
            string literal = reader.ReadString();
            // An unknown or empty alignment string falls back to Top instead of failing the load.
            if (!Enum.TryParse(literal, out m_vertAlign))
                m_vertAlign = VerticalAlignment.Top;
            m_lineHeightHint = reader.ReadDouble();
            m_isWiremarked = reader.ReadBoolean();
            m_lastLineOriginalText = reader.ReadInt32();

            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Guid childID = reader.ReadGuid();
                EntityBase child = context.GetEntity(childID);
                if (child != null)
                {
                    // Re-adding goes through AddLabelEntity, so duplicates and lines over
                    // FixedLineCount are dropped while loading.
                    AddLabelEntity(child);
                }
                else
                {
                    // A child that is not loaded yet is attached later by callback, so the final
                    // line order can depend on the order in which the file loads entities.
                    context.RegisterCallback(childID, delegate(EntityBase x) { AddLabelEntity(x); });
                }
            }
        }

        /// <summary>
        /// Creates a deep copy of this <see cref="ZoneContainerEntity"/>.
        /// </summary>
        /// <returns>A new zone container entity.</returns>
        public override EntityBase Clone()
        {
            return Clone(false);
        }

        /// <summary>
        /// Creates a deep copy of this <see cref="ZoneContainerEntity"/>.
        /// </summary>
        /// <param name="copyEntityIDs">Whether or not the copy should be assigned the same IDs as the original.</param>
        /// <returns>A new zone container entity.</returns>
        public EntityBase Clone(bool copyEntityIDs)
        {
            lock (m_lockObj)
            {
                ZoneContainerEntity clone = new ZoneContainerEntity();
                CopyFields(clone, copyEntityIDs);
                return clone;
            }
        }

        /// <summary>
        /// Create a copy of the current <see cref="ZoneContainerEntity"/> without label entities.
        /// </summary>
        /// <returns></returns>
        public ZoneContainerEntity CreateCopyWithoutEntities()
        {
            ZoneContainerEntity clone = new ZoneContainerEntity();
            CopyFields(clone, false, false);
            return clone;
        }
        
        /// <see cref="EntityBase.IsTemplateEntityWithDefaultValue"/>
        public override bool IsTemplateEntityWithDefaultValue()
        {
            // An empty zone counts as holding only template default values.
            return this.LabelEntities.Count == 0 || this.LabelEntities.All(x => x.IsTemplateEntityWithDefaultValue());
        }

        /// <summary>
        /// Copies the field information from clone to the current zone container entity.
        /// </summary>
        /// <param name="destination">The destination to copy the field info to.</param>
        /// <param name="copyEntityIDs">
        /// Whether or not the child entities should be assigned the same IDs as the original.
        /// </param>
        protected void CopyFields(EntityBase destination, bool copyEntityIDs = false)
        {
            // base.CopyFields also runs again inside the private overload, so the base fields are
            // copied twice.
            base.CopyFields(destination);
            CopyFields(destination, true, copyEntityIDs);
        }

        /// <summary>
        /// Copies the field information from clone to the current zone container entity.
        /// </summary>
        /// <param name="destination">The destination to copy the field info to.</param>
        /// <param name="copyEntities">True to copy the label entities; otherwise, false.</param>
        /// <param name="copyEntityIDs">
        /// Whether or not the child entities should be assigned the same IDs as the original.
        /// </param>
        private void CopyFields(EntityBase destination, bool copyEntities, bool copyEntityIDs)
        {
            base.CopyFields(destination);
            ZoneContainerEntity clone = destination as ZoneContainerEntity;
            if (clone == null)
                return;

            // Read-Write
            clone.VerticalAlignment = VerticalAlignment;
            clone.ZoneBounds = ZoneBounds;
            clone.ZoneId = ZoneId;
            clone.DefaultLineHeightHint = DefaultLineHeightHint;
            clone.IsWiremarked = IsWiremarked;
            clone.LineNumberOfLastOriginalText = LineNumberOfLastOriginalText;
            // The getter reports -1 when the key is unset, and the setter then stores it, so a
            // clone always has the FixedLineCount key.
            clone.FixedLineCount = this.FixedLineCount;

            if (copyEntities)
            {
                foreach (EntityBase eb in LabelEntities)
                {
                    EntityBase child = eb.Clone();
                    if (copyEntityIDs)
                    {
                        // Sharing IDs makes the clone's children match the originals in ID-based
                        // lookups such as RemoveLabelEntity and ReplaceChildEntities.
                        child.ID = eb.ID;
                    }
                    child.Parent = clone;
                    // Add, not AddLabelEntity, so the clone keeps the source order with no limit
                    // or gap checks.
                    clone.LabelEntities.Add(child);
                }
            }
        }

        internal protected override void AddContent(LabelContent content)
        {
            base.AddContent(content);
            this.m_entities.AddContent(content);
        }

        internal protected override void RemoveContent(LabelContent content)
        {
            base.RemoveContent(content);
            this.m_entities.RemoveContent(content);
        }

        /// <summary>
        /// Replaces the label entities with the provided collection.
        /// </summary>
        /// <param name="labelEntities">The collection of replacement label entities.</param>
        internal void ReplaceChildEntities(IEnumerable<EntityBase> labelEntities)
        {
            List<EntityBase> entitiesTobeRemoved = new List<EntityBase>();
            List<EntityBase> replacementEntities = new List<EntityBase>();

            foreach (var entity in this.LabelEntities)
            {
                // Each current entity is swapped for a supplied entity with the same ID; supplied
                // entities with no match are ignored.
                EntityBase replacementEntity = labelEntities.FirstOrDefault(x => x.ID == entity.ID);
                if (replacementEntity != null)
                {
                    replacementEntities.Add(replacementEntity);
                    entitiesTobeRemoved.Add(entity);
                }
            }
            // Each replacement takes the original position of the entity it replaces.
            for (int i = 0; i < entitiesTobeRemoved.Count; i++)
                this.LabelEntities[this.LabelEntities.IndexOf(entitiesTobeRemoved[i])] = replacementEntities[i];
        }    
    }
}
