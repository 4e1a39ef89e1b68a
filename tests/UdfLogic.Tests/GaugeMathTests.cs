using System;
using System.Windows;
using LabelEditor.EquipmentVisuals;
using Xunit;

namespace UdfLogic.Tests
{
    public class GaugeMathTests
    {
        [Fact]
        public void CircleGauge_MapsValuesToDegreesAndBack()
        {
            // 45 to 315 is 270 degrees over 0..100: 50 gives 45 + 135 = 180.
            Assert.Equal(180, NewCircleGaugeHelper.GetInRangeDegree(45, 315, 0, 100, 50), 9);
            Assert.Equal(50, NewCircleGaugeHelper.GetInRangeValue(45, 315, 0, 100, 180), 9);
        }

        [Fact]
        public void CircleGauge_SweepThroughZeroIsUnwrapped()
        {
            // 300 to 60 degrees is a 120 degree sweep: one degree per unit over 0..120.
            Assert.Equal(360, NewCircleGaugeHelper.GetInRangeDegree(300, 60, 0, 120, 60), 9);
            Assert.Equal(60, NewCircleGaugeHelper.GetInRangeValue(300, 60, 0, 120, 360), 9);
        }

        [Fact]
        public void CircleGauge_MissingEndsMapEveryValueToTheStart()
        {
            // An empty range, minimum equal to maximum, gives the start angle.
            Assert.Equal(45, NewCircleGaugeHelper.GetInRangeDegree(45, 315, 10, 10, 50), 9);
            // A null minimum gives 0, not the start angle.
            Assert.Equal(0, NewCircleGaugeHelper.GetInRangeDegree(45, 315, null, 100, 50), 9);
        }

        [Fact]
        public void MagnehelicGauge_DegreesFallAsReadingsRise()
        {
            // 0..10 over 270 degrees is 27 degrees a unit; reading 4 from 225 gives 117.
            Assert.Equal(117, MagnehelicGaugeHelper.GetInRangeDegree(225, -45, 0, 10, 4), 9);
            Assert.Equal(4, MagnehelicGaugeHelper.GetInRangeValue(225, -45, 0, 10, 117), 9);
        }

        [Fact]
        public void Trigonometry_ChordsAnglesAndLines()
        {
            Assert.Equal(Math.Sqrt(2), Trigonometry.CircleChord.ChordFromAngle(Math.PI / 2, 2), 9);
            Assert.Equal(Math.PI / 2, Trigonometry.CircleChord.AngleFromChord(Math.Sqrt(2), 2), 9);
            // In a 3-4-5 triangle the angle opposite the longest side is right.
            Assert.Equal(Math.PI / 2, Trigonometry.Triangle.AngleFromThreeSides(3, 4, 5), 9);

            // At 45 degrees the slope is 1; through (2,5) the intercept is 5 - 2 = 3.
            var line = Trigonometry.BuildLine(new Point(2, 5), 45);
            Assert.Equal(1, line.K, 9);
            Assert.Equal(3, line.B, 9);
        }

        [Fact]
        public void GradientScale_EndingValueSpreadsTheSpanOverTheLongerSide()
        {
            // Values 1..9 on a 5.5 in scale: 5.5 / (9 - 1 + 2) = 0.55 in a unit, one unit before the start.
            Assert.Equal(1.65, GradientScaleHelper.GetInRangeInches(5.5, 1, 0.5, 1, 9, EndingType.Value, 3), 9);
            // The inverse of the mapping above.
            Assert.Equal(3, GradientScaleHelper.GetInRangeValue(1, 5.5, 0.5, 1, 9, EndingType.Value, 1.65), 9);
            // With a fixed interval the given interval is the length of a unit.
            Assert.Equal(1.5, GradientScaleHelper.GetInRangeInches(5.5, 1, 0.5, 1, 9, EndingType.Interval, 3), 9);
        }
    }
}
