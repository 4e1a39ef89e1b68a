namespace PrintEngine.Printing.Direct
{
	///<summary>
	///JSON with post-processing for RLE, by flag
	///</summary>
	public class JSONPrintDataGenerator2 : JSONPrintDataGenerator1
	{
		/// <summary>
		/// RLE post-processing is signalled by a flag here. The JSON output and everything else are
		/// inherited from JSONPrintDataGenerator1.
		/// </summary>
		protected override PostProcessingOptions SupportedPostProcessingOptions => PostProcessingOptions.Flag;

		public JSONPrintDataGenerator2() : base()
		{ }
	}
}
