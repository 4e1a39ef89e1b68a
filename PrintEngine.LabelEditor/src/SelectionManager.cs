/*
 * Tracks which entities are selected on which label, storing each selection as a region and entity
 * pair in lists keyed by label number. Internal methods add or remove selections and flag every
 * watcher on the stack. Watchers are pushed by BeginWatchingChanges and popped by
 * EndWatchingChanges. When the last watcher is popped after a change, the editor surface's
 * OnSelectionChanged runs. Selections are matched with == on both entity and region, except in
 * ReplaceSelectedLabelEntity, which matches by ID, and DeselectEntitiesOnAllLabels, which uses a
 * set's equality. The public deselect method requires an open watcher.
 */
namespace PrintEngine.LabelEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PrintEngine.UDF;

    /// <summary>
    /// Provides methods to manage entity selections on labels.
    /// </summary>
    public class SelectionManager
    {
        /// <summary>
        /// Represents an entity selection.
        /// </summary>
        internal class EntitySelection
        {
            /// <summary>
            /// Gets or sets the region that holds the entity.
            /// </summary>
            /// <value>
            /// The region.
            /// </value>
            internal Region Region { get; set; }

            /// <summary>
            /// Gets or sets the selected entity on the label.
            /// </summary>
            /// <value>
            /// The entity.
            /// </value>
            internal EntityBase Entity { get; set; }
        }

        /// <summary>
        /// Keyed by label number, kept in ascending key order, which
        /// AdjustSelectionListForInsertedLabel relies on. A label without an entry has no
        /// selections, but a list can stay in place after it has been emptied.
        /// </summary>
        private SortedList<int, List<EntitySelection>> EntitySelectionLists { get; set; }

        /// <summary>
        /// All watchers on the stack are flagged on any change. Only popping the last one raises
        /// the notification.
        /// </summary>
        private Stack<SelectionChangedWatcher> Watchers { get; set; }

        private EditorSurface EditorSurface { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionManager"/> class.
        /// </summary>
        public SelectionManager(EditorSurface editor)
        {
            this.EditorSurface = editor;
            this.EntitySelectionLists = new SortedList<int, List<EntitySelection>>();
            this.Watchers = new Stack<SelectionChangedWatcher>();
        }

        /// <summary>
        /// Determines whether an entity is selected on the specified label
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="labelNumber">The label number.</param>
        /// <param name="region">The region the label belongs to.</param>
        /// <returns>
        ///   <c>true</c> if the entity is selected on the label; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">entity
        /// or
        /// region</exception>
        /// <exception cref="ArgumentOutOfRangeException">labelNumber</exception>
        public bool IsEntitySelectedOnLabel(EntityBase entity, int labelNumber, Region region)
        {
            // Null entity or region throws ArgumentNullException and a negative label number
            // throws ArgumentOutOfRangeException. Label 0 is valid.
            ValidateArguments(entity, labelNumber, region);

            List<EntitySelection> list;
            // A label never selected on has no list, which means nothing is selected there.
            if (!this.EntitySelectionLists.TryGetValue(labelNumber, out list))
            {
                return false;
            }

            foreach (var sel in list)
            {
                if (sel.Region == region && sel.Entity == entity)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Deselects a label entity publicly with validation
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="labelNumber">The label number.</param>
        /// <param name="region">The region the label belongs to.</param>
        /// <exception cref="ArgumentNullException">region</exception>
        /// <exception cref="ArgumentOutOfRangeException">labelNumber</exception>
        /// <exception cref="System.InvalidOperationException">You must be using a SelectionWatcher to use the public interface</exception>
        public void DeselectLabelEntityEx(EntityBase entity, int labelNumber, Region region)
        {
            // An open watcher is required so that the change is reported when the watcher closes.
            if (this.Watchers.Count == 0)
            {
                throw new InvalidOperationException("You must be using a SelectionWatcher to use the public interface");
            }

            this.DeselectLabelEntity(entity, labelNumber, region);
        }

        /// <summary>
        /// Replaces all selected entities that have the same ID as the new entity
        /// </summary>
        /// <param name="newEntity">The new entity</param>
        /// <param name="region">The region the labels belongs to.</param>
        /// <exception cref="ArgumentNullException">entity or region</exception>
        public void ReplaceSelectedLabelEntity(EntityBase newEntity, Region region)
        {
            // Entities are matched by ID, not by instance, so a rebuilt entity replaces its older
            // instance on every label in the region. Each match stores its own clone. Watchers are
            // not flagged here.
            this.ValidateArguments(newEntity, region);

            foreach (var list in this.EntitySelectionLists.Values.ToList())
            {
                foreach (var sel in list.ToList())
                {
                    if (sel.Entity.ID == newEntity.ID && sel.Region == region)
                    {
                        // Since this is a new entity, be sure we have a copy of it
                        sel.Entity = newEntity.Clone();
                    }
                }
            }
        }

        /// <summary>
        /// Watches the changes.
        /// </summary>
        /// <returns></returns>
        public IDisposable WatchChanges()
        {
            return new SelectionChangedWatcher(this);
        }

        internal void SelectLabelEntity(EntityBase entity, int labelNumber, Region region)
        {
            ValidateArguments(entity, labelNumber, region);

            List<EntitySelection> list;
            if (!this.EntitySelectionLists.TryGetValue(labelNumber, out list))
            {
                list = new List<EntitySelection>();
                this.EntitySelectionLists.Add(labelNumber, list);
            }

            // Selecting an entity that is already selected is a no-op and flags no watcher.
            var entitySelection = list.Where(x => x.Entity == entity && x.Region == region).FirstOrDefault();
            if (entitySelection == null)
            {
                list.Add(new EntitySelection() { Entity = entity, Region = region });

                this.NotifyWatcherSelectionChanged();
            }
        }

        internal void DeselectLabelEntity(EntityBase entity, int labelNumber, Region region)
        {
            ValidateArguments(entity, labelNumber, region);

            List<EntitySelection> list;
            if (!this.EntitySelectionLists.TryGetValue(labelNumber, out list))
            {
                return;
            }

            // Watchers are flagged whenever the list is non-empty, even if RemoveAll found nothing
            // to remove.
            if (list.Count > 0)
            {
                list.RemoveAll(x => x.Entity == entity && x.Region == region);

                this.NotifyWatcherSelectionChanged();
            }
        }

        internal void DeselectAllEntitiesOnLabel(int labelNumber, Region region)
        {
            ValidateArguments(labelNumber);

            List<EntitySelection> list;
            if (!this.EntitySelectionLists.TryGetValue(labelNumber, out list))
            {
                return;
            }

            // A null region clears the whole label and drops its key. Otherwise only that region's
            // selections go and the key remains, even if its list becomes empty. Watchers are
            // flagged in both cases, even when nothing was removed.
            if (region == null)
            {
                list.Clear();
                this.EntitySelectionLists.Remove(labelNumber);

                this.NotifyWatcherSelectionChanged();
            }
            else
            {
                list.RemoveAll(x => x.Region == region);

                this.NotifyWatcherSelectionChanged();
            }
        }

        internal void DeselectEntityOnAllLabels(EntityBase entity, Region region)
        {
            this.ValidateArguments(entity, region);

            // Snapshots are iterated because selections are removed inside the loop. Watchers are
            // flagged once per removed selection.
            foreach (var list in this.EntitySelectionLists.Values.ToList())
            {
                foreach (var sel in list.ToList())
                {
                    if (sel.Entity == entity && sel.Region == region)
                    {
                        list.Remove(sel);

                        this.NotifyWatcherSelectionChanged();
                    }
                }
            }
        }

        internal void DeselectEntitiesOnAllLabels(IEnumerable<EntityBase> entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            bool changed = false;

            // The set gives fast membership tests and matches entities in any region. Watchers are
            // flagged at most once, and only if something was removed.
            var fastLookUp = new HashSet<EntityBase>(entities);

            foreach (var list in this.EntitySelectionLists.Values.ToArray())
            {
                foreach (var sel in list.ToArray())
                {
                    if (fastLookUp.Contains(sel.Entity))
                    {
                        list.Remove(sel);
                        changed = true;
                    }
                }
            }

            if (changed)
            {
                this.NotifyWatcherSelectionChanged();
            }
        }

        internal void ClearSelection()
        {
            // Whether anything was selected is checked before clearing, so an already empty
            // selection flags no watcher.
            var changed = this.EntitySelectionLists.Any(x => x.Value.Any());

            this.EntitySelectionLists.Clear();

            if (changed)
            {
                this.NotifyWatcherSelectionChanged();
            }
        }

        internal bool IsEntitySelectedOnAnyLabels(EntityBase entity, Region region)
        {
            this.ValidateArguments(entity, region);

            foreach (var list in this.EntitySelectionLists.Values.ToList())
            {
                foreach (var sel in list.ToList())
                {
                    if (sel.Entity == entity && sel.Region == region)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        internal int GetSelectionCountOnLabel(int labelNumber, Region region)
        {
            ValidateArguments(labelNumber, region);

            List<EntitySelection> list = null;
            if (!this.EntitySelectionLists.TryGetValue(labelNumber, out list))
            {
                return 0;
            }

            // Only selections in the given region count. A label with no list gives 0.
            return list.Count(x => x.Region == region);
        }

        internal IEnumerable<EntityBase> GetSelectedEntitiesOnLabel(int labelNumber, Region region)
        {
            ValidateArguments(labelNumber, region);

            List<EntitySelection> list = null;
            if (!this.EntitySelectionLists.TryGetValue(labelNumber, out list))
            {
                // The query returned below is lazy, so it reflects the list as it is when
                // enumerated, not when this method returns.
                return new List<EntityBase>();
            }

            return list.Where(x => x.Region == region).Select(x => x.Entity);
        }

        /// <summary>
        /// Gets the selected entities.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <returns>The list of selected entities.</returns>
        /// <exception cref="ArgumentNullException">region</exception>
        public IEnumerable<EntityBase> GetSelectedEntities(Region region)
        {
            if (region == null)
            {
                throw new ArgumentNullException("region", "region cannot be null");
            }

            // Distinct collapses an entity selected on several labels into one result.
            return this.EntitySelectionLists.SelectMany(x => x.Value).Where(x => x.Region == region).Select(x => x.Entity).Distinct();
        }

        internal void AdjustSelectionListForInsertedLabel(int labelNumberToInsert)
        {
            // Keys are walked from highest to lowest and each key at or above the insert point
            // moves up by one. Going highest first means Add never meets a key that is still
            // occupied. For example, keys 1, 3 and 4 with an insert at 3 become 1, 4 and 5, and
            // the walk stops at 1.
            foreach (var kp in this.EntitySelectionLists.Reverse().ToList())
            {
                if (kp.Key < labelNumberToInsert)
                {
                    return;
                }

                this.EntitySelectionLists.Remove(kp.Key);
                this.EntitySelectionLists.Add(kp.Key + 1, kp.Value);
            }
        }

        /// <summary>
        /// Removes selections in the region whose entity is no longer in theEntities, flagging
        /// watchers once per removal.
        /// </summary>
        internal void CleanupSelectionList(List<EntityBase> theEntities, int labelNumber, Region region)
        {
            ValidateArguments(labelNumber, region);

            List<EntitySelection> list = null;
            if (!this.EntitySelectionLists.TryGetValue(labelNumber, out list))
            {
                return;
            }

            foreach (var sel in list.ToArray())
            {
                if (region == sel.Region && !theEntities.Contains(sel.Entity))
                {
                    list.Remove(sel);

                    this.NotifyWatcherSelectionChanged();
                }
            }
        }

        internal void BeginWatchingChanges(SelectionChangedWatcher watcher)
        {
            this.Watchers.Push(watcher);
        }

        internal void EndWatchingChanges()
        {
            // Pop throws InvalidOperationException if no watcher is open.
            var watcher = this.Watchers.Pop();
            // Inner watchers end silently. Since every change flags all watchers on the stack, the
            // outermost one carries changes made inside inner ones.
            if (this.Watchers.Count == 0 && watcher.SelectionChanged)
            {
                this.EditorSurface.OnSelectionChanged();
            }
        }

        private void NotifyWatcherSelectionChanged()
        {
            foreach (var watcher in this.Watchers)
            {
                watcher.SetChangedFlag();
            }
        }

        /// <summary>
        /// The validator overloads share one set of rules: null entity or region and negative label
        /// numbers are rejected.
        /// </summary>
        private static void ValidateArguments(EntityBase entity, int labelNumber, Region region)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity", "entity cannot be null");
            }

            if (region == null)
            {
                throw new ArgumentNullException("region", "region cannot be null");
            }

            if (labelNumber < 0)
            {
                throw new ArgumentOutOfRangeException("labelNumber", "labelNumber cannot be less than zero");
            }
        }

        private static void ValidateArguments(int labelNumber, Region region)
        {
            if (region == null)
            {
                throw new ArgumentNullException("region", "region cannot be null");
            }

            if (labelNumber < 0)
            {
                throw new ArgumentOutOfRangeException("labelNumber", "labelNumber cannot be less than zero");
            }
        }

        private static void ValidateArguments(int labelNumber)
        {
            if (labelNumber < 0)
            {
                throw new ArgumentOutOfRangeException("labelNumber", "labelNumber cannot be less than zero");
            }
        }

        private void ValidateArguments(EntityBase entity, Region region)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity", "entity cannot be null");
            }

            if (region == null)
            {
                throw new ArgumentNullException("region", "region cannot be null");
            }
        }
    }
}
