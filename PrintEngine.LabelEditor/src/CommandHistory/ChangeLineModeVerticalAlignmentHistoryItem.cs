namespace PrintEngine.LabelEditor.CommandHistory
{
    using System.Windows;
    using PrintEngine.UDF;

    /// <summary>
    /// Represents a container for a history action that will change the vertical alignment in a line mode container.
    /// </summary>
    public class ChangeLineModeVerticalAlignmentHistoryItem : IHistoryItem
    {
        /// <summary>
        /// Gets or sets the container.
        /// </summary>
        /// <value>
        /// The container.
        /// </value>
        private ZoneContainerEntity ZoneEntity { get; set; }

        /// <summary>
        /// Gets or sets the alignment.
        /// </summary>
        /// <value>
        /// The alignment.
        /// </value>
        private VerticalAlignment PreviousAlignment { get; set; }

        /// <summary>
        /// Gets or sets the alignment.
        /// </summary>
        /// <value>
        /// The alignment.
        /// </value>
        private VerticalAlignment NewAlignment { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeLineModeVerticalAlignmentHistoryItem"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="previousAlignment">The vertical alignment before the change.</param>
        /// <param name="newAlignment">The new vertical alignment.</param>
        public ChangeLineModeVerticalAlignmentHistoryItem(ZoneContainerEntity container, VerticalAlignment previousAlignment, VerticalAlignment newAlignment)
        {
            this.ZoneEntity = container;
            this.PreviousAlignment = previousAlignment;
            this.NewAlignment = newAlignment;
        }

        /// <summary>
        /// Undoes the last changed alignment.
        /// </summary>
        public void Undo()
        {            
            // Only the container reference is kept, so undo changes the same container instance
            // that was edited.
            this.ZoneEntity.VerticalAlignment = this.PreviousAlignment;
        }

        /// <summary>
        /// Redoes the last changed alignment.
        /// </summary>
        public void Redo()
        {            
            this.ZoneEntity.VerticalAlignment = this.NewAlignment;
        }
    }
}
