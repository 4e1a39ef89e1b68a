/*
 * Supports undo and redo of rounded rectangle resizes. RoundedRectangleState snapshots an entity's
 * corner radius and bounds, and the history item applies either its before or its after snapshot.
 * Only the entity ID and both snapshots are serialized. After deserialization the entity is found
 * again by ID in the design passed through the streaming context.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.UDF;

namespace LabelEditor.HotShapes
{
    [Serializable]
    public class RoundedRectangleState
    {
        private readonly double _cornerRadius;
        private readonly Rect _bounds;

        public RoundedRectangleState(PolyPolyLineEntity entity)
        {
            var adapter = new RoundedRectangleAdapter(entity);
            // Capturing a state throws if the entity has no stored corner radius.
            _cornerRadius = adapter.CornerRadius;

            // Bounds come from the entity's own position and size, which Build then receives as
            // inches.
            _bounds = new Rect(entity.Position.X, entity.Position.Y, entity.Width, entity.Height);
        }

        public void Apply(PolyPolyLineEntity entity)
        {
            var adapter = new RoundedRectangleAdapter(entity);
            adapter.CornerRadius = _cornerRadius;

            // The radius is read back through the adapter, so the polylines are built from the
            // value just stored.
            RoundedRectangleBuilder.Build(entity, _bounds, adapter.CornerRadius);
        }
    }
	
	
    [Serializable]
    public class RoundedRectangleSizeChangedHistoryItem : ISerializable, IHistoryItem
    {
        private Guid _entityId;
        private Design _design;

        private PolyPolyLineEntity _entity;
        private readonly RoundedRectangleState _oldState;
        private readonly RoundedRectangleState _newState;


        public PolyPolyLineEntity Entity
        {
            get
            {
                // The entity is resolved lazily by ID across every region's entities. Single
                // throws if no entity or more than one matches.
                if ( _entity == null )
                    _entity = (PolyPolyLineEntity) _design.Regions.SelectMany(x => x.LabelEntities).Single(x => x.ID == _entityId);

                return _entity;
            }
        }


        #region Constructors

        public RoundedRectangleSizeChangedHistoryItem(PolyPolyLineEntity entity, RoundedRectangleState oldState, RoundedRectangleState newState)
        {
            if ( entity == null ) throw new ArgumentNullException("entity");
            if ( oldState == null ) throw new ArgumentNullException("oldState");
            if ( newState == null ) throw new ArgumentNullException("newState");

            _entity = entity;
            _entityId = entity.ID;
            _newState = newState;
            _oldState = oldState;
        }

        public RoundedRectangleSizeChangedHistoryItem(SerializationInfo info, StreamingContext context)
        {
            // The streaming context must carry an object array with the Design at index 1.
            _design = (Design) ( (object[])context.Context )[1];
            _entityId = (Guid) info.GetValue("_entityId", typeof(Guid));
            _oldState = (RoundedRectangleState) info.GetValue("_oldState", typeof(RoundedRectangleState));
            _newState = (RoundedRectangleState) info.GetValue("_newState", typeof(RoundedRectangleState));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_entityId", _entityId);
            info.AddValue("_oldState", _oldState);
            info.AddValue("_newState", _newState);
        }

        #endregion


        public void Undo()
        {
            _oldState.Apply(Entity);
        }

        public void Redo()
        {
            _newState.Apply(Entity);
        }
    }
}
