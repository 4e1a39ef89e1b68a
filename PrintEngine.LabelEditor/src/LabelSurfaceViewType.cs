namespace PrintEngine.LabelEditor
{
	/// <summary>
	/// Which side of the label is shown; None shows neither side.
	/// </summary>
	public enum LabelSurfaceViewType
	{
		Front, //Top
		Back, //Bottom
		Both, //Both
		None
	}
}
