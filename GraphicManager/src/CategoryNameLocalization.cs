using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GraphicManager
{
    /// <summary>
    /// Maps one category, by its CategoryId, to its display names per culture; LocalizedNames stays
    /// null unless set or read from XML.
    /// </summary>
    [XmlType]
    public class CategoryNameLocalization
    {
        /// <summary>
        /// The GUID for the category which is to be localized.
        /// </summary>
        [XmlAttribute]
        public Guid CategoryId { get; set; }

        /// <summary>
        /// List of localized names.
        /// </summary>
        [XmlArray]
        public List<LocalizedName> LocalizedNames { get; set; }
    }
}
