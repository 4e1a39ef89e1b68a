namespace PrintEngine.Printing.Direct
{
	/// <summary>
	/// JSON with post-processing for RLE, by wrapping
	/// </summary>
	public class JSONPrintDataGenerator3 : JSONPrintDataGenerator1
	{
		/// <summary>
		/// RLE post-processing is signalled by wrapping here, the counterpart of the flag variant.
		/// </summary>
		protected override PostProcessingOptions SupportedPostProcessingOptions => PostProcessingOptions.Wrap;

		public JSONPrintDataGenerator3() : base()
		{ }
	}
}
