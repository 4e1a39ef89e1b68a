/*
 * RemovedContent groups entities taken out of one label, each with an optional zone id, plus row
 * data keyed by Guid. Instances compare by label number so collections of them can be sorted.
 */
using System;
using System.Collections.Generic;

namespace PrintEngine.UDF
{
    public class RemovedContent : IComparable
    {
        public Int32 LabelNumber {get; private set;}
        public IList<RemovedEntity> LabelEntities { get; private set; }
        public IDictionary<Guid, object[]> BoundRowsData { get; private set; }

        public RemovedContent(Int32 labelNumber)
        {
            LabelNumber = labelNumber;
            LabelEntities = new List<RemovedEntity>();
            BoundRowsData = new Dictionary<Guid, object[]>();
        }

        public int CompareTo(object removedContent)
        {
            RemovedContent removedContentEntity = removedContent as RemovedContent;
            // Null or non-RemovedContent arguments return 1, placing this instance after them.
            if (removedContentEntity == null) return 1;

            if (LabelNumber < removedContentEntity.LabelNumber) return -1;
            if (LabelNumber == removedContentEntity.LabelNumber) return 0;
            return 1;
        }
    }

    public class RemovedEntity
    {
        public EntityBase Entity { get; private set; }
        /// <summary>
        /// Null when the entity had no zone. Unlike Entity, it can be changed after construction.
        /// </summary>
        public Guid? ZoneId { get; set; }

        public RemovedEntity(EntityBase entity, Guid? zoneId)
        {
            Entity = entity;
            ZoneId = zoneId;
        }
    }
}
