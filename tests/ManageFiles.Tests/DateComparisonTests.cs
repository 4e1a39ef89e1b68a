using System.Collections;
using System.ComponentModel;
using System.Linq;
using TORVOVO.Common.Components;
using TORVOVO.ManageFiles.App;
using Xunit;

namespace ManageFiles.Tests
{
    /// <summary>The grid's date columns sort with these comparers (ManageFilesDataGrid.DataGrid_Sorting).</summary>
    public class DateComparisonTests
    {
        private static LabelFileEntry Entry(string name, string createDate, string saveDate)
        {
            return new LabelFileEntry { FileMetadata = new FileMetadata { FileName = name, CreateDate = createDate, LastSaveDate = saveDate } };
        }

        /// <summary>
        /// Each call passes the entries in the opposite order to the expected one, so the comparer
        /// itself has to move them.
        /// </summary>
        private static string[] Sort(IComparer comparer, params LabelFileEntry[] entries)
        {
            var list = new ArrayList(entries);
            list.Sort(comparer);
            return list.Cast<LabelFileEntry>().Select(e => e.FileMetadata.FileName).ToArray();
        }

        [Fact]
        public void CreateAndSaveDatesSortAsDatesBothWaysAndUnparsableDatesAsText()
        {
            // The save dates run the other way round from the create dates; the sortable form parses in any culture.
            var older = Entry("older", "2023-12-31T10:00:00", "2024-05-01T08:00:00");
            var newer = Entry("newer", "2024-01-02T09:00:00", "2024-04-30T23:00:00");

            Assert.Equal(new[] { "older", "newer" }, Sort(new CreateDateComparison { SortDirection = ListSortDirection.Ascending }, newer, older));
            Assert.Equal(new[] { "newer", "older" }, Sort(new CreateDateComparison { SortDirection = ListSortDirection.Descending }, older, newer));
            // The save dates go the other way: newer was saved on Apr 30 at 23:00 and older on May
            // 1 at 08:00, so ascending puts newer first.
            Assert.Equal(new[] { "newer", "older" }, Sort(new SaveDateComparison { SortDirection = ListSortDirection.Ascending }, older, newer));
            Assert.Equal(new[] { "older", "newer" }, Sort(new SaveDateComparison { SortDirection = ListSortDirection.Descending }, newer, older));

            // One unparsable date: the pair compares as text, in the asked direction.
            var broken = Entry("broken", "not a date", "not a date");
            // Compared as text, "2023-…" sorts before "not a date". Descending therefore puts the
            // broken entry first: negative when it is on the left.
            Assert.True(new CreateDateComparison { SortDirection = ListSortDirection.Descending }.Compare(broken, older) < 0);
            // With the broken entry on the right, the same text order gives a positive result.
            Assert.True(new SaveDateComparison { SortDirection = ListSortDirection.Descending }.Compare(older, broken) > 0);
        }
    }
}
