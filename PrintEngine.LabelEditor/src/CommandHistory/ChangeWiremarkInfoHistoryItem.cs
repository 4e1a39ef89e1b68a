namespace PrintEngine.LabelEditor.CommandHistory
{
    using System;
    using PrintEngine.UDF;

    /// <summary>
    /// Represents the change of a wiremarking value (offset) in the region's options.
    /// </summary>
    public class ChangeWiremarkInfoHistoryItem : IHistoryItem
    {
        /// <summary>
        /// Gets or sets the region.
        /// </summary>
        private Region Region { get; set; }

        /// <summary>
        /// Gets or sets the label number.
        /// </summary>
        private int LabelNumber { get; set; }

        /// <summary>
        /// Gets or sets the zone hint.
        /// </summary>
        private Guid ZoneHint { get; set; }

        /// <summary>
        /// Gets or sets the old value.
        /// </summary>
        private Int32 OldValue { get; set; }

        /// <summary>
        /// Gets or sets the new value.
        /// </summary>
        private Int32 NewValue { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeWiremarkInfoHistoryItem" /> class.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="labelNumber">The label number.</param>
        /// <param name="zoneHint">The zone hint.</param>
        /// <param name="oldLineNumberOfLastOriginalText">The old line number of last original text.</param>
        /// <param name="newLineNumberOfLastOriginalText">The new line number of last original text.</param>
        public ChangeWiremarkInfoHistoryItem(Region region, int labelNumber, Guid zoneHint, int oldLineNumberOfLastOriginalText, int newLineNumberOfLastOriginalText)
        {
            this.Region = region;
            this.LabelNumber = labelNumber;
            ZoneHint = zoneHint;
            this.OldValue = oldLineNumberOfLastOriginalText;
            this.NewValue = newLineNumberOfLastOriginalText;
        }

        /// <summary>
        /// Undoes the operation.
        /// </summary>
        public void Undo()
        {
            SetLineNumberOfLastOriginalText(this.OldValue);
        }

        /// <summary>
        /// Redoes the operation.
        /// </summary>
        public void Redo()
        {
            SetLineNumberOfLastOriginalText(this.NewValue);
        }

        /// <summary>
        /// Sets the line number of last original text.
        /// </summary>
        /// <param name="value">The new value.</param>
        private void SetLineNumberOfLastOriginalText(int value)
        {
            // The zone container is looked up on each call with a true argument, so undo and redo
            // act on the current container for that label and zone, not on one kept at
            // construction.
            this.Region.GetZoneContainer(ZoneHint, this.LabelNumber, true).LineNumberOfLastOriginalText = value;
        }
    }
}
