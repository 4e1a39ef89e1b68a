// Written for the build: the part checks the print page (and the batch print app) make on a design's
// label part against the printer's installed part: Y numbers, tape colour, mirror parts.
using System;
using System.Linq;
using PrintEngine.LabelPartsDB;
using PrintEngine.Printing;

namespace TORVOVO.Common.Components
{
    public static class LabelPartInfoCommonExtensions
    {
        /// <summary>
        /// Sends the job on the installed part when it matches the design's part; a mismatch the user
        /// accepted, or no installed part, keeps the design's part.
        /// </summary>
        public static void UpdateLabelPartInfo(PrintOptions printOptions, string driverName, TapeColor tapeColor, LabelPartInfo installedPart, bool installedPartMismatch)
        {
            if (printOptions == null || installedPart == null || installedPartMismatch || string.IsNullOrEmpty(driverName))
                return;

            printOptions.LabelPartInfo = installedPart;
        }

        /// <summary>A part printed mirrored (read through its clear tape) carries "mirror" in its name.</summary>
        public static bool IsMirrorLabelPart(this string partName)
        {
            return !string.IsNullOrEmpty(partName) && partName.IndexOf("mirror", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// True when the part's Y number stands for the tape colour in use: a related part with that Y number
        /// has that colour, or the part lists no colour for it.
        /// </summary>
        public static bool IsDefaultYNumberCorrectForCurrentTapeColor(this string defaultYNumber, TapeColor tapeColor, LabelPartInfo labelPartInfo)
        {
            if (string.IsNullOrWhiteSpace(defaultYNumber))
                return false;
            if (tapeColor == null || labelPartInfo?.RelatedParts == null)
                return true;

            var related = labelPartInfo.RelatedParts.Where(r => string.Equals(r.YNumber, defaultYNumber, StringComparison.OrdinalIgnoreCase) && r.Color != null).ToList();
            return related.Count == 0 || related.Any(r => r.Color.Id == tapeColor.Id);
        }

        /// <summary>True when the installed part's Y number is not the design's.</summary>
        public static bool IsPartMismatchWithNewYNumber(this string yNumber, string newYNumber)
        {
            return !string.Equals(yNumber?.Trim(), newYNumber?.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
