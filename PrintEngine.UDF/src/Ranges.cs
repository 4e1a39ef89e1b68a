/*
 * Keeps a set of integer ranges on a line, handing callers only ReadonlyRange views over mutable
 * Range keys. Define and Deserialize add ranges. Insert, Remove and Move keep later ranges in step
 * by shifting every range whose start is at or after a position. Lookups from a view scan the
 * dictionary values, so they take time linear in the number of ranges. Enumeration yields the
 * views ordered by start, while serialization writes start/end pairs in dictionary order.
 */
namespace PrintEngine.UDF;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// <see cref="Ranges"/> object stores ranges written on a virtual timeline.
/// </summary>
public class Ranges : IEnumerable<Ranges.ReadonlyRange>, IUdfSerializable
{
    /// <summary>
    /// The ranges keyed by their editable counterparts.
    /// </summary>
    private readonly Dictionary<Range, ReadonlyRange> _ranges = new();

    private Range Find(ReadonlyRange range)
    {
        // Reverse lookup from a view to its Range key by reference; First throws
        // InvalidOperationException when the view is not held here.
        return _ranges.Where(pair => pair.Value == range).Select(pair => pair.Key).First();
    }

    /// <summary>
    /// Finds a range containing the index.
    /// </summary>
    public ReadonlyRange? Find(int index)
    {
        // Returns the first range whose Start..End holds the index, or null when none does.
        return _ranges.Values.FirstOrDefault(range => range.Contains(index));
    }

    /// <summary>
    /// Shifts ranges from the specified position for particular value.
    /// </summary>
    public void Shift(int start, int value)
    {
        // Changing Start on a key does not alter the dictionary, whose keys hash by reference
        // because Range does not override hashing. A range starting exactly at start moves too;
        // for example, Shift(5, 3) turns 5..7 into 8..10 and leaves 2..4 alone.
        foreach (var range in _ranges.Keys.Where(r => r.Start >= start))
            range.Start += value;
    }

    /// <summary>
    /// Defines new range on virtual timeline.
    /// </summary>
    /// <param name="rangeStart">Range's start position.</param>
    /// <param name="rangeEnd">Range's end position.</param>
    public ReadonlyRange Define(int rangeStart, int rangeEnd)
    {
        if (rangeEnd < rangeStart)
            throw new ArgumentException("Range's end cannot be smaller than it's start.", nameof(rangeEnd));

        // Length counts both ends: Define(3, 5) gives Start 3, Length 3, End 5, and equal ends
        // give a one-element range.
        Range newRange = new(rangeStart, rangeEnd - rangeStart + 1, this);

        // Checking whether either range contains the other's start catches both partial overlap
        // and nesting; touching ranges such as 1..3 and 4..6 are allowed.
        if (_ranges.Keys.Any(r => r.Intersects(newRange)))
            throw new ArgumentException("New range cannot intersect with existing ranges.", nameof(rangeStart));

        ReadonlyRange result = new(newRange);

        _ranges.Add(newRange, result);

        return result;
    }

    /// <summary>
    /// Undefines a range.
    /// </summary>
    /// <param name="range">The range.</param>
    public void Undefine(ReadonlyRange range)
    {
        // Unlike Remove, this leaves the other ranges where they are; an unknown view makes Find
        // throw.
        _ranges.Remove(Find(range));
    }

    /// <summary>
    /// Opens a gap of rangeLength at rangeStart, then defines the new range in it; for example,
    /// with 5..7 defined, Insert(5, 2) moves it to 7..9 and adds 5..6. A range that starts before
    /// rangeStart and reaches past it is not moved, so Define then throws.
    /// </summary>
    public ReadonlyRange Insert(int rangeStart, int rangeLength)
    {
        Shift(rangeStart, rangeLength);
        return Define(rangeStart, rangeStart + rangeLength - 1);
    }

    public void Remove(ReadonlyRange range)
    {
        if (!_ranges.ContainsValue(range))
            throw new ArgumentException("The object doesn't contain specified range.", nameof(range));

        Range rangeToRemove = Find(range);
        // The range itself also moves back by its own length before it is dropped, and every later
        // range closes the gap; for example, removing 3..4 from {3..4, 5..9} leaves 3..7.
        Shift(rangeToRemove.Start, -rangeToRemove.Length);
        _ranges.Remove(rangeToRemove);
    }

    public void Move(ReadonlyRange range, int newRangeStart)
    {
        if (!_ranges.ContainsValue(range))
            throw new ArgumentException("The object doesn't contain specified range.", nameof(range));

        var rangeToMove = Find(range);

        // Takes the range out by shifting it and all later ranges back, opens a gap at
        // newRangeStart, then places the range there. For example, moving 0..1 to 3 in {0..1,
        // 2..4}: the first shift makes 2..4 into 0..2, no range starts at 3 or later, and the
        // moved range ends as 3..4.
        Shift(rangeToMove.Start, -rangeToMove.Length);
        Shift(newRangeStart, rangeToMove.Length);
        rangeToMove.Start = newRangeStart;
    }

    public void Clear()
    {
        _ranges.Clear();
    }

    #region Nested types

    /// <summary>
    /// Mutable range stored as Start and Length, with End derived from them; Start 4 and Length 3
    /// give End 6.
    /// </summary>
    public class Range : IEnumerable<int>
    {
        private readonly Ranges _owner;

        public int Start { get; set; }

        public int Length { get; set; }

        public int End => Start + Length - 1;

        /// <summary>
        /// Neighbours are found by asking the owner which range holds the position just before
        /// Start or just after End, so only ranges with no gap between them count.
        /// </summary>
        public ReadonlyRange? ImmediatePrevious => _owner.Find(Start - 1);

        public ReadonlyRange? ImmediateNext => _owner.Find(End + 1);

        public Range(int start, int length, Ranges owner)
        {
            Start = start;
            Length = length;
            _owner = owner;
        }

        public bool Contains(int i)
        {
            return i >= Start && i <= End;
        }

        public bool Intersects(Range range)
        {
            return Contains(range.Start) || range.Contains(Start);
        }

        #region IEnumerable implementation

        public IEnumerator<int> GetEnumerator()
        {
            return Enumerable.Range(Start, Length).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion IEnumerable implementation
    }

    /// <summary>
    /// Read-only view that forwards every member to its Range, so it reflects later shifts and
    /// moves.
    /// </summary>
    public class ReadonlyRange : IEnumerable<int>
    {
        private readonly Range _range;

        public int Start => _range.Start;

        public int Length => _range.Length;

        public int End => _range.End;

        public ReadonlyRange? ImmediatePrevious => _range.ImmediatePrevious;

        public ReadonlyRange? ImmediateNext => _range.ImmediateNext;

        public ReadonlyRange(Range range)
        {
            _range = range;
        }

        public bool Contains(int i)
        {
            return _range.Contains(i);
        }

        #region IEnumerable implementation

        public IEnumerator<int> GetEnumerator()
        {
            return _range.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion IEnumerable implementation
    }

    #endregion Nested types

    #region IEnumerable implementation

    public IEnumerator<ReadonlyRange> GetEnumerator()
    {
        // Sorted by Start on each call, because dictionary order is not position order.
        return _ranges.Values.OrderBy(lamItem => lamItem.Start).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    #endregion IEnumerable implementation

    #region IUdfSerializable implementation

    /// <summary>
    /// Adds to any ranges already held; each entry is read as a start and an inclusive end, the
    /// layout Serialize writes.
    /// </summary>
    public virtual void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
    {
        var count = reader.ReadInt32();

        for (var i = 0; i < count; i++)
        {
            var start = reader.ReadInt32();
            var end = reader.ReadInt32();
            Range range = new(start, end - start + 1, this);
            ReadonlyRange readonlyRange = new(range);

            _ranges.Add(range, readonlyRange);
        }
    }

    public virtual void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
    {
        // Writes the count, then the inclusive start and end of each range, in dictionary order
        // rather than by start.
        writer.Write(_ranges.Count);
        foreach (var pair in _ranges)
        {
            writer.Write(pair.Key.Start);
            writer.Write(pair.Key.End);
        }
    }

    #endregion IUdfSerializable implementation
}
