using PrintEngine.UDF.Databinding.SerializedData;
using PrintEngine.UDF.Enumerations;
using PrintEngine.UDF.LinkedData.SchemeObjects;
using Xunit;

namespace UDF.Tests
{
    public class CounterTests
    {
        [Fact]
        public void Increment_Numeric_CarriesOver()
        {
            Assert.Equal("100", StringMath.Increment("99", 1, "0123456789"));
        }

        [Fact]
        public void NumberOfSteps_CountsValuesUpToEnd()
        {
            Assert.Equal(4, StringMath.CalculateNumberOfStepsFromStartEndStep("1", "10", 3, "0123456789", null));
            // Bounds are swapped when the end is below the start.
            Assert.Equal(4, StringMath.CalculateNumberOfStepsFromStartEndStep("10", "1", 3, "0123456789", null));
        }

        [Fact]
        public void UdfCounter_AlphabeticAndNumeric_UseTheirBase()
        {
            var alphabetic = new UdfCounter { BaseSequenceType = BaseSequenceType.Alphabetic, StartValue = "A", StepValue = 1 };
            Assert.False(alphabetic.HasZero);
            Assert.Equal("B", StringMath.Increment(alphabetic.StartValue, 1, alphabetic.BaseSequence));
            Assert.Equal("AA", StringMath.Increment("Z", 1, alphabetic.BaseSequence));

            var numeric = new UdfCounter { StartValue = "001", StepValue = 1, EndValue = "005" };
            Assert.True(numeric.HasZero);
            Assert.True(numeric.HasBounds);
            Assert.Equal(5, StringMath.CalculateNumberOfStepsFromStartEndStep(numeric.StartValue, numeric.EndValue, numeric.StepValue.Value, numeric.BaseSequence, null));
        }

        [Fact]
        public void IsValidBase_RejectsRepeatedSymbols()
        {
            Assert.True(StringMath.IsValidBase("0123456789"));
            Assert.False(StringMath.IsValidBase("0112"));
        }
    }
}
