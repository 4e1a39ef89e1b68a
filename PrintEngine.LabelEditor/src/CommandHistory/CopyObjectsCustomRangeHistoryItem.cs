using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PrintEngine.DataProviders;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor.CommandHistory
{
    /// <summary>
    /// A history item for the copy objects behavior.
    /// </summary>
    public class CopyObjectsCustomRangeHistoryItem : IHistoryItem, IHistoryAffectedLabels, IHistoryItemEntities
    {
        private readonly Region region;
        private readonly EntityBase labelEntity;
        private readonly Guid? zoneId;
        private readonly int[] labelNumbers;

        /// <inheritdoc />
        public ReadOnlyCollection<EntityBase> Entities { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CopyObjectsCustomRangeHistoryItem"/> class. 
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="labelEntity">The label entity.</param>
        /// <param name="labelNumbers">The label numbers.</param>
        public CopyObjectsCustomRangeHistoryItem(Region region, EntityBase labelEntity, int[] labelNumbers)
        {
            this.region = region;
            this.labelEntity = labelEntity;
            this.labelNumbers = labelNumbers;
            this.zoneId = region.LabelContents.FindZoneIdByLabelEntity(labelEntity);
            Entities = new ReadOnlyCollection<EntityBase>(new List<EntityBase> { labelEntity });
        }

        /// <summary>
        /// Ctrl + Z - Undos this instance.
        /// </summary>
        public void Undo()
        {
            if (this.zoneId.HasValue)
            {
                // In a zone, only this zone's copies under the same parent are removed. Outside a
                // zone, the entity is removed from all zones.
                this.region.RemoveLabelEntity(this.labelEntity, this.labelNumbers, this.zoneId.Value, removeAllZones: false, removeUnderSameParent: true);
            }
            else
            {
                this.region.RemoveLabelEntity(this.labelEntity, this.labelNumbers, removeAllZones: true, removeUnderSameParent: false);
            }
        }

        /// <summary>
        /// Ctrl + Y - Redos this instance.
        /// </summary>
        public void Redo()
        {
            if (this.zoneId.HasValue)
            {
                this.region.AddLabelEntity(this.labelEntity, this.labelNumbers, this.zoneId.Value);

                // After adding label entities to the zone content with different cords, 
                // requires repopulation of the entities to change the parent. Parent is used to locate the zone container on the design
                foreach (int labelNumber in this.labelNumbers)
                {
                    // The zone container is fetched with the flag set to true for every label
                    // number, because the children's Parent was set during the add and has to be
                    // reset to the container actually found.
                    var zoneContainer = this.region.GetZoneContainer(this.zoneId.Value, labelNumber, true);
                    foreach (RichTextEntity entity in zoneContainer.LabelEntities)
                    {
                        // The cast to RichTextEntity throws if the zone container holds any other
                        // entity type.
                        entity.Parent = zoneContainer;
                    }
                }
            }
            else
            {
                this.region.AddLabelEntity(this.labelEntity, this.labelNumbers);
            }

            // Duplicate lines left by re-adding the copies are cleared, just as Undo in the remove
            // item does after re-adding content.
            LabelContentHelper.DeleteDuplicateLines(this.region, new[] { this.labelEntity });
        }

        IEnumerable<int> IHistoryAffectedLabels.GetAffectedLabels()
        {
            return this.labelNumbers;
        }
    }
}
