using System.Collections.Generic;
using TORVOVO.Compatibility;
using Xunit;

namespace Preview.Tests
{
    public class CompatibilityHeaderTests
    {
        private static Dictionary<string, string> Header(string fileFormat)
        {
            return new Dictionary<string, string> { { "FileFormat", fileFormat } };
        }

        /// <summary>
        /// Only the exact codes MWT, L6F and L5T select a family, each exactly one; any other
        /// string, whitespace included, selects none.
        /// </summary>
        [Theory]
        [InlineData("MWT", true, false, false)]
        [InlineData("L6F", false, true, false)]
        [InlineData("L5T", false, false, true)]
        [InlineData("l5f", false, false, false)]
        [InlineData(" ", false, false, false)]
        public void FileFormatSelectsExactlyOneLegacyFamily(string fileFormat, bool velmenix, bool lm6, bool lm5)
        {
            var header = Header(fileFormat);

            Assert.Equal(velmenix, Helper.IsVELMENIXFileOrTemplate(header));
            Assert.Equal(lm6, Helper.IsLM6FileOrTemplate(header));
            Assert.Equal(lm5, Helper.IsLM5FileOrTemplate(header));
        }

        [Fact]
        public void HeaderWithoutFileFormatIsNoLegacyFile()
        {
            // A header with no FileFormat key gives false for every family rather than throwing.
            var header = new Dictionary<string, string> { { "PartInfo", "X" } };

            Assert.False(Helper.IsVELMENIXFileOrTemplate(header));
            Assert.False(Helper.IsLM6FileOrTemplate(header));
            Assert.False(Helper.IsLM5FileOrTemplate(header));
        }

        [Theory]
        [InlineData("True", true)]
        [InlineData("yes", false)]
        [InlineData(null, false)]
        public void AutoSizeFlagNeedsAParsableTrue(string value, bool expected)
        {
            var header = new Dictionary<string, string>();
            // null stands for no key at all, not a key holding null.
            if (value != null)
                header["IsAutoSizeLabel"] = value;

            Assert.Equal(expected, Helper.GetIsAutoSize(header));
        }
    }
}
