/*
 * Keeps undo and redo history for resizing a rotational arrow. A snapshot class copies the arrow's
 * start degree, end degree and rotation through the property adapter. The history item holds an
 * old and a new snapshot. Undo and Redo write one snapshot back onto the entity and then rebuild
 * the arrow without normalization. Only the entity id and the two snapshots are serialized. On
 * deserialization the design comes from the streaming context, and the entity is looked up by id
 * on first use.
 */
using LabelEditor.EquipmentVisuals;
using PrintEngine.LabelEditor;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.UDF;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace LabelEditor.EquipmentVisuals
{
    [Serializable]
    public class RotationalArrowSizeChangedStateHistoryItem
    {
        private readonly double _startDegree;
        private readonly double _endDegree;
        private readonly double _rotation;

        /// <summary>
        /// The values are copied at construction, so later edits to the entity don't change this
        /// snapshot.
        /// </summary>
        public RotationalArrowSizeChangedStateHistoryItem(GroupEntity entity)
        {
            var lean = new RotationalArrowPropertyAdapter(entity);

            _startDegree = lean.StartDegree;
            _endDegree = lean.EndDegree;
            _rotation = lean.Rotation;
        }

        /// <summary>
        /// Only the three stored values are written; rebuilding the arrow's geometry is left to the
        /// caller, as Undo and Redo do.
        /// </summary>
        public void Apply(GroupEntity entity)
        {
            var lean = new RotationalArrowPropertyAdapter(entity);

            lean.StartDegree = _startDegree;
            lean.EndDegree = _endDegree;
            lean.Rotation = _rotation;
        }
    }

    /// <summary>
    /// Custom history item for the rotational arrow entity resize operation. 
    /// This keeps the start degree, end degree and rotation of the arrow before and after the resize.
    /// </summary>
    [Serializable]
    public class RotationalArrowSizeChangedHistoryItem : IHistoryItem, ISerializable
    {
        private Guid _entityId;
        private readonly RotationalArrowSizeChangedStateHistoryItem _oldState;
        private readonly RotationalArrowSizeChangedStateHistoryItem _newState;
        private Design _design;
        private GroupEntity _entity;

        /// <summary>
        /// Gets the rotational arrow entity. If this item is deserialized from a file the entity will be lazily initialized by looking up its id in the current design.
        /// </summary>
        /// <value>The rotational arrow entity.</value>
        public GroupEntity Entity
        {
            get
            {
                // An item built in memory already holds _entity, so this lookup runs only after
                // deserialization. Single throws unless exactly one entity across all regions has
                // the id. After the first lookup the result is cached.
                if (_entity == null)
                {
                    _entity = _design.Regions
                        .SelectMany(x => x.LabelEntities)
                        .Single(x => x.ID == _entityId) as GroupEntity;
                }

                return _entity;
            }
        }

        public RotationalArrowSizeChangedHistoryItem(GroupEntity entity, RotationalArrowSizeChangedStateHistoryItem oldState, RotationalArrowSizeChangedStateHistoryItem newState)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            if (oldState == null)
            {
                throw new ArgumentNullException("oldState");
            }
            if (newState == null)
            {
                throw new ArgumentNullException("newState");
            }

            _entity = entity;
            _entityId = entity.ID;
            _newState = newState;
            _oldState = oldState;

        }

        public RotationalArrowSizeChangedHistoryItem(SerializationInfo info, StreamingContext context)
        {
            // The streaming context is expected to carry an object array with the design at index
            // 1; the entity reference itself is not restored here.
            var design = (context.Context as object[]);
            _design = (Design)design[1];
            _entityId = (Guid)info.GetValue("_entityId", typeof(Guid));
            _oldState = (RotationalArrowSizeChangedStateHistoryItem)info.GetValue("_oldState", typeof(RotationalArrowSizeChangedStateHistoryItem));
            _newState = (RotationalArrowSizeChangedStateHistoryItem)info.GetValue("_newState", typeof(RotationalArrowSizeChangedStateHistoryItem));
        }

        /// <summary>
        /// The entity and design references are not written; the id is enough to find the entity
        /// again in the design supplied on load.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_entityId", _entityId);
            info.AddValue("_oldState", _oldState);
            info.AddValue("_newState", _newState);
        }

        public void Undo()
        {
            // The state is applied before the rebuild, because the builder reads the degrees and
            // rotation from the adapter.
            _oldState.Apply(Entity);
            RotationalArrowBuilder.BuildEntityWithoutNormalization(new RotationalArrowPropertyAdapter(Entity));
        }

        public void Redo()
        {
            _newState.Apply(Entity);
            RotationalArrowBuilder.BuildEntityWithoutNormalization(new RotationalArrowPropertyAdapter(Entity));
        }
    }

}
