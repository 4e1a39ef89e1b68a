using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// Base of the version-1 data items (counter, date/time): a value with its prefix, suffix and format,
    /// the labels it goes to, and the data entities it holds. Derived items write their own fields after
    /// the ones written here.
    /// </summary>
    [Serializable]
    public abstract class DataItem : IDataItem, IUdfSerializable
    {
        protected readonly object m_lockObj = new object();
        protected Guid m_typeId;
        private DataEntityCollection m_dataEntityCollection = new DataEntityCollection();
        private DataEntityCollection m_dependentDataEntities = new DataEntityCollection();
        private IDataEntity m_parent;
        private IDataItem m_accumulatorDataItem;
        private DataInfo110Block m_dataInfoFor110Block;

        /// <summary>
        /// Marked NonSerialized so that binary serialization of an item does not carry its
        /// subscribers along.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public Guid TypeId
        {
            get { return m_typeId; }
        }

        public IDataEntity Parent
        {
            get { return m_parent; }
            set { m_parent = value; }
        }

        public string Name { get; set; } = string.Empty;
        public int LabelStep { get; set; } = 1;
        public int VerticalLabelsDown { get; set; }
        public bool IsDistinctData { get; set; }
        public Design OwnerDesign { get; set; }
        public bool DuplicateSideData { get; set; }
        public string Prefix { get; set; } = string.Empty;
        public string Suffix { get; set; } = string.Empty;
        public object CurrentData { get; set; }
        public string CurrentDataFormatString { get; set; } = string.Empty;
        public bool AccumulateOnDuplicates { get; set; }
        public string AccumulatorPrefix { get; set; } = string.Empty;
        public VisualElementType ElementType { get; set; }
        public int? NumberOflabels { get; set; }
        public int StartLabelNumber { get; set; }
        public int NumberOfTimesToRepeat { get; set; } = 1;

        /// <summary>
        /// Tag is runtime-only: binary serialization leaves it out, and the Udf writer below never
        /// writes it.
        /// </summary>
        [field: NonSerialized]
        public object Tag { get; set; }

        public IDataItem AccumulatorDataItem
        {
            get { return m_accumulatorDataItem; }
            set { m_accumulatorDataItem = value; }
        }

        public DataInfo110Block DataInfoFor110Block
        {
            get { return m_dataInfoFor110Block; }
            set { m_dataInfoFor110Block = value; }
        }

        public DataEntityCollection DataEntityCollection
        {
            get { return m_dataEntityCollection; }
        }

        public DataEntityCollection DependentDataEntities
        {
            get { return m_dependentDataEntities; }
        }

        /// <summary>The printed value: prefix, the current data in its format, suffix.</summary>
        public virtual object GetCurrentData()
        {
            // The format applies only when the data is IFormattable and a format string is set;
            // otherwise plain conversion is used, and null data gives an empty middle. E.g.
            // CurrentData 42, format "D5", prefix "N", suffix "-" gives "N00042-". The null
            // provider means the current culture.
            var formattable = CurrentData as IFormattable;
            var text = formattable != null && !string.IsNullOrEmpty(CurrentDataFormatString)
                ? formattable.ToString(CurrentDataFormatString, null)
                : Convert.ToString(CurrentData);
            return Prefix + text + Suffix;
        }

        public bool RemoveDataEntity(IDataEntity dataEntity)
        {
            return m_dataEntityCollection.Remove(dataEntity);
        }

        /// <summary>Replaces a held entity in place, else asks each held entity to replace it.</summary>
        public bool ReplaceDataEntity(IDataEntity existingDataEntity, IDataEntity newDataEntity)
        {
            // A direct hit is swapped at the same index, so the entity keeps its position; nested
            // entities are not searched then.
            int index = m_dataEntityCollection.IndexOf(existingDataEntity);
            if (index > -1)
            {
                m_dataEntityCollection[index] = newDataEntity;
                return true;
            }

            bool result = false;
            // Every held entity is asked, not only up to the first success, because |= does not
            // short-circuit; the result is true when any of them replaced.
            foreach (var item in m_dataEntityCollection)
                result |= item.ReplaceDataEntity(existingDataEntity, newDataEntity);
            return result;
        }

        /// <summary>This item when it holds the entity, else the first held entity that holds it, or null.</summary>
        public IDataEntity FindContainingDataEntity(IDataEntity dataEntity)
        {
            foreach (var item in m_dataEntityCollection)
            {
                // Matching is by reference, not Equals, and the search is depth-first in
                // collection order.
                if (ReferenceEquals(item, dataEntity))
                    return this;

                var found = item.FindContainingDataEntity(dataEntity);
                if (found != null)
                    return found;
            }

            return null;
        }

        public virtual void PreSaveProcessing()
        {
            foreach (var item in m_dataEntityCollection)
                item.PreSaveProcessing();
        }

        public virtual void PostSaveProcessing()
        {
            foreach (var item in m_dataEntityCollection)
                item.PostSaveProcessing();
        }

        public abstract object Clone();

        public abstract IDataEntity Clone(Dictionary<IDataEntity, IDataEntity> oldNewMapping);

        protected void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Copies the fields of this class; the held entities are the same ones.</summary>
        protected void CopyFields(DataItem destination)
        {
            // The parent, accumulator and 110-block references are shared with the source, not
            // copied.
            destination.m_typeId = m_typeId;
            destination.m_parent = m_parent;
            destination.m_accumulatorDataItem = m_accumulatorDataItem;
            destination.m_dataInfoFor110Block = m_dataInfoFor110Block;
            // The two collections go through their own Clone rather than being assigned, unlike
            // the references above.
            destination.m_dataEntityCollection = m_dataEntityCollection.Clone();
            destination.m_dependentDataEntities = m_dependentDataEntities.Clone();
            destination.Name = Name;
            destination.LabelStep = LabelStep;
            destination.VerticalLabelsDown = VerticalLabelsDown;
            destination.IsDistinctData = IsDistinctData;
            destination.OwnerDesign = OwnerDesign;
            destination.DuplicateSideData = DuplicateSideData;
            destination.Prefix = Prefix;
            destination.Suffix = Suffix;
            destination.CurrentData = CurrentData;
            destination.CurrentDataFormatString = CurrentDataFormatString;
            destination.AccumulateOnDuplicates = AccumulateOnDuplicates;
            destination.AccumulatorPrefix = AccumulatorPrefix;
            destination.ElementType = ElementType;
            destination.NumberOflabels = NumberOflabels;
            destination.StartLabelNumber = StartLabelNumber;
            destination.NumberOfTimesToRepeat = NumberOfTimesToRepeat;
        }

        /// <summary>
        /// As CopyFields, but the held entities are cloned through the mapping (each original once) and
        /// parented to the copy.
        /// </summary>
        protected void CopyFields(DataItem destination, Dictionary<IDataEntity, IDataEntity> oldNewMapping)
        {
            CopyFields(destination);
            // Replaces the collection set by CopyFields above; the dependent entities keep that
            // copy and are not remapped.
            destination.m_dataEntityCollection = new DataEntityCollection();
            foreach (var item in m_dataEntityCollection)
            {
                IDataEntity clone;
                // An entity already cloned with this mapping reuses that clone, so it is copied
                // only once per mapping.
                if (!oldNewMapping.TryGetValue(item, out clone))
                    clone = item.Clone(oldNewMapping);
                // The clone is parented to this copy even when reused, so the last item to take it
                // becomes its parent.
                clone.Parent = destination;
                destination.m_dataEntityCollection.Add(clone);
            }
        }

        public virtual void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            // Stack is called before any field is written, as in Deserialize.
            context.Stack(this);
            // The field order here is the file format: Deserialize must read the same fields in
            // the same order, and derived items append theirs after.
            new ReferenceSerializer<IDataEntity>().Serialize(writer, context, m_parent);
            // Null strings are written as empty, so they read back as empty, never null.
            writer.Write(Name ?? string.Empty);
            writer.Write(LabelStep);
            writer.Write(VerticalLabelsDown);
            writer.Write(IsDistinctData);
            m_dataEntityCollection.Serialize(writer, context);
            m_dependentDataEntities.Serialize(writer, context);
            writer.Write(DuplicateSideData);
            writer.Write(Prefix ?? string.Empty);
            writer.Write(Suffix ?? string.Empty);
            writer.WriteObject(CurrentData);
            writer.Write(CurrentDataFormatString ?? string.Empty);
            new ReferenceSerializer<IDataItem>().Serialize(writer, context, m_accumulatorDataItem);
            writer.Write(AccumulateOnDuplicates);
            writer.Write(AccumulatorPrefix ?? string.Empty);
            new ReferenceSerializer<DataInfo110Block>().Serialize(writer, context, m_dataInfoFor110Block);
            writer.Write((int)ElementType);
            // The flag and the value are always both written; a null count writes value 0, so the
            // record keeps the same length.
            writer.Write(NumberOflabels.HasValue);
            writer.Write(NumberOflabels.GetValueOrDefault());
            writer.Write(StartLabelNumber);
            writer.Write(NumberOfTimesToRepeat);
        }

        public virtual void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            context.Stack(this);
            new ReferenceSerializer<IDataEntity>().Deserialize(reader, context, ref m_parent);
            Name = reader.ReadString();
            LabelStep = reader.ReadInt32();
            VerticalLabelsDown = reader.ReadInt32();
            IsDistinctData = reader.ReadBoolean();
            m_dataEntityCollection.Deserialize(reader, context);
            m_dependentDataEntities.Deserialize(reader, context);
            DuplicateSideData = reader.ReadBoolean();
            Prefix = reader.ReadString();
            Suffix = reader.ReadString();
            CurrentData = reader.ReadObject();
            CurrentDataFormatString = reader.ReadString();
            new ReferenceSerializer<IDataItem>().Deserialize(reader, context, ref m_accumulatorDataItem);
            AccumulateOnDuplicates = reader.ReadBoolean();
            AccumulatorPrefix = reader.ReadString();
            new ReferenceSerializer<DataInfo110Block>().Deserialize(reader, context, ref m_dataInfoFor110Block);
            ElementType = (VisualElementType)reader.ReadInt32();
            // Both values are read even when the flag is false, to stay aligned with Serialize.
            bool hasNumberOfLabels = reader.ReadBoolean();
            int numberOfLabels = reader.ReadInt32();
            NumberOflabels = hasNumberOfLabels ? numberOfLabels : (int?)null;
            StartLabelNumber = reader.ReadInt32();
            NumberOfTimesToRepeat = reader.ReadInt32();
        }
    }
}
