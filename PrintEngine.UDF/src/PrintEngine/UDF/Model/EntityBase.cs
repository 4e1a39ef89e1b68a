using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Base of every label object (text, barcode, image, polyline, group, zone, grid). Holds the
    /// identity (ID, type IDs, template ID), the bounds in inches, rotation, colours and the
    /// print/cut/select flags, the label contents the entity belongs to, and writes them first
    /// in the entity's block of the object store.
    /// </summary>
    [Serializable]
    public abstract class EntityBase : INotifyPropertyChanged, ICloneable, IUdfSerializable
    {
        #region Fields

        protected readonly object m_lockObj = new object();

        protected Guid m_id = Guid.NewGuid();
        protected Guid m_typeId;
        protected Guid m_shapeTypeId;
        protected Guid m_templateObjectId;
        protected string m_name = string.Empty;
        protected Point m_position;
        protected double m_width;
        protected double m_height;
        protected double m_rotation;
        protected Color m_foreColor = Colors.Black;
        protected Color m_backColor = Colors.Transparent;
        protected bool m_isTemplate;
        protected bool m_underline;
        protected PositionPoint m_rotationAnchorPoint = PositionPoint.TopLeft;
        protected bool m_canPrint = true;
        protected bool m_canCut;
        protected bool m_canSelect = true;
        protected bool m_canShowOnScreen = true;
        protected bool m_isLocked;
        protected bool m_isReadOnly;
        protected bool m_canMove = true;
        protected bool m_canResize = true;
        protected bool m_isInGroup;
        protected double m_zOrder;
        protected bool m_drawBorder;
        protected Color m_borderColor = Colors.Black;
        protected double m_borderWidth;
        protected Guid m_legacyDataboundColumnId;

        [NonSerialized]
        private object m_tag;
        protected ResizeHandleType m_resizePattern = ResizeHandleType.Both;

        [NonSerialized]
        private EntityBase m_templatePrototype;

        [NonSerialized]
        private Region m_parentRegion;
        [NonSerialized]
        private EntityBase m_parent;
        [NonSerialized]
        private List<LabelContent> m_contents = new List<LabelContent>();

        #endregion

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected EntityBase()
        {
        }

        #region Identity

        /// <summary>Unique ID of the entity; the object store writes it before the entity block.</summary>
        public Guid ID
        {
            get { return m_id; }
            set { m_id = value; }
        }

        /// <summary>Type ID; EntityFactory creates the entity class from it (Editor.xml).</summary>
        public virtual Guid TypeId
        {
            get { return m_typeId; }
        }

        /// <summary>ID of the editor shape that shows the entity.</summary>
        public virtual Guid ShapeTypeId
        {
            get { return m_shapeTypeId; }
            set { m_shapeTypeId = value; }
        }

        /// <summary>ID of the template object this entity was made from (Guid.Empty if none).</summary>
        public virtual Guid TemplateObjectId
        {
            get { return m_templateObjectId; }
            set
            {
                if (m_templateObjectId != value)
                {
                    m_templateObjectId = value;
                    NotifyPropertyChanged("TemplateObjectId");
                }
            }
        }

        public virtual string Name
        {
            get { return m_name; }
            set
            {
                if (m_name != value)
                {
                    m_name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        /// <summary>True when the entity belongs to a template region.</summary>
        public virtual bool IsTemplate
        {
            get { return m_isTemplate; }
            set
            {
                if (m_isTemplate != value)
                {
                    m_isTemplate = value;
                    NotifyPropertyChanged("IsTemplate");
                }
            }
        }

        #endregion

        #region Geometry

        /// <summary>Top-left corner in inches.</summary>
        public virtual Point Position
        {
            get { return m_position; }
            set
            {
                if (m_position != value)
                {
                    m_position = value;
                    NotifyPropertyChanged("Position");
                }
            }
        }

        /// <summary>Width in inches.</summary>
        public virtual double Width
        {
            get { return m_width; }
            set
            {
                if (m_width != value)
                {
                    m_width = value;
                    NotifyPropertyChanged("Width");
                }
            }
        }

        /// <summary>Height in inches.</summary>
        public virtual double Height
        {
            get { return m_height; }
            set
            {
                if (m_height != value)
                {
                    m_height = value;
                    NotifyPropertyChanged("Height");
                }
            }
        }

        /// <summary>Rotation in degrees about the rotation anchor.</summary>
        public virtual double Rotation
        {
            get { return m_rotation; }
            set
            {
                if (m_rotation != value)
                {
                    m_rotation = value;
                    NotifyPropertyChanged("Rotation");
                }
            }
        }

        public virtual PositionPoint RotationAnchor
        {
            get { return m_rotationAnchorPoint; }
        }

        /// <summary>Sets the rotation anchor without moving the entity; null leaves it unchanged.</summary>
        public virtual void SetRotationAnchorPoint(PositionPoint? value)
        {
            if (value.HasValue && m_rotationAnchorPoint != value.Value)
            {
                m_rotationAnchorPoint = value.Value;
                NotifyPropertyChanged("RotationAnchor");
            }
        }

        /// <summary>
        /// Scales the position and size by the factors.
        /// </summary>
        public virtual void Resize(double horizontalFactor, double verticalFactor)
        {
            lock (m_lockObj)
            {
                m_position = new Point(m_position.X * horizontalFactor, m_position.Y * verticalFactor);
                m_width *= horizontalFactor;
                m_height *= verticalFactor;
            }

            NotifyPropertyChanged("Position");
            NotifyPropertyChanged("Width");
            NotifyPropertyChanged("Height");
        }

        #endregion

        #region Appearance and flags

        public virtual Color ForeColor
        {
            get { return m_foreColor; }
            set
            {
                if (m_foreColor != value)
                {
                    m_foreColor = value;
                    NotifyPropertyChanged("ForeColor");
                }
            }
        }

        public virtual Color BackColor
        {
            get { return m_backColor; }
            set
            {
                if (m_backColor != value)
                {
                    m_backColor = value;
                    NotifyPropertyChanged("BackColor");
                }
            }
        }

        public virtual bool Underline
        {
            get { return m_underline; }
            set
            {
                if (m_underline != value)
                {
                    m_underline = value;
                    NotifyPropertyChanged("Underline");
                }
            }
        }

        /// <summary>The entity is printed.</summary>
        public virtual bool CanPrint
        {
            get { return m_canPrint; }
            set
            {
                if (m_canPrint != value)
                {
                    m_canPrint = value;
                    NotifyPropertyChanged("CanPrint");
                }
            }
        }

        /// <summary>The entity is a cut line.</summary>
        public virtual bool CanCut
        {
            get { return m_canCut; }
            set
            {
                if (m_canCut != value)
                {
                    m_canCut = value;
                    NotifyPropertyChanged("CanCut");
                }
            }
        }

        public virtual bool CanSelect
        {
            get { return m_canSelect; }
            set
            {
                if (m_canSelect != value)
                {
                    m_canSelect = value;
                    NotifyPropertyChanged("CanSelect");
                }
            }
        }

        public virtual bool CanShowOnScreen
        {
            get { return m_canShowOnScreen; }
            set
            {
                if (m_canShowOnScreen != value)
                {
                    m_canShowOnScreen = value;
                    NotifyPropertyChanged("CanShowOnScreen");
                }
            }
        }

        /// <summary>The entity may not be moved or resized in the editor.</summary>
        public virtual bool IsLocked
        {
            get { return m_isLocked; }
            set
            {
                if (m_isLocked != value)
                {
                    m_isLocked = value;
                    NotifyPropertyChanged("IsLocked");
                }
            }
        }

        /// <summary>The entity's content may not be edited.</summary>
        public virtual bool IsReadOnly
        {
            get { return m_isReadOnly; }
            set
            {
                if (m_isReadOnly != value)
                {
                    m_isReadOnly = value;
                    NotifyPropertyChanged("IsReadOnly");
                }
            }
        }

        public virtual bool CanMove
        {
            get { return m_canMove; }
            set
            {
                if (m_canMove != value)
                {
                    m_canMove = value;
                    NotifyPropertyChanged("CanMove");
                }
            }
        }

        public virtual bool CanResize
        {
            get { return m_canResize; }
            set
            {
                if (m_canResize != value)
                {
                    m_canResize = value;
                    NotifyPropertyChanged("CanResize");
                }
            }
        }

        /// <summary>Which resize handles the editor shows.</summary>
        public virtual ResizeHandleType ResizePattern
        {
            get { return m_resizePattern; }
            set
            {
                if (m_resizePattern != value)
                {
                    m_resizePattern = value;
                    NotifyPropertyChanged("ResizePattern");
                }
            }
        }

        /// <summary>The entity is a part of a group entity.</summary>
        public virtual bool IsInGroup
        {
            get { return m_isInGroup; }
            set { m_isInGroup = value; }
        }

        /// <summary>Drawing order among the entities of a label (higher is in front).</summary>
        public virtual double ZOrder
        {
            get { return m_zOrder; }
            set
            {
                if (m_zOrder != value)
                {
                    m_zOrder = value;
                    NotifyPropertyChanged("ZOrder");
                }
            }
        }

        /// <summary>A border is drawn around the entity (BorderColor, BorderWidth).</summary>
        public virtual bool DrawBorder
        {
            get { return m_drawBorder; }
            set
            {
                if (m_drawBorder != value)
                {
                    m_drawBorder = value;
                    NotifyPropertyChanged("DrawBorder");
                }
            }
        }

        public virtual Color BorderColor
        {
            get { return m_borderColor; }
            set
            {
                if (m_borderColor != value)
                {
                    m_borderColor = value;
                    NotifyPropertyChanged("BorderColor");
                }
            }
        }

        /// <summary>Border width in dots.</summary>
        public virtual double BorderWidth
        {
            get { return m_borderWidth; }
            set
            {
                if (m_borderWidth != value)
                {
                    m_borderWidth = value;
                    NotifyPropertyChanged("BorderWidth");
                }
            }
        }

        /// <summary>Free use by the caller; not saved.</summary>
        public object Tag
        {
            get { return m_tag; }
            set { m_tag = value; }
        }

        /// <summary>
        /// The column of a legacy data-bound table (old files) the entity was bound to; the legacy
        /// data converter rebinds the entity to a data scheme from it.
        /// </summary>
        public Guid LegactDataboundColumnID
        {
            get { return m_legacyDataboundColumnId; }
            set { m_legacyDataboundColumnId = value; }
        }

        /// <summary>The entity can be bound to a data scheme (IDataBoundEntity).</summary>
        public virtual bool SupportsDataBinding
        {
            get { return false; }
        }

        /// <summary>The entity can be converted to another entity type in the editor.</summary>
        public virtual bool IsConvertible
        {
            get { return false; }
        }

        #endregion

        #region Relations

        /// <summary>The region the entity is placed in.</summary>
        public virtual Region ParentRegion
        {
            get { return m_parentRegion; }
            set { m_parentRegion = value; }
        }

        /// <summary>The container entity (zone, group) holding this entity, or null.</summary>
        public virtual EntityBase Parent
        {
            get { return m_parent; }
            set { m_parent = value; }
        }

        /// <summary>The label contents that hold this entity.</summary>
        public IEnumerable<LabelContent> Contents
        {
            get
            {
                if (m_contents == null)
                    m_contents = new List<LabelContent>();
                return m_contents;
            }
            // Lets an entity that replaces another (the print page's flattened images) stand in the same contents.
            set { m_contents = value == null ? null : new List<LabelContent>(value); }
        }

        /// <summary>The label numbers of the contents that hold this entity.</summary>
        public IEnumerable<int> LabelNumbers
        {
            get { return Contents.Select(x => x.LabelNumber); }
        }

        internal protected virtual void AddContent(LabelContent content)
        {
            if (m_contents == null)
                m_contents = new List<LabelContent>();
            if (!m_contents.Contains(content))
                m_contents.Add(content);
        }

        internal protected virtual void RemoveContent(LabelContent content)
        {
            if (m_contents != null)
                m_contents.Remove(content);
        }

        #endregion

        #region Behaviour

        /// <summary>
        /// The template entity this entity was made from: the one set, else the entity of the
        /// design's template regions whose ID is TemplateObjectId.
        /// </summary>
        public EntityBase TemplatePrototype
        {
            get { return m_templatePrototype ?? GetTemplateEntity(); }
            set { m_templatePrototype = value; }
        }

        /// <summary>The entity of the template regions whose ID is TemplateObjectId, or null.</summary>
        public EntityBase GetTemplateEntity()
        {
            if (m_templateObjectId == Guid.Empty || ParentRegion == null || ParentRegion.OwnerDesign == null)
                return null;

            foreach (var region in ParentRegion.OwnerDesign.TemplateRegions)
            {
                var found = region.LabelEntities.FindLabelEntity(m_templateObjectId);
                if (found == null)
                {
                    foreach (var content in region.LabelContents)
                    {
                        found = content.LabelEntities.FindLabelEntity(m_templateObjectId);
                        if (found != null)
                            break;
                    }
                }
                if (found != null && !ReferenceEquals(found, this))
                    return found;
            }
            return null;
        }

        public T GetTemplateEntity<T>() where T : EntityBase
        {
            return GetTemplateEntity() as T;
        }

        /// <summary>
        /// Turns the entity about the anchor point by the angle (degrees): its centre moves
        /// around the anchor and the angle is added to its rotation.
        /// </summary>
        public virtual void Rotate(Point anchor, double angle)
        {
            var center = new Point(Position.X + Width / 2, Position.Y + Height / 2);
            var transform = new RotateTransform(angle, anchor.X, anchor.Y);
            var newCenter = transform.Transform(center);
            Position = new Point(newCenter.X - Width / 2, newCenter.Y - Height / 2);
            Rotation = ((Rotation + angle) % 360 + 360) % 360;
        }

        /// <summary>Sets the defaults of a new entity; EntityFactory callers run it after creation.</summary>
        public virtual void Initialize()
        {
        }

        /// <summary>Runs after the design holding the entity has been read.</summary>
        public virtual void PostLoad()
        {
        }

        /// <summary>The value of the named property (a dotted path such as "Font.Size"), or null.</summary>
        public virtual object GetPropertyValue(string propertyName)
        {
            object owner = this;
            foreach (var name in propertyName.Split('.'))
            {
                var property = owner == null ? null : owner.GetType().GetProperty(name);
                if (property == null)
                    return null;
                owner = property.GetValue(owner, null);
            }
            return owner;
        }

        /// <summary>
        /// Sets the named property from data; a string property gets the data formatted with the
        /// format string, other types a converted value.
        /// </summary>
        public virtual void UpdatePropertyValue(object source, string propertyName, object data, string dataFormatString)
        {
            var property = GetType().GetProperty(propertyName);
            if (property == null || !property.CanWrite)
                return;

            object value = data;
            if (property.PropertyType == typeof(string))
                value = string.IsNullOrEmpty(dataFormatString) ? Convert.ToString(data) : string.Format(dataFormatString, data);
            else if (data != null && !property.PropertyType.IsInstanceOfType(data))
                value = Convert.ChangeType(data, property.PropertyType, System.Globalization.CultureInfo.InvariantCulture);
            property.SetValue(this, value, null);
        }

        /// <summary>Applies label-dependent values for the label about to be shown or printed.</summary>
        public virtual void UpdateEntityState(int currentLabelNbr)
        {
        }

        /// <summary>True for a template entity that still holds its default value.</summary>
        public virtual bool IsTemplateEntityWithDefaultValue()
        {
            return false;
        }

        /// <summary>True when both entities draw the same way (position, size, rotation, colours).</summary>
        public virtual bool IsVisuallyEquivalent(EntityBase target)
        {
            if (target == null || target.GetType() != GetType())
                return false;

            return Position == target.Position
                && Width.Equals(target.Width)
                && Height.Equals(target.Height)
                && Rotation.Equals(target.Rotation)
                && ForeColor == target.ForeColor
                && BackColor == target.BackColor
                && DrawBorder == target.DrawBorder
                && BorderColor == target.BorderColor
                && BorderWidth.Equals(target.BorderWidth);
        }

        /// <summary>A copy with a new ID.</summary>
        public abstract EntityBase Clone();

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>Copies the fields of this entity to the destination (not the ID).</summary>
        protected virtual void CopyFields(EntityBase destination)
        {
            destination.m_shapeTypeId = m_shapeTypeId;
            destination.m_templateObjectId = m_templateObjectId;
            destination.m_name = m_name;
            destination.m_position = m_position;
            destination.m_width = m_width;
            destination.m_height = m_height;
            destination.m_rotation = m_rotation;
            destination.m_foreColor = m_foreColor;
            destination.m_backColor = m_backColor;
            destination.m_isTemplate = m_isTemplate;
            destination.m_underline = m_underline;
            destination.m_rotationAnchorPoint = m_rotationAnchorPoint;
            destination.m_canPrint = m_canPrint;
            destination.m_canCut = m_canCut;
            destination.m_canSelect = m_canSelect;
            destination.m_canShowOnScreen = m_canShowOnScreen;
            destination.m_isLocked = m_isLocked;
            destination.m_isReadOnly = m_isReadOnly;
            destination.m_canMove = m_canMove;
            destination.m_canResize = m_canResize;
            destination.m_resizePattern = m_resizePattern;
            destination.m_isInGroup = m_isInGroup;
            destination.m_zOrder = m_zOrder;
            destination.m_drawBorder = m_drawBorder;
            destination.m_borderColor = m_borderColor;
            destination.m_borderWidth = m_borderWidth;
            destination.m_legacyDataboundColumnId = m_legacyDataboundColumnId;
            destination.m_tag = m_tag;
            destination.m_parentRegion = m_parentRegion;
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Raises PropertyChanged for the property, for a change made from outside.</summary>
        public void NotifyProperty(string propertyName)
        {
            NotifyPropertyChanged(propertyName);
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", GetType().Name, string.IsNullOrEmpty(m_name) ? m_id.ToString() : m_name);
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Reads the common entity block and registers the entity in the context, so that
        /// containers read later find it (and pending callbacks for it run).
        /// </summary>
        public virtual void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            m_id = reader.ReadGuid();
            m_shapeTypeId = reader.ReadGuid();
            m_templateObjectId = reader.ReadGuid();
            m_name = reader.ReadString();
            m_position = reader.ReadPoint();
            m_width = reader.ReadDouble();
            m_height = reader.ReadDouble();
            m_rotation = reader.ReadDouble();
            m_rotationAnchorPoint = (PositionPoint)reader.ReadInt32();
            m_foreColor = reader.ReadColor();
            m_backColor = reader.ReadColor();
            m_isTemplate = reader.ReadBoolean();
            m_underline = reader.ReadBoolean();
            m_canPrint = reader.ReadBoolean();
            m_canCut = reader.ReadBoolean();
            m_canSelect = reader.ReadBoolean();
            m_canShowOnScreen = reader.ReadBoolean();
            m_isLocked = reader.ReadBoolean();
            m_isReadOnly = reader.ReadBoolean();
            m_canMove = reader.ReadBoolean();
            m_canResize = reader.ReadBoolean();
            m_resizePattern = (ResizeHandleType)reader.ReadInt32();
            m_isInGroup = reader.ReadBoolean();
            m_zOrder = reader.ReadDouble();
            m_drawBorder = reader.ReadBoolean();
            m_borderColor = reader.ReadColor();
            m_borderWidth = reader.ReadDouble();
            m_legacyDataboundColumnId = reader.ReadGuid();

            if (context != null && context.GetEntity(m_id) == null)
                context.AddEntity(this);
        }

        /// <summary>
        /// Writes the common entity block and registers the entity in the context, so that an
        /// entity shared by several labels is written once.
        /// </summary>
        public virtual void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            WriteEntityBlock(writer, context);
        }

        /// <summary>
        /// Store layout, as the version-1 entities write it: each class writes its own fields after
        /// its base's, starting with this common entity block.
        /// </summary>
        public virtual void Serialize(UdfBinaryWriter writer, UdfStoreSerializationContext fileContext)
        {
            WriteEntityBlock(writer, fileContext);
        }

        private void WriteEntityBlock(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            if (context != null && context.GetEntity(m_id) == null)
                context.AddEntity(this);

            writer.Write(m_id);
            writer.Write(m_shapeTypeId);
            writer.Write(m_templateObjectId);
            writer.Write(m_name ?? string.Empty);
            writer.Write(m_position);
            writer.Write(m_width);
            writer.Write(m_height);
            writer.Write(m_rotation);
            writer.Write((int)m_rotationAnchorPoint);
            writer.Write(m_foreColor);
            writer.Write(m_backColor);
            writer.Write(m_isTemplate);
            writer.Write(m_underline);
            writer.Write(m_canPrint);
            writer.Write(m_canCut);
            writer.Write(m_canSelect);
            writer.Write(m_canShowOnScreen);
            writer.Write(m_isLocked);
            writer.Write(m_isReadOnly);
            writer.Write(m_canMove);
            writer.Write(m_canResize);
            writer.Write((int)m_resizePattern);
            writer.Write(m_isInGroup);
            writer.Write(m_zOrder);
            writer.Write(m_drawBorder);
            writer.Write(m_borderColor);
            writer.Write(m_borderWidth);
            writer.Write(m_legacyDataboundColumnId);
        }

        #endregion
    }
}
