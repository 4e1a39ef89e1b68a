/*
 * Converts between a gauge value and its distance in inches along a straight scale; the two public
 * methods are exact inverses built on the same interval length. The scale length is the longer
 * side of the shape. The interval is either the one passed in or, for EndingType.Value, derived by
 * splitting that length over the number range.
 */
namespace LabelEditor.EquipmentVisuals
{
    public static class GradientScaleHelper
    {
        public static double GetInRangeInches(
            double width,
            double height,
            double interval,
            double startNumber,
            double endNumber,
            EndingType endingType,
            double? number)
        {
            var gradLength = GetShapeLength(width, height);
            var intervalLength = GetShapeInterval(startNumber, endNumber, interval, gradLength, endingType);

            // startNumber sits one interval from the start of the scale. Example: width 4, height
            // 1, numbers 1 to 10 and EndingType.Value give an interval of 4 / 11 ≈ 0.364, so
            // number 5 lands at 5 × 0.364 ≈ 1.82 inches. A null number throws from .Value.
            return (number.Value - (startNumber - 1)) * intervalLength;
        }

        public static double GetInRangeValue(
            double width,
            double height,
            double interval,
            double startNumber,
            double endNumber,
            EndingType endingType,
            double? inches)
        {
            var gradLength = GetShapeLength(width, height);
            var intervalLength = GetShapeInterval(startNumber, endNumber, interval, gradLength, endingType);

            // Inverse of GetInRangeInches: 1.82 / 0.364 + 0 gives back 5. A null inches value
            // throws from .Value.
            return inches.Value / intervalLength + (startNumber - 1);
        }

        private static double GetShapeLength(double width, double height)
        {
            return height > width ? height : width;
        }

        private static double GetShapeInterval(
            double startNumber, double endNumber, double interval, double length, EndingType endingType)
        {
            double retVal = interval;
            if (endingType == EndingType.Value)
            {
                // Adding 2 leaves one spare interval before startNumber and one after endNumber,
                // so endNumber falls one interval short of the full length. For any other ending
                // type the given interval is used as inches per unit.
                var range = endNumber - startNumber + 2;
                retVal = length / range;
            }
            return retVal;
        }
    }
}
