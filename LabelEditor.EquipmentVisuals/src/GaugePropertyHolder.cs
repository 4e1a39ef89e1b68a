using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// Base of the equipment-visual property panels' state. <see cref="Current"/> (also named
    /// <see cref="Properties"/>) holds the values read from the selected gauges (null where they
    /// differ) and then edited; <see cref="Original"/> keeps them as read, and
    /// <see cref="ApplyChanges"/> writes the set values to every selected gauge.
    /// </summary>
    public abstract class GaugePropertyHolder<TProperties, TAdapter> : INotifyPropertyChanged
        where TProperties : class, IGaugeProperties, new()
        where TAdapter : LabelObjectDynamicPropertiesAdapter
    {
        protected GaugePropertyHolder()
        {
            Current = new TProperties();
            Original = new TProperties();
            Adapters = new List<TAdapter>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public TProperties Current { get; protected set; }

        /// <summary>The values being edited: the same object as Current.</summary>
        public TProperties Properties
        {
            get { return Current; }
        }

        /// <summary>The adapters of the selected gauges.</summary>
        public List<TAdapter> Adapters { get; protected set; }

        /// <summary>The values as they were read, before any edit.</summary>
        public TProperties Original { get; protected set; }

        /// <summary>The entities of the selected gauges.</summary>
        public IEnumerable<EntityBase> Entities
        {
            get { return Adapters.Select(a => (EntityBase)a.LabelEntity).ToList(); }
        }

        /// <summary>
        /// Reads the values of the gauges among <paramref name="labelEntities"/>: Adapters and
        /// Current are set by ReloadNewValues, and Original keeps a copy.
        /// </summary>
        public void LoadFromEntities(IEnumerable<EntityBase> labelEntities)
        {
            Current = new TProperties();
            ReloadNewValues(labelEntities ?? Enumerable.Empty<EntityBase>());
            Original = (TProperties)Current.Clone();
            OnPropertyChanged(null);
        }

        public abstract void ReloadNewValues(IEnumerable<EntityBase> labelEntities);

        /// <summary>
        /// Writes the edited values that are set to every selected gauge.
        /// </summary>
        public void ApplyChanges()
        {
            foreach (var entity in Entities)
            {
                Properties.ApplyTo(entity);
            }
        }

        /// <summary>
        /// The value all adapters agree on, or null when there are none or they differ.
        /// </summary>
        protected T? GetPropertyValue<T>(Func<TAdapter, T> getter) where T : struct
        {
            if (Adapters == null || Adapters.Count == 0)
            {
                return null;
            }
            T first = getter(Adapters[0]);
            return Adapters.Skip(1).All(a => EqualityComparer<T>.Default.Equals(getter(a), first)) ? first : (T?)null;
        }

        /// <summary>
        /// The entities with the children of any group among them put in the group's place.
        /// </summary>
        protected static List<EntityBase> UnpackEntitiesFromGroupEntity(IEnumerable<EntityBase> labelEntities)
        {
            var result = new List<EntityBase>();
            foreach (var entity in labelEntities)
            {
                var group = entity as GroupEntity;
                if (group != null && group.ShapeTypeId == GroupTypeId)
                {
                    result.AddRange(group.EntityList.Cast<EntityBase>());
                }
                else
                {
                    result.Add(entity);
                }
            }
            return result;
        }

        /// <summary>The type id of a plain group (Editor.xml "Group").</summary>
        private static readonly Guid GroupTypeId = new Guid("71240D61-B38D-4DC4-92BB-25AA34E9F5ED");

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
