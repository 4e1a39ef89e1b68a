namespace ImageProcessing
{
	/// <summary>
	/// Selects the black-and-white conversion used by the monochromization service.
	/// </summary>
	public enum MonochromizationMode
	{
		Legacy,
		BinaryThreshold,
		BinaryDitherFS
	}
}
