namespace PrintEngine.LabelEditor.CommandHistory
{
    using System;
    using PrintEngine.Common;

    /// <summary>
    /// Represents a commit of a change to the label.
    /// </summary>
    /// <remarks>
    /// Each ChangeBlock will be added to the history list as one item, so a user won't have to undo all operations done in the ChangeBlock seperatly.
    /// If nested ChangeBlocks occur only the first one will create a HistoryItem, all other ChangeBlocks will add their HistoryItems to the first one.
    /// If the first ChangeBlock block is disposed without any HistoryItems being added, no new history item will be created.
    /// </remarks>
    internal class ChangeBlock : IDisposable
    {
        /// <summary>
        /// Gets or sets the editor surface.
        /// </summary>
        /// <value>
        /// The editor surface.
        /// </value>
        public EditorSurface EditorSurface { get; private set; }

        /// <summary>
        /// Gets or sets the history item that represents this block
        /// </summary>
        public IHistoryItem HistoryItem { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeBlock"/> class.
        /// </summary>
        /// <param name="editorSurface">The editor surface.</param>
        public ChangeBlock(EditorSurface editorSurface)
        {
            // A null surface is rejected before BeginChange, so a block always has a surface to
            // end with in Dispose.
            ExceptionHelper.EnsureArgumentNotNull(editorSurface, "editorSurface");
            this.EditorSurface = editorSurface;
            editorSurface.BeginChange(this);
            // The history item is read after BeginChange, so a nested block sees the item of the
            // outermost block.
            this.HistoryItem = editorSurface.ChangeBlockHistoryItem;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing,
        /// releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Every block must be disposed, usually by a using statement, or EndChange never runs
            // and the change stays open.
            this.EditorSurface.EndChange(this);
        }
    }
}
