namespace PrintEngine.LabelEditor.CommandHistory
{
    using System;
    using PrintEngine.UDF;

    /// <summary>
    /// Entity for changing a barcode entity.
    /// </summary>
    public class BarcodeValueChangedEntity
    {
        /// <summary>
        /// Gets or sets the barcode.
        /// </summary>
        internal BarcodeEntity Barcode { get; set; }

        /// <summary>
        /// Gets or sets the previous text.
        /// </summary>
        private String PreviousText { get; set; }

        /// <summary>
        /// Gets or sets the new text.
        /// </summary>
        private String NewText { get; set; }

        /// <summary>
        /// Gets or sets the label number.
        /// </summary>
        private int? LabelNumber { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BarcodeValueChangedEntity"/> class.
        /// </summary>
        /// <param name="labelEntity">The label entity.</param>
        /// <param name="previousText">The previous text before the change.</param>
        /// <param name="newText">The new text after the change.</param>
        /// <param name="labelNumber">Label number</param>
        public BarcodeValueChangedEntity(BarcodeEntity labelEntity, String previousText, String newText, int? labelNumber)
        {
            this.Barcode = labelEntity;
            this.PreviousText = previousText;
            this.NewText = newText;
            this.LabelNumber = labelNumber;
        }

        /// <summary>
        /// Sets the barcodes' value to the new text.
        /// </summary>
        public void SetNewText()
        {
            this.Barcode.Value = NewText;

            // Only data-bound barcodes with a parent region also write to the design's record,
            // keyed by scheme, column and row. Unbound barcodes change only their own value.
            if (Barcode.IsDataBound && Barcode.ParentRegion != null)
            {
                // Set the value in the region DBList as well to avoid it taking this value back in redo operations
                RichTextDocument document = new RichTextDocument();
                document.Text = this.Barcode.Value;

                this.Barcode.ParentRegion.OwnerDesign.SetRecordValue(this.Barcode.DataSchemeId, this.Barcode.DataColumn, this.Barcode.DataRow, document);
            }
        }

        /// <summary>
        /// Sets the barcodes' value to the previous text.
        /// </summary>
        public void SetPreviousText()
        {
            // This mirrors SetNewText; both must write the record as well, or a later redo would
            // read back the stale data value.
            this.Barcode.Value = PreviousText;
            if (Barcode.IsDataBound && Barcode.ParentRegion != null)
            {
                // Set the value in the region DBList as well to avoid it taking this value back in redo operations
                RichTextDocument document = new RichTextDocument();
                document.Text = this.Barcode.Value;

                this.Barcode.ParentRegion.OwnerDesign.SetRecordValue(this.Barcode.DataSchemeId, Barcode.DataColumn, Barcode.DataRow, document);
            }
        }
    }
}
