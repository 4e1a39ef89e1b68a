namespace PrintEngine.LabelEditor.CommandHistory
{
    using System;
    using PrintEngine.Renderers;
    using PrintEngine.UDF;

    /// <summary>
    /// Represents the action of adding wiremark information to a region.
    /// </summary>
    public class AddWiremarkInfoHistoryItem : IHistoryItem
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
        /// Gets or sets the zone identifier.
        /// </summary>
        private Guid ZoneId { get; set; }

        /// <summary>
        /// Gets or sets the apply properties action.
        /// </summary>
        internal Action<EntityBase> ApplyProperties { private get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AddWiremarkInfoHistoryItem"/> class.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="labelNumber">The label number.</param>
        /// <param name="zoneId">The zone identifier.</param>
        /// <param name="applyProperties">
        /// Properties to apply to the <see cref="RichTextEntity"/>s generated during wiremarking.
        /// </param>
        public AddWiremarkInfoHistoryItem(Region region, int labelNumber, Guid zoneId, Action<EntityBase> applyProperties)
        {
            this.Region = region;
            this.LabelNumber = labelNumber;
            this.ApplyProperties = applyProperties;
            this.ZoneId = zoneId;
        }

        /// <summary>
        /// Undoes the action of the position wiremarking.
        /// </summary>
        public void Undo()
        {
            // A new helper is set up on each call, so undo works from the region's current state
            // rather than from a copy kept when the step was made.
            StackedTextHelper helper = new StackedTextHelper();
            helper.Region = this.Region;
            helper.LabelNumber = this.LabelNumber;
            helper.ZoneId = this.ZoneId;
            // If the label number no longer exists in the region, undo does nothing.
            if (this.Region.LabelContents.Find(this.LabelNumber) != null)
            {
                helper.StopWiremarkMode();
            }
        }

        /// <summary>
        /// Redoes the action of the position wiremarking.
        /// </summary>
        public void Redo()
        {
            StackedTextHelper helper = new StackedTextHelper();
            helper.Region = this.Region;
            helper.LabelNumber = this.LabelNumber;
            helper.ZoneId = this.ZoneId;
            // Redo restarts wiremark mode with the same property action, so the regenerated text
            // entities get the same formatting as at first.
            if (this.Region.LabelContents.Find(this.LabelNumber) != null)
            {
                helper.StartWiremarkMode(this.ApplyProperties);
            }
        }
    }
}
