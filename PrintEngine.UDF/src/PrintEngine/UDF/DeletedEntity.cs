using System.Linq;
using System.Runtime.Serialization;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF;
using System;
using System.Collections.Generic;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Each instance of a deleted entity holds information about the entity itself,
    /// the depth in the label, the index of the label in the collection of label contents,
    /// and the index of the label entity in the collection of label entities.
    /// </summary>
    /// <remarks>When a variable data record is deleted from a region (such as when a 
    /// user deletes a line in a band file, the DeletedEntity is added to the region's delete collection.
    /// When a variable data record is not deleted, but extra entities within a record are deleted, 
    /// as when a user deletes an entity inside a label in a linerless design, a DeletedEntity is also used 
    /// to keep track of what was deleted, and what needs to be added when re-added.</remarks>
    [Serializable]
    public class DeletedEntity : ISerializable
    {
        private readonly Guid _labelEntityId;
        /// <summary>
        /// Only the id is serialized automatically; the entity object itself is written under its
        /// own key in GetObjectData and is otherwise reloaded from the region by id.
        /// </summary>
        [NonSerialized]
        private EntityBase _labelEntity;
        [NonSerialized]
        private readonly bool _replaceEntityWithEmpty = true;

        /// <summary>
        /// Initializes new instance of DeletedEntity class
        /// </summary>
        /// <param name="labelEntity">LabelEntity</param>
        /// <param name="region">Region</param>
        /// <param name="labelNumber">label number</param>
        public DeletedEntity(EntityBase labelEntity, Region region, int labelNumber, Guid? zoneId = null, int? lastLineOfOriginalText = null)
        {
            _labelEntity = labelEntity;
            _labelEntityId = labelEntity.ID;
            Region = region;
            LabelNumber = labelNumber;
            ZoneId = zoneId;
            LastLineOfOriginalText = lastLineOfOriginalText;
        }

        /// <summary>
        /// Initializes new instance of DeletedEntity class
        /// </summary>
        /// <param name="labelEntity">LabelEntity</param>
        /// <param name="region">Region</param>
        /// <param name="labelNumber">label number</param>
        public DeletedEntity(EntityBase labelEntity, Region region, int labelNumber, Guid? zoneId, int? lastLineOfOriginalText, bool replaceEntityWithEmptyLineOnRedo)
        {
            _labelEntity = labelEntity;
            _labelEntityId = labelEntity.ID;
            Region = region;
            LabelNumber = labelNumber;
            ZoneId = zoneId;
            LastLineOfOriginalText = lastLineOfOriginalText;
            _replaceEntityWithEmpty = replaceEntityWithEmptyLineOnRedo;
        }

        /// <summary>
        /// Initializes new instance of DeletedEntity class
        /// </summary>
        /// <param name="labelEntity">LabelEntity</param>
        /// <param name="region">Region</param>
        /// <param name="labelRange">LabelRange</param>
        public DeletedEntity(EntityBase labelEntity, Region region, LabelRange labelRange, Guid? zoneId = null, int? lastLineOfOriginalText = null)
        {
            _labelEntity = labelEntity;
            _labelEntityId = labelEntity.ID;
            Region = region;
            LabelRange = labelRange;
            ZoneId = zoneId;
            LastLineOfOriginalText = lastLineOfOriginalText;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="DeletedEntity"/> class.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        public DeletedEntity(SerializationInfo info, StreamingContext context)
        {
            var regionId = Guid.Parse(info.GetString("RegionID"));
            // The streaming context must carry an object array whose second element is the owning
            // Design. Single throws unless exactly one region matches the stored id.
            var design = (Design)((object[])context.Context)[1];
            Region = design.Regions.Single(x => x.ID == regionId);

            ZoneId = (Guid?)info.GetValue("ZoneId", typeof (Guid?));
            LabelNumber = (int)info.GetValue("LabelNumber", typeof(int));
            LabelRange = (LabelRange)info.GetValue("LabelRange", typeof(LabelRange));
            LastLineOfOriginalText = (int?)info.GetValue("LastLineOfOriginalText", typeof(int?));
            _labelEntityId = (Guid)info.GetValue("labelEntityId", typeof(Guid));
            _labelEntity = info.GetEntityBase("DeletedEntity");
            foreach (SerializationEntry entry in info)
                if (entry.Name == "ReplaceEntityWithEmpty")
                    _replaceEntityWithEmpty = (bool)entry.Value;
        }
        /// <summary>
        /// Gets the label entity.
        /// </summary>        
        public EntityBase LabelEntity
        {
            get { if (_labelEntity == null)
                        _labelEntity = Region.Find(_labelEntityId);
                return _labelEntity;
            }
        }

        /// <summary>
        /// Gets parent region
        /// </summary>
        public Region Region { get; private set; }

        /// <summary>
        /// Gets the zone id of the entity being deleted, null if not zone
        /// </summary>
        public Guid? ZoneId { get; private set; }

        /// <summary>
        /// Gets the LineNumberOfLastOriginalText of the entity being deleted, null if not zone or no wiremark, note it's
        /// different than the one from the entity as the entity changes fast
        /// </summary>
        public int? LastLineOfOriginalText { get; private set; }
        
        public int LabelNumber { get; private set; }
        
        private LabelRange LabelRange { get; set; }

        /// <summary>
        /// GetObjectData()
        /// </summary>
        /// <param name="info">SerializationInfo</param>
        /// <param name="context">StreamingContext</param>  
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("RegionID", Region.ID);
            info.AddValue("ZoneId", ZoneId);
            info.AddValue("LastLineOfOriginalText", LastLineOfOriginalText);
            info.AddValue("LabelNumber", LabelNumber);
            // LabelRange is written even when null; ContainsLabelNumber and GetLabelNumbers use
            // null to mean a single label number.
            info.AddValue("LabelRange", LabelRange);
            info.AddValue("labelEntityId", _labelEntityId);
            info.AddValue("ReplaceEntityWithEmpty", _replaceEntityWithEmpty);
            if (_labelEntity!=null)
                info.AddEntityBase("DeletedEntity", _labelEntity); 
        }

        /// <summary>
        /// Adds the entity to parent region
        /// </summary>
        public void AddEntityToRegion()
        {
            var labelNumbers = GetLabelNumbers();
            // Existing entities from the same template are removed from each label before the
            // entity is added back, so a label never holds two of them.
            if (LabelEntity.IsTemplate)
            {
                foreach (var labelNumber in labelNumbers)
                    RemoveExistingTemplateEntity(labelNumber);
            }

            if (ZoneId.HasValue)
                Region.AddLabelEntity(LabelEntity, labelNumbers, ZoneId.Value);
            else
                Region.AddLabelEntity(LabelEntity, labelNumbers);

            // Wiremark state is restored only when both a zone and a line number were recorded.
            // Find is assumed to return a label and a zone here; a null from either throws.
            if (ZoneId.HasValue && LastLineOfOriginalText.HasValue)
            {
                foreach (var labelNumber in labelNumbers)
                {
                    var labelContent = Region.LabelContents.Find(labelNumber);
                    var zone = labelContent.LabelEntities.FindZoneContainer(ZoneId.Value);
                    zone.IsWiremarked = true;
                    zone.LineNumberOfLastOriginalText = LastLineOfOriginalText.Value;
                }
            }
        }
       
        /// <summary>
        /// Removes the entity from parent region
        /// </summary>
        public void RemoveEntityFromRegion()
        {
            var labelNumbers = GetLabelNumbers();
            if (ZoneId.HasValue)
            {
                Region.RemoveLabelEntity(LabelEntity, labelNumbers, ZoneId.Value, false, _replaceEntityWithEmpty);
                // This assumes the entity's parent is a zone container; when it is not, this
                // throws on the next line.
                var zone = LabelEntity.Parent as ZoneContainerEntity;
                if (zone.IsWiremarked)
                {
                    zone.StartWireMark();
                }
            }
            else
                Region.RemoveLabelEntity(LabelEntity, labelNumbers, false, false);
        }

        /// <summary>
        /// Indicates if a label number has been deleted
        /// </summary>
        /// <param name="labelNumber">Index of the label the entity was removed from</param>
        /// <returns>True if the deleted entity impacted a particular label</returns>
        public bool ContainsLabelNumber(int labelNumber)
        {
            if (LabelRange == null)
                return LabelNumber == labelNumber;

            return LabelRange.Labels.Contains(labelNumber);
        }
        /// <summary>
        /// Gets a list of which labels this entity was deleted from
        /// </summary>
        /// <returns></returns>
        public IEnumerable<int> GetLabelNumbers()
        {
            return LabelRange == null ? new[] {LabelNumber} : LabelRange.Labels;
        }

        private void RemoveExistingTemplateEntity(int labelNumber)
        {
            if (!LabelEntity.IsTemplate)
                return;

            LabelContent labelContent = Region.LabelContents.Find(labelNumber);
            if (labelContent != null)
            {
                // ToArray takes a snapshot so that removing items does not change the sequence
                // while it is being enumerated.
                var toBeRemoved = labelContent.LabelEntities.Where(entity => entity.TemplateObjectId == LabelEntity.TemplateObjectId);
                foreach (var item in toBeRemoved.ToArray())
                    Region.RemoveLabelEntity(item, labelNumber, true, false);
            }
        }
    }
}
