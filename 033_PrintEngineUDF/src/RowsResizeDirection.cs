namespace PrintEngine.UDF;

public enum RowsResizeDirection
{
	FromTopToBottom,
	FromBottomToTop,
	/// <summary>
	/// None means rows are not resized in either direction.
	/// </summary>
	None
}
