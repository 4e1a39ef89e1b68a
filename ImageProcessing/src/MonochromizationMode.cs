namespace ImageProcessing
{
	/// <summary>
	/// Selects the black-and-white conversion used by the monochromization service.
	/// </summary>
	public enum MonochromizationMode
	{
		Legacy,
		BinaryThreshold,
		BinaryDitherFS,
		// Names the callers (TORVOVO.Common.Components, PrintEngine.UDF) store and select by; None leaves the image as it is.
		None,
		Threshold,
		LumThreshold,
		MatrixDiscovery
	}
}
