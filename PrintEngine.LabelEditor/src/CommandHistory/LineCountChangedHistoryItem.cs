/*
 * Records a change to a zone container's fixed line count so that it can be undone and redone. The
 * constructor keeps container snapshots from before and after the change, plus the label contents
 * that existed then. Undo and Redo each walk one snapshot list. For each snapshot they find the
 * live container in its region by zone id and container ID, set the stored line count, and sync
 * its entities from the snapshot, pausing wiremarking around the change. Each then applies the
 * same count to containers in label contents created since, adding snapshots for them to both
 * lists so that later calls cover them too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor.CommandHistory
{
    /// <summary>
    /// History item which captures the time the LINE_COUNT property is modified.
    /// </summary>
    public class LineCountChangedHistoryItem : IHistoryItemEx
    {
        /// <summary>
        /// Line counts applied by Undo and Redo. Each comes from the first container of its
        /// snapshot sequence, so one count stands for every container in the change.
        /// </summary>
        private int _previousLineCountSelection;
        private int _newLineCountSelection;
        /// <summary>
        /// Snapshot lists, matched to live containers by ID. Undo and Redo both append to them.
        /// </summary>
        private List<ZoneContainerEntity> _previousEntitiesList;
        private List<ZoneContainerEntity> _newEntitiesList;
        /// <summary>
        /// Label contents already covered. Any content missing from this list is treated as new.
        /// </summary>
        private List<LabelContent> _labelContents;

        /// <summary>
        /// The editor surface
        /// </summary>
        public IEditorSurface EditorSurface { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LineCountChangedHistoryItem" /> class.
        /// </summary>
        /// <param name="previousEntities">The previous entities.</param>
        /// <param name="newEntities">The new entities.</param>
        /// <param name="contents">The contents.</param>
        public LineCountChangedHistoryItem(IEnumerable<ZoneContainerEntity> previousEntities, IEnumerable<ZoneContainerEntity> newEntities, IEnumerable<LabelContent> contents)
        {

            // Both sequences need at least one element, since FirstOrDefault on an empty one gives
            // null and reading FixedLineCount then throws.
            _previousLineCountSelection = previousEntities.FirstOrDefault().FixedLineCount;
            _newLineCountSelection = newEntities.FirstOrDefault().FixedLineCount;
            _labelContents = contents.Distinct().ToList();

            _previousEntitiesList = previousEntities.ToList();
            _newEntitiesList = newEntities.ToList();
        }

        /// <summary>
        /// Undos this instance.
        /// </summary>
        public void Undo()
        {
            // Check for null, change was made for design mode
            var design = ((EditorSurface)this.EditorSurface).LabelDesign;
            if(_previousEntitiesList == null || design == null)
                return;

            foreach (ZoneContainerEntity previousZoneContainer in _previousEntitiesList)
            {
                Region region = previousZoneContainer.ParentRegion;
                Guid zoneId = previousZoneContainer.ZoneId;

                // The live container is the one in the snapshot's region and zone that has the
                // snapshot's ID. Snapshots without a match are skipped.
                var newZoneContainer = region.GetZoneContainers(zoneId).Where(z => z.ID == previousZoneContainer.ID).FirstOrDefault();
                if (newZoneContainer != null)
                {
                    newZoneContainer.FixedLineCount = _previousLineCountSelection;
                    // Wiremarking stops on both containers before their entities change, and
                    // restarts on both only if the snapshot was wiremarked. A live container that
                    // was wiremarked when the snapshot was not stays stopped.
                    var previousIsWiremarked = previousZoneContainer.IsWiremarked;
                    if (previousIsWiremarked) previousZoneContainer.StopWireMark(false);

                    if (newZoneContainer.IsWiremarked) newZoneContainer.StopWireMark(false);

                    // Entities are synced before renumbering and arranging, so the layout reflects
                    // the restored set.
                    SyncLabelEntities(previousZoneContainer, newZoneContainer);
                    newZoneContainer.RenumberLines();
                    newZoneContainer.ArrangeTextItems();

                    if (previousIsWiremarked)
                    {
                        previousZoneContainer.StartWireMark();
                        newZoneContainer.StartWireMark();
                    }
                }
            }

            // Check if there are any more label content that was created after undo was made
            foreach(var region in design.Regions)
            {
                foreach(var lc in region.LabelContents)
                {
                    // This content was created after the item was recorded. Each of its zone
                    // containers is captured into the redo list as it is, forced to the previous
                    // count, then captured into the undo list, so a later Redo or Undo finds
                    // snapshots for it.
                    if(!this._labelContents.Contains(lc))
                    {
                        foreach(var entity in lc.LabelEntities.OfType<ZoneContainerEntity>())
                        {
                            _newEntitiesList.Add(CreateZoneContainerCopyWithOriginalEntities(entity));
                            var wireMark = false;
                            if (entity.IsWiremarked)
                            {
                                wireMark = true;
                                entity.StopWireMark(false);
                            }
                            entity.EnforceFixedLineCount(_previousLineCountSelection);

                            if(wireMark)
                            {
                                entity.StartWireMark();
                            }
                            _previousEntitiesList.Add(CreateZoneContainerCopyWithOriginalEntities(entity));
                        }
                        // Marks the content as handled so that a later call does not capture its
                        // containers again.
                        _labelContents.Add(lc);
                    }
                }
            }
        }
        /// <summary>
        /// Redos this instance.
        /// </summary>
        public void Redo()
        {
            // Check for null, change was made for design mode
            var design = ((EditorSurface)this.EditorSurface).LabelDesign;
            if (_newEntitiesList == null || design == null)
                return;

            foreach (ZoneContainerEntity newZoneContainer in _newEntitiesList)
            {
                Region region = newZoneContainer.ParentRegion;
                Guid zoneId = newZoneContainer.ZoneId;

                var oldZoneContainer = region.GetZoneContainers(zoneId).Where(z => z.ID == newZoneContainer.ID).FirstOrDefault();
                if (oldZoneContainer != null)
                {
                    oldZoneContainer.FixedLineCount = _newLineCountSelection;
                    var newIsWiremarked = newZoneContainer.IsWiremarked;
                    if (newIsWiremarked) newZoneContainer.StopWireMark(false);

                    if (oldZoneContainer.IsWiremarked) oldZoneContainer.StopWireMark(false);

                    SyncLabelEntities(newZoneContainer, oldZoneContainer);
                    oldZoneContainer.RenumberLines();
                    oldZoneContainer.ArrangeTextItems();

                    if (newIsWiremarked)
                    {
                        newZoneContainer.StartWireMark();
                        oldZoneContainer.StartWireMark();
                    }
                }
            }

            // Check if there are any more label content that was created after undo was made
            foreach (var region in design.Regions)
            {
                foreach (var lc in region.LabelContents)
                {
                    // Mirrors the Undo step: the pre-change state goes into the undo list and the
                    // post-change state into the redo list, with the new count enforced between
                    // them.
                    if (!this._labelContents.Contains(lc))
                    {
                        foreach (ZoneContainerEntity entity in lc.LabelEntities.OfType<ZoneContainerEntity>())
                        {
                            _previousEntitiesList.Add(CreateZoneContainerCopyWithOriginalEntities(entity));
                            var wireMark = false;
                            if (entity.IsWiremarked)
                            {
                                wireMark = true;
                                entity.StopWireMark(false);
                            }
                            entity.EnforceFixedLineCount(_newLineCountSelection);

                            if (wireMark)
                            {
                                entity.StartWireMark();
                            }
                            _newEntitiesList.Add(CreateZoneContainerCopyWithOriginalEntities(entity));
                        }
                        _labelContents.Add(lc);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a snapshot: a copy of the container without entities, then filled with the items
        /// enumerated from the original. Keeping the original ID, which is the default, is what
        /// lets Undo and Redo find the live container again.
        /// </summary>
        private ZoneContainerEntity CreateZoneContainerCopyWithOriginalEntities(ZoneContainerEntity entityToCopy, bool copyContainerId = true)
        {
            var copy = entityToCopy.CreateCopyWithoutEntities();
            if (copyContainerId)
            {
                copy.ID = entityToCopy.ID;
            }
            // Every item in the source's LabelEntities must be a RichTextEntity, or the foreach
            // cast throws InvalidCastException.
            foreach (RichTextEntity copiedRichTextEntity in entityToCopy.LabelEntities)
            {
                copy.LabelEntities.Add(copiedRichTextEntity);
            }

            return copy;
        }

        /// <summary>
        /// Matches the target's entities to the source's by comparing counts first. With source 3
        /// and target 5, diff is -2 and target entities absent from the source are removed. With
        /// more in the source, the missing ones are added through AddLabelEntity. Equal counts
        /// change nothing, even when the members differ.
        /// </summary>
        private void SyncLabelEntities(ZoneContainerEntity sourceContainer, ZoneContainerEntity targetContainer)
        {
            int diff = sourceContainer.LabelEntities.Count - targetContainer.LabelEntities.Count;
            if (diff < 0)
            {
                var itemsToRemove = targetContainer.LabelEntities.Where(e => !sourceContainer.LabelEntities.Contains(e)).ToList();
                foreach (EntityBase e in itemsToRemove)
                {
                    targetContainer.LabelEntities.Remove(e);
                }
            }
            else if (diff > 0)
            {
                var itemsToAdd = sourceContainer.LabelEntities.Where(e => !targetContainer.LabelEntities.Contains(e)).ToList();
                foreach (EntityBase e in itemsToAdd)
                {
                    targetContainer.AddLabelEntity(e);
                }
            }

        }
    }
}
