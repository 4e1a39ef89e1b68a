using System;
using System.Collections.Generic;

namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// A version-1 data item whose values come from a field of a database table (held by a table provider).
    /// </summary>
    [Serializable]
    public class DatabaseDataItem : DataItem, IDataSourceDataItem
    {
        public DatabaseDataItem()
        {
            // Fixed type id for this kind; CopyFields also carries it to clones.
            m_typeId = DataSourceTypeId.Database;
        }

        public int SideIndex { get; set; }
        public Guid DataSetId { get; set; }
        public string Field { get; set; } = string.Empty;
        public string Table { get; set; } = string.Empty;
        public string FieldType { get; set; } = string.Empty;

        public override object Clone()
        {
            var clone = new DatabaseDataItem();
            CopyFields(clone);
            CopySourceFields(clone);
            return clone;
        }

        public override IDataEntity Clone(Dictionary<IDataEntity, IDataEntity> oldNewMapping)
        {
            var clone = new DatabaseDataItem();
            // Registered before the fields are copied, so a held entity that leads back to this
            // item reuses this clone instead of cloning it again.
            oldNewMapping[this] = clone;
            CopyFields(clone, oldNewMapping);
            CopySourceFields(clone);
            return clone;
        }

        private void CopySourceFields(DatabaseDataItem clone)
        {
            clone.SideIndex = SideIndex;
            clone.DataSetId = DataSetId;
            clone.Field = Field;
            clone.Table = Table;
            clone.FieldType = FieldType;
        }

        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            // The source fields follow all base fields; Deserialize reads them in the same order
            // after the base.
            base.Serialize(writer, context);
            writer.Write(SideIndex);
            writer.Write(DataSetId);
            writer.Write(Field ?? string.Empty);
            writer.Write(Table ?? string.Empty);
            writer.Write(FieldType ?? string.Empty);
        }

        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            base.Deserialize(reader, context);
            SideIndex = reader.ReadInt32();
            DataSetId = reader.ReadGuid();
            Field = reader.ReadString();
            Table = reader.ReadString();
            FieldType = reader.ReadString();
        }
    }
}
