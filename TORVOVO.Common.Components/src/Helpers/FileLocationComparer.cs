using System;
using System.IO;
using System.Linq;
using PrintEngine.Common.ExtensionMethods;

namespace TORVOVO.Common.Components.Helpers
{
    /// <summary>
    /// Comparisons ignore case throughout, matching Windows file names.
    /// </summary>
    public static class FileLocationComparer
    {
        /// <summary>
        /// Compares two file locations intelligently - handles both full paths and filenames.
        /// </summary>
        /// <param name="left">First file location (can be full path or filename only)</param>
        /// <param name="right">Second file location (can be full path or filename only)</param>
        /// <returns>True if they refer to the same file, false otherwise</returns>
        public static bool IsSameFileLocation(string left, string right)
        {
            // Handle null/empty cases
            if (string.IsNullOrEmpty(left) || string.IsNullOrEmpty(right))
            {
                // Two empty or null values count as equal; one empty and one not never match.
                return string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
            }

            // If both are identical strings, they're obviously the same file
            if (string.Equals(left, right, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Try to resolve full paths and compare those
            try
            {
                // Relative names resolve against the current working directory, so "a.lbl" matches
                // "C:\\work\\a.lbl" only when the process is running in C:\\work.
                string leftFullPath = Path.GetFullPath(left);
                string rightFullPath = Path.GetFullPath(right);
                
                return string.Equals(leftFullPath, rightFullPath, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // In case of path resolution errors (e.g., invalid characters),
                // do simple filename comparison
                string leftFilename = Path.GetFileName(left);
                string rightFilename = Path.GetFileName(right);
                
                return string.Equals(leftFilename, rightFilename, StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    /// <summary>
    /// Builds English values for analytics from localized UI text.
    /// </summary>
    public class AnalyticsReportHelper
    {
        /// <summary>
        /// Translates the selected print mode to an analytics-friendly string.
        /// </summary>
        /// <param name="selectedPrintMode">The localized print mode string</param>
        /// <returns>English analytics-friendly print mode string</returns>
        public static string PrintQualityModeForReporting(string selectedPrintMode)
        {
            var printModeAnalytics = "Default";
            if (!string.IsNullOrEmpty(selectedPrintMode))
            {
                // Matching uses Contains in case order, so text holding both the Default and Draft
                // resource strings reports Default. Text that matches none of them, as well as
                // null or empty text, reports "Default".
                switch (selectedPrintMode)
                {
                    case var modeSelection when modeSelection.Contains(TORVOVO.Common.Components.Properties.Resources.PrintMode_Default):
                        printModeAnalytics = "Default";
                        break;
                    case var modeSelection when modeSelection.Contains(TORVOVO.Common.Components.Properties.Resources.PrintMode_Draft):
                        printModeAnalytics = "Draft";
                        break;
                    case var modeSelection when modeSelection.Contains(TORVOVO.Common.Components.Properties.Resources.PrintMode_Precision):
                        printModeAnalytics = "Precision";
                        break;
                    case var modeSelection when modeSelection.Contains(TORVOVO.Common.Components.Properties.Resources.PrintMode_Vibrant):
                        printModeAnalytics = "Vibrant";
                        break;
                }
            }
            return printModeAnalytics;
        }

        /// <summary>
        /// Extracts rich text entity formatting details for analytics reporting.
        /// </summary>
        /// <param name="richTextEntity">The rich text entity to extract details from</param>
        /// <param name="paragraphDetails">Output: comma-separated paragraph alignment details</param>
        /// <param name="runDetails">Output: comma-separated run font details</param>
        public static void GetRichTextEntityFormattingForAnalytics(PrintEngine.UDF.RichTextEntity richTextEntity, out string paragraphDetails, out string runDetails)
        {
            paragraphDetails = string.Empty;
            runDetails = string.Empty;

            // Only the first paragraph and its first run are reported; with no paragraph, both
            // outputs stay empty.
            var paragraph = richTextEntity?.Value?.Paragraphs.FirstOrDefault();
            if (paragraph != null)
            {
                var horizontalAlignment = paragraph.TextAlignment.ToString();
                var verticalAlignment = richTextEntity.VerticalTextAlignment.ToString();
                var spacing = paragraph.LineSpacing.ToString();
                var expand = richTextEntity.ExpandCondensePercentage.ToString();
                var vertText = richTextEntity.IsVerticalInputEnabled ? "T" : "F";
                var autofit = richTextEntity.AutoFit ? "T" : "F";
                var reverseClr = richTextEntity.IsReverseColor ? "T" : "F";
                var uSixNine = richTextEntity.Underline6And9 ? "T" : "F";

                paragraphDetails = $"HAlign:{horizontalAlignment},VAlign:{verticalAlignment},LineSpace:{spacing},Expand:{expand},VertText:{vertText},Autofit:{autofit},ReverseClr:{reverseClr},USixNine:{uSixNine}";

                var run = paragraph.Runs.FirstOrDefault();
                if (run != null)
                {
                    var fontFamily = run.Font.FontFamily;
                    // Converts the font size from 96 per inch units to points: 16 becomes 12.0.
                    var fontSize = (run.Font.Size * 72 / 96).Round(1).ToString();
                    var fontBold = run.Font.Bold ? "T" : "F";
                    var fontItalic = run.Font.Italic ? "T" : "F";
                    var fontUnderline = run.Font.Underline ? "T" : "F";
                    runDetails = $"Family:{fontFamily},Size:{fontSize},Bold:{fontBold},Italic:{fontItalic},Underline:{fontUnderline}";
                }
            }
        }
    }
}
