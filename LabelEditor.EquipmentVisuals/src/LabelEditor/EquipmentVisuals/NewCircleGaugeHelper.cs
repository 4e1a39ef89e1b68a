/*
 * Converts between gauge values and angles on a circular gauge by linear interpolation over the
 * sweep from startDegree to endDegree. The sweep wraps through 360 when endDegree is not greater
 * than startDegree. Both methods derive the same degrees-per-unit scale; the second inverts the
 * first.
 */
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
	#region helper classes
	public static class NewCircleGaugeHelper
	{
		public static double GetInRangeDegree(double startDegree, double endDegree, double? startNumber, double? endNumber, double? number)
		{
			double oneLineRange = 0.0;
			double degrees = 0.0;
			if ((endNumber != null) && (startNumber != null) && (endNumber != startNumber))
			{
				// Example: start 300, end 60 gives a sweep of (360 + 60) - 300 = 120; numbers
				// 0..100 then give 1.2 degrees per unit.
				oneLineRange = (endDegree > startDegree ? endDegree - startDegree : (360 + endDegree) - startDegree) / (endNumber.Value - startNumber.Value);
			}
			if ((startNumber != null) && (number != null))
			{
				// With the scale above, number 50 gives 300 + 50 * 1.2 = 360; the result is not
				// reduced into 0..360.
				degrees = startDegree + ((number.Value - startNumber.Value) * oneLineRange);
			}
			return degrees;
		}

		public static double GetInRangeValue(double startDegree, double endDegree, double? startNumber, double? endNumber, double? degrees)
		{
			double oneLineRange = 0.0;
			double number = 0.0;

			if ((endNumber != null) && (startNumber != null) && (endNumber != startNumber))
			{
				oneLineRange = (endDegree > startDegree ? endDegree - startDegree : (360 + endDegree) - startDegree) / (endNumber.Value - startNumber.Value);
			}
			if ((startNumber != null) && (degrees != null))
			{
				number = ((degrees.Value - startDegree) / oneLineRange) + startNumber.Value;
			}

			return number;
		}
	}
	#endregion
}
