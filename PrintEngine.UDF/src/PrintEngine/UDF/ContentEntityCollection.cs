/*
 * Keeps each member entity linked to one label content. Every insert, replace, remove or clear
 * calls AddContent on entities that enter and RemoveContent on entities that leave, and null slots
 * are skipped. Copies made through CreateRawNewInstance share the same content.
 */
using PrintEngine.Common;
using System;
using System.Linq;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Collection type for label entities, adds this content to each entity added and removes it from each entity removed
    /// </summary>
    [Serializable]
    public class ContentEntityCollection : EntityCollection
    {
        #region Fields
        /// <summary>
        /// The label content every member is linked to. It is set once in the constructor and
        /// checked for null there.
        /// </summary>
        private LabelContent content;
        #endregion

        #region Constructors
        public ContentEntityCollection(LabelContent content)
        {
            ExceptionHelper.EnsureArgumentNotNull(content, "content");
            this.content = content;
        }
        #endregion


        #region Overriden Methods

        protected override void InsertItem(int index, EntityBase newItem)
        {    
            base.InsertItem(index, newItem);

            if (newItem != null)
            {
                newItem.AddContent(content);
            }
        }

        protected override void SetItem(int index, EntityBase newItem)
        {
            // Read before the base call, because afterwards Items[index] already holds the new
            // entity.
            EntityBase oldItem = Items[index];
            base.SetItem(index, newItem);

            if (newItem != null)
            {
                newItem.AddContent(content);
            }

            if (oldItem != null)
            {
                oldItem.RemoveContent(content);
            }
        }

        protected override void RemoveItem(int index)
        {
            // Captured first, because base.RemoveItem shifts the later items down into this index.
            EntityBase entityToExclude = Items[index];
            base.RemoveItem(index);

            if (entityToExclude != null)
            {
                entityToExclude.RemoveContent(content);
            }
        }

        protected override void ClearItems()
        {
            // Unlinks the entities before base.ClearItems, because once the list is cleared there
            // is nothing left to enumerate.
            foreach (var item in this)
            {
                if (item != null)
                {
                    item.RemoveContent(content);
                }
            }

            base.ClearItems();
        }
        protected override EntityCollection CreateRawNewInstance()
        {
            // A new, empty collection bound to the same label content.
            return new ContentEntityCollection(content);
        }
        #endregion
    }
}
