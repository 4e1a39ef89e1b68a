using System;
using System.Collections;
using System.Collections.Generic;

namespace ImageProcessing.Parallelism
{
    /// <summary>
    /// A fixed-size window over part of an array, handed to the row operations as an IList; reads
    /// and writes go straight to the underlying array. Index 0 is the array element at the offset.
    /// </summary>
    internal struct SlimArraySegment<T> : IList<T>
    {
        private readonly T[] _array;
        private readonly int _offset;
        private readonly int _count;

        internal SlimArraySegment(T[] array, int offset, int count)
        {
            if (array == null)
                throw new ArgumentNullException(nameof(array));
            // The bound is written as a subtraction so that offset + count can't overflow int. A
            // count of zero is allowed, including an empty window that starts at the array's end.
            if (offset < 0 || count < 0 || array.Length - offset < count)
                throw new ArgumentOutOfRangeException(nameof(count));

            _array = array;
            _offset = offset;
            _count = count;
        }

        public T this[int index]
        {
            get { return _array[_offset + CheckIndex(index)]; }
            set { _array[_offset + CheckIndex(index)] = value; }
        }

        public int Count
        {
            get { return _count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public int IndexOf(T item)
        {
            // Array.IndexOf searches only the window and returns an index into the whole array, so
            // a hit is shifted back by the offset to be window-relative.
            var index = Array.IndexOf(_array, item, _offset, _count);
            return index < 0 ? -1 : index - _offset;
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // Copies only the window's elements. Array.Copy throws if the destination is too short
            // from arrayIndex.
            Array.Copy(_array, _offset, array, arrayIndex, _count);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Reads the live array, so writes made while enumerating show up.
            for (var i = 0; i < _count; i++)
                yield return _array[_offset + i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        // The window has a fixed size, like an array.
        public void Add(T item) { throw new NotSupportedException(); }
        public void Clear() { throw new NotSupportedException(); }
        public void Insert(int index, T item) { throw new NotSupportedException(); }
        public bool Remove(T item) { throw new NotSupportedException(); }
        public void RemoveAt(int index) { throw new NotSupportedException(); }

        private int CheckIndex(int index)
        {
            // The unsigned cast turns a negative index into a large value, so one comparison
            // rejects both below-zero and past-the-end indexes.
            if ((uint)index >= (uint)_count)
                throw new ArgumentOutOfRangeException(nameof(index));
            return index;
        }
    }
}
