using System;
using System.IO;
using System.Security.Cryptography;
using PrintEngine.Common.Framework;
using Xunit;

namespace CommonFramework.Tests
{
    public class MD5HashHelperTests
    {
        // 0: padding only; 55/56/64: the padding and length fit, or spill into an extra block;
        // 600000: more than the 256 KB read buffer, which is refilled.
        [Theory]
        [InlineData(0)]
        [InlineData(55)]
        [InlineData(56)]
        [InlineData(64)]
        [InlineData(600000)]
        public void MatchesFrameworkMD5(int length)
        {
            var data = new byte[length];
            new Random(length).NextBytes(data);

            byte[] expected;
            using (var md5 = MD5.Create())
            {
                expected = md5.ComputeHash(data);
            }

            Assert.Equal(expected, MD5HashHelper.ComputeHash(new MemoryStream(data)));
        }
    }
}
