namespace PrintEngine.LabelEditor.CommandHistory
{
	/// <summary>
	/// IHistoryItem interface to be used by UndoRedo system when an action is to be redone.
	/// </summary>
	public interface IHistoryItem
	{
		/// <summary>
		/// Method to be called when an action is to be undone.
		/// </summary>
		void Undo( );

		/// <summary>
		/// Method to be called when an action is to be redone.
		/// </summary>
		void Redo( );
    }
}
