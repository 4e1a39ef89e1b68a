/*
 * String keys and values used to name layout properties such as height limits, color type,
 * categories, search terms, supported languages, associated packs, region size, supply color,
 * extended properties and orientation options.
 */
namespace TORVOVO.Core.Layouts
{
    public class LayoutConstants
    {
        public const string LayoutMinimumDefinedHeight = "LayoutMinimumDefinedHeight";
        public const string LayoutMaximumDefinedHeight = "LayoutMaximumDefinedHeight";
        public const string LayoutMinimumRenderableHeight = "LayoutMinimumRenderableHeight";
        public const string LayoutColorType = "LayoutColorType";
        public const string LayoutCategories = "LayoutCategories";
        public const string LayoutSearchTerms = "LayoutSearchTerms";
        public const string LayoutSupportedLanguages = "LayoutSupportedLanguages";
        public const string LayoutAssociatedPacks = "LayoutAssociatedPacks";
        /// <summary>
        /// Unlike most keys here, these two string values do not start with the Layout prefix.
        /// </summary>
        public const string LayoutRegionSize = "RegionSize";
        public const string LayoutSupplyColor = "SupplyColor";
        public const string LayoutExtendedProperties = "LayoutExtendedProperties";
        /// <summary>
        /// This is the key; the two constants that follow are the values paired with it.
        /// </summary>
        public const string LayoutOrientationKey = "Orientation";
        public const string LayoutOrientationValue_Portrait = "Portrait";
        public const string LayoutOrientationValue_Landscape = "Landscape";
        public const string LayoutRetainSourceOrientationKey = "ShouldKeepSourceOrientation";
        public const string LayoutTargetSourceSizeKey = "ShouldTargetSourceSize";
        public const string LayoutScaleContentToPrintableZoneKey = "ScaleContentToPrintableZoneArea";
    }
}
