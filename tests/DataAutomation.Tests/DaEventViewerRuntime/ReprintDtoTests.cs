using System;
using System.Collections.Generic;
using DaEventViewerRuntime;
using Xunit;

namespace DataAutomation.Tests.DaEventViewerRuntime
{
    public class ReprintDtoTests
    {
        [Fact]
        public void ReprintRequestRoundTripsThroughJson()
        {
            // Index and channel number come back unchanged, and the UTC time must come back as the
            // same instant.
            var request = new DaServiceReprintRequestInfo(Guid.NewGuid(), 4, "RC", 1001, Guid.NewGuid(), "P1",
                new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc));

            var back = DaServiceReprintRequestInfo.Deserialize(DaServiceReprintRequestInfo.Serialize(request));

            Assert.Equal(request.ReprintGuid, back.ReprintGuid);
            Assert.Equal(4u, back.ReprintIndex);
            Assert.Equal("RC", back.ReprintCode);
            Assert.Equal(1001u, back.ChannelNumber);
            Assert.Equal(request.ChannelGuid, back.ChannelGuid);
            Assert.Equal("P1", back.PrinterName);
            Assert.Equal(request.DateTimeOfPrint, back.DateTimeOfPrint);
        }

        [Fact]
        public void SavedReprintDetailsKeepCounterSchemesByGuid()
        {
            var scheme = Guid.NewGuid();
            // CounterSchemes is keyed by Guid, so the key has to be turned back into a Guid on
            // load.
            var details = new DaServiceSavedReprintDetails(new[] { "P1", "P2" }, "in.csv", new DateTime(2024, 1, 2),
                new Dictionary<Guid, List<string>> { { scheme, new List<string> { "<counter/>" } } });

            var back = DaServiceSavedReprintDetails.Deserialize(DaServiceSavedReprintDetails.Serialize(details));

            Assert.Equal(new[] { "P1", "P2" }, back.PrinterNames);
            Assert.Equal("in.csv", back.OriginalFileName);
            // A date with unspecified kind must round-trip unchanged.
            Assert.Equal(new DateTime(2024, 1, 2), back.OriginalDateTimeOfPrint);
            Assert.Equal("<counter/>", back.CounterSchemes[scheme][0]);
        }
    }
}
