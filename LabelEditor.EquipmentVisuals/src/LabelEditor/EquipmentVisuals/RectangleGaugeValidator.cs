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

        // The checks of one edited in-range value. Each returns an empty string when the value is
        // valid, else a message. A valid value is written to the adapter when update is set; with
        // normalize set an invalid one is clamped into range and written instead of reported.

        public static string ValidateAngle(double angle, RectangleGaugePropertyAdapter adapter, bool normalize, bool update)
        {
            double valid = Math.Min(Math.Max(angle, -MaxInRangeAreaAngle), MaxInRangeAreaAngle);
            return Check(angle, valid, normalize, update, v => adapter.InRangeAreaAngle = v,
                string.Format("The in-range area angle must be between {0} and {1} degrees.", -MaxInRangeAreaAngle, MaxInRangeAreaAngle));
        }

        public static string ValidateStart(double start, RectangleGaugePropertyAdapter adapter, bool normalize, bool update)
        {
            double barLength = Math.Max(adapter.Width, adapter.Height);
            double valid = Math.Min(Math.Max(start, 0), barLength);
            return Check(start, valid, normalize, update, v => adapter.InRangeAreaStart = v,
                "The in-range area must start within the gauge.");
        }

        public static string ValidateLength(double length, RectangleGaugePropertyAdapter adapter, double start, bool normalize, bool update)
        {
            double barLength = Math.Max(adapter.Width, adapter.Height);
            double valid = Math.Min(Math.Max(length, 0), Math.Max(barLength - start, 0));
            return Check(length, valid, normalize, update, v => adapter.InRangeAreaLength = v,
                "The in-range area must end within the gauge.");
        }

        private static string Check(double value, double valid, bool normalize, bool update, Action<double> write, string message)
        {
            if (value != valid && !normalize)
            {
                return message;
            }
            if (update || value != valid)
            {
                write(valid);
            }
            return string.Empty;
        }
    }
}
