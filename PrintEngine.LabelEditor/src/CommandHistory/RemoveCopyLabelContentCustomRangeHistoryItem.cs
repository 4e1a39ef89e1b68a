using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using PrintEngine.DataProviders;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor.CommandHistory
{
    /// <summary>
    /// History item to undo/redo remove copied label content
    /// </summary>
    public class RemoveCopyLabelContentCustomRangeHistoryItem : IHistoryItem, IHistoryAffectedLabels, IHistoryItemEntities
    {
        /// <summary>
        /// This item is the inverse of a copy: Redo removes the content and Undo adds it back.
        /// </summary>
        private readonly Region _region;
        private readonly EntityBase _labelEntity;
        private readonly Guid? _zoneId;
        private readonly int[] _labelNumbers;

        /// <inheritdoc />
        public ReadOnlyCollection<EntityBase> Entities { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveCopyLabelContentCustomRangeHistoryItem"/> class. 
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="labelEntity">The label entity.</param>
        /// <param name="labelNumbers">The label numbers.</param>
        public RemoveCopyLabelContentCustomRangeHistoryItem(Region region, EntityBase labelEntity, int[] labelNumbers)
        {
            _region = region;
            _labelEntity = labelEntity;
            _labelNumbers = labelNumbers;
            // The zone ID is captured at construction, while the entity is still placed. A null
            // result means it is not inside a zone container.
            _zoneId = region.LabelContents.FindZoneIdByLabelEntity(labelEntity);
            Entities = new ReadOnlyCollection<EntityBase>(new List<EntityBase> { labelEntity });
        }

        /// <summary>
        /// Ctrl + Y
        /// </summary>
        public void Redo()
        {
            // The overload is chosen by precedence: a zone-scoped removal first, then the given
            // label numbers, then every label.
            if (this._zoneId.HasValue)
            {
                _region.RemoveLabelContent(_labelEntity, (IEnumerable<int>)_labelNumbers, this._zoneId.Value);
            }
            else if (_labelNumbers != null)
            {
                _region.RemoveLabelContent(_labelEntity, (IEnumerable<int>)_labelNumbers);
            }
            else
            {
                _region.RemoveLabelContent(_labelEntity);
            }
        }

        /// <summary>
        /// Ctrl + Z 
        /// </summary>
        public void Undo()
        {
            if (this._zoneId.HasValue)
            {
                _region.AddLabelContent(_labelEntity, (IEnumerable<int>)_labelNumbers, this._zoneId.Value);
            }
            else if (_labelNumbers != null)
            {
                _region.AddLabelContent(_labelEntity, (IEnumerable<int>)_labelNumbers);
            }
            else
            {
                // With no zone and no label numbers, the content is re-added to every label, and the duplicate
                // cleanup below still runs.
                _region.AddLabelContent(_labelEntity, _region.LabelContents.Select(lc => lc.LabelNumber).ToArray());
            }

            // Remove labels content that was added by this history item. These label numbers are not requred to be in the data source.
            // LabelContentHelper.DeleteDuplicateLines will not remove the label content of required label numbers.
            LabelContentHelper.DeleteDuplicateLines(_region, new [] {_labelEntity});
        }

        /// <summary>
        /// This returns null when the item was built without label numbers.
        /// </summary>
        IEnumerable<int> IHistoryAffectedLabels.GetAffectedLabels()
        {
            return this._labelNumbers;
        }
    }
}
