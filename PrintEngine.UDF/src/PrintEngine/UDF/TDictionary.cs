/*
 * A generic dictionary that wraps a private Dictionary and serializes most reads and writes
 * through a lock on a private object. Copying, through the copy constructor, Clone or
 * ICloneable.Clone, duplicates each value that implements ICloneable and shares all other values
 * and every key. The lock object is not serialized, so a deserialization callback recreates it
 * before the instance is used again.
 */
using System;
using System.Collections.Generic;

namespace PrintEngine.UDF
{
    [Serializable]
    public class TDictionary<T, K> : IDictionary<T, K>, ICloneable
    {
        Dictionary<T, K> m_coll = new Dictionary<T, K>();

        /// <summary>
        /// After deserialization this field is null until OnDeserializedMethod replaces it, and a
        /// lock on null throws ArgumentNullException.
        /// </summary>
        [NonSerialized]
        Object m_lock = new object();

        #region Construction
        public TDictionary()
        {
        }

        /// <summary>
        /// Reads the source's entries directly, without taking either lock. A null value fails the
        /// ICloneable test and is copied as null.
        /// </summary>
        public TDictionary(TDictionary<T, K> TDictionary)
        {
            foreach (KeyValuePair<T, K> kvp in TDictionary.m_coll)
            {
                if (kvp.Value is ICloneable)
                {
                    ICloneable cloneable = (ICloneable)kvp.Value;
                    // The cast throws InvalidCastException if Clone returns an object that is not
                    // a K.
                    m_coll.Add(kvp.Key, (K)cloneable.Clone());
                }
                else
                {
                    m_coll.Add(kvp.Key, kvp.Value);
                }
            }
        }

        [System.Runtime.Serialization.OnDeserialized()]
        private void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            this.m_lock = new Object();
        }
        #endregion

        #region ICloneable Interface
        /// <summary>
        /// Returns the typed copy made by the copy constructor. The explicit ICloneable.Clone below
        /// builds an equal copy as an untyped object.
        /// </summary>
        public TDictionary<T, K> Clone()
        {
            return new TDictionary<T, K>(this);
        }
        #endregion

        #region IDictionary Interface
        public void Add(T key, K value)
        {
            // A duplicate key throws ArgumentException, while the indexer setter overwrites the
            // existing value.
            lock (m_lock) m_coll.Add(key, value);
        }

        public bool ContainsKey(T key)
        {
            lock (m_lock) return m_coll.ContainsKey(key);
        }

        public ICollection<T> Keys
        {
            get { return m_coll.Keys; }
        }

        public bool Remove(T key)
        {
            lock (m_lock) return m_coll.Remove(key);
        }

        public bool TryGetValue(T key, out K value)
        {
            lock (m_lock) return m_coll.TryGetValue(key, out value);
        }

        public ICollection<K> Values
        {
            get
            {
                // Only fetching the live values view is locked; enumerating that view later
                // happens outside the lock.
                lock (m_lock) return m_coll.Values;
            }
        }

        public K this[T key]
        {
            get
            {
                lock (m_lock)
                {
                    // A missing key throws KeyNotFoundException; TryGetValue avoids the exception.
                    return m_coll[key];
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_coll[key] = value;
                }
            }
        }

        public void Add(KeyValuePair<T, K> item)
        {
            lock (m_lock) (this.m_coll as IDictionary<T, K>).Add(new KeyValuePair<T, K>(item.Key, item.Value));
        }

        public void Clear()
        {
            lock (m_lock) m_coll.Clear();
        }

        public bool Contains(KeyValuePair<T, K> item)
        {
            // The entry must match on key and on value, and the value is compared with the default
            // equality comparer.
            lock (m_lock) return (this.m_coll as IDictionary<T, K>).Contains(new KeyValuePair<T, K>(item.Key, item.Value));
        }

        public void CopyTo(KeyValuePair<T, K>[] array, int arrayIndex)
        {
            lock (m_lock)
            {
                var collection = this.m_coll as IDictionary<T, K>;

                // Throws if the array has fewer than Count slots from arrayIndex onward.
                collection.CopyTo(array, arrayIndex);
            }
        }

        public int Count
        {
            get
            {
                lock (m_lock) return m_coll.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                var collection = this.m_coll as IDictionary<T, K>;
                // A plain Dictionary reports false, so this wrapper always reports itself
                // writable.
                return collection.IsReadOnly;
            }
        }

        public bool Remove(KeyValuePair<T, K> item)
        {
            // Removes the entry only when the key exists and its value is equal to item.Value.
            lock (m_lock) return (this.m_coll as IDictionary<T, K>).Remove(new KeyValuePair<T, K>(item.Key, item.Value));
        }

        public IEnumerator<KeyValuePair<T, K>> GetEnumerator()
        {
            // Iteration runs over the inner dictionary without holding the lock.
            return m_coll.GetEnumerator() as IEnumerator<KeyValuePair<T, K>>;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_coll.GetEnumerator() as System.Collections.IEnumerator;
        }

        /// <summary>
        /// Applies the same value-cloning rule as the copy constructor, filling the inner
        /// dictionary of a new empty instance.
        /// </summary>
        object ICloneable.Clone()
        {
            TDictionary<T, K> pc = new TDictionary<T, K>();

            foreach (KeyValuePair<T, K> kvp in m_coll)
            {
                if (kvp.Value is ICloneable)
                {
                    ICloneable cloneable = (ICloneable)kvp.Value;
                    pc.m_coll.Add(kvp.Key, (K)cloneable.Clone());
                }
                else
                {
                    pc.m_coll.Add(kvp.Key, kvp.Value);
                }
            }

            return pc;
        }

        #endregion
    }
}
