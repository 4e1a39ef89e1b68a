/*
 * Models a label element that owns a list of child entities and can either derive its bounds from
 * them or keep its own. While IsChildDepended is true, Position is the smallest child X and Y, and
 * Width and Height reach to the farthest child edge. Setting Position then moves every child by
 * the same offset. Children live in one internal list, shown read-only through EntityList;
 * AddEntity and InsertEntity hand each new child the group's ParentRegion. Serialize writes every
 * child's id and type id before any child body so Deserialize can create each child by type, and
 * the data-binding fields follow the children, gated by schema version on read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PE.UDF.ApplicationDataStore;
using PrintEngine.Common;
using PrintEngine.UDF.Entities;
using System.Runtime.Serialization;
using System.Windows;


namespace PrintEngine.UDF
{
    /// <summary>
    /// Label element which holds a group of other elements,
    /// eg.: barcode, label content, etc
    /// </summary>
    [Serializable]
    public class GroupEntity: EntityWithDynamicProperties, ICloneable, IImageStorageReferences, IDataBoundEntity
    {
        /// <summary>
        /// Assigned to both type ids in the constructor and assigned again after .NET
        /// deserialization.
        /// </summary>
        public static readonly Guid TYPE_ID = new Guid("71240D61-B38D-4dc4-92BB-25AA34E9F5ED");

      

        /// <summary>
        /// Created on first use of EntityList; it wraps m_InternalEntityList, so later additions
        /// and removals show through it.
        /// </summary>
        private System.Collections.ObjectModel.ReadOnlyCollection<EntityBase> m_EntityList;
        private bool _isUnique;

        /// <summary>
        /// Readonly so the wrapper in m_EntityList never points at a different list.
        /// </summary>
        private readonly List<EntityBase> m_InternalEntityList = new List<EntityBase>();

        #region invisible props.
        private bool m_monochormizeImage = true;
        /// <summary>
        /// Defaults to true, so a new group's geometry follows its children.
        /// </summary>
        private bool _isChildDepended = true;
        /// <summary>
        /// Skipped by the .NET formatter and not written by Serialize; it travels only through
        /// CopyFields.
        /// </summary>
        [NonSerialized]
        private string m_filePath = string.Empty;
        #endregion
        #region c'tor
        /// <summary>
        /// An empty DataSchemeId makes IsDataBound false, and -1 marks column, row and format as
        /// unset.
        /// </summary>
        public GroupEntity()
        {
            m_typeId = TYPE_ID;
            m_shapeTypeId = TYPE_ID;
            this.DataSchemeId = Guid.Empty;
            this.DataColumn = -1;
            this.DataRow = -1;
            this.ColumnFormatIndex = -1;
        }        
        #endregion

        #region Props
        public override Point Position
        {
            get
            {
                if (this.IsChildDepended)
                {
                    // With no children both coordinates are positive infinity; children at (10,5)
                    // and (3,8) give (3,5).
                    var y = this.m_InternalEntityList.Count > 0 ? this.m_InternalEntityList.Min(lamItem => lamItem.Position.Y) : double.PositiveInfinity;
                    var x = this.m_InternalEntityList.Count > 0 ? this.m_InternalEntityList.Min(lamItem => lamItem.Position.X) : double.PositiveInfinity;
                    return new Point(x, y);
                }
                else
                    return base.Position;
            }
            set
            {
                // The current position is read before moving anything, from the children in
                // child-dependent mode; group at (3,5) set to (13,5) gives deltaX 10, so every
                // child moves 10 to the right.
                double x1 = this.Position.X;
                double y1 = this.Position.Y;
                double x2 = value.X;
                double y2 = value.Y;

                double deltaX = x2 - x1;
                double deltaY = y2 - y1;

                this.m_InternalEntityList.ForEach(
                    lamItem => lamItem.Position = new Point((lamItem.Position.X + deltaX), (lamItem.Position.Y + deltaY)));
                // In child-dependent mode no position is stored: the moved children already give
                // the new value, so only the change is announced.
                if (!this.IsChildDepended)
                    base.Position = value;
                else
                    NotifyPropertyChanged("Position");
            }
        }

        public override double Height
        {
            get
            {
                // The farthest child bottom edge minus the group top; children with top 5 height
                // 10 and top 8 height 4 give max(10, 7) = 10. No children give 0.
                if (this.IsChildDepended)
                    return this.m_InternalEntityList.Count > 0 ? this.m_InternalEntityList.Max(lamItem => (lamItem.Position.Y + lamItem.Height) - this.Position.Y) : 0;
                else
                    return base.Height;
            }
            set
            {
                // Ignored while the size is derived from the children.
                if (this.IsChildDepended)
                    return;
                base.Height = value;
            }
        }

        public override double Width
        {
            get
            {
                if (this.IsChildDepended)
                    return this.m_InternalEntityList.Count > 0 ? this.m_InternalEntityList.Max(lamItem => (lamItem.Position.X + lamItem.Width) - this.Position.X) : 0;
                else
                    return base.Width;
            }
            set
            {
                if (this.IsChildDepended)
                    return;
                base.Width = value;
            }
        }

        public override Region ParentRegion
        {
            get => base.ParentRegion;
            set
            {
                base.ParentRegion = value;
                // Existing children follow the group's region; later children get it in AddEntity
                // or InsertEntity.
                foreach (var entityBase in this.EntityList)
                {
                    entityBase.ParentRegion = value;
                }
            }
        }

        /// <summary>
        /// Scales the group, then scales each child and its offset from the group origin; with
        /// factor 2, a child 4 units right of the origin ends up 8 units right.
        /// </summary>
        public override void Resize(double horizontalFactor, double verticalFactor)
        {
            base.Resize(horizontalFactor, verticalFactor);

            foreach (var entity in this.EntityList)
            {
                entity.Resize(horizontalFactor, verticalFactor);

                var deltaX = (entity.Position.X - this.Position.X) * horizontalFactor;
                var deltaY = (entity.Position.Y - this.Position.Y) * verticalFactor;

                entity.Position = new Point(this.Position.X + deltaX, Position.Y + deltaY);
            }
        }
        
        public override EntityBase Clone()
        {
            // Holds the lock from the base class while every field is copied.
            lock (m_lockObj)
            {
                var group = new GroupEntity();
                CopyFields(group);
                return group;
            }
        }

        protected override void CopyFields(EntityBase destination)
        {
            base.CopyFields(destination);

            var grpDestination = destination as GroupEntity;
            if (grpDestination != null)
            {
                // A null path becomes an empty string in the copy.
                grpDestination.FilePath = (string)this.FilePath?.Clone() ?? string.Empty;
                grpDestination._isChildDepended = this._isChildDepended;
                grpDestination._isUnique = this._isUnique;
                // The copy receives each child's Clone result, not the same child objects.
                foreach (var entity in EntityList)
                    grpDestination.m_InternalEntityList.Add(entity.Clone());
                // Binding fields are copied only when bound; otherwise a group made by Clone keeps
                // the constructor's unbound values.
                if (this.IsDataBound)
                {
                    grpDestination.DataSchemeId = this.DataSchemeId;
                    grpDestination.DataColumn = this.DataColumn;
                    grpDestination.DataRow = this.DataRow;
                    grpDestination.ColumnFormatIndex = this.ColumnFormatIndex;
                }

                
            }
        }

        /// <summary>
        /// True only when the template prototype is also a GroupEntity with the same FilePath.
        /// </summary>
        public override bool IsTemplateEntityWithDefaultValue()
        {
            var bitmap = this.TemplatePrototype as GroupEntity;
            if (bitmap != null)
            {
                return bitmap.FilePath == this.FilePath;
            }
            return false;
        }
        #endregion
        #region Entity manipulating functions
        public void AddEntity(EntityBase entity)
        {
            entity.ParentRegion = this.ParentRegion;
            this.m_InternalEntityList.Add(entity);
        }

        public void InsertEntity(int index, EntityBase entity)
        {
            entity.ParentRegion = this.ParentRegion;
            this.m_InternalEntityList.Insert(index, entity);
        }

        /// <summary>
        /// Treats the entity's position as relative to the group origin; with the group at (3,5), a
        /// child at (2,1) is placed at (5,6).
        /// </summary>
        public void AddEntityAsLocal(EntityBase entity)
        {
            entity.Position = new Point(this.Position.X + entity.Position.X, this.Position.Y + entity.Position.Y);
            this.AddEntity(entity);
        }

        /// <summary>
        /// Returns false when the entity is not a child.
        /// </summary>
        public bool RemoveEntity(EntityBase entity)
        {
            return this.m_InternalEntityList.Remove(entity);
        }

        public void ClearEntities()
        {
            this.m_InternalEntityList.Clear();
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<EntityBase> EntityList
        {
            get
            {
                if (this.m_EntityList == null)
                    this.m_EntityList = new System.Collections.ObjectModel.ReadOnlyCollection<EntityBase>(this.m_InternalEntityList);

                return this.m_EntityList;
            }
        }
        #endregion

        #region Serialization

        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            // Sets the group type id again once the .NET formatter has restored the object.
            m_typeId = TYPE_ID;
        }
       


        #endregion

        #region Graphics properties

        /// <summary>
        /// Gets or sets whether the position and size are derived from the child entities.
        /// </summary>
        public bool IsChildDepended
        {
            get
            {
                return this._isChildDepended;
            }

            // Before the flag turns off, the derived position and size are copied into the base
            // fields. The getters read the children only while the flag is still true, so
            // reversing this order would store stale base values.
            set
            {
                if (!value)
                {
                    base.Position = this.Position;
                    base.Height = this.Height;
                    base.Width = this.Width;
                }
                this._isChildDepended = value; 
            }
        }
        /// <summary>
        /// Gets or sets whether the image should be monochromized for printing.
        /// </summary>
        public bool MonochormizeImage
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_monochormizeImage;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    // Raises the change notification only when the value actually changes.
                    if (value != m_monochormizeImage)
                    {
                        m_monochormizeImage = value;
                        NotifyPropertyChanged("MonochormizeImage");
                    }
                }
            }
        }

        #endregion
        #region Serializable members
        /// <summary>
        /// Layout: base fields, the mode flag, the child count, (id, type id) pairs, the child
        /// bodies in the same order, then the binding fields and IsUnique; Deserialize reads in
        /// this order.
        /// </summary>
        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            base.Serialize(writer, fileContext);
            writer.Write(_isChildDepended);

            writer.Write(m_InternalEntityList.Count);
            foreach (var innerItem in m_InternalEntityList)
            {
                writer.Write(innerItem.ID);
                writer.Write(innerItem.TypeId);
            }
            foreach (var innerItem in m_InternalEntityList)
            {
                innerItem.Serialize(writer, fileContext);
            }
            
            writer.Write(this.DataSchemeId);
            writer.Write(this.DataColumn);
            writer.Write(this.DataRow);
            writer.Write(this.ColumnFormatIndex);
            writer.Write(this.IsUnique);
        }

        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            base.Deserialize(reader, fileContext);

            // Reads back in the order Serialize wrote.
            _isChildDepended = reader.ReadBoolean();
            int internalCount = reader.ReadInt32();
            Dictionary<Guid, Guid> ids = new Dictionary<Guid, Guid>();
            for (int i = 0; i < internalCount; i++)
            {
                Guid id = reader.ReadGuid();
                // Type ids are present only from schema version 48; older files store only the
                // child ids.
                if (fileContext.UdfSchemaVersion >= 48)
                {
                    Guid typeId = reader.ReadGuid();
                    // Dictionary.Add throws if two children share an id.
                    ids.Add(id, typeId);
                }
            }

            if (fileContext.UdfSchemaVersion >= 48)
            {
                // Each recorded child is created from its type id, initialized, filled from the
                // stream, then attached through AddEntity, which sets its ParentRegion.
                foreach (Guid guid in ids.Keys)
                {
                    EntityBase newEntity = EntityFactory.GetLabelObject(ids[guid]);
                    newEntity.Initialize();
                    newEntity.Deserialize(reader, fileContext);
                    AddEntity(newEntity);
                }
            }

            // Binding fields are present from version 51 and IsUnique from version 53; older files
            // keep the constructor values.
            if (fileContext.UdfSchemaVersion >= 51)
            {
                this.DataSchemeId = reader.ReadGuid();
                this.DataColumn = reader.ReadInt32();
                this.DataRow = reader.ReadInt32();
                this.ColumnFormatIndex = reader.ReadInt32();
            }

            if (fileContext.UdfSchemaVersion >= 53)
            {
                this.IsUnique = reader.ReadBoolean();
            }
        }
        #endregion

        #region Application data references

        /// <summary>
        /// Yields hashes lazily from each child that holds image references; a nested group is
        /// itself one, so its children's hashes come through as well.
        /// </summary>
        public IEnumerable<string> GetHashes()
        {
            foreach (var entity in this.m_InternalEntityList.OfType<IImageStorageReferences>())
            {
                foreach (var imageHash in entity.GetHashes())
                    yield return imageHash;
            }
        }
        #endregion

        #region IDataBoundEntity
        public override bool SupportsDataBinding
        {
            get { return true; }
        }

        /// <summary>
        /// Bound exactly when DataSchemeId is not empty.
        /// </summary>
        public bool IsDataBound 
        {
            get
            {
                if (this.DataSchemeId == Guid.Empty)
                    return false;
                else
                    return true;
            }
        }

        public Guid DataSchemeId
        {
            get;
            set;
        }

        public int DataColumn
        {
            get;
            set;
        }

        public int DataRow
        {
            get;
            set;
        }

        /// <summary>
        /// Read and written under the lock; a change is announced only when the value differs.
        /// </summary>
        public bool IsUnique
        {
            get
            {
                lock (m_lockObj)
                {
                    return _isUnique;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (_isUnique != value)
                    {
                        _isUnique = value;
                        NotifyPropertyChanged("IsUnique");
                    }
                }
            }
        }

        public string FilePath
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_filePath;
                }
            }
            set
            {
                m_filePath = value;
            }
        }

        public int ColumnFormatIndex
        {
            get;
            set;
        }

        public void SetValueFromData(RichTextDocument data)
        {
        }

        public void SetValueToData()
        {
        }

        /// <summary>
        /// Clearing DataSchemeId makes IsDataBound false; ColumnFormatIndex is left as it was.
        /// </summary>
        public void Unbind()
        {
            this.DataSchemeId = Guid.Empty;
            this.DataColumn = -1;
            this.DataRow = -1;
        }
        #endregion

    }
}
