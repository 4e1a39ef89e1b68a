using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PrintEngine.Common.ExtensionMethods;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.Renderers
{
    /// <summary>
    /// The text lines of one zone (stacked text) of one label: wire-mark mode, rotation, vertical
    /// alignment, line layout and the label length that line mode gives the label. Bounds of the
    /// zone and its lines are in inches, lengths "needed" in drawing units (96 per inch). The static
    /// members work on a region and label without an instance.
    /// </summary>
    public partial class StackedTextHelper
    {
        /// <summary>
        /// Fixed-size objects in line mode may be resized by the user.
        /// </summary>
        public static bool AllowLineModeFixedSizeObjectsToResize { get; set; }

        public static IEnumerable<ZoneContainerEntity> GetZoneContainers(Region region, int labelNumber)
        {
            var content = region?.LabelContents?.FirstOrDefault(c => c.LabelNumber == labelNumber);
            if (content == null)
                return Enumerable.Empty<ZoneContainerEntity>();
            return content.LabelEntities.OfType<ZoneContainerEntity>();
        }

        public static List<ZoneContainerEntity> GetWiremarkedZoneContainersFromLabelContent(Region region, int labelNumber)
        {
            return GetZoneContainers(region, labelNumber).Where(z => z.IsWiremarked).ToList();
        }

        private static ZoneContainerEntity FindZone(Region region, Guid zoneId, int labelNumber)
        {
            return GetZoneContainers(region, labelNumber).FirstOrDefault(z => z.ZoneId == zoneId);
        }

        /// <summary>
        /// Turns the zone's wire mark on: its text is repeated as the wire mark.
        /// </summary>
        public static bool StartWiremarkMode(Region region, Guid zoneId, int labelNumber, int? lineNumberOfOriginalText = null)
        {
            var zone = FindZone(region, zoneId, labelNumber);
            if (zone == null || zone.IsWiremarked)
                return false;
            if (lineNumberOfOriginalText.HasValue)
                zone.LineNumberOfLastOriginalText = lineNumberOfOriginalText.Value;
            zone.StartWireMark();
            return true;
        }

        /// <summary>
        /// Turns the zone's wire mark off.
        /// </summary>
        public static bool StopWiremarkMode(Region region, Guid zoneId, int labelNumber)
        {
            var zone = FindZone(region, zoneId, labelNumber);
            if (zone == null || !zone.IsWiremarked)
                return false;
            zone.StopWireMark();
            return true;
        }

        /// <summary>
        /// Brings the zone's wire mark to the given state.
        /// </summary>
        public static void ApplyWiremarkInfo(Region region, int labelNumber, Guid zoneId, bool isWiremarked, int lineNumberOfOriginalText)
        {
            if (isWiremarked)
                StartWiremarkMode(region, zoneId, labelNumber, lineNumberOfOriginalText);
            else
                StopWiremarkMode(region, zoneId, labelNumber);
        }
    }
}
