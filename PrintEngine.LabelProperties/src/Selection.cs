using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.UDF;

namespace PrintEngine.LabelProperties
{
    /// <summary>
    /// The entities selected on one label of the editor, with the label's size in inches.
    /// </summary>
    public class SelectedLabel
    {
        public SelectedLabel(int labelNumber, double labelWidth, double labelHeight)
        {
            LabelNumber = labelNumber;
            LabelWidth = labelWidth;
            LabelHeight = labelHeight;
            SelectedEntities = new List<EntityBase>();
        }

        public int LabelNumber { get; private set; }
        public double LabelWidth { get; private set; }
        public double LabelHeight { get; private set; }
        public List<EntityBase> SelectedEntities { get; private set; }
    }

    /// <summary>
    /// The selected labels of one region.
    /// </summary>
    public class SelectedLabelCollection : List<SelectedLabel>
    {
        public SelectedLabelCollection()
        {
        }

        public SelectedLabelCollection(Region region)
        {
            Region = region;
        }

        public Region Region { get; private set; }
    }

    /// <summary>
    /// One selected entity and the labels it was selected on.
    /// </summary>
    public class SelectedEntity
    {
        public SelectedEntity(EntityBase entity, int labelNumber, double labelWidth, double labelHeight)
        {
            Entity = entity;
            LabelNumber = labelNumber;
            LabelWidth = labelWidth;
            LabelHeight = labelHeight;
            Labels = new List<int> { labelNumber };
        }

        public EntityBase Entity { get; private set; }

        /// <summary>The numbers of the labels the entity is selected on, the first one first.</summary>
        public List<int> Labels { get; private set; }
        public int LabelNumber { get; private set; }
        public double LabelWidth { get; private set; }
        public double LabelHeight { get; private set; }
    }

    /// <summary>
    /// Property changes made through the selection: the entities, and for each its properties
    /// before and after.
    /// </summary>
    public class AppChangedPropertiesEventArgs : EventArgs
    {
        public AppChangedPropertiesEventArgs(IEnumerable<EntityBase> entities,
                                             IDictionary<EntityBase, IEntityProperties> previousState,
                                             IDictionary<EntityBase, IEntityProperties> newState)
        {
            Entities = entities.ToList();
            PreviousState = previousState;
            NewState = newState;
        }

        public IEnumerable<EntityBase> Entities { get; private set; }
        public IDictionary<EntityBase, IEntityProperties> PreviousState { get; private set; }
        public IDictionary<EntityBase, IEntityProperties> NewState { get; private set; }

        /// <summary>
        /// Set by a ValidateChangingPropertiesEvent handler to stop the change.
        /// </summary>
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Raised when the selection changes: the entities now selected.
    /// </summary>
    public class SelectionChangedPropertiesEventArgs : EventArgs
    {
        public SelectionChangedPropertiesEventArgs(IDictionary<EntityBase, SelectedEntity> selectedEntities)
        {
            SelectedEntities = new Dictionary<EntityBase, SelectedEntity>(selectedEntities);
        }

        /// <summary>The selected entities, each with the labels it is selected on.</summary>
        public IDictionary<EntityBase, SelectedEntity> SelectedEntities { get; private set; }
    }
}
