/*
 * Stores GDI objects in slots and hands out one-based handles. AddObject puts an object into the
 * first empty slot and returns that slot's index plus one. RemoveObject clears the slot holding an
 * object so a later add can reuse it. The indexer reads slots by zero-based index. The slot array
 * starts with 16 entries and grows by 16 only when no slot is free.
 */
using System.Collections;

namespace EmfToXaml {

    /// <summary>
    /// A dynamic collection added for GDI to save GDI Objects.
    /// The object is saved like the ArrayList object in .NET FCL, plus using a mark for removed object
    /// </summary>
    public class ObjectsCollection : ICollection, IEnumerable, System.ICloneable {

        private int _size;
        private const int inc = 16;
        /// <summary>
        /// A null slot counts as free; every slot starts null.
        /// </summary>
        private object[] list = new object[inc];

        internal int AddObject(object obj) {
            for (int i = 0; i < list.Length; ++i) {
                if (list[i] == null) {
                    list[i] = obj;
                    // Handles are one-based, so slot 0 returns handle 1.
                    return i + 1;
                }
            }

            // Every slot is taken, so the array grows by 16. With 16 full slots the array becomes
            // 32, the object lands in slot 16, and 32 - 16 + 1 = 17 is returned.
            object[] grownList = new object[list.Length + inc];
            list.CopyTo(grownList, 0);
            grownList[list.Length] = obj;
            list = grownList;
            _size++;
            return list.Length - inc + 1;
        }

        /// <summary>
        /// The new array holds the same object references, so stored objects are shared, but later
        /// adds or removes on one table leave the other unchanged.
        /// </summary>
        public object Clone() {
            ObjectsCollection copy = new ObjectsCollection();
            copy._size = this._size;
            copy.list = new object[list.Length];
            list.CopyTo(copy.list, 0);
            return copy;
        }

        /// <summary>
        /// Copies every slot, empty ones included, so the target needs room for the full capacity
        /// from index onward.
        /// </summary>
        public void CopyTo(System.Array array, int index) {
            this.list.CopyTo(array, index);
        }
        public IEnumerator GetEnumerator() {
            return null;
        }

        /// <summary>
        /// Matches by reference and clears only the first match; an object that is not present
        /// leaves the table unchanged.
        /// </summary>
        internal void RemoveObject(object obj) {
            for (int i = 0; i < list.Length; i++) {
                if (list[i] == obj) {
                    list[i] = null;
                    _size--;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the slot capacity including empty slots, not the number of stored objects, so a
        /// fresh table reports 16.
        /// </summary>
        public int Count {
            get {
                return this.list.Length;
            }
        }

        public bool IsSynchronized {
            get {
                return this.list.IsSynchronized;
            }
        }

        /// <summary>
        /// Handle h is found at index h - 1. An empty slot returns null, and an index at or past
        /// the capacity throws IndexOutOfRangeException.
        /// </summary>
        public object this[int index] {
            get {
                return this.list[index];
            }
        }

        public object SyncRoot {
            get {
                return this.list.SyncRoot;
            }
        }
    }
}
