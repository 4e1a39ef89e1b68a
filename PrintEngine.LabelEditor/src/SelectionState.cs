using PrintEngine.UDF;
using System.Collections.Generic;
namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Used to save and restore the selection state
    /// </summary>
    internal class SelectionState
    {
        /// <summary>
        /// Maps a label number to the entities selected on it. Lists are created on first use, so a
        /// label with nothing selected has no key.
        /// </summary>
        private Dictionary<int, IList<EntityBase>> Selection { get; set; }

        internal SelectionState()
        {
            this.Selection = new Dictionary<int, IList<EntityBase>>();
        }

        /// <summary>
        /// Adds an entity to the selection list.
        /// </summary>
        internal void AddSelectedEntity(int labelNumber, EntityBase entity)
        {
            IList<EntityBase> entityList = this.GetSelectionListForLabel(labelNumber);

            // Contains keeps each entity once per label even if several shapes share it, so
            // RestoreSelection does not select the same shape twice.
            if (!entityList.Contains(entity))
            {
                entityList.Add(entity);
            }
        }

        /// <summary>
        /// Updates a linked entity in the seletion to match a new split entity's ID.
        /// </summary>
        internal void UpdateSplitLinkedEntity(int labelNumber, EntityBase oldEntity, EntityBase newEntity)
        {
            IList<EntityBase> entityList = this.GetSelectionListForLabel(labelNumber);

            // Only an entity already in the selection is replaced, so splitting an unselected
            // entity never adds its new part. The new entity goes to the end of the list, and no
            // duplicate check is made.
            if (entityList.Contains(oldEntity))
            {
                entityList.Remove(oldEntity);
                entityList.Add(newEntity);
            }
        }

        /// <summary>
        /// Get the current editor selection state
        /// </summary>
        internal static SelectionState GetSelectionState(EditorSurface editor)
        {
            SelectionState state = new SelectionState();

            // Only labels on selected surfaces are recorded; labels on other surfaces keep no
            // saved selection.
            foreach (LabelSurface lSurface in editor.SelectedLabelSurfaces)
            {
                foreach (Label label in lSurface.Labels)
                {
                    foreach (IShape shape in label.SelectionGroup.Shapes)
                    {
                        state.AddSelectedEntity(label.LabelNumber, shape.LabelEntity);
                    }
                }
            }
            return state;
        }

        /// <summary>
        /// Restores a previously saved selection state in the editor.
        /// </summary>
        internal static void RestoreSelection(EditorSurface editor, SelectionState state)
        {
            foreach (int labelNumber in state.Selection.Keys)
            {
                // Every saved label number is assumed to still have a surface; a label removed
                // since the save would leave labelSurface unusable here.
                LabelSurface labelSurface = editor.GetLabelSurfaceFromLabelNumber(labelNumber);

                foreach (EntityBase entity in state.Selection[labelNumber])
                {
                    foreach (Label label in labelSurface.Labels)
                    {
                        IEnumerable<IShape> allShapes = label.GetShapes();
                        foreach (IShape shape in allShapes)
                        {
                            // If the shape is a container, restore any selection in it first
                            IShapeContainer container = shape as IShapeContainer;
                            if (container != null)
                            {
                                // Only direct children are searched, so a shape nested two
                                // containers deep is not reselected.
                                foreach (IShape cshape in container.Shapes)
                                {
                                    // Reference comparison (the object casts) bypasses any Equals
                                    // overload on EntityBase, so only the exact saved instance
                                    // matches; a split must swap instances via
                                    // UpdateSplitLinkedEntity first.
                                    if ((object)cshape.LabelEntity == (object)entity)
                                    {
                                        label.SelectTheShape(cshape);
                                    }
                                }
                            }

                            // Then select the shape itself
                            if ((object)shape.LabelEntity == (object)entity)
                            {
                                label.SelectTheShape(shape);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the list of selected entities for the supplied label number.
        /// </summary>
        private IList<EntityBase> GetSelectionListForLabel(int labelNumber)
        {
            IList<EntityBase> entityList = null;

            // If the label is not already in the dictionary, create a new list and add it to the dictionary.
            if (!this.Selection.ContainsKey(labelNumber))
            {
                entityList = new List<EntityBase>();
                this.Selection.Add(labelNumber, entityList);
            }
            else
            {
                // Get the existing list
                entityList = this.Selection[labelNumber];
            }
            return entityList;
        }
    }
}
