/*
 * Wraps an existing dictionary so callers can read it through IDictionary but cannot change it.
 * Each read member forwards to the wrapped instance, and each member that would add, remove, set
 * or clear throws NotSupportedException. The wrapper keeps a reference rather than a copy, so
 * changes made directly to the source later show through it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PrintEngine.Common.Framework
{
    /// <summary>
    /// Read only wrapper of a dictionary.
    /// </summary>
    /// <typeparam name="TKey">Type of keys</typeparam>
    /// <typeparam name="TValue">Type of values</typeparam>
    public class ReadOnlyDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// Set once by the constructor. A null source is accepted there and only surfaces as a
        /// NullReferenceException on the first forwarded call.
        /// </summary>
        private IDictionary<TKey, TValue> _source = null;
        public ReadOnlyDictionary(IDictionary<TKey, TValue> source)
        {
            _source = source;
        }
        public void Add(TKey key, TValue value)
        {
            throw new NotSupportedException(
              "Can not add element to read only dictionary.");
        }
        public bool Remove(TKey key)
        {
            throw new NotSupportedException(
              "Can not remove element from read only dictionary.");
        }
        public bool ContainsKey(TKey key)
        {
            return _source.ContainsKey(key);
        }
        public bool TryGetValue(TKey key, out TValue value)
        {
            return _source.TryGetValue(key, out value);
        }
        /// <summary>
        /// Reads pass straight to the source, so a missing key throws whatever the source's indexer
        /// throws. Only the setter is blocked.
        /// </summary>
        public TValue this[TKey key]
        {
            get { return _source[key]; }
            set
            {
                throw new NotSupportedException(
                  "Can not set element of read only dictionary.");
            }
        }
        public ICollection<TKey> Keys
        {
            get { return _source.Keys; }
        }
        public ICollection<TValue> Values
        {
            get { return _source.Values; }
        }
        public void Add(KeyValuePair<TKey, TValue> item)
        {
            throw new NotSupportedException(
              "Can not add element to read only dictionary.");
        }
        public void Clear()
        {
            throw new NotSupportedException(
              "Can clear read only dictionary.");
        }
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            throw new NotSupportedException(
              "Can not remove element from read only dictionary.");
        }
        /// <summary>
        /// Copying is allowed because it writes into the caller's array, not into the wrapped
        /// dictionary.
        /// </summary>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array,
                   int arrayIndex)
        {
            _source.CopyTo(array, arrayIndex);
        }
        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return _source.Contains(item);
        }
        public int Count
        {
            get { return _source.Count; }
        }
        /// <summary>
        /// Reports true whatever the source's own IsReadOnly says, since this wrapper blocks every
        /// mutating member.
        /// </summary>
        public bool IsReadOnly
        {
            get { return true; }
        }
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _source.GetEnumerator();
        }
        /// <summary>
        /// Non-generic enumeration reuses the source's generic enumerator, so both forms yield the
        /// same pairs.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _source.GetEnumerator();
        }
    }
}
