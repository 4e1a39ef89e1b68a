using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace PrintEngine.UDF.Version1 {
    [Serializable]
    public class LabelObjectBoundDataCollection : LabelEntityData, ICollection<LabelObjectBoundData>
    {
        protected Collection<LabelObjectBoundData> m_collection = new Collection<LabelObjectBoundData>();
        public LabelObjectBoundDataCollection() : base ()
        {
        }
        public LabelObjectBoundDataCollection(int labelNbr)
        {
            m_labelNumber = labelNbr;
        }
        /// <summary>
        /// Returns the first binding whose PropertyName equals the argument by ordinal string
        /// equality, or null when none matches.
        /// </summary>
        public LabelObjectBoundData Find(string propertyName)
        {
            foreach (LabelObjectBoundData binding in this)
                if (binding.PropertyName == propertyName)
                    return binding;
            return null;
        }
        /// <summary>
        /// Removes every binding for the property, not just the first one. Matches are collected
        /// first and removed afterwards, because removing items from the underlying Collection
        /// while enumerating it would break the enumeration. Returns false when nothing matched.
        /// </summary>
        public bool RemoveForProperty(string propertyName)
        {
            bool foundAtleastOne = false;
            List<LabelObjectBoundData> itemsToRemove = new List<LabelObjectBoundData>();
            foreach (LabelObjectBoundData binding in this)
            {
                if (binding.PropertyName == propertyName)
                {
                    itemsToRemove.Add (binding);
                    foundAtleastOne = true;
                }
            }
            foreach (LabelObjectBoundData binding in itemsToRemove)
                Remove(binding);
            return foundAtleastOne;
        }
        /// <summary>
        /// Only the first matching binding receives the new data; any later bindings for the same
        /// property keep their old values. Returns false and changes nothing when no binding
        /// exists.
        /// </summary>
        public override bool ReplaceBoundData(string propertyName, object data)
        {
            bool foundMatch = false;
            LabelObjectBoundData lod = Find (propertyName);
            if (lod != null)
            {
                lod.Data = data;
                foundMatch = true;
            }
            return foundMatch;
        }



        #region ICollection<T> members

        /// <summary>
        /// Add an item to the collection.
        /// </summary>
        /// <param name="item">Item to add</param>
        public void Add(LabelObjectBoundData item) {
            lock (m_lockObj) {
                m_collection.Add(item);
            }
        }

        /// <summary>
        /// Clears the collection.
        /// </summary>
        void ICollection<LabelObjectBoundData>.Clear() {
            lock (m_lockObj) {
                m_collection.Clear();
            }
        }
        
        /// <summary>
        /// Clears the collection.
        /// </summary>
        public void Clear() {
            lock (m_lockObj) {
                m_collection.Clear();
            }
        }

        /// <summary>
        /// Gets whether the collection contains the item.
        /// </summary>
        /// <param name="item">Item to check for</param>
        /// <returns>true if the collections contains the item, otherwise false</returns>
        /// <remarks>Only guaranteed to return an answer withing the time slice in which you called this method. You should lock this collection if
        /// that requirement is necessary</remarks>
        public bool Contains(LabelObjectBoundData item) {
            lock (m_lockObj) {
                return m_collection.Contains(item);
            }
        }

        /// <summary>
        /// Copies the collection to an array.
        /// </summary>
        /// <param name="array">Array to receive the collection items</param>
        /// <param name="arrayIndex">Index to start copying to</param>
        public void CopyTo(LabelObjectBoundData[] array, int arrayIndex) {
            lock (m_lockObj) {
                m_collection.CopyTo(array, arrayIndex);
            }
        }

        /// <summary>
        /// Gets the count of items in the collection.
        /// </summary>
        public int Count {
            get {
                lock (m_lockObj) {
                    return m_collection.Count;
                }
            }
        }

        /// <summary>
        /// Gets whether the collection is read only.
        /// </summary>
        public bool IsReadOnly {
            // Always false, because Add, Remove and Clear all modify the collection.
            get {
                return false;
            }
        }

        /// <summary>
        /// Removes an item from the collection.
        /// </summary>
        /// <param name="item">Item to remove</param>
        /// <returns>True if the item was removed, otherwise false if the item was not a member of the collection.</returns>
        public bool Remove(LabelObjectBoundData item) {
            lock (m_lockObj) {
                return m_collection.Remove(item);
            }
        }

        /// <summary>
        /// Gets an enumerator for the collection.
        /// </summary>
        /// <returns>An enumerator</returns>
        public IEnumerator<LabelObjectBoundData> GetEnumerator() {
            lock (m_lockObj) {
                return m_collection.GetEnumerator();
            }
        }

        /// <summary>
        /// Gets an enumerator for the collection.
        /// </summary>
        /// <returns>An enumerator</returns>
        IEnumerator IEnumerable.GetEnumerator() {
            lock (m_lockObj) {
                return m_collection.GetEnumerator();
            }
        }
        #endregion
        

        /// <summary>
        /// Deeply clones the item.
        /// </summary>
        /// <returns>Cloned instance of the item</returns>
        public override LabelEntityData Clone() {
            lock (m_lockObj) {
                LabelObjectBoundDataCollection copy = new LabelObjectBoundDataCollection();
                CopyFields(copy);
                // Each binding is cloned, so the copy and the original do not share binding
                // entries.
                foreach (LabelObjectBoundData e in this)
                    copy.Add(e.Clone());
                return copy;
            }
        }

        #region  IUdfSerializable implementation

        /// <summary>
        /// Deserialize the item.
        /// </summary>
        /// <param name="reader">Serialization store reader.</param>
        /// <param name="context">Context information regarding the serialization process.</param>
        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext context) {
            base.Deserialize (reader, context);
            // The stored layout is an Int32 count followed by that many bindings. The bindings
            // read here are appended to whatever the collection already holds, and a count of zero
            // adds nothing.
            int count = reader.ReadInt32();
            for (int loop = 0; loop < count; loop++) {
                LabelObjectBoundData item = new LabelObjectBoundData();
                item.Deserialize (reader, context);
                Add(item);
            }
        }

        /// <summary>
        /// Serialize the item
        /// </summary>
        /// <param name="writer">Serialization store writer.</param>
        /// <param name="context">Context information regarding the serialization process.</param>
        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext context) {
            base.Serialize (writer, context);
            // The count is written before the items so that Deserialize knows how many bindings to
            // read back.
            writer.Write (Count);
            foreach (LabelObjectBoundData item in this) {
                item.Serialize (writer, context);
            }
        }
        #endregion
    }
    
}
