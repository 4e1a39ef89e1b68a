/*
 * Holds the settings of one data table source for a design: name, owner design, parent entity,
 * child data items, dependent entities, an optional query, row ranges and label layout numbers. It
 * builds its SQL select text from the query and the Field of each DatabaseDataItem child. Most
 * scalar properties read and write their fields under a private lock, while TypeId, the
 * auto-properties and the two collections are handed out without it. Clone(mapping) deep-copies
 * children and records each old-to-new pair, while the parameterless Clone copies the collections
 * through their own Clone. Serialize and Deserialize keep one shared field order, except that the
 * duplicate-side flag is read only for schema versions above 6.
 */
namespace PrintEngine.UDF.Version1
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Security.Permissions;

	/// <summary>
	/// This is a template class, subclasses must be serializable and cloneable.
	/// </summary>
	[Serializable]
	internal class DataTableProviderBase : ITableProvider, IDataProvider, IDataEntity, ICloneable
	{
		/// <summary>
		/// Guards the locked property accessors; NonSerialized keeps it out of binary formatter
		/// output.
		/// </summary>
		[NonSerialized]
		private readonly object m_LockObj = new object();

		/// <summary>
		/// Set at construction and passed unchanged to every clone.
		/// </summary>
		protected Guid m_TypeId = Guid.Empty;
		private bool m_duplicateSide;

		protected Design m_ownerDesign = null;
		private IDataEntity m_parent;
		protected string m_name = string.Empty;
		protected DataEntityCollection m_dataEntityCollection = new DataEntityCollection();
		protected DataEntityCollection m_dependentDataEntities = new DataEntityCollection();
		private int m_labelStep = 1;
		private int m_verticalLabelsDown = 0;
		private bool m_isDistinctData;

		/// <summary>
		/// RowRanges starts as an empty list and ProcessFrequency as 1. A fresh instance therefore
		/// serializes a range count of zero, not the null-ranges marker.
		/// </summary>
		public DataTableProviderBase(Guid typeId)
		{
			m_TypeId = typeId;
			RowRanges = new List<DataRowRange>();
			ProcessFrequency = 1;
		}

		public List<DataRowRange> RowRanges
		{
			get; set;
		}

		public QueryDefinition DataQuery
		{
			get; set;
		}

		public int ProcessFrequency
		{
			get; set;
		}

		/// <summary>
		/// Passes Name as the table and the Field of each DatabaseDataItem child, in collection
		/// order, to the query; other kinds of child are skipped. For children [item "A", other
		/// entity, item "B"] the query receives the fields A, B. With no DataQuery the result is an
		/// empty string.
		/// </summary>
		public string GetSelectStatement()
		{
			if (DataQuery != null)
			{
				IEnumerable<string> fields = DataEntityCollection.Where(item => item is DatabaseDataItem).Select(item => ((DatabaseDataItem)item).Field);
				return DataQuery.GetSqlSelectStatement(Name, fields);
			}

			return string.Empty;
		}

		public bool DuplicateSide
		{
			get
			{
				lock (m_LockObj)
				{
					return m_duplicateSide;
				}
			}
			set
			{
				lock (m_LockObj)
				{
					if (value != m_duplicateSide)
					{
						m_duplicateSide = value;
					}
				}
			}
		}

		#region IDataEntity Members

		public Guid TypeId
		{
			get
			{
				return m_TypeId;
			}
			protected internal set
			{
				m_TypeId = value;
			}
		}

		/// <summary>
		/// Does nothing for this type.
		/// </summary>
		public void PostLoad()
		{ }
		#endregion

		#region IDataEntity Members

		public IDataEntity Parent
		{
			get
			{
				lock (m_LockObj)
				{
					return m_parent;
				}
			}
			set
			{
				lock (m_LockObj)
				{
					if (!ReferenceEquals(value, m_parent))
					{
						m_parent = value;
					}
				}
			}
		}

		public Design OwnerDesign
		{
			get
			{
				lock (m_LockObj)
				{
					return m_ownerDesign;
				}
			}
			set
			{
				lock (m_LockObj)
				{
					m_ownerDesign = value;
				}
			}
		}

		public string Name
		{
			get
			{
				lock (m_LockObj)
				{
					return m_name;
				}
			}
			set
			{
				lock (m_LockObj)
				{
					m_name = value;
				}
			}
		}

		/// <summary>
		/// Returns the live collection without locking, so changes made by callers act on this
		/// provider directly.
		/// </summary>
		public DataEntityCollection DataEntityCollection
		{
			get
			{
				return m_dataEntityCollection;
			}
		}

		public DataEntityCollection DependentDataEntities
		{
			get
			{
				return m_dependentDataEntities;
			}
		}

		#endregion IDataEntity

		#region ITableProvider Members

		public int LabelStep
		{
			get
			{
				lock (m_LockObj)
				{
					return m_labelStep;
				}
			}
			set
			{
				lock (m_LockObj)
				{
					m_labelStep = value;
				}
			}
		}

		public int VerticalLabelsDown
		{
			get
			{
				lock (m_LockObj)
				{
					return m_verticalLabelsDown;
				}
			}
			set
			{
				lock (m_LockObj)
				{
					m_verticalLabelsDown = value;
				}
			}
		}

		public bool IsDistinctData
		{
			get
			{
				lock (m_LockObj)
				{
					return m_isDistinctData;
				}
			}
			set
			{
				lock (m_LockObj)
				{
					m_isDistinctData = value;
				}
			}
		}

		#endregion ITableProvider

		public bool RemoveDataEntity(IDataEntity dataEntity)
		{
			return this.DataEntityCollection.Remove(dataEntity);
		}

		/// <summary>
		/// A direct child is swapped in place at its old index: for [A, B, C], replacing B with D
		/// removes B at index 1 and inserts D there, giving [A, D, C]. Otherwise every child is
		/// asked to replace it within its own subtree, even after one has succeeded, and the result
		/// is true if any of them did.
		/// </summary>
		public bool ReplaceDataEntity(IDataEntity existingDataEntity, IDataEntity newDataEntity)
		{
			bool result = false;
			int index = this.DataEntityCollection.IndexOf(existingDataEntity);
			if (index > -1)
			{
				result = this.DataEntityCollection.Remove(existingDataEntity);
				if (result)
					this.DataEntityCollection.Insert(index, newDataEntity);
			}
			else
			{
				foreach (IDataEntity item in this.DataEntityCollection)
				{
					result |= item.ReplaceDataEntity(existingDataEntity, newDataEntity);
				}
			}

			return result;
		}

		public virtual IDataEntity Clone(Dictionary<IDataEntity, IDataEntity> oldNewMapping)
		{
			DataTableProviderBase clone = new DataTableProviderBase(m_TypeId);
			this.CopyProperties(oldNewMapping, clone);
			return clone;
		}

		/// <summary>
		/// Records this provider against the clone in the mapping before the children are cloned,
		/// so a child cloned afterwards can find this provider's copy. With a mapping, each child
		/// is cloned through the mapping and given the clone as parent. Without one, the whole
		/// collection is copied by its own Clone.
		/// </summary>
		private void CopyProperties(Dictionary<IDataEntity, IDataEntity> oldNewMapping, DataTableProviderBase clone)
		{
			if (oldNewMapping != null)
				oldNewMapping[this] = clone;
			clone.m_ownerDesign = this.m_ownerDesign;
			if (this.m_name != null)
				clone.m_name = (string)this.m_name.Clone();
			// Points the clone's parent at the clone itself; the parameterless Clone then replaces
			// it with the original's parent.
			clone.m_parent = (IDataEntity)clone;
			if (this.m_dataEntityCollection != null)
			{
				if (oldNewMapping != null)
				{
					foreach (IDataEntity item in this.m_dataEntityCollection)
					{
						IDataEntity itemClone = (IDataEntity)item.Clone(oldNewMapping);
						itemClone.Parent = clone;
						clone.m_dataEntityCollection.Add(itemClone);
					}
				}
				else
					clone.m_dataEntityCollection = this.m_dataEntityCollection.Clone();
			}

			if (RowRanges != null)
			{
				// The clone's RowRanges list already exists from the constructor, so a copy of
				// each range is appended to it.
				foreach (DataRowRange item in RowRanges)
					clone.RowRanges.Add(item.Clone());
			}

			if (DataQuery != null)
				clone.DataQuery = DataQuery.Clone() as QueryDefinition;

			// Dependent entities are copied by the collection's Clone in both paths and are not
			// passed through the mapping.
			clone.m_dependentDataEntities = this.m_dependentDataEntities.Clone();
			clone.m_duplicateSide = this.m_duplicateSide;
			clone.ProcessFrequency = this.ProcessFrequency;
			clone.m_labelStep = this.m_labelStep;
			clone.m_verticalLabelsDown = this.m_verticalLabelsDown;
			clone.m_isDistinctData = this.m_isDistinctData;
		}

		/// <summary>
		/// Depth-first search in collection order. Returns this provider when the entity is a
		/// direct child, otherwise the first container found by a child's own search, or null if
		/// the entity is nowhere below.
		/// </summary>
		public IDataEntity FindContainingDataEntity(IDataEntity dataEntity)
		{
			foreach (IDataEntity item in this.m_dataEntityCollection)
			{
				if (ReferenceEquals(item, dataEntity))
					return this;

				IDataEntity foundDataEntity = item.FindContainingDataEntity(dataEntity);
				if (foundDataEntity != null)
					return foundDataEntity;
			}

			return null;
		}

		/// <summary>
		/// Forwards to each direct child, which passes it further down its own subtree.
		/// </summary>
		public virtual void PreSaveProcessing()
		{
			foreach (IDataEntity item in this.DataEntityCollection)
				item.PreSaveProcessing();
		}

		public virtual void PostSaveProcessing()
		{
			foreach (IDataEntity item in this.DataEntityCollection)
				item.PostSaveProcessing();
		}

		#region IUdfSerializable Members
		/// <summary>
		/// Reads fields in the order Serialize writes them; any change to one side must be made to
		/// the other.
		/// </summary>
		public virtual void Deserialize(
			UdfBinaryReader reader,
			UdfSerializationContext context)
		{
			context.Stack(this);

			// Clears ranges left from earlier, so the ranges read below replace them instead of
			// being appended.
			if (RowRanges != null)
				RowRanges.Clear();

			ReferenceSerializer<IDataEntity> parentSerializer = new ReferenceSerializer<IDataEntity>();
			parentSerializer.Deserialize(reader, context, ref m_parent);

			ReferenceSerializer<Design> designSerializer = new ReferenceSerializer<Design>();
			designSerializer.Deserialize(reader, context, ref m_ownerDesign);

			// Streams of schema version 6 or lower carry no duplicate-side flag, and the current
			// value is kept (false for a new instance).
			if (context.SchemaVersion > 6)
			{
				this.m_duplicateSide = reader.ReadBoolean();
			}

			this.m_labelStep = reader.ReadInt32();
			this.m_verticalLabelsDown = reader.ReadInt32();
			this.m_isDistinctData = reader.ReadBoolean();

			this.m_name = reader.ReadString();
			this.ProcessFrequency = reader.ReadInt32();

			this.m_dataEntityCollection.Deserialize(reader, context);
			this.m_dependentDataEntities.Deserialize(reader, context);

			QueryDefinition query = null;
			ReferenceSerializer<QueryDefinition> referenceQuerySerializer = new ReferenceSerializer<QueryDefinition>();
			referenceQuerySerializer.Deserialize(reader, context, ref query);
			this.DataQuery = query;

			// True means the writer had a null RowRanges and no count follows; the list is then
			// left cleared, not set to null.
			bool noRanges = reader.ReadBoolean();
			if (!noRanges)
			{
				int count = reader.ReadInt32();
				// Creates the list only when ranges follow and it is null.
				if (count > 0 && RowRanges == null)
					RowRanges = new List<DataRowRange>();
				for (int i = 0; i < count; i++)
				{
					DataRowRange range = new DataRowRange();
					range.Deserialize(reader, context);
					RowRanges.Add(range);
				}
			}
		}

		/// <summary>
		/// Write order: parent reference, design reference, duplicate-side flag, label step,
		/// vertical labels down, distinct flag, name, process frequency, data entities, dependent
		/// entities, query reference, range marker, then the count and each range.
		/// </summary>
		public virtual void Serialize(
			UdfBinaryWriter writer,
			UdfSerializationContext context)
		{
			context.Stack(this);

			ReferenceSerializer<IDataEntity> parentSerializer = new ReferenceSerializer<IDataEntity>();
			parentSerializer.Serialize(writer, context, this.m_parent);

			ReferenceSerializer<Design> designSerializer = new ReferenceSerializer<Design>();
			designSerializer.Serialize(writer, context, this.m_ownerDesign);

			writer.Write(this.m_duplicateSide);
			writer.Write(this.m_labelStep);
			writer.Write(this.m_verticalLabelsDown);
			writer.Write(this.m_isDistinctData);

			writer.Write(this.m_name);
			writer.Write(this.ProcessFrequency);

			this.m_dataEntityCollection.Serialize(writer, context);
			this.m_dependentDataEntities.Serialize(writer, context);

			ReferenceSerializer<ISqlSelect> referenceQuerySerializer = new ReferenceSerializer<ISqlSelect>();
			referenceQuerySerializer.Serialize(writer, context, DataQuery);

			if (RowRanges == null)
			{
				writer.Write(true);
			}
			else
			{
				writer.Write(false);
				writer.Write(RowRanges.Count);
				foreach (DataRowRange item in RowRanges)
				{
					item.Serialize(writer, context);
				}
			}
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Explicit ICloneable form, forwarding to the public Clone.
		/// </summary>
		object ICloneable.Clone()
		{
			return this.Clone();
		}

		/// <summary>
		/// Copies without a mapping, so the child collection comes from the collection's own Clone.
		/// The copy then takes the original's parent instead of itself, and name, collection, query
		/// and label settings are assigned a second time after CopyProperties.
		/// </summary>
		public virtual DataTableProviderBase Clone()
		{
			DataTableProviderBase clone = new DataTableProviderBase(m_TypeId);
			this.CopyProperties(null, clone);
			clone.m_ownerDesign = this.m_ownerDesign;
			if (this.m_name != null)
				clone.m_name = (string)this.m_name.Clone();
			clone.m_parent = this.m_parent;
			if (this.m_dataEntityCollection != null)
				clone.m_dataEntityCollection = this.m_dataEntityCollection.Clone();

			if (DataQuery != null)
				clone.DataQuery = DataQuery.Clone() as QueryDefinition;
			clone.m_labelStep = m_labelStep;
			clone.m_verticalLabelsDown = this.m_verticalLabelsDown;
			clone.m_isDistinctData = this.m_isDistinctData;
			return clone;
		}

		#endregion

		/// <summary>
		/// Lets a subclass fill its own clone instance with the fields this class holds.
		/// </summary>
		protected void CopyTo(DataTableProviderBase clone, Dictionary<IDataEntity, IDataEntity> oldNewMappin)
		{
			CopyProperties(oldNewMappin, clone);
		}

	}
}
