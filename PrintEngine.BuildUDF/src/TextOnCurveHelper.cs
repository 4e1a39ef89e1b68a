/*
 * Declares orientation and text-art choices, and rebuilds a polyline entity's glyph outlines by
 * laying text along a three-point arc and copying the result in.
 */
using System.Collections.Generic;
using System.Windows;
using PrintEngine.UDF;

namespace PrintEngine.BuildUDF
{
    public enum TextOnCurveOrientation : byte
    {
        CurveOnTop,
        CurveOnBottom,
        // Names under which the editor (LabelEditor.TextOnCurve, PrintEngine.LabelEditor) and CreateTextOnArc store and read the orientation.
        Above,
        Outside,
        Inside
    }

    /// <summary>
    /// The values CreateTextartCurves switches on; any it has no case for makes it return 1.
    /// </summary>
    public enum TextArtType : byte
    {
        Fit,
        Wave,
        FadeRight,
        ArchesIn,
        ArchesOut,
        ArchTopUp,
        ArchTopDown,
        PeakDown,
        PeakUp,
        AngleDown,
        AngleUp,
        // No text art: CreateTextArt leaves the text straight.
        None
    }

    public static class TextOnCurveHelper
    {
        /// <summary>
        /// CreateTextOnArc builds a separate entity; its polylines, position and size are then
        /// copied onto this one.
        /// </summary>
        public static void RebuildEntity(
            PolyPolyLineEntity entity,
            Point point1, Point point2, Point point3,
            string text, string fontFamily, double fontSize,
            TextAlignment textAlignment,
            TextOnCurveOrientation textOrientation)
        {
            // Empty text clears the outlines but leaves position and size as they were.
            if (text == string.Empty)
            {
                entity.PolyLines.Clear();
                return;
            }

            var tempText = BuildUDF.CreateTextOnArc(
            entity.ParentRegion,
            new List<Point> { point1, point2, point3 },
            text, fontFamily, fontSize, textAlignment, textOrientation);

            // Clearing first keeps glyphs of earlier text from remaining alongside the new ones.
            entity.PolyLines.Clear();
            foreach (PolyLine pl in tempText.PolyLines)
            {
                entity.AddPolyLineByPoints(pl.Points);
            }

            entity.Position = tempText.Position;
            entity.Width = tempText.Width;
            entity.Height = tempText.Height;
        }
    }
}
