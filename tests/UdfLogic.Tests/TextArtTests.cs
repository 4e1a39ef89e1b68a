using System.Collections.Generic;
using System.Windows;
using PrintEngine.BuildUDF;
using Xunit;

namespace UdfLogic.Tests
{
    public class TextArtTests
    {
        [Fact]
        public void CreateTextartCurves_PeakDown_GivesLocalCurvesThatFindYatXSamples()
        {
            IList<Point> top = new List<Point>();
            IList<Point> bottom = new List<Point>();

            // The curves are local to the rectangle: its (5,7) origin is not added. The peak sits
            // at half the height.
            Assert.Equal(0, TextArtHelper.CreateTextartCurves(TextArtType.PeakDown, new Rect(5, 7, 100, 40), ref top, ref bottom));

            Assert.Equal(new[] { new Point(0, 0), new Point(50, 20), new Point(100, 0) }, top);
            Assert.Equal(new[] { new Point(0, 20), new Point(50, 40), new Point(100, 20) }, bottom);
            // Halfway from (0,0) to (50,20).
            Assert.Equal(10, TextArtHelper.FindYatX(top, 25), 6);
            // Halfway from (50,40) to (100,20).
            Assert.Equal(30, TextArtHelper.FindYatX(bottom, 75), 6);
        }

        [Fact]
        public void CreateTextartCurves_FadeRightNarrowsTheRightEnd_FitAndUnknownLeaveCurvesEmpty()
        {
            IList<Point> top = new List<Point>();
            IList<Point> bottom = new List<Point>();
            // FadeRight pulls the right end in by 30 % of the height on each side.
            Assert.Equal(0, TextArtHelper.CreateTextartCurves(TextArtType.FadeRight, new Rect(0, 0, 50, 100), ref top, ref bottom));
            Assert.Equal(new[] { new Point(0, 0), new Point(50, 30) }, top);
            Assert.Equal(new[] { new Point(0, 100), new Point(50, 70) }, bottom);

            IList<Point> fitTop = new List<Point>();
            IList<Point> fitBottom = new List<Point>();
            // Fit succeeds but adds no curves; None returns 1.
            Assert.Equal(0, TextArtHelper.CreateTextartCurves(TextArtType.Fit, new Rect(0, 0, 50, 100), ref fitTop, ref fitBottom));
            Assert.Equal(1, TextArtHelper.CreateTextartCurves(TextArtType.None, new Rect(0, 0, 50, 100), ref fitTop, ref fitBottom));
            Assert.Empty(fitTop);
            Assert.Empty(fitBottom);
        }

        [Fact]
        public void FindYatX_OutsideTheSpanGivesZero_EndsWithinToleranceGiveTheEndHeights()
        {
            var curve = new List<Point> { new Point(0, 10), new Point(100, 30) };

            // X outside the curve gives 0 rather than throwing.
            Assert.Equal(0, TextArtHelper.FindYatX(curve, 150));
            // Just past an end, within tolerance, still gives that end's height.
            Assert.Equal(30, TextArtHelper.FindYatX(curve, 100.0005));
            Assert.Equal(10, TextArtHelper.FindYatX(curve, -0.0005));
            // A single point has no segment, so it gives 0.
            Assert.Equal(0, TextArtHelper.FindYatX(new List<Point> { new Point(0, 10) }, 0));
        }
    }
}
