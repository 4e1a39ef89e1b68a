using System;
using System.Text;
using LabelEditor.EquipmentVisuals;
using PrintEngine.UDF;

namespace EquipmentVisuals.RectangleGauge
{
    /// <summary>
    /// Collects in-range area validation messages for a rectangular gauge property holder. Only the
    /// first adapter in the holder is checked.
    /// </summary>
    public static class RectangleGaugePropertyHolderValidator
    {
        /// <summary>
        /// Validates the <paramref name="holder"/>'s columns.
        /// </summary>
        /// <param name="holder">The <see cref="RectangleGaugePropertyHolder"/> which containes the columns.</param>
        /// <returns>The collection of the validation results.</returns>
        public static string ValidateHolder(RectangleGaugePropertyHolder holder)
        {
            StringBuilder results = new StringBuilder();
            // The order is fixed as angle, start, length, so the messages always come out in that
            // order. The update flag is passed as false, so checking the whole holder goes through
            // the same calls as a single property with no update requested.
            string result = ValidateHolderProperty("InRangeAreaAngle", holder, false);
            if (!string.IsNullOrEmpty(result))
            {
                results.Append(result);
            }

            result = ValidateHolderProperty("InRangeAreaStart", holder, false);
            if (!string.IsNullOrEmpty(result))
            {
                // A line break goes in only between two messages, never before the first one. For
                // example, a failing start and a failing length give two lines, with no blank line
                // leading them.
                if (results.Length > 0)
                {
                    results.AppendLine();
                }

                results.Append(result);
            }

            result = ValidateHolderProperty("InRangeAreaLength", holder, false);
            if (!string.IsNullOrEmpty(result))
            {
                if (results.Length > 0)
                {
                    results.AppendLine();
                }

                results.Append(result);
            }

            return results.ToString();
        }

        /// <summary>
        /// Validates the <paramref name="holder"/>'s columns.
        /// </summary>
        /// <param name="holder">The <see cref="RectangleGaugePropertyHolder"/> which containes the columns.</param>
        /// <returns>True, if there are no validation errors.</returns>
        public static bool IsValid(RectangleGaugePropertyHolder holder)
        {
            // An empty joined message means valid, so a validator that returns whitespace would
            // make the holder count as invalid.
            return string.IsNullOrEmpty(ValidateHolder(holder));
        }

        /// <summary>
        /// Validates the specified <paramref name="holder"/>'s property.
        /// </summary>
        /// <param name="columnName">Name of the column to validate.</param>
        /// <param name="holder">The <see cref="RectangleGaugePropertyHolder"/> which containes the columns.</param>
        /// <param name="update">True, if the updated (InRangeAreaAngle, InRangeAreaStart, InRangeAreaLength) value should me updated.</param>
        /// <returns>The collection of the validation results.</returns>
        public static string ValidateHolderProperty(string columnName, RectangleGaugePropertyHolder holder, bool update)
        {
            // This stays empty when there are no adapters, so an empty adapter list always passes
            // validation.
            string result = string.Empty;

            switch (columnName)
            {
                case "InRangeAreaAngle":
                    if (holder.Adapters != null && holder.Adapters.Count > 0)
                    {
                        // A pending value on Verifiable takes precedence. The first adapter's
                        // current value is the fallback when nothing has been entered.
                        double inRangeAreaAngle = holder.Verifiable.InRangeAreaAngle.HasValue ? holder.Verifiable.InRangeAreaAngle.Value : holder.Adapters[0].InRangeAreaAngle;
                        result = RectangleGaugeValidator.ValidateAngle(inRangeAreaAngle, holder.Adapters[0], false, update);
                    }

                    break;
                case "InRangeAreaStart":
                    if (holder.Adapters != null && holder.Adapters.Count > 0)
                    {
                        double inRangeAreaStart = holder.Verifiable.InRangeAreaStart.HasValue ? holder.Verifiable.InRangeAreaStart.Value : holder.Adapters[0].InRangeAreaStart;
                        result = RectangleGaugeValidator.ValidateStart(inRangeAreaStart, holder.Adapters[0], false, update);
                    }

                    break;
                case "InRangeAreaLength":
                    if (holder.Adapters != null && holder.Adapters.Count > 0)
                    {
                        double inRangeAreaLength = holder.Verifiable.InRangeAreaLength.HasValue ? holder.Verifiable.InRangeAreaLength.Value : holder.Adapters[0].InRangeAreaLength;
                        // Length is checked against the effective start value, pending or current,
                        // so editing only the start still validates the length against the new
                        // start.
                        double inRangeAreaStart = holder.Verifiable.InRangeAreaStart.HasValue ? holder.Verifiable.InRangeAreaStart.Value : holder.Adapters[0].InRangeAreaStart;
                        result = RectangleGaugeValidator.ValidateLength(inRangeAreaLength, holder.Adapters[0], inRangeAreaStart, false, update);
                    }

                    break;
                default:
                    // Only the three in-range area names are accepted. Any other name, including a
                    // different casing, throws.
                    throw new ArgumentException("Unrecognized property: " + columnName);
            }

            return result;
        }
    }
}
