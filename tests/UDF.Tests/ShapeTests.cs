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
            line.ScaleToFit(new Rect(1, 1, 10, 10));
            Assert.Equal(1, line.Points.Min(p => p.X));
            Assert.Equal(11, line.Points.Max(p => p.X));
            Assert.Equal(11, line.Points.Max(p => p.Y));
        }
    }
}
