/*
 * Carries what is needed to upload one component. It holds identity, version, release data, the
 * raw component and image bytes, and per-key localized names, descriptions, update descriptions
 * and release notes file names. Unlike ComponentDto, the text here arrives as dictionaries rather
 * than as single strings for one language.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    public class ComponentUploadDto
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string ComponentId { get; set; }

        [DataMember]
        public string ImageUrl { get; set; }

        [DataMember]
        public byte[] ImageData { get; set; }

        /// <summary>
        /// Holds the component's raw bytes for upload. It is not marked obsolete here, unlike the
        /// same-named member on ComponentDto.
        /// </summary>
        [DataMember]
        public byte[] ComponentData { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public PurchaseType PurchaseType { get; set; }

        [DataMember]
        public string SyranexIdUrl { get; set; }

        [DataMember]
        public DateTime ReleaseDate { get; set; }

        [DataMember]
        public string DataFileName { get; set; }

        [DataMember]
        public string ReleaseNotesName { get; set; }

        [DataMember]
        public Dictionary<string, string> NameLocalizations { get; set; }

        [DataMember]
        public Dictionary<string, string> DescriptionLocalizations { get; set; }

        [DataMember]
        public Dictionary<string, string> UpdateDescriptionLocalizations { get; set; }

        [DataMember]
        public Dictionary<string, string> ReleaseNotesFileNamesLocalizations { get; set; }

        [DataMember]
        public List<ImageDto> ImageLocalizations { get; set; }

        /// <summary>
        /// Creates the four localization dictionaries and the image list empty so entries can be
        /// added directly. ImageData, ComponentData and the strings stay null.
        /// </summary>
        public ComponentUploadDto()
        {
            NameLocalizations = new Dictionary<string, string>();
            DescriptionLocalizations = new Dictionary<string, string>();
            UpdateDescriptionLocalizations = new Dictionary<string, string>();
            ReleaseNotesFileNamesLocalizations = new Dictionary<string, string>();
            ImageLocalizations = new List<ImageDto>();
        }
    }
}
