/*
 * Holds the ink and substrate use counts for each colour from the previous job.
 */
namespace PrintEngine.PrinterServices.PICL.PiclPrinter
{
    /// <summary>
    /// Use counts in previous job's use.
    /// </summary>
    public class PreviousJobUseCounts
    {
        public long Cyan { get; set; }
        public long Magenta { get; set; }
        public long Yellow { get; set; }
        public long Mono { get; set; }
        public long Substrate { get; set; }
        /// <summary>
        /// Treats Substrate as thousandths of an inch, so 2500 gives 2.5.
        /// </summary>
        public double SubstrateInInches { get { return Substrate / 1000.0; } }
    }
}
