/*
 * Describes one layout pack: version, release date, pack file name and size, icon bytes, content
 * bytes, display text, supported languages and thumbnails. PackageId and PackageDataSize store
 * nothing themselves. They read and write PackFileName and PackFileSize, so both names of each
 * value are serialized and always agree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    public class LayoutPackDto : IVersionedPackageDto, IPackageDto
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public DateTime ReleaseDate { get; set; }

        [DataMember]
        public string PackFileName { get; set; }

        [DataMember]
        public string PackIconName { get; set; }

        [DataMember]
        public long PackFileSize { get; set; }

        [DataMember]
        public byte[] PackIconPngBytes { get; set; }

        [DataMember]
        public byte[] PackContentData { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public List<string> SupportedLanguages { get; set; }

        [DataMember]
        public List<LayoutPackThumbnailDto> ThumbnailImages { get; set; }

        [DataMember]
        public string Language { get; set; }

        [DataMember]
        public string PackageId
        {
            // Path.GetFileNameWithoutExtension drops any directory and the last extension.
            // "packs/Retail.bwlayout" gives "Retail", and a null PackFileName gives null.
            get { return Path.GetFileNameWithoutExtension(PackFileName); }
            // Setting "Retail" stores "Retail.bwlayout". When PackageId is deserialized after
            // PackFileName, this overwrites the file name with the id plus that extension.
            set { PackFileName = value + ".bwlayout"; }
        }

        [DataMember]
        public long PackageDataSize
        {
            // A pure alias of PackFileSize, so setting either one changes both.
            get { return PackFileSize; }
            set { PackFileSize = value; }
        }

        [DataMember]
        public string PackageDataUrl { get; set; }

        public LayoutPackDto()
        {
            SupportedLanguages = new List<string>();
            ThumbnailImages = new List<LayoutPackThumbnailDto>();
        }
    }
}
