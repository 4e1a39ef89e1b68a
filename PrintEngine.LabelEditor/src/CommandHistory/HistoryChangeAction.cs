namespace PrintEngine.LabelEditor.CommandHistory
{
    /// <summary>
    /// This enumeration defines all the various actions that can be carried out
    /// for shape history.
    /// </summary>
    public enum HistoryChangeAction
    {
        /// <summary>Pushed a new history item onto the history stack.</summary>
        Push,
        /// <summary>Undid the current action.</summary>
        Undo,
        /// <summary>Redid an action.</summary>
        Redo,
        /// <summary>Cleared the undo stack.</summary>
        ClearUndo,
        /// <summary>Cleared the redo stack.</summary>
        ClearRedo
    }
}
