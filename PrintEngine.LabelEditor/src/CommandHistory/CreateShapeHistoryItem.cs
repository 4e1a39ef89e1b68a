/*
 * Records the creation of one or more label entities as a single undoable step. It holds one
 * CreatedEntity per entity and passes Undo and Redo to each of them in array order. In line mode,
 * Redo then groups the entities by region and removes duplicate lines in each region. The affected
 * label numbers are worked out once, at construction, from the entities' label numbers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using PrintEngine.DataProviders;

namespace PrintEngine.LabelEditor.CommandHistory
{
    [Serializable()]
    public class CreateShapeHistoryItem : IHistoryItem, IHistoryAffectedLabels, IHistoryItemEntities
    {
        /// <summary>
        /// Undo and Redo walk this array in order.
        /// </summary>
        readonly CreatedEntity[] _createdEntities;
        readonly bool _isLineMode;
        readonly int[] _affectedLabels;

        /// <summary>
        /// Wraps a single entity. replaceWithEmpty goes to the five-argument CreatedEntity
        /// constructor, which uses it only in the zone branch of its Undo.
        /// </summary>
        public CreateShapeHistoryItem(bool isLineMode, Region region, EntityBase labelEntity, int labelNumber, Guid? zoneID = null, bool replaceWithEmpty = true)
        {
            _isLineMode = isLineMode;
            _createdEntities = new[] { new CreatedEntity(region, labelEntity, labelNumber, zoneID, replaceWithEmpty) };
            _affectedLabels = _createdEntities.Select(x => x.LabelEntity).GetLabelNumbers().ToArray();
        }

        public CreateShapeHistoryItem(bool isLineMode, IEnumerable<CreatedEntity> createdEntities)
        {
            _isLineMode = isLineMode;
            _createdEntities = createdEntities.ToArray();
            _affectedLabels = createdEntities.Select(x => x.LabelEntity).GetLabelNumbers().ToArray();
        }

        public ReadOnlyCollection<EntityBase> Entities
        {
            get
            {
                return new ReadOnlyCollection<EntityBase>(new List<EntityBase>(_createdEntities.Select(x => x.LabelEntity)));
            }
        }

        public void Undo()
        {
            foreach (var createdEntity in _createdEntities)
                createdEntity.Undo();
        }

        public void Redo()
        {
            foreach (var createdEntity in _createdEntities)
                createdEntity.Redo();
            // This runs only after every entity has been redone, so duplicate detection sees all
            // of them. Entities that share a Region are passed together in one call.
            if (_isLineMode)
            {
                foreach (var createGroup in _createdEntities.GroupBy(x => x.Region))
                {
                    var region = createGroup.Key;
                    var labelEntities = createGroup.Select(x => x.LabelEntity);
                    LabelContentHelper.DeleteDuplicateLines(region, labelEntities);
                }
            }
        }

        IEnumerable<int> IHistoryAffectedLabels.GetAffectedLabels()
        {
            return _affectedLabels;
        }

        private IEnumerable<EntityBase> GetEntites()
        {
            return _createdEntities.Select(e => e.LabelEntity).ToList();
        }
    }
}
