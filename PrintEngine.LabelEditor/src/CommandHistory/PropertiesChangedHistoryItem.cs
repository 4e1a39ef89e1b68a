/*
 * Records a property edit on a set of entities as two snapshots, before and after, keyed by entity
 * id, and reapplies one of them on Undo or Redo. Each apply goes through IEntityProperties.ApplyTo
 * and then refreshes rich-text zones, barcode human-readable values, shapes and the selection
 * properties. In line mode with duplicate ends, a separate mirror path applies the snapshot to
 * each entity and its mirror-linked partners instead. Serialization stores only ids, snapshots and
 * affected label numbers. The deserializing constructor takes the editor surface and design from
 * the streaming context so it can find the entities again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using PrintEngine.LabelEditor.Shapes;
using PrintEngine.LabelProperties;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor.CommandHistory
{
    /// <summary>
    /// Every field is NonSerialized because ISerializable is implemented by hand, so GetObjectData
    /// and the serialization constructor decide what is written.
    /// </summary>
    [Serializable]
    public class PropertiesChangedHistoryItem : IHistoryItemEx, IHistoryAffectedLabels, ISerializable
    {

        /// <summary>
        /// Set only by the serialization constructor; it is the fallback for finding entities by
        /// id.
        /// </summary>
        [NonSerialized]
        private readonly Design _design;
        [NonSerialized]
        private readonly Guid[] _entitiesIds;
        /// <summary>
        /// Snapshots are keyed by ID rather than by entity reference so they survive serialization
        /// and can be matched to entities found again in the design.
        /// </summary>
        [NonSerialized]
        private readonly IDictionary<Guid, IEntityProperties> _previousState;
        [NonSerialized]
        private readonly IDictionary<Guid, IEntityProperties> _newState;
        /// <summary>
        /// Label numbers touched by the edit, reported through IHistoryAffectedLabels.
        /// </summary>
        [NonSerialized]
        private readonly int[] _affectedLabels;
        [NonSerialized]
        private EntityBase[] _entities;
        [NonSerialized]
        private IEditorSurface _editorSurface;

        /// <summary>
        /// The dictionaries are rekeyed from entity to ID, and ToDictionary throws if two keys
        /// share an ID.
        /// </summary>
        public PropertiesChangedHistoryItem(IEditorSurface editorSurface, IEnumerable<EntityBase> entities,
            IDictionary<EntityBase, IEntityProperties> previousState, IDictionary<EntityBase, IEntityProperties> newState)
        {
            _editorSurface = editorSurface;
            _entities = entities.ToArray();
            _entitiesIds = _entities.Select(x => x.ID).ToArray();
            _previousState = previousState.ToDictionary(x => x.Key.ID, x => x.Value);
            _newState = newState.ToDictionary(x => x.Key.ID, x => x.Value);
            _affectedLabels = entities.GetLabelNumbers().ToArray();
        }

        public PropertiesChangedHistoryItem(SerializationInfo info, StreamingContext context)
        {
            // The streaming context must carry an object array holding an EditorSurface first and
            // the Design second, or these casts throw.
            _editorSurface = (EditorSurface)((object[])context.Context)[0];
            _design = (Design)((object[])context.Context)[1];
            _entitiesIds = (Guid[])info.GetValue("EntityIds", typeof(Guid[]));
            Dictionary<Guid, IEntityProperties> previousState = new Dictionary<Guid, IEntityProperties>();
            Dictionary<Guid, IEntityProperties> newState = new Dictionary<Guid, IEntityProperties>();
            foreach (var id in _entitiesIds)
            {
                // Entry names are the id string plus a fixed suffix, matching those written in
                // GetObjectData, and every id must have both entries.
                var previousProperty = (IEntityProperties)info.GetValue(id.ToString() + "previousStateProperties", typeof(IEntityProperties));
                previousState.Add(id, previousProperty);
                var newProperty = (IEntityProperties)info.GetValue(id.ToString() + "newStateProperties", typeof(IEntityProperties));
                newState.Add(id, newProperty);
            }
            _previousState = previousState;
            _newState = newState;
            _affectedLabels = (int[])info.GetValue("AffectedLabels", typeof(int[]));
            // Ids missing from the design are dropped, so _entities can be shorter than
            // _entitiesIds.
            _entities = GetEntitiesByIds();
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("EntityIds", _entitiesIds);
            foreach (var id in _entitiesIds)
            {
                // Both snapshots must hold every id in _entitiesIds, or the indexer throws while
                // serializing.
                info.AddValue(id.ToString() + "previousStateProperties", _previousState[id]);
                info.AddValue(id.ToString() + "newStateProperties", _newState[id]);
            }
            info.AddValue("AffectedLabels", _affectedLabels);
        }

        #region Implementation of IHistoryItem
        public ReadOnlyCollection<EntityBase> Entities
        {
            get
            {
                // Entities are resolved lazily: an empty list is looked up by id again on each
                // read, and if it is still empty an empty collection is returned rather than null.
                if (_entities == null || _entities.Length == 0) _entities = GetEntitiesByIds();
                if(_entities == null || _entities.Length == 0)
                {
                    return new ReadOnlyCollection<EntityBase>(new EntityBase[0]);
                }
                return new ReadOnlyCollection<EntityBase>(_entities);
            }
        }

        public IEditorSurface EditorSurface
        {
            get { return _editorSurface; }
            set { _editorSurface = value; }
        }

        public void Undo()
        {
            // In mirrored line mode the mirror path does the whole undo and the normal path is
            // skipped.
            if (UndoMirrorEntities())
            {
                return;
            }
            var modifiedEntities = new List<EntityBase>();
            // The id lookup covers the held entities plus the members of any groups among them, so
            // a grouped child's snapshot reaches the live child.
            var allEntities = GetAllEntities().ToDictionary(x => x.ID);
            foreach (var previousState in _previousState)
            {
                var properties = previousState.Value;
                EntityBase entity;
                if (!allEntities.TryGetValue(previousState.Key, out entity))
                {
                    // Ids not in the lookup are searched in the design; the loop returns at the
                    // first id found nowhere, which leaves later snapshots unapplied and skips the
                    // refresh below.
                    entity = _design.Find(previousState.Key);
                    if (entity == null) return;
                }
                properties.ApplyTo(entity);
                UpdateLineModeItems(entity);
                modifiedEntities.Add(entity);
                BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntities(entity);
            }

            // In line mode the batch notification is skipped; rich text inside a zone has already
            // been notified by UpdateLineModeItems.
            if (!_editorSurface.IsLineMode)
            {
                _editorSurface.NotifyShapesOfPropertyChange(modifiedEntities);
            }
            _editorSurface.SelectionProperties.Reload();
        }

        public void Redo()
        {
            var modifiedEntities = new List<EntityBase>();
            var allEntities = GetAllEntities().ToDictionary(x => x.ID);
            // Same steps as Undo, applying the new state, with the mirror path taken first.
            if (ApplyMirrorEntities(_newState))
            {
                return;
            }
            foreach (var previousState in _newState)
            {
                var properties = previousState.Value;
                EntityBase entity;
                if (!allEntities.TryGetValue(previousState.Key, out entity))
                {
                    entity = _design.Find(previousState.Key);
                    if (entity == null) return;
                }
                properties.ApplyTo(entity);
                UpdateLineModeItems(entity);
                modifiedEntities.Add(entity);
                BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntities(entity);
            }
            if (!_editorSurface.IsLineMode)
            {
                _editorSurface.NotifyShapesOfPropertyChange(modifiedEntities);
            }
            
            _editorSurface.SelectionProperties.Reload();
        }

        #endregion

        #region Implementation of IHistoryAffectedLabels
        IEnumerable<int> IHistoryAffectedLabels.GetAffectedLabels()
        {
            return _affectedLabels;
        }
        #endregion

        /// <summary>
        /// Returns the held entities plus the direct members of each group among them, without
        /// duplicates. For example, [G, T] where G holds [A, B] gives [G, T, A, B]; nested groups
        /// are expanded one level only.
        /// </summary>
        private EntityBase[] GetAllEntities()
        {
            if (_entities == null || _entities.Length == 0) return new EntityBase[0];
            var modifiedEntities = _entities.ToList();
            foreach (var groupEntity in _entities.OfType<GroupEntity>())
            {
                modifiedEntities.AddRange(groupEntity.EntityList);
            }
            return modifiedEntities.Distinct().ToArray();
        }

        /// <summary>
        /// Looks up each stored id in the design and skips ids that no longer exist.
        /// </summary>
        private EntityBase[] GetEntitiesByIds()
        {
            if (_entitiesIds == null || _entitiesIds.Length == 0) return new EntityBase[0];
            var list = new List<EntityBase>();
            foreach (var id in _entitiesIds)
            {
                var entity = this._design.Find(id);
                if (entity != null) list.Add(entity);
            }
            return list.ToArray();
        }

        private bool UndoMirrorEntities()
        {
            return ApplyMirrorEntities(_previousState);
        }

        /// <summary>
        /// Returns false and changes nothing unless an editor surface is set and it is in line mode
        /// with duplicate ends. Otherwise it applies the given snapshot and returns true, which
        /// tells Undo and Redo to skip their normal path.
        /// </summary>
        private bool ApplyMirrorEntities(IDictionary<Guid, IEntityProperties> state)
        {
            if (_editorSurface != null)
            {
                if (_editorSurface.IsLineMode && _editorSurface.IsDuplicateEnds)
                {
                    EntityBase[] entities = GetAllEntities();
                    // Apply to the linked entities that are not part of this item first, then the entity itself
                    foreach (var entity in entities)
                    {
                        var linkedEntities = _editorSurface.ActiveRegion.GetAllMirrorLinkedEntities(entity);
                        IEntityProperties property = null;
                        // An entity with no snapshot in this state gets a null property, so it is
                        // not changed and does not change its partners.
                        state.TryGetValue(entity.ID, out property);
                        var updateNeeded = false;
                        // Partners that belong to this item are skipped, because their own
                        // snapshot is applied when the loop reaches them.
                        foreach (var linkedEntity in linkedEntities)
                        {
                            // A partner takes the primary's state, so both ends end up
                            // the same.
                            if (!entities.Contains(linkedEntity) && property != null)
                            {
                                property.ApplyTo(linkedEntity);
                                UpdateLineModeItems(linkedEntity);
                                updateNeeded = true;
                            }
                        }

                        if (property != null)
                        {
                            property.ApplyTo(entity);
                            UpdateLineModeItems(entity);
                        }

                        if (updateNeeded)
                        {
                            _editorSurface.NotifyShapesOfPropertyChange(linkedEntities);
                        }

                        // Reload runs once per entity, including entities with no snapshot.
                        _editorSurface.SelectionProperties.Reload();
                    }


                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only rich text that has a parent zone container is refreshed; other entities return at
        /// once.
        /// </summary>
        private void UpdateLineModeItems(EntityBase entity)
        {
            RichTextEntity richText = entity as RichTextEntity;

            if (richText == null)
                return;

            ZoneContainerEntity zoneContainer = richText.ParentZoneContainer;

            if (zoneContainer != null)
            {
                // Every entity in the zone is notified, not only the edited one.
                _editorSurface.NotifyShapesOfPropertyChange(zoneContainer.LabelEntities);

                if (zoneContainer.IsWiremarked)
                {
                    if (_editorSurface != null)
                    {
                        _editorSurface.NotifyShapesOfPropertyChange(new[] { richText });
                    }

                    // Refresh the wiremarks so that the lengths/angles/etc are up-to-date
                    zoneContainer.StopWireMark(false);
                    zoneContainer.StartWireMark();
                }

                // These run for every zone container, wiremarked or not, after any wiremark
                // refresh.
                zoneContainer.AddRemoveLinesToStackedText(false);
                zoneContainer.ArrangeTextItems();
            }
        }
    }
}
