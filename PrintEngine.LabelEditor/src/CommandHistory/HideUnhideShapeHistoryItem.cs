using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor.CommandHistory
{
    [System.Serializable]
    public class HideUnhideEntity
    {
        public IShape Shape { get; private set; }

        public EntityBase LabelEntity { get; private set; }
        /// <summary>
        /// Gets and sets the hide state.
        /// </summary>
        private bool Hide { get; set; }        

        public HideUnhideEntity(EntityBase labelEntity, bool hide)
        {
            Shape = null;
            LabelEntity = labelEntity;
            Hide = hide;
        }

        public HideUnhideEntity(IShape shape, bool hide)
        {
            Shape = shape;
            LabelEntity = null;
            Hide = hide;
        }

        public void SetNewHide()
        {
            if (Shape != null)
            {
                var element = Shape as UIElement;
                // The second assignment overrides the first, so only the Hide == true test decides
                // the final visibility.
                element.Visibility = Hide == false ? Visibility.Collapsed : Visibility.Visible;
                element.Visibility = Hide == true ? Visibility.Collapsed : Visibility.Visible;
            }
            if (LabelEntity != null)
            {
                // The entity is hidden from the screen when Hide is true, like the shape above,
                // and the previous state is taken to be its negation.
                LabelEntity.CanShowOnScreen = !Hide;
            }
        }

        public void SetPreviousHide()
        {
            if (Shape != null)
            {
                var element = Shape as UIElement;
                // The second assignment wins here too, making the shape visible when Hide is true.
                element.Visibility = Hide == true ? Visibility.Collapsed : Visibility.Visible;
                element.Visibility = Hide == false ? Visibility.Collapsed : Visibility.Visible;
            }

            if (LabelEntity != null)
            {
                LabelEntity.CanShowOnScreen = Hide;
            }
        }
    }

    /// <summary>
    /// HideUnhideShapeHistoryItem class
    /// </summary>
    [System.Serializable]
    public class HideUnhideShapeHistoryItem : IHistoryItem, IHistoryItemEntities
    {
        #region Private members
        // Holds the list of HideUnhideEntitys.
        private readonly IEnumerable<HideUnhideEntity> _hideUnhideEntities;
        private ReadOnlyCollection<EntityBase> _entities;
        public ReadOnlyCollection<EntityBase> Entities
        {
            get { return _entities;}
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of a HideUnhideShapeHistoryItem class.
        /// </summary>
        /// <param name="shape">Gets the shape.</param>
        /// <param name="hide">True, if hide.</param>
        public HideUnhideShapeHistoryItem(IShape shape, bool hide)
        {
            _hideUnhideEntities = new List<HideUnhideEntity>() { new HideUnhideEntity(shape, hide) };
            // shape.LabelEntity is read here, so the shape must not be null.
            _entities = new ReadOnlyCollection<EntityBase>(new List<EntityBase>() {shape.LabelEntity});
        }

        /// <summary>
        /// Initializes a new instance of a HideUnhideShapeHistoryItem class.
        /// </summary>
        /// <param name="labelEntity">Gets the labelEntity.</param>
        /// <param name="hide">True, if hide.</param>
        public HideUnhideShapeHistoryItem(EntityBase labelEntity, bool hide)
        {
            _hideUnhideEntities = new List<HideUnhideEntity>() { new HideUnhideEntity(labelEntity, hide) };
            _entities = new ReadOnlyCollection<EntityBase>(new List<EntityBase>() { labelEntity });
        }

        /// <summary>
        /// Initializes a new instance of a HideUnhideShapeHistoryItem class.
        /// </summary>
        /// <param name="hideUnhideEntities">Gets the labelEntity.</param>
        /// <param name="hide">True, if hide.</param>
        public HideUnhideShapeHistoryItem(IEnumerable<EntityBase> hideUnhideEntities, bool hide)
        {
            // The wrappers are made once, so undo and redo act on the entities given now, not on
            // what the caller's sequence holds later.
            _hideUnhideEntities = hideUnhideEntities.Select(he => new HideUnhideEntity(he, hide)).ToList();
            _entities = new ReadOnlyCollection<EntityBase>(hideUnhideEntities.ToList());
        }
        #endregion

        #region IHistoryItem

        /// <summary>
        /// Performs undo for all shapes: Sets 'Hide' to its previous state.
        /// </summary>
        public void Undo()
        {
            // Each wrapper flips its own target; order does not matter since the wrappers act on
            // separate items.
            foreach (HideUnhideEntity hideEntity in _hideUnhideEntities)
            {
                hideEntity.SetPreviousHide();
            }
        }

        /// <summary>
        /// Performs redo for all shapes: Sets 'Hide' to its new state.
        /// </summary>
        public void Redo()
        {
            foreach (HideUnhideEntity hideEntity in _hideUnhideEntities)
            {
                hideEntity.SetNewHide();
            }
        }
        #endregion        
    }
}
