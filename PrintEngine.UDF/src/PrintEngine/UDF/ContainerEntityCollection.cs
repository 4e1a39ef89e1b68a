/*
 * Keeps every entity in the collection linked to the LabelContents of its owning container.
 * Inserting an entity adds all of container.Contents to it, and removing, replacing or clearing
 * removes them from each entity that leaves. AddContent and RemoveContent push a single content to
 * every entity currently held. Null items are skipped by the insert, set, remove and clear
 * overrides.
 */
using PrintEngine.Common;
using System;

namespace PrintEngine.UDF
{
    [Serializable]
    public class ContainerEntityCollection<TContainer> : EntityCollection where TContainer : EntityBase, IEntityContainer
    {
        private TContainer container;

        public ContainerEntityCollection(TContainer container)
        {
            ExceptionHelper.EnsureArgumentNotNull(container, "content");

            this.container = container;
        }

        public void AddContent(LabelContent content)
        {
            foreach (EntityBase item in this)
            {
                item.AddContent(content);
            }
        }

        public void RemoveContent(LabelContent content)
        {
            foreach (EntityBase item in this)
            {
                item.RemoveContent(content);
            }
        }

        protected override void InsertItem(int index, EntityBase newItem)
        {
            base.InsertItem(index, newItem);

            if (newItem != null)
            {
                AddContentForItem(newItem);
            }
        }

        protected override void SetItem(int index, EntityBase newItem)
        {
            // Read before base.SetItem overwrites the slot, since the old item is needed
            // afterwards.
            EntityBase item = this.Items[index];
            base.SetItem(index, newItem);

            // Contents are removed from the old item, whatever its ID;
            // the replaced item keeps none of them.
            if (item != null)
            {
                RemoveContentForItem(item);
            }

            if (newItem != null)
            {
                AddContentForItem(newItem);
            }
        }

        protected override void RemoveItem(int index)
        {
            EntityBase item = this.Items[index];
            base.RemoveItem(index);

            if (item != null)
            {
                RemoveContentForItem(item);
            }
        }

        protected override void ClearItems()
        {
            // Runs before base.ClearItems, while the items can still be enumerated.
            foreach (var item in this)
            {
                if (item != null)
                {
                    RemoveContentForItem(item);
                }
            }

            base.ClearItems();
        }

        private void AddContentForItem(EntityBase item)
        {
            foreach (LabelContent content in container.Contents)
            {
                item.AddContent(content);
            }
        }

        private void RemoveContentForItem(EntityBase item)
        {
            foreach (LabelContent content in container.Contents)
            {
                item.RemoveContent(content);
            }
        }

        /// <summary>
        /// Copies created through this keep the same container, so their items are linked to the
        /// same contents.
        /// </summary>
        protected override EntityCollection CreateRawNewInstance()
        {
            return new ContainerEntityCollection<TContainer>(container);
        }
    }
}
