/*
 * Keeps the editor's undo and redo stacks and moves history items between them. Push adds a new
 * item and empties the redo stack. Undo and Redo pop items, run them, reselect the shapes they
 * touched and push them onto the opposite stack, then raise OnChanged once per call. To reselect,
 * the code gathers the entities an item changed, including those inside composite items, and uses
 * the entity now in the region when it still has contents. PushUndoStackItems and
 * PushRedoStackItems load items without clearing either stack or raising OnChanged.
 */
using PrintEngine.UDF;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrintEngine.LabelEditor.CommandHistory
{
    public class UndoHistory
    {
        private readonly Stack<IHistoryItem> undoStack;
        private readonly Stack<IHistoryItem> redoStack;
        /// <summary>
        /// Surface on which undone and redone entities are reselected.
        /// </summary>
        private EditorSurface editorSurface;

        public UndoHistory(EditorSurface editorSurface)
        {
            this.undoStack = new Stack<IHistoryItem>();
            this.redoStack = new Stack<IHistoryItem>();
            this.editorSurface = editorSurface;
        }

        public Stack<IHistoryItem> UndoStack
        {
            get { return this.undoStack; }
        }

        public Stack<IHistoryItem> RedoStack
        {
            get { return this.redoStack; }
        }

        public event EventHandler<HistoryChangeArgs> OnChanged;

        public bool CanUndo()
        {
            return this.CanUndo(1);
        }

        public bool CanRedo()
        {
            return this.CanRedo(1);
        }

        public bool CanUndo(int steps)
        {
            // Zero or negative steps give true even when the stack is empty.
            return this.undoStack.Count >= steps;
        }

        public bool CanRedo(int steps)
        {
            return this.redoStack.Count >= steps;
        }

        public void Push(IHistoryItem historyItem)
        {
            this.undoStack.Push(historyItem);

            // A new action discards everything previously undone, so it can no longer be redone.
            this.redoStack.Clear();

            this.NotifyChanged(HistoryChangeAction.Push);
        }

        public bool Undo(bool isUndoSelection)
        {
            return this.Undo(1, null, isUndoSelection);
        }

        public bool Undo(int count, ICollection<IHistoryItem> result = null, bool isUndoSelection = true)
        {
            // The count is checked first, so a request larger than the stack changes nothing and
            // returns false instead of undoing only part of the batch. A count of zero passes and
            // still raises OnChanged.
            if (count > this.undoStack.Count)
            {
                return false;
            }

            for (int i = 0; i < count; i++)
            {
                // With C on top of A, B, C and a count of 3, C, then B, then A are undone. They
                // land on the redo stack with A on top, so Redo reapplies A first.
                IHistoryItem item = this.undoStack.Pop();
                item.Undo();
                if (isUndoSelection)
                {
                    // Each item in a batch clears and redoes the selection, so only the last
                    // item's entities stay selected.
                    this.SelectEntities(item, ActionType.Undo);
                }
                this.redoStack.Push(item);

                if (result != null)
                {
                    result.Add(item);
                }
            }

            this.NotifyChanged(HistoryChangeAction.Undo);

            return true;
        }

        public bool Redo()
        {
            return this.Redo(1, null);
        }

        public bool Redo(int count, ICollection<IHistoryItem> result = null)
        {
            if (count > this.redoStack.Count)
            {
                return false;
            }

            for (int i = 0; i < count; i++)
            {
                IHistoryItem item = this.redoStack.Pop();
                item.Redo();
                // Unlike Undo, Redo always reselects the affected entities.
                this.SelectEntities(item, ActionType.Redo);
                this.undoStack.Push(item);

                if (result != null)
                {
                    result.Add(item);
                }
            }

            this.NotifyChanged(HistoryChangeAction.Redo);

            return true;
        }
    
        public void PushUndoStackItems(IEnumerable<IHistoryItem> undoItems)
        {
            foreach (var item in undoItems)
            {
                // The last item enumerated ends up on top of the stack.
                this.undoStack.Push(item);
            }
        }

        public void PushRedoStackItems(IEnumerable<IHistoryItem> undoItems)
        {
            foreach (var item in undoItems)
            {
                this.redoStack.Push(item);
            }
        }

        internal void ClearRedoStack()
        {
            this.redoStack.Clear();
            this.NotifyChanged(HistoryChangeAction.ClearRedo);
        }

        internal void ClearUndoStack()
        {
            this.undoStack.Clear();
            this.NotifyChanged(HistoryChangeAction.ClearUndo);
        }
        
        private void NotifyChanged(HistoryChangeAction action)
        {
            if (this.OnChanged != null)
            {
                this.OnChanged(this, new HistoryChangeArgs(action));
            }
        }

        private IEnumerable<EntityBase> GetEntitiesFromHistoryItem(IHistoryItem historyItem)
        {
            var entities = new List<EntityBase>();

            // Composite items are flattened recursively, and an entity reached through more than
            // one child is added only once.
            if (historyItem is CompositeHistoryItem)
            {
                var compositeHistoryItem = historyItem as CompositeHistoryItem;

                foreach (var item in compositeHistoryItem.HistoryItems)
                {
                    foreach (var entity in GetEntitiesFromHistoryItem(item))
                    {
                        if (!entities.Contains(entity))
                        {
                            entities.Add(entity);
                        }
                    }
                }
            }
            else
            {
                var historyItemWithEntities = historyItem as IHistoryItemEntities;

                if (historyItemWithEntities != null && historyItemWithEntities.Entities != null)
                {
                    foreach (var entity in historyItemWithEntities.Entities)
                    {
                        EntityBase entityToAdd = null;
                        // If the region isnt null, try to find an entity with content
                        if (entity.ParentRegion != null)
                        {
                            // Find using entity id
                            EntityBase entityWithContents = entity.ParentRegion.LabelEntities.FindLabelEntity(entity.ID);
                            entityToAdd = entityWithContents;

                            // If there are contents on the entity(e.g. not removedeleted)
                            // Use this instead of the original entity
                            if (entityWithContents == null || entityWithContents.Contents.Count() == 0)
                            {
                                // Falls back to the recorded entity when the region has no entity
                                // with that ID, or when the one it has carries no contents.
                                entityToAdd = entity;
                            }
                        }
                        else
                        {
                            // Entities with no parent region are used as recorded.
                            entityToAdd = entity;
                        }

                        // This branch does not check for duplicates, unlike the composite branch.
                        entities.Add(entityToAdd);
                    }
                }
            }

            return entities;
        }

        private IEnumerable<IShape> GetShapesForEntity(Guid ID)
        {
            foreach (var region in editorSurface.Regions)
            {
                foreach (var entity in region.LabelEntities)
                {
                    if (entity.ID == ID)
                    {
                        return editorSurface.GetShapesForEntity(entity);
                    }
                }
            }

            return null;
        }

        private enum ActionType
        {
            Undo,
            Redo,
        }

        private void SelectEntities(IHistoryItem historyItem, ActionType actionType)
        {
            EntityBase[] entities = GetEntitiesFromHistoryItem(historyItem).ToArray();
            // Distinct label numbers over all contents of all entities, sorted ascending. For
            // example, contents on labels 5, 2 and 5 give 2, 5.
            IEnumerable<int> labelSurfaces = entities.SelectMany(x => x.Contents).Select(x => x.LabelNumber).OrderBy(x => x).Distinct();

            // Clearing the current selection first means only this item's entities end up
            // selected.
            editorSurface.DeselectAllShapes();
            editorSurface.DeselectAllLabelSurfaces();

            foreach (var entity in entities)
            {
                if (entity == null)
                {
                    return;
                }

                foreach (var labelContent in entity.Contents)
                {
                    // In the multiple (grid) view, or when there is one label at most, every label is selected;
                    // otherwise only the lowest.
                    if (editorSurface.ViewType == EditorSurfaceViewType.Multiple || labelSurfaces.Count() <= 1 || labelContent.LabelNumber == labelSurfaces.First())
                    {
                        // With entities on labels 2 and 5 in single view, only label 2 is
                        // selected. In Multiple view, both are.
                        editorSurface.SelectLabelSurface(labelContent.LabelNumber);
                        editorSurface.SelectShapeOnLabel(entity.ID, labelContent.LabelNumber);
                    }
                }
            }

            return;
        }

        private void GoToLastLabelInSet(IHistoryItem historyItem)
        {
            EntityBase[] entities = GetEntitiesFromHistoryItem(historyItem).ToArray();

            int lastLabel = -1;

            foreach (var item in entities)
            {
                if (lastLabel == -1)
                {
                    lastLabel = item.Contents.MaxLabelNumber();
                }
                else if (item.Contents.MaxLabelNumber() > lastLabel)
                {
                    lastLabel = item.Contents.MaxLabelNumber();
                }
            }

            if (lastLabel != -1)
            {
                if (this.editorSurface != null)
                {
                    this.editorSurface.DeselectAllLabelSurfaces();
                    this.editorSurface.GoToLabel(lastLabel);
                }
            }
        }
    }
}
