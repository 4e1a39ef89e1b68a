using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using TORVOVO.Core.Layouts;
using Xunit;

namespace Core.Tests
{
    public class LayoutLibraryTests
    {
        /// <summary>
        /// L1 sits only in category 5 and pack BasicSigns. L2 sits in categories 5 and 9 and packs
        /// BasicSigns and Other. Only category 9 names a pack.
        /// </summary>
        private const string PackLibrary =
            "<LayoutsLibrary FileSchemaVersion='1.0'>" +
            "<Layouts>" +
            "<Layout ID='L1' FileName='one.velmenix'><LayoutCategory ID='5'/><SearchTerm ID='7'/><AssociatedLayoutPack ID='BasicSigns'/></Layout>" +
            "<Layout ID='L2' FileName='two.velmenix'><LayoutCategory ID='5'/><LayoutCategory ID='9'/><AssociatedLayoutPack ID='BasicSigns'/><AssociatedLayoutPack ID='Other'/></Layout>" +
            "</Layouts>" +
            "<LayoutCategories><LayoutCategory ID='5'><Localization CultureName='en-US'>Signs</Localization></LayoutCategory>" +
            "<LayoutCategory ID='9' AssociatedLayoutPackId='Other'><Localization CultureName='en-US'>Other</Localization></LayoutCategory></LayoutCategories>" +
            "<SearchTerms><SearchTerm ID='7'><Localization CultureName='en-US'>danger</Localization></SearchTerm></SearchTerms>" +
            "</LayoutsLibrary>";

        [Fact]
        public void LibraryMergesSavesAndLoadsLayoutsWithTheirCategoriesAndPacks()
        {
            using (var folder = new TempFolder())
            {
                var library = new LayoutLibrary();
                // false merges as new content; the update test passes true.
                library.MergeInto(new MemoryStream(Encoding.UTF8.GetBytes(PackLibrary)), false);
                var path = folder.File("LayoutLibrary.xml");
                library.SaveToDisk(path);

                var loaded = new LayoutLibrary();
                // Returns false instead of throwing on failure, as the broken-file test shows.
                Assert.True(loaded.LoadLibrary(path));

                var layout = loaded.AllLayouts.Single(l => l.Id == "L2");
                Assert.Equal("two.velmenix", layout.FileName);
                Assert.Equal(new[] { 5, 9 }, layout.LayoutCategories.Select(c => c.Id));
                // Categories on a layout are the library's own category objects after loading, not
                // copies.
                Assert.Same(loaded.AllLayoutCategories.Single(c => c.Id == 5), layout.LayoutCategories[0]);
                Assert.Equal(new[] { "BasicSigns", "Other" }, layout.AssociatedLayoutPackIds);
                Assert.Equal("danger", loaded.AllLayouts.Single(l => l.Id == "L1").SearchTerms.Single().Localizations["en-US"]);
                // A category without a pack id gets the built-in one of its id when saved.
                Assert.Equal("BasicSigns", loaded.AllLayoutCategories.Single(c => c.Id == 5).AssociatedLayoutPackId);
            }
        }

        [Fact]
        public void MergeWithUpdateKeepsThePackLinksOfTheReplacedLayout()
        {
            var library = new LayoutLibrary();
            library.MergeInto(new MemoryStream(Encoding.UTF8.GetBytes(PackLibrary)), false);
            // The update carries no categories or search terms.
            var update = "<LayoutsLibrary><Layouts><Layout ID='L1' FileName='one-v2.velmenix'><AssociatedLayoutPack ID='NewPack'/></Layout></Layouts>" +
                         "<LayoutCategories/><SearchTerms/></LayoutsLibrary>";

            // true replaces L1 in place instead of adding a third layout.
            library.MergeInto(new MemoryStream(Encoding.UTF8.GetBytes(update)), true);

            var layout = library.AllLayouts.Single(l => l.Id == "L1");
            Assert.Equal("one-v2.velmenix", layout.FileName);
            // The new pack id comes first, and the old links stay after it. L2 is untouched, so
            // the count stays 2.
            Assert.Equal(new[] { "NewPack", "BasicSigns" }, layout.AssociatedLayoutPackIds);
            Assert.Equal(2, library.AllLayouts.Count);
        }

        [Fact]
        public void LoadLibraryRefusesAMissingOrBrokenFile()
        {
            using (var folder = new TempFolder())
            {
                var library = new LayoutLibrary();
                // A missing file and an unclosed root both give false.
                Assert.False(library.LoadLibrary(folder.File("none.xml")));
                File.WriteAllText(folder.File("broken.xml"), "<LayoutsLibrary>");
                Assert.False(library.LoadLibrary(folder.File("broken.xml")));
            }
        }

        [Fact]
        public void RecentLayoutsKeepTheNewestFifteenAndMoveAReusedLayoutToTheEnd()
        {
            using (var folder = new TempFolder())
            {
                var path = folder.File("RecentLayoutLibrary.xml");
                var recent = new RecentLayoutsLibrary();
                recent.LoadRecentLayouts(path);
                // Sixteen layouts against a cap of fifteen drop the oldest, L0.
                for (var i = 0; i < 16; i++) recent.UpdateRecentLayouts(new Layout { Id = "L" + i }, path);
                // Reusing L3 moves it to the end without a duplicate, so the count stays 15.
                recent.UpdateRecentLayouts(new Layout { Id = "L3" }, path);

                var reloaded = new RecentLayoutsLibrary();
                // Reloading from the file shows each update was saved.
                reloaded.LoadRecentLayouts(path);

                Assert.Equal(15, reloaded.AllLayouts.Count);
                Assert.DoesNotContain(reloaded.AllLayouts, l => l.Id == "L0");
                Assert.Equal("L3", reloaded.AllLayouts.Last().Id);
            }
        }

        [Fact]
        public void UninstallingAPackRemovesLayoutsOnlyInItsCategoryAndUnlinksTheOthers()
        {
            using (var folder = new TempFolder())
            {
                var path = folder.File("LayoutLibrary.xml");
                File.WriteAllText(path, PackLibrary);
                // Only L1's file exists, so its deletion can be checked.
                File.WriteAllText(folder.File("one.velmenix"), "x");

                var manager = new LayoutManager();
                // Pack "Other" maps to category id 9, returned as text.
                Assert.Equal("9", manager.GetPackIdFromLayoutPackId("Other", path));
                // Layouts whose only category is 5 are removed (L1). L2 keeps category 9 and loses
                // its BasicSigns link.
                var deleted = manager.ProcessLayouts_LayoutLibrary("5", "BasicSigns", path);
                // Deletes the files of the removed layouts from the folder.
                manager.ProcessLayoutVELMENIXFiles_LayoutLibraryFolder(deleted, folder.Path);

                Assert.Equal("L1", deleted.Single().LayoutID);
                Assert.False(File.Exists(folder.File("one.velmenix")));
                var library = new LayoutLibrary();
                library.LoadLibrary(path);
                var remaining = library.AllLayouts.Single();
                Assert.Equal("L2", remaining.Id);
                Assert.Equal(new[] { 9 }, remaining.LayoutCategories.Select(c => c.Id));
                Assert.Equal(new[] { "Other" }, remaining.AssociatedLayoutPackIds);
            }
        }

        [Fact]
        public void InstalledLayoutPackRoundTripsThroughXml()
        {
            // A date with no time part, so the round trip can compare for exact equality.
            var pack = new InstalledLayoutPack { LayoutPackId = "BasicSigns", Version = "2.1", ReleaseDate = new System.DateTime(2020, 5, 1) };
            var document = new XmlDocument();
            var root = document.AppendChild(document.CreateElement("LayoutPacks"));
            pack.TranslateToXml(document, root);

            var read = InstalledLayoutPack.CreateFromXml(root.FirstChild);

            Assert.Equal("BasicSigns", read.LayoutPackId);
            Assert.Equal("2.1", read.Version);
            Assert.Equal(pack.ReleaseDate, read.ReleaseDate);
        }

        [Fact]
        public void MovingAnObjectWithoutTextInItsOldLanguageKeepsItsOtherText()
        {
            // Two languages, with group 2 starting in de-DE. Title has text only in de-DE, none in
            // group 1's language.
            var model = new LayoutTranslationsModel(System.Guid.NewGuid());
            model.ChangeLanguageQuantity(2);
            model.GroupNumberStartingLanguages[2] = "de-DE";
            model.TranslatableEntityEntries.Add("Title", new System.Collections.Generic.Dictionary<string, string> { { "de-DE", "Hallo" } });

            // Moving Title from group 1 to group 2 succeeds even without text in the old language,
            // and keeps the de-DE text.
            Assert.True(model.SyncEntityLanguagesWithGroupNumber("Title", 1, 2));

            Assert.Equal("Hallo", model.TranslatableEntityEntries["Title"]["de-DE"]);
        }
    }
}
