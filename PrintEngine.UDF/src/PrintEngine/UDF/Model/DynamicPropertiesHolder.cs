using System;
using System.Collections.Generic;
using System.Linq;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Open key/value bag (int, string, double and bool values) of data schemes, tables and
    /// columns, saved with them in the UDF.
    /// </summary>
    [Serializable]
    public class DynamicPropertiesHolder : IUdfSerializable, ICloneable
    {
        /// <summary>
        /// There are four separate maps, so one key can hold a value of each type at the same time.
        /// Each map keeps its keys sorted, so Properties and the saved output follow key order, not
        /// insertion order.
        /// </summary>
        private SortedDictionary<string, int> _ints = new SortedDictionary<string, int>();
        private SortedDictionary<string, string> _strings = new SortedDictionary<string, string>();
        private SortedDictionary<string, double> _doubles = new SortedDictionary<string, double>();
        private SortedDictionary<string, bool> _bools = new SortedDictionary<string, bool>();

        public bool ContainsIntPropertyKey(string key) { return _ints.ContainsKey(key); }
        public bool ContainsStringPropertyKey(string key) { return _strings.ContainsKey(key); }
        public bool ContainsDoublePropertyKey(string key) { return _doubles.ContainsKey(key); }
        public bool ContainsBooleanPropertyKey(string key) { return _bools.ContainsKey(key); }

        /// <summary>
        /// These indexers throw KeyNotFoundException for a missing key; the TryGet methods do not.
        /// </summary>
        public int GetIntProperty(string key) { return _ints[key]; }
        public string GetStringProperty(string key) { return _strings[key]; }
        public double GetDoubleProperty(string key) { return _doubles[key]; }
        public bool GetBoolProperty(string key) { return _bools[key]; }

        public bool TryGetIntProperty(string key, out int value) { return _ints.TryGetValue(key, out value); }
        public bool TryGetStringProperty(string key, out string value) { return _strings.TryGetValue(key, out value); }
        public bool TryGetDoubleProperty(string key, out double value) { return _doubles.TryGetValue(key, out value); }
        public bool TryGetBoolProperty(string key, out bool value) { return _bools.TryGetValue(key, out value); }

        /// <summary>
        /// Setting a key overwrites any earlier value of the same type. A null string is stored as
        /// null but is saved as empty, so it reads back as "".
        /// </summary>
        public void SetProperty(string key, int value) { _ints[key] = value; }
        public void SetProperty(string key, string value) { _strings[key] = value; }
        public void SetProperty(string key, double value) { _doubles[key] = value; }
        public void SetProperty(string key, bool value) { _bools[key] = value; }

        /// <summary>
        /// Removing a key that is absent does nothing.
        /// </summary>
        public void RemoveIntProperty(string key) { _ints.Remove(key); }
        public void RemoveStringProperty(string key) { _strings.Remove(key); }
        public void RemoveDoubleProperty(string key) { _doubles.Remove(key); }
        public void RemoveBoolProperty(string key) { _bools.Remove(key); }

        public void Clear()
        {
            _ints.Clear();
            _strings.Clear();
            _doubles.Clear();
            _bools.Clear();
        }

        /// <summary>All values by key.</summary>
        public IEnumerable<KeyValuePair<string, object>> Properties
        {
            get
            {
                // All ints come first, then strings, doubles and bools, each sorted by key, so one
                // key can appear up to four times.
                return _ints.Select(x => new KeyValuePair<string, object>(x.Key, x.Value))
                    .Concat(_strings.Select(x => new KeyValuePair<string, object>(x.Key, x.Value)))
                    .Concat(_doubles.Select(x => new KeyValuePair<string, object>(x.Key, x.Value)))
                    .Concat(_bools.Select(x => new KeyValuePair<string, object>(x.Key, x.Value)));
            }
        }

        public DynamicPropertiesHolder Clone()
        {
            // The values are value types or strings, so copying the maps makes the clone fully
            // independent.
            return new DynamicPropertiesHolder
            {
                _ints = new SortedDictionary<string, int>(_ints),
                _strings = new SortedDictionary<string, string>(_strings),
                _doubles = new SortedDictionary<string, double>(_doubles),
                _bools = new SortedDictionary<string, bool>(_bools)
            };
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            // The sections go in the order int, string, double, bool, each as a count followed by
            // key/value pairs. Deserialize reads them in this same order.
            writer.Write(_ints.Count);
            foreach (var pair in _ints) { writer.Write(pair.Key); writer.Write(pair.Value); }
            writer.Write(_strings.Count);
            foreach (var pair in _strings) { writer.Write(pair.Key); writer.Write(pair.Value ?? string.Empty); }
            writer.Write(_doubles.Count);
            foreach (var pair in _doubles) { writer.Write(pair.Key); writer.Write(pair.Value); }
            writer.Write(_bools.Count);
            foreach (var pair in _bools) { writer.Write(pair.Key); writer.Write(pair.Value); }
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            // Clearing first makes a read replace the contents. A key repeated within one section
            // keeps its last value.
            Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++) { var key = reader.ReadString(); _ints[key] = reader.ReadInt32(); }
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++) { var key = reader.ReadString(); _strings[key] = reader.ReadString(); }
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++) { var key = reader.ReadString(); _doubles[key] = reader.ReadDouble(); }
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++) { var key = reader.ReadString(); _bools[key] = reader.ReadBoolean(); }
        }
    }

    /// <summary>
    /// Keys of dynamic properties that several parts read.
    /// </summary>
    public static class DynamicPropertyConstants
    {
        /// <summary>Bool: the entity is a template placeholder that the user fills in.</summary>
        public const string Placeholder = "Placeholder";
    }
}
