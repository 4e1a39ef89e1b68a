using System.Collections;

namespace EmfToXaml {

    /// <summary>
    /// A dynamic collection added for GDI to save GDI Objects.
    /// The object is saved like the ArrayList object in .NET FCL, plus using a mark for removed object
    /// </summary>
    public class ObjectsCollection : ICollection, IEnumerable, System.ICloneable {

        private int _size;
        private const int inc = 16;
        private object[] list = new object[inc];

        internal int AddObject(object obj) {
            for (int i = 0; i < list.Length; ++i) {
                if (list[i] == null) {
                    list[i] = obj;
                    return i + 1;
                }
            }

            object[] objArray1 = new object[list.Length + inc];
            list.CopyTo(objArray1, 0);
            objArray1[list.Length] = obj;
            list = objArray1;
            _size++;
            return list.Length - inc + 1;
        }

        public object Clone() {
            ObjectsCollection collection1 = new ObjectsCollection();
            collection1._size = this._size;
            collection1.list = new object[list.Length];
            list.CopyTo(collection1.list, 0);
            return collection1;
        }

        public void CopyTo(System.Array array, int index) {
            this.list.CopyTo(array, index);
        }
        public IEnumerator GetEnumerator() {
            return null;
        }

        internal void RemoveObject(object obj) {
            for (int i = 0; i < list.Length; i++) {
                if (list[i] == obj) {
                    list[i] = null;
                    _size--;
                    return;
                }
            }
        }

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
