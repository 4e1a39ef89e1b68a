/*
 * Records a change to the list of human-readable text entity IDs linked to a barcode; Undo
 * restores the earlier list and Redo the later one.
 */
using PrintEngine.UDF;
using System;
using System.Collections.Generic;

namespace PrintEngine.LabelEditor.CommandHistory
{
    public class BarcodeHumanReadableEntitiesChangedHistoryItem : IHistoryItem
    {
        private BarcodeEntity _barcodeEntity;
        private List<Guid> _previousHumanReadableEntities;
        private List<Guid> _nextHumanReadableEntities;

        /// <summary>
        /// Both lists are copied, so later edits to the caller's lists do not change this item; a
        /// null list is stored as empty.
        /// </summary>
        public BarcodeHumanReadableEntitiesChangedHistoryItem(BarcodeEntity barcodeEntity, List<Guid> previousHumanReadableEntities, List<Guid> nextHumanReadableEntities)
        {
            this._barcodeEntity = barcodeEntity;
            List<Guid> prevHumanReadables = new List<Guid>();
            if (previousHumanReadableEntities != null)
            {
                prevHumanReadables.AddRange(previousHumanReadableEntities);
            }

            List<Guid> nextHumanReadables = new List<Guid>();
            if (nextHumanReadableEntities != null)
            {
                nextHumanReadables.AddRange(nextHumanReadableEntities);
            }

            this._previousHumanReadableEntities = prevHumanReadables;
            this._nextHumanReadableEntities = nextHumanReadables;
        }

        public void Undo()
        {
            // Assigns the stored list itself, so the same list instance is handed over on every
            // Undo.
            this._barcodeEntity.HumanReadableEntities = this._previousHumanReadableEntities;
        }

        public void Redo()
        {
            this._barcodeEntity.HumanReadableEntities = this._nextHumanReadableEntities;
        }
    }
}
