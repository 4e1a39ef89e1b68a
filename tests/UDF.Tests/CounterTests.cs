using System.IO;
using PrintEngine.UDF;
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
            // Base 10 from "0123456789": 99 + 1 carries into a new digit.
            Assert.Equal("100", StringMath.Increment("99", 1, "0123456789"));
        }

        [Fact]
        public void NumberOfSteps_CountsValuesUpToEnd()
        {
            // 1, 4, 7, 10: four values up to and including the end.
            Assert.Equal(4, StringMath.CalculateNumberOfStepsFromStartEndStep("1", "10", 3, "0123456789", null));
            // Bounds are swapped when the end is below the start.
            Assert.Equal(4, StringMath.CalculateNumberOfStepsFromStartEndStep("10", "1", 3, "0123456789", null));
        }

        [Fact]
        public void UdfCounter_AlphabeticAndNumeric_UseTheirBase()
        {
            // The alphabetic base has no zero symbol, so "Z" + 1 is "AA", not "BA".
            var alphabetic = new UdfCounter { BaseSequenceType = BaseSequenceType.Alphabetic, StartValue = "A", StepValue = 1 };
            Assert.False(alphabetic.HasZero);
            Assert.Equal("B", StringMath.Increment(alphabetic.StartValue, 1, alphabetic.BaseSequence));
            Assert.Equal("AA", StringMath.Increment("Z", 1, alphabetic.BaseSequence));

            // The default base is numeric with a zero; 001 to 005 in steps of 1 is five values.
            var numeric = new UdfCounter { StartValue = "001", StepValue = 1, EndValue = "005" };
            Assert.True(numeric.HasZero);
            Assert.True(numeric.HasBounds);
            Assert.Equal(5, StringMath.CalculateNumberOfStepsFromStartEndStep(numeric.StartValue, numeric.EndValue, numeric.StepValue.Value, numeric.BaseSequence, null));
        }

        [Fact]
        public void Increment_CountingDown_WrapsPastTheMinimumAndReachesZero()
        {
            // A counter from 10 down to 0: 15 steps from 10 wrap once past 0.
            int overflow = 0;
            // Bounds 0..10 hold 11 values: 10 steps reach 0, the 11th wraps to 10, four more give
            // 6.
            Assert.Equal("6", StringMath.Increment("10", -15, "0", "10", "0123456789", ref overflow));
            Assert.Equal(1, overflow);
            Assert.Equal("0", StringMath.Increment("10", -10, "0123456789"));
        }

        [Fact]
        public void SerializationScheme_SavedAndRead_LeavesFollowingDataInPlace()
        {
            var stream = new MemoryStream();
            var writer = new UdfBinaryWriter(stream);
#pragma warning disable CS0618 // kept for older design files, which still hold it
            var scheme = new SerializationSchemeObject();
            scheme.Counters.Add(new UdfCounter { StartValue = "001", StepValue = 1, EndValue = "005" });
            scheme.Serialize(writer, new UdfSerializationContext());
            // Flushed first, or buffered bytes would land after the marker byte.
            writer.Flush();
            // Reading this byte back shows Deserialize consumed exactly what Serialize wrote.
            stream.WriteByte(42);
            stream.Position = 0;
            var reader = new UdfBinaryReader(stream);
            var read = new SerializationSchemeObject();
#pragma warning restore CS0618
            read.Deserialize(reader, new UdfSerializationContext());
            Assert.Equal("001", read.Counters[0].StartValue);
            Assert.Equal(42, reader.ReadByte());
        }

        [Fact]
        public void IsValidBase_RejectsRepeatedSymbols()
        {
            Assert.True(StringMath.IsValidBase("0123456789"));
            // "1" appears twice.
            Assert.False(StringMath.IsValidBase("0112"));
        }
    }
}
