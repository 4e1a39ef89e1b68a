/*
 * Records the removal of one entity from a chosen set of label numbers in a region, so the entity
 * can be put back and removed again. The zone holding the entity is found once at construction and
 * kept as a nullable id. Undo and Redo both use it, so the entity returns to and leaves the same
 * zone. Undo re-adds the entity to those labels and then deletes duplicate lines. The label
 * numbers are also reported as affected labels.
 */
using System.Collections.Generic;
using PrintEngine.DataProviders;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor.CommandHistory
{
    public class RemoveObjectsCustomRangeHistoryItem: IHistoryItem, IHistoryAffectedLabels, IHistoryItemEntities
    {
        private readonly Region region;
        private readonly EntityBase labelEntity;
        private readonly int[] labelNumbers;
        private readonly System.Guid? zoneId;
        private System.Collections.ObjectModel.ReadOnlyCollection<PrintEngine.UDF.EntityBase> m_entities;
        #region Implementation of IHistoryItemEntities

        public System.Collections.ObjectModel.ReadOnlyCollection<PrintEngine.UDF.EntityBase> Entities
        {
            get { return m_entities; }
        }
        #endregion

        public RemoveObjectsCustomRangeHistoryItem(Region region, EntityBase labelEntity, int[] labelNumbers)
        {
            this.region = region;
            this.labelEntity = labelEntity;
            this.labelNumbers = labelNumbers;
            // Must run while the entity is still in the region's label contents; null means no
            // zone was found.
            zoneId = region.LabelContents.FindZoneIdByLabelEntity(labelEntity);

            m_entities = new System.Collections.ObjectModel.ReadOnlyCollection<PrintEngine.UDF.EntityBase>(new List<EntityBase>() { labelEntity });
        }

        public void Undo()
        {
            region.AddLabelEntity(labelEntity, labelNumbers, zoneId);

            // Runs after the add, on just this entity, so re-adding does not leave duplicate
            // lines.
            LabelContentHelper.DeleteDuplicateLines(region, new[] { labelEntity });
        }

        public void Redo()
        {
            // With a known zone the zone-specific overload is used; without one the zone-less
            // overload is called with its own flags.
            if (zoneId.HasValue)
            {
                region.RemoveLabelEntity(labelEntity, labelNumbers, zoneId.Value, false, false);
            }
            else
                region.RemoveLabelEntity(labelEntity, labelNumbers, true,false);
        }

        #region Implementation of IHistoryAffectedLabels
        IEnumerable<int> IHistoryAffectedLabels.GetAffectedLabels()
        {
            return labelNumbers;
        }
        #endregion
    }
}
