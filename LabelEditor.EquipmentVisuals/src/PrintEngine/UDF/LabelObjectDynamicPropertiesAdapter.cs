/*
 * Wraps an entity with dynamic properties and exposes its identity, geometry, flags, colours,
 * lifecycle calls and keyed property storage through one object. Every member forwards to
 * LabelEntity, and the adapter holds only that reference, so its state is the entity's state and
 * several adapters over one entity stay in step. Derived adapters build their typed properties on
 * the keyed Get*Property and SetProperty methods at the end. LabelEntity is set by the constructor
 * and can be replaced later; while it is null, any forwarding member throws
 * NullReferenceException.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace PrintEngine.UDF
{
    public class LabelObjectDynamicPropertiesAdapter
    {
        /// <summary>
        /// This is a public key string that can be passed to the keyed getters and setters below;
        /// this class has no typed property for it.
        /// </summary>
        public static readonly string AspectRatioPropertyKey = "AspectRatio";
        #region Constructors
        /// <summary>
        /// The entity is stored as given, without a null check; every other member then works on
        /// this reference.
        /// </summary>
        public LabelObjectDynamicPropertiesAdapter(EntityWithDynamicProperties labelEntity)
        {
            LabelEntity = labelEntity;
        }
        #endregion

        #region Properties

        /// <summary>
        /// The public setter lets callers point the adapter at another entity;
        /// BaseLeanGaugePropertiesAdapter hides this property with a narrower type.
        /// </summary>
        public EntityWithDynamicProperties LabelEntity { get; set; }

        public EntityBase Parent
        {
            get
            {
                return LabelEntity.Parent;
            }
            set
            {
                // Setting Parent changes the wrapped entity's parent directly; the adapter keeps
                // no parent of its own.
                LabelEntity.Parent = value;
            }
        }

        /// <summary>
        /// TypeId is read-only here: it comes from the entity and cannot be changed through the
        /// adapter.
        /// </summary>
        public Guid TypeId
        {
            get
            {
                return LabelEntity.TypeId;
            }
        }

        public string Name
        {
            get
            {
                return LabelEntity.Name;
            }
            set
            {
                LabelEntity.Name = value;
            }
        }

        public Point Position
        {
            get
            {
                return LabelEntity.Position;
            }
            set
            {
                LabelEntity.Position = value;
            }
        }

        public double Height
        {
            get
            {
                return LabelEntity.Height;
            }
            set
            {
                LabelEntity.Height = value;
            }
        }

        /// <summary>
        /// The Rect is built fresh on each read from Position, Width and Height, so it is
        /// axis-aligned and ignores Rotation. For example, Position (10, 20) with Width 30 and
        /// Height 40 gives a Rect spanning X 10 to 40 and Y 20 to 60. A negative Width or Height
        /// makes the Size constructor throw ArgumentException.
        /// </summary>
        public Rect Bounds
        {
            get
            {
                return new Rect(Position, new Size(Width, Height));
            }
        }

        public double Width
        {
            get
            {
                return LabelEntity.Width;
            }
            set
            {
                LabelEntity.Width = value;
            }
        }

        public double Rotation
        {
            get
            {
                return LabelEntity.Rotation;
            }
            set
            {
                LabelEntity.Rotation = value;
            }
        }

        public double ZOrder
        {
            get
            {
                return LabelEntity.ZOrder;
            }
            set
            {
                LabelEntity.ZOrder = value;
            }
        }

        public bool CanShowOnScreen
        {
            get
            {
                return LabelEntity.CanShowOnScreen;
            }
            set
            {
                LabelEntity.CanShowOnScreen = value;
            }
        }

        public bool CanPrint
        {
            get
            {
                return LabelEntity.CanPrint;
            }
            set
            {
                LabelEntity.CanPrint = value;
            }
        }

        public bool CanCut
        {
            get
            {
                return LabelEntity.CanCut;
            }
            set
            {
                LabelEntity.CanCut = value;
            }
        }

        public bool CanSelect
        {
            get
            {
                return LabelEntity.CanSelect;
            }
            set
            {
                LabelEntity.CanSelect = value;
            }
        }

        public bool CanMove
        {
            get
            {
                return LabelEntity.CanMove;
            }
            set
            {
                LabelEntity.CanMove = value;
            }
        }

        public bool IsLocked
        {
            get
            {
                return LabelEntity.IsLocked;
            }
            set
            {
                LabelEntity.IsLocked = value;
            }
        }

        public bool IsTemplate
        {
            get
            {
                return LabelEntity.IsTemplate;
            }
            set
            {
                LabelEntity.IsTemplate = value;
            }
        }

        public Color BackColor
        {
            get
            {
                return LabelEntity.BackColor;
            }
            set
            {
                LabelEntity.BackColor = value;
            }
        }

        public Color ForeColor
        {
            get
            {
                return LabelEntity.ForeColor;
            }
            set
            {
                LabelEntity.ForeColor = value;
            }
        }

        public Boolean DrawBorder
        {
            get
            {
                return LabelEntity.DrawBorder;
            }
            set
            {
                LabelEntity.DrawBorder = value;
            }
        }

        public Color BorderColor
        {
            get
            {
                return LabelEntity.BorderColor;
            }
            set
            {
                LabelEntity.BorderColor = value;
            }
        }

        public double BorderWidth
        {
            get
            {
                return LabelEntity.BorderWidth;
            }
            set
            {
                LabelEntity.BorderWidth = value;
            }
        }

        /// <summary>
        /// Пользовательский тип фигуры
        /// </summary>
        public Guid ShapeTypeId
        {
            get
            {
                return LabelEntity.ShapeTypeId;
            }
        }

        /// <summary>
        /// Поворот
        /// </summary>
        public void Rotate(Point anchorPoint, double rotation)
        {
            // The anchor and angle are forwarded unchanged; the adapter does no conversion of
            // units or coordinates.
            LabelEntity.Rotate(anchorPoint, rotation);
        }
        /// <summary>
        /// Масштабирование
        /// </summary>
        public void Resize(double horizontalFactor, double verticalFactor)
        {
            // The factors go to the entity as given; for example, 2 and 0.5 are passed through
            // without any check for zero or negative values.
            LabelEntity.Resize(horizontalFactor, verticalFactor);
        }
        /// <summary>
        /// Если свойство динамическое обновляется значение
        /// </summary>
        public void UpdatePropertyValue(object source, string propertyName, object data, string dataFormatString)
        {
            // All four arguments are passed through; the adapter itself does not check whether the
            // property is dynamic.
            LabelEntity.UpdatePropertyValue(source, propertyName, data, dataFormatString);
        }
        /// <summary>
        /// Получить значение свойства
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            return LabelEntity.GetPropertyValue(propertyName);
        }
        /// <summary>
        /// Инициализация
        /// </summary>
        public void Initialize()
        {
            LabelEntity.Initialize();
        }
        /// <summary>
        /// Визуально эквивалентно ли другому объекту (размеры, положение, и все динамические свойства)
        /// </summary>
        public bool IsVisuallyEquivalent(EntityBase labelEntity)
        {
            // Compares the wrapped entity with the argument. The argument is an entity, not an
            // adapter, so pass another adapter's LabelEntity.
            return LabelEntity.IsVisuallyEquivalent(labelEntity);
        }

        public Guid TemplateObjectId
        {
            get
            {
                return LabelEntity.TemplateObjectId;
            }
            set
            {
                LabelEntity.TemplateObjectId = value;
            }
        }

        public Guid ID
        {
            get
            {
                return LabelEntity.ID;
            }
            set
            {
                // Setting ID writes straight to the entity; the adapter keeps no copy, so every
                // holder of the entity sees the new id.
                LabelEntity.ID = value;
            }
        }

        public Object Tag
        {
            get
            {
                return LabelEntity.Tag;
            }
            set
            {
                LabelEntity.Tag = value;
            }
        }

        public void PostLoad()
        {
            LabelEntity.PostLoad();
        }

        #endregion

        public EntityBase Clone()
        {
            // Returns the entity's clone as an EntityBase, not a new adapter; wrap the result in
            // an adapter to keep using the typed properties.
            return LabelEntity.Clone();
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            // The reader and context go straight to the entity; the adapter reads and writes no
            // data of its own, since it has no instance data besides the LabelEntity reference.
            LabelEntity.Deserialize(reader, context);
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            LabelEntity.Serialize(writer, context);
        }

        #region Entity Properties
        /// <summary>
        /// These keyed accessors are what the derived adapters use for their typed properties. Each
        /// getter has a setter overload of the same value type, and the overload is chosen by the
        /// static type of the argument.
        /// </summary>
        public int GetIntProperty(string key)
        {
            return LabelEntity.GetIntProperty(key);
        }

        /// <summary>
        /// SetProperty(key, 1) picks this int overload, while SetProperty(key, 1.0) picks the
        /// double one, so an integer literal sent to a double-valued key goes through this path.
        /// </summary>
        public void SetProperty(string key, int value)
        {
            LabelEntity.SetProperty(key, value);
        }

        public string GetStringProperty(string key)
        {
            return LabelEntity.GetStringProperty(key);
        }

        public void SetProperty(string key, string value)
        {
            LabelEntity.SetProperty(key, value);
        }

        public double GetDoubleProperty(string key)
        {
            return LabelEntity.GetDoubleProperty(key);
        }

        public void SetProperty(string key, double value)
        {
            LabelEntity.SetProperty(key, value);
        }

        public bool GetBoolProperty(string key)
        {
            return LabelEntity.GetBoolProperty(key);
        }

        public void SetProperty(string key, bool value)
        {
            LabelEntity.SetProperty(key, value);
        }

        /// <summary>
        /// This colour getter and setter pair is used by the gauge colour properties in the derived
        /// adapters.
        /// </summary>
        public Color GetColorProperty(string key)
        {
            return LabelEntity.GetColorProperty(key);
        }

        public void SetProperty(string key, Color value)
        {
            LabelEntity.SetProperty(key, value);
        }

        public Point GetPointProperty(string key)
        {
            return LabelEntity.GetPointProperty(key);
        }

        public void SetProperty(string key, Point value)
        {
            LabelEntity.SetProperty(key, value);
        }

        #endregion

    }
}
