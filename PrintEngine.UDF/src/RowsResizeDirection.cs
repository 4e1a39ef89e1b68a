namespace PrintEngine.UDF;

public enum RowsResizeDirection
{
	FromTopToBottom,
	FromBottomToTop,
	/// <summary>
	/// None means rows are not resized in either direction.
	/// </summary>
	None,
	/// <summary>The grid editor's row handles: the top or bottom edge of the rows moves, or all
	/// rows share the change.</summary>
	Top,
	Bottom,
	BalanceRowsHeights
}
