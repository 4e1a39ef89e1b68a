using System.Linq;
using PrintEngine.Renderers;
using PrintEngine.UDF;

namespace TORVOVO.Common.Components.Extensions
{
    public static class RegionExtensions
    {
        /// <summary>
        /// Checks whether this region has entities with colors that are not in the specified alternate color set.
        /// </summary>
        /// <param name="region">The region to check.</param>
        /// <param name="alternateColorSetId">The ID of the alternate color set.</param>
        /// <param name="useFuzzyMatching">Indicates whether fuzzy color matching should be used.</param>
        /// <returns>
        /// <see langword="true"/> if the region contains unsupported colors; otherwise, <see langword="false"/>.
        /// </returns>
        public static bool RegionContainsUnsupportedColors(this Region region, System.Guid alternateColorSetId, bool useFuzzyMatching)
        {
            // The colour list is built once and reused for every entity checked.
            var alternateColors = AlternateColorHelper.GetAlternateColorSetById(alternateColorSetId).GetAllDisplayColors().ToList();

            var nonContainerEntitiesWithColors =
                from o in region.LabelEntities.GetNonContainerEntities()
                where o is ImageEntity || o is PolyPolyLineEntity || o is GroupEntity
                select o;

            foreach (var entity in nonContainerEntitiesWithColors)
            {
                // Stops at the first entity with an unsupported colour.
                if (AlternateColorHelper.EntityContainsUnsupportedColors(region, entity, alternateColors, alternateColorSetId, useFuzzyMatching))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
