/*
 * Computes rectangles, in inches, for a label part's zones so that label content can be placed on
 * them. The list method converts every printable zone from part units and swaps the axes for
 * landscape output. When the part has no printable zones, it supplies one whole-label zone with an
 * empty ID. The single-zone method treats that empty ID as the whole label, applies a per-label
 * length override, then performs the same landscape swap. Two small checks report whether a part
 * has family info and whether any zone name begins with "Tree".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;

namespace PrintEngine.LabelPartsDB
{
    /// <summary>
    /// Pairs a zone's bounds in inches with its zone ID; Guid.Empty marks the whole-label zone made
    /// when a part has no printable zones.
    /// </summary>
    public class ZoneInfo
    {
        public Rect Bounds { get; set; }
        public Guid ZoneID { get; set; }
    }

    public static class LabelPartInfoExtensions
    {
        public static IEnumerable<ZoneInfo> GetPrintableZoneBoundsInInchesForLabelContent(this LabelPartInfo partInfo)
        {
            Guid M211PrinterTypeGuid = new Guid(@"66df6eb1-934c-4424-b374-1cb5c02063a5");
            // Only zones of type Printable are kept, and ToList yields a list that the empty case
            // below can append to.
            IList<ZoneInfo> ret = partInfo.Zones.Where(t => t.ZoneType == ZoneType.Printable).Select(z =>
                {
                    ZoneInfo zoneInfo = new ZoneInfo();
                    var rect = new Rect(z.OffsetX.PartDimensionInInches(),
                        z.OffsetY.PartDimensionInInches(),
                        z.Width.PartDimensionInInches(),
                        z.Height.PartDimensionInInches());

                    zoneInfo.ZoneID = z.Id;

                    if (partInfo.OutputOrientation == LabelOutputOrientation.Landscape)
                    {
                        if (!partInfo.IsContinuous)
                        {
                            // For a die-cut landscape part the axes swap and X is measured from
                            // the far edge of the label height. Example: label height 3, zone X
                            // 0.5, Y 0.25, width 2, height 1 gives X 1.75, Y 0.5, width 1, height
                            // 2.
                            rect = new Rect(partInfo.Height.PartDimensionInInches() - (rect.Height + rect.Y), rect.X, rect.Height, rect.Width);
                        }
                        else
                        {
                            // Continuous landscape parts swap axes without mirroring. For a part
                            // listing the M211PrinterTypeGuid printer type, the new width is the
                            // full label height instead of the zone height.
                            if (partInfo.PrinterTypes.Any(p => p.Id == M211PrinterTypeGuid))
                            {
                                rect = new Rect(rect.Y, rect.X, partInfo.Height.PartDimensionInInches(), rect.Width);
                            }
                            else
                            {
                                rect = new Rect(rect.Y, rect.X, rect.Height, rect.Width);
                            }

                        }
                    }
                    else if ((partInfo.IsContinuous == true) && (partInfo.OutputOrientation == LabelOutputOrientation.Portrait) && partInfo.PrinterTypes.Any(p => p.Id == M211PrinterTypeGuid))
                    {
                        // A portrait continuous part of that same printer type keeps the zone's
                        // position and width but takes the full label height.
                        rect = new Rect(rect.X, rect.Y, rect.Width, partInfo.Height.PartDimensionInInches());
                    }

                    zoneInfo.Bounds = rect;
                    return zoneInfo;
                }).ToList();

            if (ret.Count == 0)
            {
                // Orientation decides which part dimension becomes the rectangle's width.
                // Landscape gives width = part Height and height = part Width; portrait keeps
                // Width by Height.
                double height = partInfo.OutputOrientation == LabelOutputOrientation.Landscape ? partInfo.Height.PartDimensionInInches() : partInfo.Width.PartDimensionInInches();
                double width = partInfo.OutputOrientation == LabelOutputOrientation.Landscape ? partInfo.Width.PartDimensionInInches() : partInfo.Height.PartDimensionInInches();

                var zoneInfo = new ZoneInfo();
                zoneInfo.Bounds = new Rect(0, 0, height, width);
                zoneInfo.ZoneID = Guid.Empty;
                ret.Add(zoneInfo);
            }

            return ret;
        }

        /// <summary>
        /// Uses the caller's milsToInches conversion rather than PartDimensionInInches. A non-empty
        /// zoneId that matches no zone makes First throw InvalidOperationException.
        /// </summary>
        public static Rect GetZoneBoundInInches(this LabelPartInfo partInfo, Region region, int labelNumber, Guid zoneId, Func<int, double> milsToInches)
        {
            Rect rectBound = new Rect();

            if (zoneId == Guid.Empty)
            {
                rectBound = new Rect(0.0,0.0,milsToInches.Invoke(partInfo.Width), milsToInches.Invoke(partInfo.Height));
            }
            else
            {
                var zone = partInfo.Zones.First(x => x.Id == zoneId);
                rectBound = new Rect(milsToInches.Invoke(zone.OffsetX),
                    milsToInches.Invoke(zone.OffsetY),
                    milsToInches.Invoke(zone.Width),
                    milsToInches.Invoke(zone.Height));
            }

            // The override is applied before the landscape swap, so in landscape it ends up as the
            // rectangle's width.
            var labelContent = region.LabelContents.Find(labelNumber);
            if (labelContent != null && labelContent.OverrideLabelLength.HasValue)
            {
                double size = milsToInches.Invoke(labelContent.OverrideLabelLength.Value);
                rectBound.Height = size;
            }

            if (partInfo.OutputOrientation == LabelOutputOrientation.Landscape)
            {
                // As in GetPrintableZoneBoundsInInchesForLabelContent, die-cut labels are also
                // mirrored across the label height.
                var x = partInfo.IsContinuous ? rectBound.Top : milsToInches.Invoke(partInfo.Height) - rectBound.Bottom;
                rectBound = new Rect(x, rectBound.Left, rectBound.Height,rectBound.Width);
            }
            return rectBound;
        }

        public static bool IsValid(this LabelPartInfo partInfo)
        {
            return partInfo.FamilyInfo != null;
        }

        public static bool HasTreetopZoneNamePrefix(this LabelPartInfo partInfo)
        {
            if (partInfo == null)
            {
                return false;
            }

            if (partInfo.Zones == null)
            {
                return false;
            }

            // StartsWith(string) here is case-sensitive and culture-sensitive.
            return partInfo.Zones.Any(zone => zone.Name.StartsWith("Tree"));
        }

    }
}
