using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using PrintEngine.UDF;

namespace PrintEngine.LabelProperties
{
    /// <summary>
    /// Base of the property snapshots. Each value is nullable: a null value means "mixed" (the
    /// entities read disagree) or "not set", and is not written by ApplyTo.
    /// The holder members (LoadFromEntities ... CloneNewState) serve the *PropertyHolder classes,
    /// which derive from a snapshot and implement IPropertyHolder with them.
    /// </summary>
    [Serializable]
    public abstract class EntityPropertiesBase : IEntityProperties, ICloneable, INotifyPropertyChanged
    {
        [NonSerialized]
        private List<EntityBase> _entities;
        [NonSerialized]
        private EntityPropertiesBase _original;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True when the snapshot reads and writes this entity.
        /// </summary>
        public virtual bool IsAcceptableEntity(EntityBase entity)
        {
            return entity != null;
        }

        /// <summary>
        /// Reads the values of one entity.
        /// </summary>
        public abstract void ReadFrom(EntityBase entity);

        /// <summary>
        /// Writes every value that is set to the entity.
        /// </summary>
        public abstract void ApplyTo(EntityBase entity);

        /// <summary>
        /// Reads the values of all acceptable entities: a value on which they disagree becomes null.
        /// </summary>
        public void ReadFrom(IEnumerable<EntityBase> entities)
        {
            bool first = true;
            foreach (var entity in entities.Where(IsAcceptableEntity))
            {
                if (first)
                {
                    ReadFrom(entity);
                    first = false;
                    continue;
                }
                var other = CreateEmpty();
                other.ReadFrom(entity);
                Merge(other);
            }
        }

        /// <summary>
        /// Clears every value that differs from the other snapshot.
        /// </summary>
        public void Merge(EntityPropertiesBase other)
        {
            foreach (var property in ValueProperties(GetType()))
            {
                if (!Equals(property.GetValue(this), property.GetValue(other)))
                    property.SetValue(this, null);
            }
        }

        /// <summary>
        /// Sets every value to null.
        /// </summary>
        public void Clear()
        {
            foreach (var property in ValueProperties(GetType()))
                property.SetValue(this, null);
        }

        public virtual object Clone()
        {
            var clone = CreateEmpty();
            CopyValuesTo(clone);
            return clone;
        }

        public void CopyValuesTo(EntityPropertiesBase target)
        {
            foreach (var property in ValueProperties(GetType()))
            {
                var targetProperty = target.GetType().GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);
                if (targetProperty != null && targetProperty.CanWrite)
                    targetProperty.SetValue(target, property.GetValue(this));
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as EntityPropertiesBase;
            if (other == null || other.SnapshotType != SnapshotType)
                return false;
            return ValueProperties(GetType()).All(p => Equals(p.GetValue(this), p.GetValue(other)));
        }

        public override int GetHashCode()
        {
            return SnapshotType.GetHashCode();
        }

        /// <summary>
        /// The snapshot class, the same for a holder and the snapshots it clones.
        /// </summary>
        protected Type SnapshotType
        {
            get
            {
                var type = GetType();
                while (type.BaseType != null && !type.BaseType.IsAbstract && typeof(IPropertyHolder).IsAssignableFrom(type))
                    type = type.BaseType;
                return type;
            }
        }

        protected EntityPropertiesBase CreateEmpty()
        {
            return (EntityPropertiesBase)Activator.CreateInstance(SnapshotType);
        }

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void Set<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }

        #region Holder members

        public IEnumerable<EntityBase> Entities
        {
            get { return (IEnumerable<EntityBase>)_entities ?? new EntityBase[0]; }
        }

        public void LoadFromEntities(IEnumerable<EntityBase> labelEntities)
        {
            ReloadNewValues(labelEntities);
            ResetOriginal();
        }

        public virtual void ReloadNewValues(IEnumerable<EntityBase> labelEntities)
        {
            _entities = (labelEntities ?? new EntityBase[0]).Where(IsAcceptableEntity).ToList();
            Clear();
            ReadFrom(_entities);
        }

        public void ApplyChangesToEntities()
        {
            if (IsChanged())
                ApplyPropertiesToEntities();
        }

        public void ApplyPropertiesToEntities()
        {
            var changes = CreateEmpty();
            CopyValuesTo(changes);
            if (_original != null)
            {
                // Only values that were edited are written, so a mixed selection keeps its own values.
                foreach (var property in ValueProperties(SnapshotType))
                {
                    if (Equals(property.GetValue(changes), property.GetValue(_original)))
                        property.SetValue(changes, null);
                }
            }
            foreach (var entity in Entities)
                changes.ApplyTo(entity);
        }

        public bool IsChanged()
        {
            if (_original == null)
                return false;
            return ValueProperties(SnapshotType).Any(p => !Equals(p.GetValue(this), p.GetValue(_original)));
        }

        public virtual void ResetOriginal()
        {
            _original = CreateEmpty();
            CopyValuesTo(_original);
        }

        /// <summary>The values as loaded (or last reset), or null before loading.</summary>
        protected EntityPropertiesBase OriginalValues
        {
            get { return _original; }
        }

        public IEntityProperties CloneOriginalState()
        {
            return (IEntityProperties)(_original ?? this).Clone();
        }

        public IEntityProperties CloneNewState()
        {
            return (IEntityProperties)Clone();
        }

        #endregion

        private static IEnumerable<PropertyInfo> ValueProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                       .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                                   && p.GetCustomAttribute<NotASnapshotValueAttribute>() == null
                                   && (!p.PropertyType.IsValueType || Nullable.GetUnderlyingType(p.PropertyType) != null));
        }
    }

    /// <summary>
    /// Marks a property of a snapshot that is not one of its values (a link to a control or a
    /// selection).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NotASnapshotValueAttribute : Attribute
    {
    }
}
