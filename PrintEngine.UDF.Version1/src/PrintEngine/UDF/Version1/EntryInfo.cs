/*
 * Describes one child row of a configuration entry: its element name, class name and an optional
 * assembly. The assembly falls back to the owning ConfigEntry's assembly when empty. Only code in
 * the same assembly can create or fill it.
 */
namespace PrintEngine.UDF.Version1
{
    public class EntryInfo
    {
        /// <summary>
        /// The configuration entry definition.
        /// </summary>
        public ConfigEntry Parent { get; private set; }

        public string EntryName { get; internal set; }
        public string ClassName { get; internal set; }
        public string Assembly
        {           
            get 
            { 
                // Both null and empty fall back to the parent's value, which may itself be null.
                if (string.IsNullOrEmpty(m_assembly)) return Parent.Assembly; else return m_assembly; 
            }

            internal set { m_assembly = value; }
        }

        internal EntryInfo(ConfigEntry parent)
        {
            Parent = parent;
        }

        string m_assembly;
    }
}
