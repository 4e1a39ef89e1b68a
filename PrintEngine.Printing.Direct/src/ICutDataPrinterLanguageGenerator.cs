using System.Drawing;

namespace PrintEngine.Printing.Direct
{
    /// <summary>
    /// interface for cut data printer language generators (GCPL, SCPL ...)
    /// This is the generic interface.
    /// Each language supported needs to provide functions with 
    /// these names and functionality
    /// </summary>
    [System.CLSCompliant(false)]
    public interface ICutDataPrinterLanguageGenerator
    {
        #region Public methods

        /// <summary>
        /// called only once at the beginning of the job
        /// </summary>
        /// <param name="renderData"></param>
        void CutPageStart(DirectRenderData renderData);

        /// <summary>
        /// called at the end of each label (page)
        /// </summary>
        /// <param name="renderData"></param>
        void CutPageEnd(DirectRenderData renderData);

        /// <summary>
        /// various cut styles translate polygon cut shapes to language specific directions
        /// this command will receive the points (already converted to pixels)
        /// with the order and closed option already set
        /// for PDPL graphics, this is a no-op
        /// </summary>
        /// <param name="renderData"></param>
        /// <param name="points"></param>
        /// <param name="nNumPoints"></param>
        /// <param name="bClosePath"></param>
        void CutPath(DirectRenderData renderData, Point[] points, int nNumPoints, bool bClosePath);
        #endregion

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <param name="createNewCutsList">Create a new list of intrisics if true. Default value is false.</param>
        /// <returns></returns>
        ICutDataPrinterLanguageGenerator Clone(bool createNewCutsList = false);
    }
}
