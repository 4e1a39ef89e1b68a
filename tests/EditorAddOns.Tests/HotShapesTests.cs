using LabelEditor.HotShapes;
using Xunit;

namespace EditorAddOns.Tests
{
    public class HotShapesTests
    {
        [Fact]
        public void MaxCornerRadiusIsHalfTheShorterSide()
        {
            // 2 by 1 gives 1 / 2 = 0.5, and 3 by 4 gives 3 / 2 = 1.5.
            Assert.Equal(0.5, RoundedRectangleBuilder.GetMaxCornerRadius(2, 1));
            Assert.Equal(1.5, RoundedRectangleBuilder.GetMaxCornerRadius(3, 4));
        }
    }
}
