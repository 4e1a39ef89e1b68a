using System;
using System.IO;
using System.Linq;
using PrintEngine.LabelPartsDB;
using TORVOVO.ManageParts.App;
using Xunit;

namespace ManageParts.Tests
{
    public class PartListsManagerTests : IDisposable
    {
        private readonly TestLocator _locator = new TestLocator();

        public void Dispose() => _locator.Dispose();

        /// <summary>
        /// A part given no printer ids is a part for any printer.
        /// </summary>
        private static LabelPartInfo Part(string name, params Guid[] printerIds)
        {
            var part = new LabelPartInfo { Id = Guid.NewGuid(), Name = name };
            foreach (var id in printerIds)
            {
                part.PrinterTypes.Add(new PrinterTypeInfo { Id = id });
            }
            return part;
        }

        [Fact]
        public void FavouritesAreKeptPerPrinterInRecentFavoritePartsXml()
        {
            var printerA = Guid.NewGuid();
            var printerB = Guid.NewGuid();
            var forTwoPrinters = Part("B33-25-423", printerA, printerB);
            var forAnyPrinter = Part("M61-C-7425");
            var other = Part("B30C-1000", printerA);

            var manager = new PartListsManager(_locator.Folder);
            manager.AddFavoritePart(forTwoPrinters);
            manager.AddFavoritePart(other);
            manager.AddFavoritePart(forAnyPrinter);
            manager.AddFavoritePart(forTwoPrinters);

            Assert.True(File.Exists(Path.Combine(_locator.Folder, "RecentFavoriteParts.xml")));
            // A new manager reads the file, so the checks see what was saved and not the first
            // manager's memory.
            var reloaded = new PartListsManager(_locator.Folder);
            var lists = reloaded.CurrentPrinterPartListsRoot.PrinterPartsLists;
            // Adding a favourite again moves it to the front instead of listing it twice.
            Assert.Equal(new[] { forTwoPrinters.Id, other.Id }, lists.Single(l => l.PrinterId == printerA.ToString()).FavoriteParts.Select(p => p.PartId));
            Assert.Equal(new[] { forTwoPrinters.Id }, lists.Single(l => l.PrinterId == printerB.ToString()).FavoriteParts.Select(p => p.PartId));
            // A part for no printer in particular is kept under the empty printer id.
            Assert.Equal(new[] { forAnyPrinter.Id }, lists.Single(l => l.PrinterId == Guid.Empty.ToString()).FavoriteParts.Select(p => p.PartId));
            // 4 = the two-printer part once in each of its two printer lists, plus the other part,
            // plus the any-printer part.
            Assert.Equal(4, reloaded.GetFavoriteParts().Count);

            // Removal takes the part out of every printer list that holds it.
            reloaded.RemoveFavoritePart(forTwoPrinters);
            // OrderBy on a bool puts false first. That fixes the order as other, then
            // forAnyPrinter, whatever order the lists are read in.
            Assert.Equal(new[] { other.Id, forAnyPrinter.Id }, new PartListsManager(_locator.Folder).GetFavoriteParts().Select(p => p.PartId).OrderBy(id => id == forAnyPrinter.Id));
        }

        [Fact]
        public void ARenamedPartIsANewFavouriteAndRemovalMatchesTheIdOnly()
        {
            var printer = Guid.NewGuid();
            var part = Part("Old name", printer);
            var manager = new PartListsManager(_locator.Folder);
            manager.AddFavoritePart(part);
            part.Name = "New name";
            manager.AddFavoritePart(part);

            // Adding the part again after its name changed lists it a second time, newest first.
            Assert.Equal(new[] { "New name", "Old name" }, manager.GetFavoriteParts().Select(p => p.PartName));

            // Removing drops only the "New name" entry; the entry added under the old name stays.
            manager.RemoveFavoritePart(part);
            Assert.Equal(new[] { "Old name" }, manager.GetFavoriteParts().Select(p => p.PartName));
        }

        [Fact]
        public void AnUnreadableFileLeavesEmptyListsAndIsReported()
        {
            // Truncated XML that cannot be parsed.
            File.WriteAllText(Path.Combine(_locator.Folder, "RecentFavoriteParts.xml"), "<PrinterPartListsRoot><Printer");

            var manager = new PartListsManager(_locator.Folder);

            Assert.False(manager.LoadMetadata());
            Assert.Empty(manager.GetFavoriteParts());
            // The exact entry, with no ": value" suffix, is what RecordingAnalytics stores for the
            // exception calls and never for TrackEvent.
            Assert.Contains("Load Metadata Error", _locator.Analytics.Events);
            // A folder that does not exist also makes LoadMetadata return false.
            Assert.False(new PartListsManager(Path.Combine(_locator.Folder, "missing")).LoadMetadata());
        }
    }
}
