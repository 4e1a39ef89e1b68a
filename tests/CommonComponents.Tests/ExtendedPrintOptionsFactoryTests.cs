using System;
using PrintEngine.Common.Framework;
using TORVOVO.Common.Components;
using Xunit;

namespace CommonComponents.Tests
{
    // Job 1: the per-model post-print options are picked by driver name or by printer Guid.
    public class ExtendedPrintOptionsFactoryTests
    {
        /// <summary>
        /// Driver names match regardless of case ("i3311"). An unknown or null name gives the
        /// NotSupported options, not null or an exception.
        /// </summary>
        [Theory]
        [InlineData("I7500", typeof(ExtendedPrintOptionsI7500))]
        [InlineData("i3311", typeof(ExtendedPrintOptionsI3311))]
        [InlineData("I4311", typeof(ExtendedPrintOptionsI4311))]
        [InlineData("I5311", typeof(ExtendedPrintOptionsI5311))]
        [InlineData("X", typeof(ExtendedPrintOptionsNotSupported))]
        [InlineData(null, typeof(ExtendedPrintOptionsNotSupported))]
        public void ByDriverName(string driverName, Type expected)
        {
            Assert.IsType(expected, ExtendedPrintOptionsFactory.MakeExtendedPrintOptionsPrinter(driverName));
        }

        [Fact]
        public void ByPrinterGuid()
        {
            // The Guid? cast picks the Guid overload. An uncast null in the last call would be
            // ambiguous with the string overload.
            Assert.IsType<ExtendedPrintOptionsI7500>(ExtendedPrintOptionsFactory.MakeExtendedPrintOptionsPrinter((Guid?)Constants.I7500PrinterID));
            Assert.IsType<ExtendedPrintOptionsI5311>(ExtendedPrintOptionsFactory.MakeExtendedPrintOptionsPrinter((Guid?)Constants.I5311PrinterID));
            // Any Guid that is not a known printer falls back to NotSupported.
            Assert.IsType<ExtendedPrintOptionsNotSupported>(ExtendedPrintOptionsFactory.MakeExtendedPrintOptionsPrinter((Guid?)Guid.NewGuid()));
            Assert.IsType<ExtendedPrintOptionsNotSupported>(ExtendedPrintOptionsFactory.MakeExtendedPrintOptionsPrinter((Guid?)null));
        }

    }
}
