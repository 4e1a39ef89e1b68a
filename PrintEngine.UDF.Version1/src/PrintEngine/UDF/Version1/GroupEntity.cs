/*
 * An entity holding an ordered list of child entities. In child-dependent mode, the default, its
 * position is the smallest child X and Y, and its width and height reach the furthest child edge
 * measured from that position. Moving the group shifts every child by the same offset, and
 * resizing is passed on to each child. Switching the mode off stores the computed bounds in the
 * base fields so they can then be set directly. Udf serialization writes the mode flag, each child
 * with its type, and ImagePath; the store overload writes only child IDs.
 */
namespace PrintEngine.UDF.Version1
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Security.Permissions;
	using System.Windows;

	[Serializable]
	public class GroupEntity : EntityWithDynamicProperties, ICloneable
	{
		#region Entities Definition

		readonly List<EntityBase> m_InternalEntityList = new List<EntityBase>();

		ReadOnlyCollection<EntityBase> m_EntityList;

		public GroupEntity()
		{
			m_typeId = TYPE_ID;
			m_shapeTypeId = TYPE_ID;
		}

		public override Point Position
		{
			get
			{
				if (IsChildDepended)
				{
					// Children at (10, 20) and (5, 30) give (5, 20). With no children both
					// coordinates are positive infinity.
					double y = m_InternalEntityList.Count > 0 ? m_InternalEntityList.Min(lamItem => lamItem.Position.Y) : Double.PositiveInfinity;
					double x = m_InternalEntityList.Count > 0 ? m_InternalEntityList.Min(lamItem => lamItem.Position.X) : Double.PositiveInfinity;
					return new Point(x, y);
				}
				else
					return base.Position;
			}
			set
			{
				// The offset is taken from the current position, and every child is moved by it.
				double deltaX = value.X - Position.X;
				double deltaY = value.Y - Position.Y;

				// In child-dependent mode the offset comes from the computed position. Setting (0,
				// 0) on a group at (5, 20) moves every child by (-5, -20).
				m_InternalEntityList.ForEach(lamItem => lamItem.Position = new Point(lamItem.Position.X + deltaX, lamItem.Position.Y + deltaY));

				// Only an independent group stores the value; a dependent one ends up there
				// through its moved children.
				if (!IsChildDepended)
					base.Position = value;
			}
		}

		public override double Height
		{
			get
			{
				// Children at Y 20 with height 10 and at Y 30 with height 5, with Position.Y 20,
				// give max(10, 15) = 15. With no children the height is 0.
				if (IsChildDepended)
					return m_InternalEntityList.Count > 0 ? m_InternalEntityList.Max(lamItem => (lamItem.Position.Y + lamItem.Height - Position.Y)) : 0;
				else
					return base.Height;
			}
			set
			{
				if (IsChildDepended)
					throw new NotSupportedException("Can not set height in child dependent mode");

				base.Height = value;
			}
		}

		public override double Width
		{
			get
			{
				if (IsChildDepended)
					return m_InternalEntityList.Count > 0 ? m_InternalEntityList.Max(lamItem => (lamItem.Position.X + lamItem.Width - Position.X)) : 0;
				else
					return base.Width;
			}
			set
			{
				if (IsChildDepended)
					throw new NotSupportedException("Can not set width in child dependent mode");

				base.Width = value;
			}
		}

		/// <summary>
		/// The group's base size is resized first, then each child by the same factors.
		/// </summary>
		public override void Resize(double horizontalFactor, double verticalFactor)
		{
			base.Resize(horizontalFactor, verticalFactor);

			foreach (EntityBase item in EntityList)
				item.Resize(horizontalFactor, verticalFactor);
		}

		#endregion

		#region Cloning

		/// <summary>
		/// Runs under the lock inherited from the base class.
		/// </summary>
		public override EntityBase Clone()
		{
			lock (m_lockObj)
			{
				GroupEntity entity = new GroupEntity();
				this.CopyFields(entity);

				return entity;
			}
		}

		/// <summary>
		/// Copies the mode flag and a fresh Clone of every child, so the copy shares no child
		/// instances with the original.
		/// </summary>
		protected override void CopyFields(EntityBase destination)
		{
			base.CopyFields(destination);

			GroupEntity entity = destination as GroupEntity;
			if (entity != null)
			{
				entity._isChildDepended = _isChildDepended;
				foreach (EntityBase item in this.EntityList)
					entity.m_InternalEntityList.Add(item.Clone());
			}
		}
		#endregion

		public void AddEntity(EntityBase entity)
		{
			m_InternalEntityList.Add(entity);
		}

		/// <summary>
		/// Treats the entity's position as relative to the group and changes the passed entity
		/// itself. An entity at (1, 2) added to a group at (5, 20) ends up at (6, 22).
		/// </summary>
		public void AddEntityAsLocal(EntityBase entity)
		{
			entity.Position = new Point(Position.X+entity.Position.X, Position.Y+entity.Position.Y);
			this.AddEntity(entity);
		}

		public bool RemoveEntity(EntityBase entity)
		{
			return m_InternalEntityList.Remove(entity);
		}

		public void ClearEntities()
		{
			m_InternalEntityList.Clear();
		}

		/// <summary>
		/// Created once and kept; it wraps the live internal list, so children added later show up
		/// in it.
		/// </summary>
		public ReadOnlyCollection<EntityBase> EntityList
		{
			get
			{
				if (m_EntityList == null)
					m_EntityList = new ReadOnlyCollection<EntityBase>(m_InternalEntityList);

				return m_EntityList;
			}
		}


		#region Serialization

		/// <summary>
		/// Assigned to both type id fields by the constructor.
		/// </summary>
		readonly Guid TYPE_ID = new Guid("71240D61-B38D-4dc4-92BB-25AA34E9F5ED");

		/// <summary>
		/// After binary formatter deserialization the type id is set back to TYPE_ID.
		/// </summary>
		[OnDeserialized]
		private void OnDeserializedMethod(StreamingContext context)
		{
			this.m_typeId = TYPE_ID;
		}

		bool _isChildDepended = true;

		#endregion

		#region Serialization Udf

		/// <summary>
		/// Write order: base data, mode flag, child count, then each child's type followed by its
		/// data, and ImagePath last. Deserialize reads in the same order.
		/// </summary>
		public override void Serialize(
			UdfBinaryWriter writer,
			UdfSerializationContext context)
		{
			base.Serialize(writer, context);

			writer.Write(_isChildDepended);

			writer.Write(m_InternalEntityList.Count);
			foreach (EntityBase entityProducer in m_InternalEntityList)
			{
				writer.WriteObjectType(entityProducer);
				entityProducer.Serialize(writer, context);
			}

			writer.Write(ImagePath);
		}

		/// <summary>
		/// Each child is created from the type written by WriteObjectType, initialized, and only
		/// then reads its own data before it is added.
		/// </summary>
		public override void Deserialize(
			UdfBinaryReader reader,
			UdfSerializationContext context)
		{
			base.Deserialize(reader, context);

			_isChildDepended = reader.ReadBoolean();
			var count = reader.ReadInt32();

			for (int i = 0; i < count; i++)
			{
				var serializable = reader.CreateObject();
				((EntityBase)serializable).Initialize();
				((IUdfSerializable)serializable).Deserialize(reader, context);
				this.AddEntity(serializable as EntityBase);
			}

			ImagePath = reader.ReadString();
		}

		/// <summary>
		/// Store form: writes child IDs only, with no child data and no ImagePath.
		/// </summary>
		public override void Serialize(UdfBinaryWriter writer, UdfStoreSerializationContext fileContext)
		{
			base.Serialize(writer, fileContext);

			writer.Write(_isChildDepended);

			writer.Write(m_InternalEntityList.Count);			// Number of entities in our list
			foreach (EntityBase child in m_InternalEntityList)
			{
				writer.Write(child.ID);
			}
		}

		#endregion

		public bool IsChildDepended
		{
			get
			{
				return _isChildDepended;
			}
			set
			{
				// The computed bounds are copied while the flag is still true, because the getters
				// read them from the children only in that mode. Position comes first, since the
				// height and width getters measure from it.
				if (!value)
				{
					base.Position = this.Position;
					base.Height = this.Height;
					base.Width = this.Width;
				}
				_isChildDepended = value;
			}
		}

		public string ImagePath { get; set; }
	}
}
