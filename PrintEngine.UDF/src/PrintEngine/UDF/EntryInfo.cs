/*
 * Describes one child element of a config entry, with its name, class, assembly and options,
 * together with the key/value options parsed from its Options element. EntryInfo falls back to its
 * parent ConfigEntry for the assembly, and EntryInfoOptions wraps a string dictionary.
 */
using System.Collections.Generic;

namespace PrintEngine.UDF
{
    public class EntryInfo
    {
        private string m_assembly;

        public EntryInfoOptions Options { get; private set; }
        public ConfigEntry Parent { get; private set; }
        public string EntryName { get; internal set; }
        public string ClassName { get; internal set; }

        public string Assembly
        {
            get
            {
                // A null or empty value of its own defers to the parent: for an Entry with
                // Assembly="A" and a child without one, the child reports "A".
                if (string.IsNullOrEmpty(m_assembly))
                    return Parent.Assembly;
                else
                    return m_assembly;
            }

            internal set { m_assembly = value; }
        }

        internal EntryInfo(ConfigEntry parent, EntryInfoOptions options)
        {
            Parent = parent;
            Options = options;
        }
    }

    public class EntryInfoOptions
    {
        public EntryInfo Parent { get; private set; }
        private Dictionary<string, string> _options;

        public EntryInfoOptions()
        {
            _options = new Dictionary<string, string>();
        }

        public string this[string key]
        {
            get
            {
                // A missing key throws KeyNotFoundException, so use TryGetValue when a key is
                // optional. The setter adds or overwrites, unlike Add, which throws on a
                // duplicate.
                return _options[key];
            }
            set
            {
                _options[key] = value;
            }
        }

        public void Add(string key, string value)
        {
            _options.Add(key, value);
        }

        public bool TryGetValue(string key, out string value)
        {
            return _options.TryGetValue(key, out value);
        }
    }
}
