namespace PrintEngine.UDF
{
    /// <summary>
    /// Which labels of a region an entity is placed on: every n-th label from the start to the end
    /// label number, counted in the processing direction from the start corner.
    /// </summary>
    public class LabelPlacementParam
    {
        public int StartLabelNumber { get; set; }

        public int EndLabelNumber { get; set; }

        public int EveryNLabels { get; set; }

        public LabelProcessingDirection LabelProcessingDirection { get; set; }

        public StartLabelPos StartLabelPos { get; set; }

        /// <summary>Number of labels down a column when processing vertically.</summary>
        public int VerticalOverride { get; set; }

        /// <summary>The first label only, processed horizontally from the top left.</summary>
        public void SetDefaults()
        {
            StartLabelNumber = 0;
            EndLabelNumber = 0;
            EveryNLabels = 1;
            LabelProcessingDirection = LabelProcessingDirection.Horizontal;
            StartLabelPos = StartLabelPos.TopLeft;
            VerticalOverride = 1;
        }
    }
}
