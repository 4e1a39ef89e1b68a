/*
 * Root of the saved metadata XML: one FileMetadataDirectoryHolderXML per directory, written under
 * the element names given in the attributes, with a null list as the default.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace TORVOVO.Common.Components
{
    [XmlRoot("SavedFileMetadata")]
    public class SavedFileMetadataCache
    {
        #region Properties

        [XmlArray("FileMetadataCacheForDirectoryLocation")]
        [XmlArrayItem(ElementName = "FileMetadataCache")]
        [DefaultValue(null)]
        public List<FileMetadataDirectoryHolderXML> FileMetadataCache { get; set; }
        #endregion Properties
    }
}
