/*
 * Records a label entity copied onto chosen labels, so the copy can be taken back or placed again.
 * When the entity sits in a zone, undo blanks its line in that zone on each chosen label.
 * Otherwise undo and redo remove or add the entity directly, and with no label numbers given they
 * act on every label.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PrintEngine.DataProviders;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor.CommandHistory
{
    public class CopyLabelContentCustomRangeHistoryItem : IHistoryItem, IHistoryAffectedLabels, IHistoryItemEntities
    {
        #region Private members

        private readonly Region _region;
        private readonly EntityBase _labelEntity;
        private readonly Guid? _zoneId;
        private readonly int[] _labelNumbers;
        #endregion

        public ReadOnlyCollection<EntityBase> Entities
        {
            get { return m_entities; }
        }

        public CopyLabelContentCustomRangeHistoryItem(Region region, EntityBase labelEntity, int[] labelNumbers)
        {
            _region = region;
            _labelEntity = labelEntity;
            _labelNumbers = labelNumbers;
            // Looked up once here, so undo and redo keep targeting this zone id even if the
            // entity's placement changes later.
            _zoneId = region.LabelContents.FindZoneIdByLabelEntity(labelEntity);
            m_entities = new ReadOnlyCollection<EntityBase>(new List<EntityBase> { labelEntity });
        }

        #region IHistoryItem

        public void Undo()
        {
            if (_zoneId.HasValue)
            {
                foreach (var lc in _region.LabelContents)
                {
                    if (_labelNumbers.Any(x => x == lc.LabelNumber))
                    {
                        // Only the first zone container with a matching id is changed on each
                        // label.
                        var zone = lc.LabelEntities.FirstOrDefault(x => x is ZoneContainerEntity &&
                            (x as ZoneContainerEntity).ZoneId == _zoneId.Value) as ZoneContainerEntity;
                        if (zone != null)
                        {
                            // Rather than removing the line, undo puts an empty-line copy of the
                            // entity at its LineNumber. The zone's other entries keep their
                            // indices before ArrangeTextItems runs.
                            var richText = new RichTextEntity();
                            (_labelEntity as RichTextEntity).DuplicateEmptyLineModeLine(richText);
                            zone.LabelEntities[(_labelEntity as RichTextEntity).LineNumber] = richText;
                            zone.ArrangeTextItems();
                        }
                    }
                }
            }
            else
            {
                if (_labelNumbers != null)
                {
                    _region.RemoveLabelContent(_labelEntity, _labelNumbers);
                }
                else
                {
                    _region.RemoveLabelContent(_labelEntity);
                }
            }
        }

        public void Redo()
        {
            if (_zoneId.HasValue)
            {
                _region.AddLabelContent(_labelEntity, _labelNumbers, _zoneId.Value);
            }
            else
            {
                if (_labelNumbers != null)
                {
                    _region.AddLabelContent(_labelEntity, _labelNumbers);
                }
                else
                {
                    // With no numbers given, the entity goes onto every label present in the
                    // region at redo time.
                    _region.AddLabelContent(_labelEntity, _region.LabelContents.Select(lc => lc.LabelNumber).ToArray());
                }
            }
            // Runs after every redo path, zone or not.
            LabelContentHelper.DeleteDuplicateLines(_region, new[] { _labelEntity });
        }
        #endregion

        #region IHistoryAffectedLabels
        IEnumerable<int> IHistoryAffectedLabels.GetAffectedLabels()
        {
            // Returns the stored array itself, so this is null for an item built without label
            // numbers.
            return _labelNumbers;
        }
        #endregion

        private ReadOnlyCollection<EntityBase> m_entities;
    }
}
