/*
 * Describes one sub category in the XML graphic tree, holding its name, category GUID, a text
 * hidden flag and its graphic files. AddGraphicFiles adds a file entry by name only when none
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GraphicManager
{
    /// <summary>
    /// Define the graphic sub category
    /// </summary>
    public class GraphicSubCategory
    {
        [XmlAttribute]
        public string SubCategoryName { get; set; }

        [XmlAttribute]
        public Guid CategoryId { get; set; }

        [XmlAttribute]
        public string IsHidden { get; set; }

        /// <summary>
        /// An array of graphic files for this sub category
        /// </summary>
        [XmlArray]
        public List<GraphicFile> FilesList { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public GraphicSubCategory()
        {
            FilesList = new List<GraphicFile>();
        }

        /// <summary>
        /// Compares FileName by ordinal, case-sensitive equality. A match returns true with no
        /// change; otherwise a GraphicFile with only FileName set is appended and false is
        /// returned.
        /// </summary>
        public bool AddGraphicFiles(string newFileName)
        {
            var bFound = false;
            foreach (var oItem in FilesList)
            {
                if (oItem.FileName != newFileName)
                {
                    continue;
                }
                bFound = true;
                break;
            }

            if (!bFound)
            {
                FilesList.Add(new GraphicFile { FileName = newFileName });
            }

            return bFound;
        }
    }
}
