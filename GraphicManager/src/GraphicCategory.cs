using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GraphicManager
{
    /// <summary>
    /// GraphicCategory class which defines a graphic category
    /// </summary>
    public class GraphicCategory
    {
        /// <summary>
        /// Description
        /// </summary>
        [XmlAttribute]
        public string CategoryName { get; set; }

        /// <summary>
        /// Each category has it's own GUID.
        /// </summary>
        [XmlAttribute]
        public Guid CategoryId { get; set; }

        /// <summary>
        /// Serialized as an attribute; an unset (null) value is omitted from the XML.
        /// </summary>
        [XmlAttribute]
        public string IncludeFilter { get; set; }

        [XmlAttribute]
        public string IncludeHeadings { get; set; }

        /// <summary>
        /// List of graphic sub categories
        /// </summary>
        [XmlArray]
        public List<GraphicSubCategory> SubCategoryList { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public GraphicCategory()
        {
            // Created here so callers can add before any XML is read; deserialization fills this
            // same list.
            SubCategoryList = new List<GraphicSubCategory>();
        }

        /// <summary>
        /// Adds a subcategory only when no existing one has the same name (ordinal, case-sensitive
        /// match). Returns true when it already existed, so false means one was added.
        /// </summary>
        public bool AddGraphicSubCategory(string newSubCategory)
        {
            var bFound = false;
            foreach (var oItem in SubCategoryList)
            {
                if (oItem.SubCategoryName != newSubCategory)
                {
                    continue;
                }
                bFound = true;
                break;
            }

            if (!bFound)
            {
                SubCategoryList.Add(new GraphicSubCategory { SubCategoryName = newSubCategory });
            }

            return bFound;
        }
    }
}
