namespace PrintEngine.LabelEditor.CommandHistory
{
    /// <summary>
    /// IHistoryItem interface to be used by UndoRedo system when an action is to be redone.
    /// </summary>
    public interface IHistoryItemEx : IHistoryItem
    {
        /// <summary>
        /// Surface that the item acts on during undo and redo.
        /// </summary>
        IEditorSurface EditorSurface { get; set; }
    }
}
