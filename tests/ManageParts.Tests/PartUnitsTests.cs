using PrintEngine.LabelEditor;
using TORVOVO.ManageParts.App;
using Xunit;

namespace ManageParts.Tests
{
    /// <summary>Part dimensions are stored in ten-thousandths of an inch and edited in inches or millimetres.</summary>
    public class PartUnitsTests
    {
        [Fact]
        public void PartUnitsConvertToAndFromInchesAndMillimetres()
        {
            Assert.Equal(1.5, 15000.FromPartUnits(RulerUnit.Inch), 9);
            Assert.Equal(38.1, 15000.FromPartUnits(RulerUnit.MillimetersNoRounding), 9);
            Assert.Equal(38.1, 15000.0.FromPartUnits(RulerUnit.MillimetersNoRounding), 9);
            Assert.Equal(15000, 1.5.ToPartUnits(RulerUnit.Inch), 9);
            Assert.Equal(15000, 38.1.ToPartUnits(RulerUnit.MillimetersNoRounding), 6);
            Assert.Equal(15000, ((double?)1.5).ToPartUnits(RulerUnit.Inch), 9);
            Assert.Equal(0, ((double?)null).ToPartUnits(RulerUnit.MillimetersNoRounding), 9);
            Assert.Equal(10000, 25.4.ToPartUnitsInTenThousandths(RulerUnit.MillimetersNoRounding));
            // Whole part units: a fraction is dropped.
            Assert.Equal(3937, 10.0.ToPartUnitsInTenThousandths(RulerUnit.MillimetersNoRounding));
        }
    }
}
