/*
 * Maps gauge numbers to dial angles and back on a linear scale. Each unit of value turns the angle
 * by |endDegree - startDegree| / (endNumber - startNumber) degrees, and angles fall as values rise
 * when endNumber is above startNumber. Both methods return 0 when startNumber or the input value
 * is null.
 */
using System;

namespace LabelEditor.EquipmentVisuals
{
    public static class MagnehelicGaugeHelper
    {
        public static double GetInRangeDegree(
            double startDegree,
            double endDegree,
            double? startNumber,
            double? endNumber,
            double? number)
        {
            var interval = 0d;
            var retVal = 0d;
            if (endNumber.HasValue && startNumber.HasValue && endNumber.Value != startNumber.Value)
            {
                interval = Math.Abs(endDegree - startDegree) / (endNumber.Value - startNumber.Value);
            }
            if (startNumber.HasValue && number.HasValue)
            {
                // Example: startDegree 225, endDegree -45 and numbers 0 to 10 give an interval of
                // 27, so number 5 maps to 225 - 5 × 27 = 90. If the range numbers are equal or
                // missing, interval stays 0 and the result is startDegree.
                retVal = startDegree - (number.Value - startNumber.Value) * interval;
            }
            return retVal;
        }

        public static double GetInRangeValue(
            double startDegree,
            double endDegree,
            double? startNumber,
            double? endNumber,
            double? degrees)
        {
            var interval = 0d;
            var retVal = 0d;
            if (endNumber.HasValue && startNumber.HasValue && endNumber.Value != startNumber.Value)
            {
                interval = Math.Abs(endDegree - startDegree) / (endNumber.Value - startNumber.Value);
            }
            if (startNumber.HasValue && degrees.HasValue)
            {
                // Inverse of GetInRangeDegree: 90 gives -((90 - 225) / 27 - 0) = 5. When interval
                // is 0, the division returns infinity or NaN.
                retVal = -(((degrees.Value - startDegree) / interval) - startNumber.Value);
            }
            return retVal;
        }
    }
}
