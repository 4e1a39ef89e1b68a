/*
 * Moves content described by obsolete group and wiremark records into a region's zone containers.
 * Group conversion walks every label number below the region's label quantity. For each group it
 * gets or creates the zone, clears it, copies the group's bounds, rotation and alignment, and
 * moves the group's entities from the label into the zone. Wiremark conversion marks one label's
 * zones as wiremarked and drops the text lines after the last original line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.UDF
{
    static class GroupHelper
    {
        internal static void ConvertGroups(IEnumerable<Obsolete.Group> groups, Region region)
        {
            int labelqty = region.LabelContents.GetLabelQty();
            for (int i = 0; i < labelqty; i++)
            {
                // Find returns null for a number with no label, and that number is skipped.
                LabelContent label = region.LabelContents.Find(i);
                if (label == null)
                    continue;

                foreach (Obsolete.Group group in groups)
                {
                    ZoneContainerEntity zone = region.GetZoneContainer(group.ZoneHint, i, true);
                    if (zone?.LabelEntities != null)
                    {
                        zone?.LabelEntities?.Clear();
                    }

                    zone.ZoneBounds = group.ZoneBoundsHint;
                    zone.Rotation = group.GetRotationForLabel(i);
                    zone.VerticalAlignment = group.GetVerticalAlignmentForLabel(i);
                    var entitiesToMove = group.Intersect(label.LabelEntities).OrderBy(x =>
                        (x is RichTextEntity) ? ((RichTextEntity)x).LineNumber : 0);

                    foreach (EntityBase eb in entitiesToMove)
                    {
                        region.RemoveLabelEntity(eb, i, true, true);
                        region.AddLabelEntity(eb, i, zone.ZoneId);
                    }

                    zone.RenumberLines();
                }
            }
        }

        internal static void ConvertWiremarkInfo(Obsolete.WiremarkInfoCollection wiremarkCollection, Region region, int labelNumber)
        {
            foreach (Obsolete.WiremarkInfo wminfo in wiremarkCollection)
            {
                ZoneContainerEntity zone = region.GetZoneContainer(wminfo.ZoneId, labelNumber, true);
                zone.IsWiremarked = true;
                zone.LineNumberOfLastOriginalText = wminfo.LineNumberOfLastOriginalText;

                // remove non-original text from the wiremarked zone
                foreach (RichTextEntity eb in zone.LabelEntities.OfType<RichTextEntity>().ToArray())
                {
                    if (eb.LineNumber > zone.LineNumberOfLastOriginalText)
                    {
                        zone.LabelEntities.Remove(eb);
                    }
                }
            }
        }
    }
}
