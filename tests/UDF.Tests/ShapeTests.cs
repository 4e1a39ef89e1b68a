using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PrintEngine.UDF;
using Xunit;

namespace UDF.Tests
{
    public class ShapeTests
    {
        [Fact]
        public void ScaleToFit_ShapeAwayFromOrigin_FillsTheBounds()
        {
            var line = new PolyLine { Points = new List<Point> { new Point(2, 2), new Point(4, 2), new Point(4, 4) } };
            // The offset counts as well: X from 2..4 is stretched onto 1..11, not just multiplied.
            line.ScaleToFit(new Rect(1, 1, 10, 10));
            Assert.Equal(1, line.Points.Min(p => p.X));
            Assert.Equal(11, line.Points.Max(p => p.X));
            Assert.Equal(11, line.Points.Max(p => p.Y));
        }

        [Fact]
        public void ArcFrom3Points_RightAngleCorner_FindsTheCircle()
        {
            Point center;
            double radius;
            IList<Point> points;
            // A right angle inscribed in a circle spans a diameter, here (0,0) to (10,10), so the
            // centre is (5,5); 0 means success.
            Assert.Equal(0, PolyLineHelper.ArcFrom3Points(new Point(0, 0), new Point(10, 0), new Point(10, 10), out center, out radius, out points));
            Assert.Equal(new Point(5, 5), center);
            Assert.NotEmpty(points);
        }
    }
}
