/*
 * Records a vertex edit of a poly-polyline entity so that it can be undone and redone by swapping
 * in the stored polyline lists and positions. The entity is kept both as an object and as its ID.
 * After deserialization only the ID is restored, and the entity is looked up in the design passed
 * through the streaming context. Undo and Redo each clear the entity's polylines, add the stored
 * ones back, then set its position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor.CommandHistory
{
    /// <summary>
    /// Undo/Redo history item for label entities see: <see cref="IHistoryItem"/>.
    /// </summary>
    [Serializable]
    public class ModifiedByVertexHistoryItem : IHistoryItem, ISerializable, IHistoryItemEntities
    {
        /// <summary>
        /// The ID is what gets serialized; the cached entity is rebuilt from it.
        /// </summary>
        private Guid _labelEntityId;
        private Design _design;
        private EntityBase _labelEntity;

        /// <inheritdoc />
        public ReadOnlyCollection<EntityBase> Entities { get; }

        /// <summary>
        /// The label entity to which the undone action is rolled back.
        /// </summary>
        public EntityBase LabelEntity
        {
            get
            {
                if (_labelEntity == null)
                {
                    // Resolved on first use from every region's LabelEntities. Single throws when
                    // no entity, or more than one, has the ID.
                    _labelEntity = _design.Regions.SelectMany(x => x.LabelEntities).Single(x => x.ID == _labelEntityId);
                }

                return _labelEntity;
            }

            private set
            {
                _labelEntity = value;
            }
        }

        private Point PreviousPosition { get; set; }

        private Point NewPosition { get; set; }

        private List<PolyLine> PreviousPolyLines { get; set; }

        private List<PolyLine> NewPolyLines { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModifiedByVertexHistoryItem"/> class.
        /// </summary>
        /// <param name="labelEntity">Modofied label entity</param>
        /// <param name="previousPolyLines">list of old polylines</param>
        /// <param name="newPolyLines">list of new polylines</param>
        /// <param name="previousPosition">old entity position</param>
        /// <param name="newPosition">new entiity position</param>
        public ModifiedByVertexHistoryItem(EntityBase labelEntity, List<PolyLine> previousPolyLines, List<PolyLine> newPolyLines, Point previousPosition, Point newPosition)
        {
            // The entity passed in is cached directly, so this path never reads _design, which
            // stays null here.
            LabelEntity = labelEntity;
            _labelEntityId = labelEntity.ID;
            PreviousPolyLines = previousPolyLines;
            NewPolyLines = newPolyLines;
            PreviousPosition = previousPosition;
            NewPosition = newPosition;

            Entities = new ReadOnlyCollection<EntityBase>(new List<EntityBase> { LabelEntity });
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModifiedByVertexHistoryItem"/> class.
        /// </summary>
        /// <param name="info">The object containing serialized data.</param>
        /// <param name="context">The streaming context.</param>
        public ModifiedByVertexHistoryItem(SerializationInfo info, StreamingContext context)
        {
            var labelEntityId = Guid.Parse(info.GetString("LabelEntityID"));
            // The streaming context must carry an object array with the design at index 1.
            _design = (Design)((object[])context.Context)[1];
            _labelEntityId = labelEntityId;
            PreviousPosition = (Point)info.GetValue("PreviousPosition", typeof(Point));
            NewPosition = (Point)info.GetValue("NewPosition", typeof(Point));
            PreviousPolyLines = (List<PolyLine>)info.GetValue("PreviousPolyLines", typeof(List<PolyLine>));
            NewPolyLines = (List<PolyLine>)info.GetValue("NewPolyLines", typeof(List<PolyLine>));

            // Reading LabelEntity here resolves the entity at once, so the design must already
            // contain it when the item is deserialized.
            Entities = new ReadOnlyCollection<EntityBase>(new List<EntityBase> { LabelEntity });
        }

        #region System.Runtime.Serialization.ISerializable

        /// <inheritdoc />
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the entity's ID is written, not the entity itself. Positions and polyline lists
            // are written as values.
            info.AddValue("LabelEntityID", _labelEntityId);
            info.AddValue("PreviousPosition", PreviousPosition);
            info.AddValue("NewPosition", NewPosition);
            info.AddValue("PreviousPolyLines", PreviousPolyLines);
            info.AddValue("NewPolyLines", NewPolyLines);
        }

        #endregion

        #region IHistoryItem Members

        /// <summary>
        /// See <see cref="IHistoryItem.Undo"/>.
        /// </summary>
        public void Undo()
        {
            (LabelEntity as PolyPolyLineEntity).PolyLines.Clear();

            // Undo and Redo need the entity to be a PolyPolyLineEntity. Otherwise the as cast
            // yields null and the call throws NullReferenceException.
            foreach (PolyLine polyLine in PreviousPolyLines)
            {
                (LabelEntity as PolyPolyLineEntity).AddPolyLine(polyLine);
            }
            (LabelEntity as PolyPolyLineEntity).Position = PreviousPosition;
        }

        /// <summary>
        /// See <see cref="IHistoryItem.Redo"/>.
        /// </summary>
        public void Redo()
        {
            (LabelEntity as PolyPolyLineEntity).PolyLines.Clear();

            // Same steps as Undo, using the post-edit polylines and position.
            foreach (PolyLine polyLine in NewPolyLines)
            {
                (LabelEntity as PolyPolyLineEntity).AddPolyLine(polyLine);
            }
            (LabelEntity as PolyPolyLineEntity).Position = NewPosition;
        }
        #endregion
    }
}
