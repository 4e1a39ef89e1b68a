using System;
using System.Linq;
using System.Windows;
using PrintEngine.UDF;

namespace LabelEditor.HotShapes
{
    /// <summary>
    /// Static helper methods to build round rectangle entities
    /// </summary>
    static class RoundedRectangleBuilder
    {
        /// <summary>
        /// Update PolyPolyLineEntity's lines with that of a rounded rectangle
        /// </summary>
        public static void Build(PolyPolyLineEntity entity, Rect boundsInInches, double cornerRadiusInInches)
        {
            // The polylines are replaced entirely, so any earlier outline is discarded.
            var roundedPolyLine = PolyLineHelper.MakeRoundedRectangle(boundsInInches, cornerRadiusInInches);

            entity.PolyLines.Clear();
            entity.AddPolyLineByPoints(roundedPolyLine.Points);
        }

        /// <summary>
        /// Get the maximum corner radius allowed for the rounded rectangle
        /// </summary>
        public static double GetMaxCornerRadius(double width, double height)
        {
            // Half the shorter side; a 2 by 1 rectangle allows a radius of 0.5.
            return Math.Min(width, height) / 2.0;
		}
    }
}
