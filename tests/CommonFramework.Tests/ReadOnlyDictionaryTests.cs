using System;
using System.Collections.Generic;
using PrintEngine.Common.Framework;
using Xunit;

namespace CommonFramework.Tests
{
    public class ReadOnlyDictionaryTests
    {
        [Fact]
        public void TheIndexerDoesNotWriteThrough()
        {
            var source = new Dictionary<string, int> { { "a", 1 } };
            var wrapper = new ReadOnlyDictionary<string, int>(source);

            Assert.Throws<NotSupportedException>(() => wrapper["a"] = 2);
            Assert.Equal(1, source["a"]);
        }
    }
}
