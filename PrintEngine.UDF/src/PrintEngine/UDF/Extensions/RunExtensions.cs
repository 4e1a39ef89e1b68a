using System.Windows.Documents;

namespace PrintEngine.UDF.Extensions
{
    /// <summary>
    /// Run copying that keeps the character formatting and the baseline flag.
    /// </summary>
    public static class RunExtensions
    {
        /// <summary>
        /// Return a copy of a Run.
        /// </summary>
        /// <param name="run"> A Run that contains similar text and characteristic properties that need to be cloned.</param>
        /// <returns> A trigger event of a cloned Run.</returns>
        public static Run Clone(this Run run)
        {
            // Only the properties set below are copied; any other property set on the source run
            // is left at its default on the copy.
            Run r = new Run(run.Text);
            r.FontFamily = run.FontFamily;
            r.FontSize = run.FontSize;
            r.FontStretch = run.FontStretch;
            r.FontStyle = run.FontStyle;
            r.FontWeight = run.FontWeight;
            r.TextDecorations = run.TextDecorations;
            r.BaselineAlignment = run.BaselineAlignment;
            r.Foreground = run.Foreground;
            // The baseline flag is an attached property, so it must be copied on its own to
            // survive the clone.
            TextBaselineTools.SetIsBaselineRun(r, TextBaselineTools.GetIsBaselineRun(run));
            return r;
        }
    }
}
