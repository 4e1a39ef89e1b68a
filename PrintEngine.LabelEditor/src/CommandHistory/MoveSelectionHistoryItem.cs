/*
 * Records a move of label entities as an undoable step. Each MovedEntity keeps an entity's ID with
 * its previous and new positions, and sets the entity's Position to one or the other.
 * MoveSelectionHistoryItem does this for every moved entity. When it has an editor surface, it
 * then tells the surface that the shapes changed and reloads the selection properties. After
 * deserialization, a MovedEntity has only the entity ID and finds the entity on first use by
 * searching all regions of the Design taken from the streaming context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Windows;
using PrintEngine.UDF;
using System.Collections.ObjectModel;
using PrintEngine.Logging;

namespace PrintEngine.LabelEditor.CommandHistory
{
    [Serializable()]
    public class MovedEntity : ISerializable
    {
        private Guid _labelEntityId;
        /// <summary>
        /// Set only by deserialization. Items built in code already hold the entity, so the getter
        /// does not need the design for them.
        /// </summary>
        Design _design;
        private EntityBase _labelEntity;

        private Point PreviousPosition { get; set; }
        private Point NewPosition { get; set; }

        public MovedEntity(EntityBase labelEntity, Point previousPosition, Point newPosition)
        {
            LabelEntity = labelEntity;
            _labelEntityId = labelEntity.ID;
            PreviousPosition = previousPosition;
            NewPosition = newPosition;
        }

        public MovedEntity(SerializationInfo info, StreamingContext context)
        {
            // context.Context must be an object array with the Design at index 1. The entity
            // itself is found later by the LabelEntity getter.
            var labelEntityID = Guid.Parse(info.GetString("LabelEntityID"));
            _design = (Design)((object[])(context.Context))[1];
            _labelEntityId = labelEntityID;
            PreviousPosition = new Point(info.GetDouble("PreviousPositionX"), info.GetDouble("PreviousPositionY"));
            NewPosition = new Point(info.GetDouble("NewPositionX"), info.GetDouble("NewPositionY"));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("LabelEntityID", _labelEntityId);
            info.AddValue("NewPositionX", NewPosition.X);
            info.AddValue("NewPositionY", NewPosition.Y);
            info.AddValue("PreviousPositionX", PreviousPosition.X);
            info.AddValue("PreviousPositionY", PreviousPosition.Y);
        }

        public EntityBase LabelEntity
        {
            get
            {
                if (_labelEntity == null)
                {
                    // Single throws unless exactly one entity across all regions has this ID. The
                    // entity must therefore be in the design when Undo or Redo first uses it.
                    _labelEntity = _design.Regions.SelectMany(x => x.LabelEntities)
                        .Single(x => x.ID == _labelEntityId);
                }
                return _labelEntity;

            }
            private set { _labelEntity = value; }
        }

        public void ToNewPosition()
        {
            this.LabelEntity.Position = this.NewPosition;
        }

        public void ToPreviousPosition()
        {
            this.LabelEntity.Position = this.PreviousPosition;
        }
    }

    [Serializable()]
    public class MoveSelectionHistoryItem : IHistoryItem, IHistoryItemEntities
    {
        private readonly IEnumerable<MovedEntity> movedObjects;
        /// <summary>
        /// Not serialized, so a deserialized item has a null surface, and its Undo and Redo only
        /// move the entities.
        /// </summary>
        [NonSerialized()]
        private readonly IEditorSurface editorSurface;

        public ReadOnlyCollection<EntityBase> Entities
        {
            get
            {
                return new ReadOnlyCollection<EntityBase>(new List<EntityBase>(movedObjects.Select(x => x.LabelEntity)));
            }
        }

        public MoveSelectionHistoryItem(IEnumerable<MovedEntity> movedObjects, IEditorSurface editorSurface)
        {
            // The sequence is kept as it was passed and is enumerated again by Undo, Redo and
            // Entities.
            this.movedObjects = movedObjects;
            this.editorSurface = editorSurface;
        }

        public MoveSelectionHistoryItem(MovedEntity movedObject, IEditorSurface editorSurface)
        {
            this.movedObjects = new List<MovedEntity>() { movedObject };
            this.editorSurface = editorSurface;
        }

        public void Undo()
        {
            List<EntityBase> shapes = new List<EntityBase>();

            foreach (MovedEntity movedObject in movedObjects)
            {
                movedObject.ToPreviousPosition();
                shapes.Add(movedObject.LabelEntity);
            }

            // The surface is notified only after every position has been set, with all moved
            // shapes in one call.
            if (editorSurface != null)
            {
                editorSurface.NotifyShapesOfPropertyChange(shapes);
                editorSurface.SelectionProperties.Reload();
            }
        }

        public void Redo()
        {
            List<EntityBase> shapes = new List<EntityBase>();

            foreach (MovedEntity movedObject in movedObjects)
            {
                movedObject.ToNewPosition();
                shapes.Add(movedObject.LabelEntity);
            }

            if (editorSurface != null)
            {
                editorSurface.NotifyShapesOfPropertyChange(shapes);
                editorSurface.SelectionProperties.Reload();
            }
        }
    }
}
