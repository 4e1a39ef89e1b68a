using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace PrintEngine.UDF.Databinding
{
    /// <summary>
    /// Holds data for the column.
    /// </summary>
    [Serializable]
    public class ColumnFormat : ICloneable, IUdfSerializable
    {
        #region Fields

        /// <summary>
        /// Layout and binding data for one column, saved in the versioned UDF format.
        /// </summary>
        private Guid entityTypeId;

        private Nullable<Rect> entityBounds;

        /// <summary>
        /// The default properties are excluded from .NET serialization and are not written by
        /// Serialize either, so they do not survive a round trip.
        /// </summary>
        [NonSerialized]
        private IPropertiesStorage _defaultProperties;

        #endregion

        /// <summary>
        /// Create a new ColumnFormat with default data.
        /// </summary>
        public ColumnFormat()
        {
            // Set default TypeId, which indicates that column is not assigned to any data
            EntityTypeId = new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66");
        }

        /// <summary>
        /// Store column data information.
        /// </summary>
        public DataSourceColumnMetadata Column { get; set; }
       
        /// <summary>
        /// Identifier of the associated ElementTypes use this Guid to generate instance of the associated ElementTypes.
        /// </summary>
        /// <remarks> 
        /// AttachedColumn has this Guid to construct element when there are more than one columns bound to a single ElementType
        /// For exactly same such as duplicated AttachedColumn for one ElementType, define class that implements IElementTypeResolver.
        /// </remarks>
        public Guid EntityTypeId
        {
            get { return entityTypeId; }
            set { entityTypeId = value; }
        }

        /// <summary>
        /// Identifier of the parent zone entity.
        /// </summary>
        /// <remarks>
        /// AttachedColumn has this Guid to construct element when there are more than one columns bound to a single ElementType
        /// For exactly same such as duplicated AttachedColumn for one ElementType, define class that implements IElementTypeResolver.
        /// </remarks>
        public Nullable<Guid> ZoneId { get; set; }

        public Nullable<int> LineNumber { get; set; }

        /// <summary>
        /// Identifier of the template object this element attaches to. 
        /// Every element construction has to call ConstructWithNewId method of EntityBase.
        /// </summary>
        public Guid TemplateObjectId { get; set; }

        public IPropertiesStorage DefaultProperties
        {
            get { return _defaultProperties; }
            set { _defaultProperties = value; }
        }

        public Nullable<Rect> EntityBounds
        {
            get { return entityBounds; }
            set { entityBounds = value; }
        }

        public Nullable<PositionPoint> RotationAnchor { get; set; }

        public int SideIndex { get; set; }

        public int LabelNumberOffset { get; set; }

        #region ICloneable

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Gets a copy of current instance.
        /// </summary>
        /// <returns>New instance of this type.</returns>
        public ColumnFormat Clone()
        {
            // DefaultProperties is shared by reference, not copied. Column is
            // not copied, so the clone has it null.
            ColumnFormat clone = new ColumnFormat();
            clone.EntityTypeId = this.EntityTypeId;
            clone.ZoneId = this.ZoneId;
            clone.LineNumber = this.LineNumber;
            clone.TemplateObjectId = this.TemplateObjectId;
            clone.DefaultProperties = this.DefaultProperties;
            clone.SideIndex = this.SideIndex;
            clone.LabelNumberOffset = this.LabelNumberOffset;
            clone.EntityBounds = this.EntityBounds;
            clone.RotationAnchor = this.RotationAnchor;
            return clone;
        }

        #endregion

        #region IUdfSerializable members

        /// <summary>
        /// The field order must mirror Serialize; version checks keep older files readable.
        /// </summary>
        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            // Read the guid representing the element object type
            this.EntityTypeId = reader.ReadGuid();

            this.SideIndex = reader.ReadInt32();

            // From schema 41, ZoneId and LineNumber each have a presence flag; before that both
            // are always present.
            if (context.UdfSchemaVersion >= 41)
            {
                //schema version 41 allows null values for zoneId and lineNumber
                bool hasZoneId = reader.ReadBoolean();
                if (hasZoneId)
                {
                    this.ZoneId = reader.ReadGuid();
                }
                else
                {
                    this.ZoneId = null;
                }
                bool hasLineNumber = reader.ReadBoolean();
                if (hasLineNumber)
                {
                    this.LineNumber = reader.ReadInt32();
                }
                else
                {
                    this.LineNumber = null;
                }
            }
            else
            {
                this.ZoneId = reader.ReadGuid();
                this.LineNumber = reader.ReadInt32();
            }

            this.TemplateObjectId = reader.ReadGuid();
            // Files before schema 45 have no anchor, and RotationAnchor stays null.
            if (context.UdfSchemaVersion >= 45)
            {
                bool hasRotationAnchor = reader.ReadBoolean();
                if (hasRotationAnchor)
                {
                    this.RotationAnchor = (PositionPoint)reader.ReadInt32();
                }
            }
            // Before schema 46 the offset stays 0.
            if (context.UdfSchemaVersion >= 46)
            {
                this.LabelNumberOffset = reader.ReadInt32();
            }
        }

        /// <summary>
        /// Serialize always writes the newest layout, so a reader older than schema 46 cannot read
        /// what it writes.
        /// </summary>
        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            // write the guid representing the element object type
            writer.Write(this.EntityTypeId);

            writer.Write(this.SideIndex);

            // A presence flag comes before each optional value, and the value is written only when
            // present.
            writer.Write(this.ZoneId.HasValue);
            if (this.ZoneId.HasValue)
            {
                writer.Write(this.ZoneId.Value);
            }

            writer.Write(this.LineNumber.HasValue);
            if (this.LineNumber.HasValue)
            {
                writer.Write(this.LineNumber.Value);
            }

            writer.Write(this.TemplateObjectId);
            
            writer.Write(this.RotationAnchor.HasValue);
            if (this.RotationAnchor.HasValue)
            {
                writer.Write((int)this.RotationAnchor.Value);
            }
            writer.Write(this.LabelNumberOffset);
        }
        #endregion
    }
}
