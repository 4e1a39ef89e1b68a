/*
 * Undo/redo entry for a rotation change on one or more entities. Each RotatedEntity holds an
 * entity with its old and new rotation. Undo and Redo write one of those values back to every
 * entity in order, and Entities exposes the affected entities, fixed at construction.
 */
using PrintEngine.UDF;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PrintEngine.LabelEditor.CommandHistory
{
    public class RotationHistoryItem : IHistoryItem, IHistoryItemEntities
    {
        #region Class members
        private readonly IEnumerable<RotatedEntity> rotatedEntities;
        ReadOnlyCollection<EntityBase> m_entities;
        #endregion

        public ReadOnlyCollection<EntityBase> Entities
        {
            get
            {
                return m_entities;
            }
        }

        /// <summary>
        /// Convenience form for a single entity, wrapped into a one-element list.
        /// </summary>
        public RotationHistoryItem(EntityBase labelEntity, double previousRotation, double newRotation)
        {
            rotatedEntities = new List<RotatedEntity>() { new RotatedEntity(labelEntity, previousRotation, newRotation) };
            m_entities = new ReadOnlyCollection<EntityBase>(new List<EntityBase>() { labelEntity });
        }

        /// <summary>
        /// The sequence is kept as given and enumerated here and again on every Undo and Redo.
        /// </summary>
        public RotationHistoryItem(IEnumerable<RotatedEntity> rotatedEntities)
        {
            this.rotatedEntities = rotatedEntities;
            IList<EntityBase> entityList = new List<EntityBase>(rotatedEntities.Select(x => x.LabelEntity));
            m_entities = new ReadOnlyCollection<EntityBase>(entityList);
        }

        public void Undo()
        {
            foreach (RotatedEntity rotatedEntity in rotatedEntities)
            {
                rotatedEntity.SetPreviousRotation();
            }
        }

        public void Redo()
        {
            foreach (RotatedEntity rotatedEntity in rotatedEntities)
            {
                rotatedEntity.SetNewRotation();
            }
        }
    }
}
