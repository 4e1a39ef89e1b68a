using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using PrintEngine.BuildUDF;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.UDF;

namespace LabelEditor.TextOnCurve
{
    /// <summary>
    /// Snapshot of the three arc points and the position used to restore a text-on-curve object on
    /// undo or redo; the text settings are left as they stand.
    /// </summary>
    [Serializable]
    public class TextOnCurveSizeState
    {
        private readonly Point _point1;
        private readonly Point _point2;
        private readonly Point _point3;
        private readonly Point _position;

        /// <summary>
        /// Captured at construction. A snapshot taken before a resize and one taken after form the
        /// undo and redo pair.
        /// </summary>
        public TextOnCurveSizeState(PolyPolyLineEntity entity)
        {
            var adapter = new TextOnCurveAdapter(entity);
            _point1 = adapter.Point1;
            _point2 = adapter.Point2;
            _point3 = adapter.Point3;
            _position = entity.Position;
        }

        public void Apply(PolyPolyLineEntity entity)
        {
            var adapter = new TextOnCurveAdapter(entity);
            adapter.Point1 = _point1;
            adapter.Point2 = _point2;
            adapter.Point3 = _point3;
            // The stored points and position are written back first, and the geometry is then
            // rebuilt from those points. Text and font settings are read from the entity as it is
            // now.
            entity.Position = _position;

            // Points are stored in inches but the rebuild takes dots, hence the conversion.
            TextOnCurveHelper.RebuildEntity(entity, _point1.InchesToDots(), _point2.InchesToDots(), _point3.InchesToDots(),
                                            adapter.Text, adapter.FontFamily, adapter.FontSize, adapter.TextAlignment, adapter.TextOrientation);
        }
    }


    /// <summary>
    /// The undo entry for a resize of a text-on-curve object. Only the entity ID is serialized, so
    /// the entity is found again in the design after loading.
    /// </summary>
    [Serializable]
    public class TextOnCurveSizeChangedHistoryItem : ISerializable, IHistoryItem
    {
        private Guid _entityId;
        /// <summary>
        /// Set only by the deserializing constructor. The other constructor fills _entity instead,
        /// so Entity never needs the design there.
        /// </summary>
        private Design _design;

        private PolyPolyLineEntity _entity;
        private readonly TextOnCurveSizeState _oldState;
        private readonly TextOnCurveSizeState _newState;


        public PolyPolyLineEntity Entity
        {
            // After deserialization only the ID is known; the entity is found lazily in the design.
            get
            {
                if (_entity == null)
                    _entity = (PolyPolyLineEntity)_design.Regions.SelectMany(x => x.LabelEntities).Single(x => x.ID == _entityId);

                return _entity;
            }
        }


        #region Constructors

        public TextOnCurveSizeChangedHistoryItem(PolyPolyLineEntity entity, TextOnCurveSizeState oldState, TextOnCurveSizeState newState)
        {
            if (entity == null) throw new ArgumentNullException("entity");
            if (oldState == null) throw new ArgumentNullException("oldState");
            if (newState == null) throw new ArgumentNullException("newState");

            _entity = entity;
            _entityId = entity.ID;
            _newState = newState;
            _oldState = oldState;
        }

        public TextOnCurveSizeChangedHistoryItem(SerializationInfo info, StreamingContext context)
        {
            // The streaming context carries an object array whose second element is the Design.
            _design = (Design)((object[])context.Context)[1];
            // Only the ID and the two snapshots are read back; the entity reference is rebuilt on
            // first use.
            _entityId = (Guid)info.GetValue("_entityId", typeof(Guid));
            _oldState = (TextOnCurveSizeState)info.GetValue("_oldState", typeof(TextOnCurveSizeState));
            _newState = (TextOnCurveSizeState)info.GetValue("_newState", typeof(TextOnCurveSizeState));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The entity itself is not written; the snapshots are [Serializable] and hold only
            // points.
            info.AddValue("_entityId", _entityId);
            info.AddValue("_oldState", _oldState);
            info.AddValue("_newState", _newState);
        }

        #endregion


        /// <summary>
        /// Apply overwrites the points and position outright, so repeated undo or redo gives the
        /// same result.
        /// </summary>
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
