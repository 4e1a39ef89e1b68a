using System;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// Keeps a rectangle gauge's in-range band drawable before it is built (RectangleGaugeBuilder.BuildEntity).
    /// </summary>
    public static class RectangleGaugeValidator
    {
        /// <summary>
        /// At +-90 degrees the zone edges would lie along the bar, so the slant stays inside that.
        /// </summary>
        public const double MaxInRangeAreaAngle = 89;

        /// <summary>
        /// The band starts on the bar and ends by its far end; the bar is the longer side of the
        /// gauge. The slant is kept within +-MaxInRangeAreaAngle.
        /// </summary>
        public static void NormalizeProperties(RectangleGaugePropertyAdapter adapter)
        {
            double barLength = Math.Max(adapter.Width, adapter.Height);
            adapter.InRangeAreaStart = Math.Min(Math.Max(adapter.InRangeAreaStart, 0), barLength);
            adapter.InRangeAreaLength = Math.Min(Math.Max(adapter.InRangeAreaLength, 0), barLength - adapter.InRangeAreaStart);
            adapter.InRangeAreaAngle = Math.Min(Math.Max(adapter.InRangeAreaAngle, -MaxInRangeAreaAngle), MaxInRangeAreaAngle);
        }
    }
}
