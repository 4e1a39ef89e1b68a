/*
 * Undo/redo entry for resizing a selection of entities in one step. Each ResizedEntity holds its
 * own before and after geometry. Undo and Redo walk them in order, apply the stored state and
 * collect the touched entities. When a surface is attached, they then notify the entities' shapes
 * and reload the selection properties so the editor shows the change.
 */
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PrintEngine.LabelEditor.CommandHistory
{
    [Serializable]
    public class ResizeSelectionHistoryItem : IHistoryItem, IHistoryItemEntities
    {
        #region Class members
        private readonly IEnumerable<ResizedEntity> resizedObjects;
        ReadOnlyCollection<EntityBase> m_entities;
        /// <summary>
        /// Excluded from serialization, so after deserialization it is null and Undo and Redo only
        /// change the entities.
        /// </summary>
        [NonSerialized] private readonly IEditorSurface editorSurface;
        #endregion

        public ReadOnlyCollection<EntityBase> Entities
        {
            get
            {
                return m_entities;
            }
        }

        public ResizeSelectionHistoryItem(IEnumerable<ResizedEntity> resizedObjects, IEditorSurface editorSurface)
        {
            this.resizedObjects = resizedObjects;
            this.editorSurface = editorSurface;
            // The entity list is fixed at construction by reading each LabelEntity once; the
            // sequence itself is enumerated again on every Undo and Redo.
            IList<EntityBase> entityList = new List<EntityBase>(resizedObjects.Select(x => x.LabelEntity));
            m_entities = new ReadOnlyCollection<EntityBase>(entityList);
        }

        public void Undo()
        {
            var moda = new List<EntityBase>();
            foreach (ResizedEntity resizedEntity in resizedObjects)
            {
                resizedEntity.ToPreviousSize();
                moda.Add(resizedEntity.LabelEntity);
            }
            if (editorSurface != null)
            {
                editorSurface.NotifyShapesOfPropertyChange(moda);
                editorSurface.SelectionProperties.Reload();
            }
        }

        public void Redo()
        {
            var moda = new List<EntityBase>();
            foreach (ResizedEntity resizedEntity in resizedObjects)
            {
                resizedEntity.ToNewSize();
                moda.Add(resizedEntity.LabelEntity);
            }
            
            if (editorSurface != null)
            {
                editorSurface.NotifyShapesOfPropertyChange(moda);
                editorSurface.SelectionProperties.Reload();
            }
        }
    }
}
