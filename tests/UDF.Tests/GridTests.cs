using System;
using System.Collections.ObjectModel;
using System.Linq;
using PrintEngine.UDF;
using Xunit;

namespace UDF.Tests
{
    public class RangesTests
    {
        [Fact]
        public void DefineInsertShiftMoveRemove_KeepRangesInPlace()
        {
            var ranges = new Ranges();
            var first = ranges.Define(0, 2);
            var second = ranges.Insert(5, 3);
            Assert.Equal(5, second.Start);
            // The end is inclusive: 5 + 3 - 1 = 7.
            Assert.Equal(7, second.End);

            // Only ranges starting at or after 3 move; the first range stays at 0.
            ranges.Shift(3, 2);
            Assert.Equal(7, second.Start);
            Assert.Equal(0, first.Start);

            Assert.Same(first, ranges.Find(1));
            Assert.Null(ranges.Find(4));

            ranges.Move(second, 20);
            Assert.Equal(20, second.Start);
            // Moving keeps the length.
            Assert.Equal(3, second.Length);

            ranges.Remove(first);
            Assert.Null(ranges.Find(1));
            Assert.Single(ranges);
        }

        [Fact]
        public void Define_OverlappingRange_Throws()
        {
            var ranges = new Ranges();
            ranges.Define(0, 2);
            Assert.Throws<ArgumentException>(() => ranges.Define(2, 4));
            Assert.Throws<ArgumentException>(() => ranges.Define(5, 4));
        }
    }

    public class GridCellLayoutListTests
    {
        [Fact]
        public void Slice_FollowsSourceAndRejectsOutsideEdits()
        {
            var source = new ObservableCollection<double> { 1, 2, 3, 4 };
            // A live view of two items from index 1 of the source.
            var slice = new GridCellLayoutList(source, 1, 2);
            Assert.Equal(new[] { 2d, 3d }, slice.ToArray());

            source[2] = 30;
            Assert.Equal(new[] { 2d, 30d }, slice.ToArray());

            // The slice is read-only; edits go through the source.
            Assert.Throws<NotSupportedException>(() => slice.Add(5));
            Assert.Throws<NotSupportedException>(() => slice[0] = 7);
        }
    }
}
