using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// This class contains the filemetadatacache model xml for one directory.
    /// A list is used, as dictionary is not compatible with xml
    /// </summary>
    public class FileMetadataDirectoryHolderXML
    {

        #region Members
        /// <summary>
        /// Names the directory that the cached entries below belong to.
        /// </summary>
        [XmlElement]
        public string FileDirectory { get; set; }

        /// <summary>
        /// This is stored as a list because XML serialization cannot handle a dictionary. Lookup by
        /// file therefore means a linear search.
        /// </summary>
        [XmlArray("FileMetadataCacheModelXMLCollection")]
        [XmlArrayItem(ElementName = "FileMetadataCacheXml")]
        [DefaultValue(null)]
        public List<FileMetadataCacheModelXML> FileMetadataCacheModelXMLs { get; set; }

        #endregion
    }
}
