using System;
using System.Globalization;
using System.IO;
using System.Linq;
using GraphicManager;
using Xunit;

namespace Imaging.Tests
{
    public class GraphicCatalogueTests
    {
        /// <summary>
        /// These ids must match the ones in the shipped graphicMetadata.xml.
        /// </summary>
        private static readonly Guid Safety = new Guid("6f1c2a10-0000-4000-8000-000000000001");
        private static readonly Guid Arrows = new Guid("6f1c2a10-0000-4000-8000-000000000002");
        private static readonly Guid Warning = new Guid("6f1c2a10-0000-4000-8000-000000000011");

        // The catalogue shipped with GraphicManager, copied beside the test assembly.
        private static ManageGraphics LoadShippedCatalogue(CultureInfo culture)
        {
            var manageGraphics = new ManageGraphics(culture);
            // The path comes from the assembly's CodeBase, so the XML must be deployed next to the
            // test assembly.
            var path = Path.Combine(Path.GetDirectoryName(new Uri(typeof(GraphicCatalogueTests).Assembly.CodeBase).LocalPath), "graphicMetadata.xml");
            using (var stream = File.OpenRead(path))
            {
                manageGraphics.LoadMetadata(stream);
            }
            return manageGraphics;
        }

        [Fact]
        public void LoadMetadata_ThenCategorySubCategoryAndKeywordQueries()
        {
            var graphics = LoadShippedCatalogue(CultureInfo.InvariantCulture);

            var categories = graphics.GetCategories(GraphicType.MonochromeTypeName);
            var subCategories = graphics.GetSubCategories(GraphicType.MonochromeTypeName, Safety);
            // A keyword query with no subcategory filter still groups results by subcategory; only
            // Warning holds a "Voltage" match.
            var byKeyword = graphics.GetFilesList(GraphicType.MonochromeTypeName, Safety, null, "Voltage", null);

            // Categories keep the catalogue's order, not alphabetical order.
            Assert.Equal(new[] { "Safety", "Arrows" }, categories.Values);
            Assert.Equal(new[] { Safety, Arrows }, categories.Keys);
            Assert.Equal(new[] { "Warning", "Fire" }, subCategories.Values);
            Assert.Equal(new[] { "warning_electrical.dwg" }, byKeyword.Single(kv => kv.Key.Key == Warning).Value);
            Assert.Single(byKeyword);
            Assert.Equal(2, graphics.CurrentGraphicFileBase.RegulatoryStandards.Count);
        }

        [Fact]
        public void Files_AreOrderedAndFilteredByRegulation_AndKeywordSearchFollowsTheBuiltKeywordLists()
        {
            var graphics = LoadShippedCatalogue(CultureInfo.InvariantCulture);
            var ansi = graphics.CurrentGraphicFileBase.RegulatoryStandards.Single(s => s.Name == "ANSI");
            var monochrome = graphics.CurrentGraphicFileBase.GraphicTypeList.Single(t => t.GraphicTypeName == GraphicType.MonochromeTypeName);

            // Files keep catalogue order: general comes before electrical. The ANSI filter keeps
            // only the electrical file.
            Assert.Equal(new[] { "warning_general.dwg", "warning_electrical.dwg" }, graphics.GetFiles(GraphicType.MonochromeTypeName, Safety, Warning, null, null));
            Assert.Equal(new[] { "warning_electrical.dwg" }, graphics.GetFiles(GraphicType.MonochromeTypeName, Safety, Warning, ansi, null));
            // An unknown graphic type yields an empty list, not an exception.
            Assert.Empty(graphics.GetFiles("Unknown", Safety, Warning, null, null));

            // Keyword lists are built by GetFilesList; until then the keyword query finds nothing.
            Assert.Empty(graphics.GetKeywordGraphicFilesList(monochrome, "direction", null));
            // Called only to build the Arrows keyword lists; the return value is not needed.
            graphics.GetFilesList(GraphicType.MonochromeTypeName, Arrows, null, null, null);
            var byKeyword = graphics.GetKeywordGraphicFilesList(monochrome, "direction", null);

            Assert.Equal(new[] { "arrows" }, byKeyword.Keys);
            Assert.Equal(new[] { "arrow_left.dwg", "arrow_right.dwg" }, byKeyword["arrows"].Single().Value);
        }

        [Fact]
        public void CategoryNames_AreLocalizedPerCulture_AndTranslatedNomenclatureIsSearchable()
        {
            var german = LoadShippedCatalogue(new CultureInfo("de-DE"));

            Assert.Equal("Pfeile", german.GetCategories(GraphicType.MonochromeTypeName)[Arrows]);
            // "W012" is translated to "electrical hazard" by the translation resource.
            Assert.Equal(new[] { "warning_electrical.dwg" }, german.GetFilesBySearchWordForExpressLabels(" hazard ", true));
            // The reverse lookup maps the translated phrase back to its nomenclature code,
            // case-insensitively.
            Assert.Equal("W012", german.GraphicTranslationHelper.GetTranslatedKeyword("Electrical Hazard"));

            string category, subCategory;
            ManageGraphics.GetCategoryAndSubCategoryFromFileName("fire_extinguisher.dwg", german.CurrentGraphicFileBase, out category, out subCategory);
            // Category and subcategory come back in lower case.
            Assert.Equal(new[] { "safety", "fire" }, new[] { category, subCategory });
        }

        [Fact]
        public void GetFiles_WithSearchValue_RightAfterLoading_FindsTheKeywordMatches()
        {
            var graphics = LoadShippedCatalogue(CultureInfo.InvariantCulture);

            // Unlike GetKeywordGraphicFilesList, this works without a prior GetFilesList call.
            Assert.Equal(new[] { "warning_electrical.dwg" }, graphics.GetFiles(GraphicType.MonochromeTypeName, Safety, Warning, null, "Voltage"));
        }
    }
}
