namespace PrintEngine.Printing.Direct
{
    /// <summary>
    /// Class containing some Print settings
    /// </summary>
    internal class DirectInternalPrintData
    {
        /// <summary>
        /// Margins and page size are stored as given; no units are enforced here.
        /// </summary>
        public double LeftMargin { get; set; }
        public double TopMargin { get; set; }
        public double PageHeight { get; set; }
        public double PageWidth { get; set; }
    }
}
