namespace PrintEngine.LabelEditor.CommandHistory
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using PrintEngine.UDF;

    /// <summary>
    /// Command for changing the value of a barcode object.
    /// </summary>
    public class BarcodeValueChangedHistoryItem : IHistoryItem, IHistoryItemEntities
    {
        /// <summary>
        /// Entities that changed
        /// </summary>
        private readonly IEnumerable<BarcodeValueChangedEntity> changedEntities;

        /// <summary>
        /// Backfield of IHistoryItemEntities.Entities
        /// </summary>
        private ReadOnlyCollection<EntityBase> m_entities;

        /// <summary>
        /// Gets the entities.
        /// </summary>
        /// <value>
        /// The entities.
        /// </value>
        public ReadOnlyCollection<EntityBase> Entities
        {
            get { return m_entities; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BarcodeValueChangedHistoryItem"/> class.
        /// </summary>
        /// <param name="barcode">The barcode.</param>
        /// <param name="previousText">The previous text.</param>
        /// <param name="newText">The new text.</param>
        /// <param name="labelNumber">Label number, that the barcode is on</param>
        public BarcodeValueChangedHistoryItem(BarcodeEntity barcode, String previousText, String newText, int? labelNumber)
        {
            // The single-barcode form is wrapped in a one-item list, so undo and redo share the
            // same loop as the batch form.
            this.changedEntities = new List<BarcodeValueChangedEntity>() { new BarcodeValueChangedEntity(barcode, previousText, newText, labelNumber) };
            this.m_entities = new ReadOnlyCollection<EntityBase>(new List<EntityBase>() { barcode as EntityBase });
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BarcodeValueChangedHistoryItem"/> class.
        /// </summary>
        /// <param name="changedEntities">The changed barcodes.</param>
        public BarcodeValueChangedHistoryItem(IEnumerable<BarcodeValueChangedEntity> changedEntities)
        {
            this.changedEntities = changedEntities;
            // Entities is built once at construction from the barcodes; it does not change if the
            // source sequence changes later.
            IList<EntityBase> entities = new List<EntityBase>(changedEntities.Select(x => x.Barcode));
            this.m_entities = new ReadOnlyCollection<EntityBase>(entities);
        }

        /// <summary>
        /// Undoes the barcode value change.
        /// </summary>
        public void Undo()
        {
            // Entries are restored in sequence order. Two entries for the same barcode end with
            // the value of the last one.
            foreach (BarcodeValueChangedEntity entity in this.changedEntities)
            {
                entity.SetPreviousText();
            }
        }

        /// <summary>
        /// Redoes the barcode value change.
        /// </summary>
        public void Redo()
        {
            foreach (BarcodeValueChangedEntity entity in this.changedEntities)
            {
                entity.SetNewText();
            }
        }
    }
}
