using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;

namespace PrintEngine.LabelPartsDB
{
    /// <summary>
    /// Builds and updates the regions of a design from the part a label is printed on: label size,
    /// label grid, gaps, margins and orientation (part dimensions are in mils, regions in inches).
    /// </summary>
    public static class LabelPartInfoRegionExtensions
    {
        /// <summary>The part's printable zones, in the part's order.</summary>
        public static IEnumerable<LabelZoneInfo> GetAllPrintableZones(this LabelPartInfo partInfo)
        {
            return partInfo.Zones.Where(zone => zone.ZoneType == ZoneType.Printable);
        }

        /// <summary>A new region of the design laid out for the part (not yet added to the design).</summary>
        public static Region CreateRegion(this LabelPartInfo partInfo, Design design, bool createThumbnail)
        {
            var region = new Region { OwnerDesign = design };
            partInfo.UpdateRegionFromPartInfo(region, createThumbnail);
            return region;
        }

        public static void UpdateRegionFromPartInfo(this LabelPartInfo partInfo, Region region, bool createThumbnail = true)
        {
            partInfo.UpdateRegionFromPartInfo(region, null, createThumbnail);
        }

        /// <summary>
        /// Sets the region's size and page layout from the part. A landscape part is printed
        /// turned, so its label width and height swap. The driver name and thumbnail flag do not
        /// change the layout.
        /// </summary>
        public static void UpdateRegionFromPartInfo(this LabelPartInfo partInfo, Region region, string driverName, bool createThumbnail = true)
        {
            if (region == null)
                throw new ArgumentNullException("region");

            bool landscape = partInfo.OutputOrientation == LabelOutputOrientation.Landscape;
            double partWidth = partInfo.Width.PartDimensionInInches();
            double partHeight = partInfo.Height.PartDimensionInInches();

            region.Width = landscape ? partHeight : partWidth;
            region.Height = landscape ? partWidth : partHeight;

            var page = region.PageProperties;
            page.SubLabelWidth = region.Width;
            page.SubLabelHeight = region.Height;
            page.HorizontalQty = Math.Max(1, partInfo.ColumnsPerSheet);
            page.VerticalQty = Math.Max(1, partInfo.RowsPerSheet);
            page.HorizontalGap = partInfo.GapHorizontal.PartDimensionInInches();
            page.VerticalGap = partInfo.GapVertical.PartDimensionInInches();
            page.LeftMargin = partInfo.MarginLeft.PartDimensionInInches();
            page.TopMargin = partInfo.MarginTop.PartDimensionInInches();
            page.PageOrientation = landscape ? PageOrientation.Landscape : PageOrientation.Portrait;
        }
    }
}
