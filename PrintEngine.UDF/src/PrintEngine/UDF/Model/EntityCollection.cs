using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Ordered collection of label entities (z-order: first is at the back). Derived collections
    /// link the entities to their label content or container.
    /// </summary>
    [Serializable]
    public class EntityCollection : Collection<EntityBase>
    {
        public EntityCollection()
        {
        }

        public EntityCollection(IEnumerable<EntityBase> entities)
        {
            AddRange(entities);
        }

        public void AddRange(IEnumerable<EntityBase> entities)
        {
            foreach (var entity in entities.ToList())
                Add(entity);
        }

        /// <summary>
        /// Finds an entity by ID, in this collection and inside its containers.
        /// </summary>
        public EntityBase FindLabelEntity(Guid id)
        {
            foreach (var entity in this)
            {
                if (entity == null)
                    continue;
                if (entity.ID == id)
                    return entity;

                var container = entity as IEntityContainer;
                if (container != null && container.LabelEntities != null)
                {
                    var found = container.LabelEntities.FindLabelEntity(id);
                    if (found != null)
                        return found;
                }
            }

            return null;
        }

        /// <summary>
        /// The zone container with the given zone ID.
        /// </summary>
        public ZoneContainerEntity FindZoneContainer(Guid zoneId)
        {
            return this.OfType<ZoneContainerEntity>().FirstOrDefault(x => x.ZoneId == zoneId);
        }

        /// <summary>
        /// The entities, with each container replaced by its children (recursively).
        /// </summary>
        public IEnumerable<EntityBase> GetNonContainerEntities()
        {
            foreach (var entity in this)
            {
                var container = entity as IEntityContainer;
                if (container != null && container.LabelEntities != null)
                {
                    foreach (var child in container.LabelEntities.GetNonContainerEntities())
                        yield return child;
                }
                else
                {
                    yield return entity;
                }
            }
        }

        /// <summary>The non-container entities of type T.</summary>
        public IEnumerable<T> GetNonContainerEntities<T>()
        {
            return GetNonContainerEntities().OfType<T>();
        }

        /// <summary>
        /// The entities and, after each container, its children (recursively).
        /// </summary>
        public IEnumerable<EntityBase> GetAllEntities()
        {
            foreach (var entity in this)
            {
                yield return entity;
                var container = entity as IEntityContainer;
                if (container != null && container.LabelEntities != null)
                {
                    foreach (var child in container.LabelEntities.GetAllEntities())
                        yield return child;
                }
            }
        }

        /// <summary>
        /// Moves an entity of the collection to the given index.
        /// </summary>
        public void SetIndexToItem(int index, EntityBase item)
        {
            int oldIndex = IndexOf(item);
            if (oldIndex < 0 || oldIndex == index)
                return;

            Items.RemoveAt(oldIndex);
            Items.Insert(Math.Min(index, Items.Count), item);
        }

        /// <summary>
        /// An empty collection of the same kind, bound to the same owner.
        /// </summary>
        protected virtual EntityCollection CreateRawNewInstance()
        {
            return new EntityCollection();
        }

        /// <summary>
        /// A collection of the same kind holding clones of the entities.
        /// </summary>
        public EntityCollection Clone()
        {
            var clone = CreateRawNewInstance();
            foreach (var entity in this)
                clone.Add(entity.Clone());
            return clone;
        }
    }
}
