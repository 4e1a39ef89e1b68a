/*
 * Copies a Run's text, font, decoration and baseline properties into a new Run. The getters return
 * effective values, so formatting inherited from a parent becomes local on the clone. Properties
 * such as Foreground and Background are not copied.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PrintEngine.UDF.Version1.Extensions
{
    public static class RunExtensions
    {
        public static Run Clone(this Run run)
        {
            var newRun = new Run(run.Text);
            newRun.FontFamily = run.FontFamily;
            newRun.FontSize = run.FontSize;
            newRun.FontStretch = run.FontStretch;
            newRun.FontStyle = run.FontStyle;
            newRun.FontWeight = run.FontWeight;
            newRun.TextDecorations = run.TextDecorations;
            newRun.BaselineAlignment = run.BaselineAlignment;

            return newRun;
        }
    }
}
