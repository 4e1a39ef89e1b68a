using System;
using System.Collections.Generic;
using System.Linq;

namespace PrintEngine.UDF.Logic
{
    /// <summary>
    /// This is a simple structure that just holds data on how the labelID of a zone container in a label file
    /// relates to a zone container in a profile design.  They may be the same zones if they space on the wire,
    /// may be different if the profile has a different zone info from the label zone info, or LabelZoneId may not
    /// be filled in if the label zone container uses a zonePowerProperties portion in the label file.  It the case
    /// where only the zonePowerProperties is used, we simply use the sideIndex to look up the label info and the
    /// ProfileZoneId for accessing the matching profile zone info.
    /// </summary>
    public class LabelToProfileZoneMap
    {
        /// <summary>
        /// Actually only used when the label uses zone power properties in the label file.  Used for matching to SiteIndex
        /// properties in the profile.
        /// </summary>
        public int SideIndex { get; set; }

        /// <summary>
        /// The zoneId found in the ZoneContainer of the label file. Will be Guid.Empty if zone properties are at the document level.
        /// </summary>
        public Guid LabelZoneId { get; set; }

        /// <summary>
        /// The ID of the zone found in the profile design that matches zones in the label file.
        /// </summary>
        public Guid ProfileZoneId { get; set; }

        public LabelToProfileZoneMap(int index, Guid labelZoneID, Guid profileZoneId)
        {
            this.SideIndex = index;
            this.LabelZoneId = labelZoneID;
            this.ProfileZoneId = profileZoneId;
        }

        /// <summary>
        /// Finds a zone map by searching for the matching label ID. Only used when the label uses zone power properties.
        /// </summary>
        /// <param name="zoneMaps"></param>
        /// <param name="labelZoneId"></param>
        /// <returns></returns>
        public static LabelToProfileZoneMap FindMapFromLabelZoneIdAndIndex(List<LabelToProfileZoneMap> zoneMaps, Guid labelZoneId, int index)
        {
            // A null map list means nothing is mapped, so the result is null.
            if (zoneMaps == null) return null;

            // Both the zone ID and the side index must match. When several maps match, the first
            // one is returned.
            var zoneMap = zoneMaps.FirstOrDefault(z => z.LabelZoneId == labelZoneId && z.SideIndex == index);

            return zoneMap;
        }
    }
}
