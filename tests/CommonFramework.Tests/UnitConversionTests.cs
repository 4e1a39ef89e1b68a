using System.Drawing;
using System.Windows;
using PrintEngine.Common.ExtensionMethods;
using PrintEngine.Common.Framework.Extensions;
using Xunit;
using WpfPoint = System.Windows.Point;
using WpfSize = System.Windows.Size;

namespace CommonFramework.Tests
{
    public class UnitConversionTests
    {
        [Fact]
        public void WpfGeometryConvertsBetweenDotsInchesAndMillimetres()
        {
            // 600 dots at 300 dpi is 2 inches, and 150 dots is 0.5 inch.
            Assert.Equal(new WpfPoint(2, 0.5), new WpfPoint(600, 150).DotsToInches(300));
            Assert.Equal(new WpfSize(600, 150), new WpfSize(2, 0.5).InchesToDots(300));

            // Horizontal values follow the horizontal DPI, vertical values the vertical one.
            Rect mm = new Rect(300, 600, 150, 1200).DotsToMM(300, 600);
            // X is 300 / 300 dpi = 1 in, Y is 600 / 600 dpi = 1 in, and both are 25.4 mm. Width is
            // 150 / 300 = 0.5 in = 12.7 mm; height is 1200 / 600 = 2 in = 50.8 mm.
            Assert.Equal(25.4, mm.X, 9);
            Assert.Equal(25.4, mm.Y, 9);
            Assert.Equal(12.7, mm.Width, 9);
            Assert.Equal(50.8, mm.Height, 9);

            Rect dots = mm.MMToDots(300, 600);
            // Nine digits absorb the floating-point loss of converting there and back.
            Assert.Equal(150, dots.Width, 9);
            Assert.Equal(1200, dots.Height, 9);
        }

        [Fact]
        public void EmptyRectBecomesZeroRectInDots()
        {
            // Rect.Empty has infinite position and negative infinite size; it must come back as a
            // zero rect, not infinities.
            Assert.Equal(new Rect(0, 0, 0, 0), Rect.Empty.InchesToDots(300));
        }

        [Fact]
        public void DrawingGeometryConvertsBetweenDotsInchesAndMillimetres()
        {
            RectangleF dots = new RectangleF(1, 2, 3, 4).InchesToDots(300, 200);
            // X values scale by 300 and Y values by 200: 1→300, 2→400, 3→900, 4→800.
            Assert.Equal(new RectangleF(300, 400, 900, 800), dots);

            // A single DPI applies to both axes.
            PointF mm = new PointF(300, 600).DotsToMM(300);
            Assert.Equal(25.4f, mm.X, 4);
            Assert.Equal(50.8f, mm.Y, 4);
        }

        [Fact]
        public void PartDimensionsAreTenThousandthsOfAnInch()
        {
            // 15000 / 10000 = 1.5 inches.
            Assert.Equal(1.5, PrintEngine.Common.Framework.Extensions.IntExtensions.PartDimensionInInches(15000));
            Assert.Equal(15000, PrintEngine.Common.ExtensionMethods.DoubleExtensions.PartDimensionInTenThousandths(1.5));
        }

        [Fact]
        public void CompareToRoundsAtThePrecision()
        {
            // At two digits 1.004 rounds to 1.00 and compares equal, while 1.006 rounds to 1.01
            // and compares greater. Both extension classes are named DoubleExtensions, hence the
            // full names.
            Assert.Equal(0, PrintEngine.Common.Framework.Extensions.DoubleExtensions.CompareTo(1.004, 1.0, 2));
            Assert.Equal(1, PrintEngine.Common.Framework.Extensions.DoubleExtensions.CompareTo(1.006, 1.0, 2));
            Assert.Equal(-1, PrintEngine.Common.ExtensionMethods.DoubleExtensions.CompareTo(0.994, 1.0, 2));
        }
    }
}
