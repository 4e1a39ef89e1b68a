/*
 * Serves as the XML root element that holds the graphic types along with category localizations
 * and regulatory standards. AddGraphicType grows the type list without repeating a name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GraphicManager
{
    /// <summary>
    /// Define the root XML element
    /// </summary>
    [XmlRoot]
    public class GraphicFileBase
    {
        [XmlArray(ElementName = "GraphicType")]
        public List<GraphicType> GraphicTypeList { get; set; }

        /// <summary>
        /// Use this to remove the legacy code but don't rename the element for backwards compatibility.
        /// </summary>
        [XmlElement(ElementName = "graphicType")]
        public GraphicType GraphicType { get; set; }

        [XmlArray]
        public List<CategoryNameLocalization> CategoriesLocalizations { get; set; }

        [XmlArray]
        public List<RegulatoryStandard> RegulatoryStandards { get; set; }

        /// <summary>
        /// CategoriesLocalizations is not created here, so it stays null until the XML or a caller
        /// sets it.
        /// </summary>
        public GraphicFileBase()
        {
            GraphicTypeList = new List<GraphicType>();
            RegulatoryStandards = new List<RegulatoryStandard>();
        }

        /// <summary>
        /// Returns true when a type with the exact, case-sensitive name already exists, and adds
        /// nothing. Otherwise it appends a new type and returns false, so "color" is added beside
        /// "Color".
        /// </summary>
        public bool AddGraphicType(string graphicName)
        {
            var bFound = false;
            foreach (var oItem in GraphicTypeList)
            {
                if (oItem.GraphicTypeName != graphicName)
                {
                    continue;
                }
                bFound = true;
                break;
            }

            if (!bFound)
            {
                GraphicTypeList.Add(new GraphicType { GraphicTypeName = graphicName });
            }

            return bFound;
        }
    }
}
