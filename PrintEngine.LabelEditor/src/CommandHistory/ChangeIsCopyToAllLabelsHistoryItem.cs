/*
 * Records a change to whether an entity is copied to all labels of a region, so it can be undone
 * and redone. Without a zone id, the entity is added to or removed from each label content's
 * entity list. With a zone id, the same is done inside the zone containers with that id in each
 * label content. Undo does the opposite of Redo for the stored _isCopied flag. Both then write the
 * flag into the entity's CopyToAllLabels property (inverted for Undo), but only when the entity
 * already has that boolean key.
 */
namespace PrintEngine.LabelEditor.CommandHistory
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LabelEditor;
    using PrintEngine.LabelPartsDB;
    using PrintEngine.UDF;

    public class ChangeIsCopyToAllLabelsHistoryItem : IHistoryItem
    {
        private readonly Region _region;
        private readonly EntityWithDynamicProperties _labelEntity;
        private readonly bool _isCopied;
        private readonly Guid? _zoneId;
        /// <summary>
        /// The label that keeps the entity when copies are removed. If the entity carries the
        /// AcrossZonesObjectCopyIdKey string key, label 0 keeps it instead.
        /// </summary>
        private readonly int _selectedLabelNumber;

        public ChangeIsCopyToAllLabelsHistoryItem(Region region, EntityWithDynamicProperties labelEntity, int selectedLabelNumber, bool isCopied, Guid? zoneID = null)
        {
            this._region = region;
            this._labelEntity = labelEntity;
            this._selectedLabelNumber = selectedLabelNumber;
            this._isCopied = isCopied;
            this._zoneId = zoneID;
        }

        public void Undo()
        {
            // A null zone id selects the plain label-content lists; any other id selects the zone
            // containers with that id.
            var zoneId = _zoneId;
            if (zoneId == null)
            {
                if (this._isCopied)
                {
                    this.removeContents();
                }
                else
                {
                    this.addContents();
                }

                if (this._labelEntity.ContainsBooleanPropertyKey("CopyToAllLabels"))
                {
                    // Undo writes the inverse of the recorded state, so after undoing a copy the
                    // property reads false.
                    this._labelEntity.SetProperty("CopyToAllLabels", !this._isCopied);
                }
            }
            else
            {
                if (this._isCopied)
                {
                    this.removeContentsLineMode();
                }
                else
                {
                    this.addContentsLineMode();
                }

                if (this._labelEntity.ContainsBooleanPropertyKey("CopyToAllLabels"))
                {
                    this._labelEntity.SetProperty("CopyToAllLabels", !this._isCopied);
                }
            }

        }

        public void Redo()
        {
            var zoneId = _zoneId;

            if (zoneId == null)
            {
                if (this._isCopied)
                {
                    this.addContents();
                }
                else
                {
                    this.removeContents();
                }

                if (this._labelEntity.ContainsBooleanPropertyKey("CopyToAllLabels"))
                {
                    this._labelEntity.SetProperty("CopyToAllLabels", this._isCopied);
                }
            }
            else
            {
                if (this._isCopied)
                {
                    this.addContentsLineMode();
                }
                else
                {
                    this.removeContentsLineMode();
                }

                if (this._labelEntity.ContainsBooleanPropertyKey("CopyToAllLabels"))
                {
                    this._labelEntity.SetProperty("CopyToAllLabels", this._isCopied);
                }
            }

        }

        private void removeContents()
        {
            // Example: the selected label is 3, the entity sits in labels 1 to 4, and it has no
            // AcrossZonesObjectCopyIdKey key. It is removed from labels 1, 2 and 4 and stays on
            // label 3. With that key, only label 0 keeps it.
            var entityKey = _labelEntity.ContainsStringPropertyKey("AcrossZonesObjectCopyIdKey") ? 0 : _selectedLabelNumber;
            foreach (LabelContent labelContent in this._region.LabelContents)
            {
                if (labelContent.LabelEntities.Contains(this._labelEntity) && labelContent.LabelNumber != entityKey)
                {
                    labelContent.LabelEntities.Remove(this._labelEntity);
                }
            }
        }

        private void removeContentsLineMode()
        {
            var entityKey = _labelEntity.ContainsStringPropertyKey("AcrossZonesObjectCopyIdKey") ? 0 : _selectedLabelNumber;
            foreach (LabelContent content in _region.LabelContents)
            {
                // The keeping label is skipped as a whole, so its zone containers still hold the
                // entity.
                if (content.LabelNumber == entityKey)
                {
                    continue;
                }
                foreach (var containerEntity in content.LabelEntities.Where(x => x is ZoneContainerEntity container && container.ZoneId == _zoneId))
                {
                    (containerEntity as ZoneContainerEntity).RemoveLabelEntity(_labelEntity);
                }
            }
        }

        private void addContents()
        {
            foreach (LabelContent labelContent in this._region.LabelContents)
            {
                // The Contains check stops a second copy going into a label that already holds the
                // entity, including the label it was copied from.
                if (!labelContent.LabelEntities.Contains(this._labelEntity))
                {
                    labelContent.LabelEntities.Add(this._labelEntity);
                }
            }
        }

        private void addContentsLineMode()
        {
            foreach (var content in _region.LabelContents)
            {
                // No label is skipped here, unlike removal; the Contains check alone stops a
                // container that already holds the entity from getting it twice.
                foreach (var containerEntity in content.LabelEntities.Where(x => x is ZoneContainerEntity container && container.ZoneId == _zoneId))
                {
                    if (!(containerEntity as ZoneContainerEntity).LabelEntities.Contains(this._labelEntity))
                    {
                        (containerEntity as ZoneContainerEntity).AddLabelEntity(_labelEntity);
                    }
                }
            }
        }
    }
}
