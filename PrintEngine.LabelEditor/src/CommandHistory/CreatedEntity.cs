/*
 * Holds what is needed to remove a created label entity from its region and put it back: the
 * region, the entity and its ID, an optional zone, and the target labels. The labels are given
 * either as a single number or as a LabelRange. Undo removes the entity from those labels. Redo
 * adds it again, and when a zone is set it first creates any missing labels and then removes
 * duplicate lines. Serialization writes the region ID, the label data, the entity ID and a copy of
 * the entity. Reading back finds the region in the Design taken from the streaming context, and
 * prefers the live entity in that region over the stored copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Runtime.Serialization;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using PrintEngine.Logging;
using PrintEngine.DataProviders;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Logic;

namespace PrintEngine.LabelEditor.CommandHistory
{
    [Serializable()]
    public class CreatedEntity : ISerializable
    {
        /// <summary>
        /// There are two ways to store this information. The first is using a LabelRange which stores a from and a to value.
        /// The second way is using the label number and the zoneid. These should always have null for the first 
        /// </summary>
        [NonSerialized] readonly Region _region;
        [NonSerialized] readonly LabelRange _labelRange;
        [NonSerialized] readonly int _labelNumber;
        [NonSerialized] readonly Guid? _zoneId;
        [NonSerialized] readonly Guid _labelEntityId;
        [NonSerialized] EntityBase _labelEntity;
        /// <summary>
        /// Only the five-argument constructor changes this value. The field initializer runs before
        /// the body of the deserialization constructor, so a restored item always uses true.
        /// </summary>
        [NonSerialized] private bool _replaceWithEmpty = true;

        public CreatedEntity(Region region, EntityBase labelEntity, LabelRange labelRange, Guid? zoneId)
        {
            _region = region;
            _labelEntity = labelEntity;
            _labelRange = labelRange;
            _zoneId = zoneId;
            _labelEntityId = labelEntity.ID;
        }

        public CreatedEntity(Region region, EntityBase labelEntity, int labelNumber, Guid? zoneId = null)
        {
            _region = region;
            _labelEntity = labelEntity;
            _labelNumber = labelNumber;
            _zoneId = zoneId;
            _labelEntityId = labelEntity.ID;
        }

        public CreatedEntity(Region region, EntityBase labelEntity, int labelNumber, Guid? zoneId, bool replaceEntityWithEmptyLineOnUndo)
        {
            _region = region;
            _labelEntity = labelEntity;
            _labelNumber = labelNumber;
            _zoneId = zoneId;
            _labelEntityId = labelEntity.ID;
            _replaceWithEmpty = replaceEntityWithEmptyLineOnUndo;
        }

        /// <summary>
        /// context.Context must be an object array with the Design at index 1. Single throws unless
        /// exactly one region has the stored ID.
        /// </summary>
        public CreatedEntity(SerializationInfo info, StreamingContext context)
        {
            var regionId = Guid.Parse(info.GetString("RegionID"));
            var design = (Design)((object[])(context.Context))[1];
            _region = design.Regions.Single(x => x.ID == regionId);
            _zoneId = (Guid?)info.GetValue("zoneId", typeof(Guid?));
            _labelNumber = (int)info.GetValue("labelNumber", typeof(int));
            _labelRange = (LabelRange)info.GetValue("labelRange", typeof(LabelRange));
            _labelEntityId = (Guid)info.GetValue("labelEntityId", typeof(Guid));
            // The live entity in the region wins, and the serialized copy is only a fallback. If
            // both are missing, the entity stays null and only a debug message is logged.
            _labelEntity = _region.Find(_labelEntityId);
            if (_labelEntity == null)
            {
                _labelEntity = info.GetEntityBase("CreatedEntity");
                if (_labelEntity == null)
                    ProxyLogger.Instance.DebugFormat("CreatedEntity unable to restore label entity id {0} from region id {1}", _labelEntityId, regionId);
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("RegionID", Region.ID);
            info.AddValue("labelRange", _labelRange);
            info.AddValue("labelNumber", _labelNumber);
            info.AddValue("zoneId", ZoneId);
            info.AddValue("labelEntityId", _labelEntityId);
            if (_labelEntity != null)
            {
                info.AddEntityBase("CreatedEntity", _labelEntity);
            }
        }

        public Region Region
        {
            get { return _region; }
        }

        public EntityBase LabelEntity
        {
            get
            {
                // The entity is looked up by ID on first use, so one that was null after
                // deserialization is searched for again in the region.
                if(_labelEntity == null)
                    _labelEntity = _region.Find(_labelEntityId);
                return _labelEntity;
            }
        }

        public IEnumerable<int> LabelNumbers
        {
            get
            {
                // A range takes precedence over the single number. The label-number constructors
                // leave the range null, so labelNumber 3 gives just {3}.
                return _labelRange != null ? _labelRange.Labels : new[] { _labelNumber };
            }
        }

        public Guid? ZoneId
        {
            get { return _zoneId; }
        }

        public void Undo()
        {
            // The replace-with-empty flag reaches only the zone overload; the call without a zone
            // passes fixed flags.
            if (ZoneId.HasValue)
                Region.RemoveLabelEntity(LabelEntity, LabelNumbers, ZoneId.Value, false, _replaceWithEmpty);
            else
                Region.RemoveLabelEntity(LabelEntity, LabelNumbers, true, false);
        }

        public void Redo()
        {
            if (ZoneId.HasValue)
            {
                foreach (var labelNumber in LabelNumbers)
                {
                    // Each missing label is inserted from the label before it, with the source
                    // number clamped at zero: label 5 uses 4, and label 0 uses 0.
                    if (Region.LabelContents.Find(labelNumber) == null)
                    {
                        Region.LabelContents.InsertLabelFromLabel(Region, Math.Max(0, labelNumber - 1), labelNumber);
                    }
                }
                Region.AddLabelEntity(LabelEntity, LabelNumbers, ZoneId.Value);

                LabelContentHelper.DeleteDuplicateLines(Region, new[] {LabelEntity});
            }
            else
                Region.AddLabelEntity(LabelEntity, LabelNumbers);
        }
    }
}
