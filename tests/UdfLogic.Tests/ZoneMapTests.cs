using System;
using System.Collections.Generic;
using PrintEngine.UDF.Logic;
using Xunit;

namespace UdfLogic.Tests
{
    public class ZoneMapTests
    {
        [Fact]
        public void FindMapFromLabelZoneIdAndIndex_MatchesZoneIdAndSideIndexTogether()
        {
            var labelZone = Guid.NewGuid();
            var otherSide = new LabelToProfileZoneMap(0, labelZone, Guid.NewGuid());
            var wanted = new LabelToProfileZoneMap(1, labelZone, Guid.NewGuid());
            var otherZone = new LabelToProfileZoneMap(1, Guid.NewGuid(), Guid.NewGuid());
            // One map shares only the zone, one only the index, so a match on either alone returns
            // the wrong map.
            var maps = new List<LabelToProfileZoneMap> { otherSide, otherZone, wanted };

            Assert.Same(wanted, LabelToProfileZoneMap.FindMapFromLabelZoneIdAndIndex(maps, labelZone, 1));
            // No map at index 2 gives null.
            Assert.Null(LabelToProfileZoneMap.FindMapFromLabelZoneIdAndIndex(maps, labelZone, 2));
            // A null list gives null rather than throwing.
            Assert.Null(LabelToProfileZoneMap.FindMapFromLabelZoneIdAndIndex(null, labelZone, 1));
        }
    }
}
