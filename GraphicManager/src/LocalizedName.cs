using System.Xml.Serialization;

namespace GraphicManager
{
    /// <summary>
    /// Culture holds a culture name string and is not checked against CultureInfo anywhere here.
    /// </summary>
    [XmlType]
    public class LocalizedName
    {
        /// <summary>
        /// The name of a culture.
        /// </summary>
        [XmlAttribute]
        public string Culture { get; set; }

        /// <summary>
        /// The new name.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }
    }
}
