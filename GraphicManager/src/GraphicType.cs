using System.Collections.Generic;
using System.Xml.Serialization;

namespace GraphicManager
{
    /// <summary>
    /// Defines the graphic style types, there are two possible regularly used types
    /// monochrome, which are line drawings (.dwg) and color which are blueprint files (.iv).
    /// </summary>
    [XmlType]
    public class GraphicType
    {
        /// <summary>
        /// Standard names compared against GraphicTypeName; the match is case-sensitive.
        /// </summary>
        public const string MonochromeTypeName = "Monochrome";
        public const string ColorTypeName = "Color";

        /// <summary>
        /// Name of the graphic type, for example Monochrome, Color
        /// </summary>
        [XmlAttribute(AttributeName = "graphicTypeName")]
        public string GraphicTypeName { get; set; }

        /// <summary>
        /// List of graphic categories
        /// </summary>
        [XmlArray]
        public List<GraphicCategory> CategoryList { get; set; }

        /// <summary>
        /// CategoryList is created up front so AddGraphicCategory can be used on a new instance.
        /// </summary>
        public GraphicType()
        {
            CategoryList = new List<GraphicCategory>();
        }

        /// <summary>
        /// Adds a category only if none has the same name. Returns true when it already existed; a
        /// new category gets an empty CategoryId.
        /// </summary>
        public bool AddGraphicCategory(string newCategoryName)
        {
            var bFound = false;
            foreach (var oItem in CategoryList)
            {
                if (oItem.CategoryName != newCategoryName)
                {
                    continue;
                }
                bFound = true;
                break;
            }

            if (!bFound)
            {
                CategoryList.Add(new GraphicCategory { CategoryName = newCategoryName });
            }

            return bFound;
        }
    }
}
