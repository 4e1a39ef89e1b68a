/*
 * Wraps a LayoutPackDto with per-key localized display names and descriptions for upload.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    public class LayoutPackUploadDto
    {
        [DataMember]
        public LayoutPackDto InnerLayoutPackDto { get; set; }

        [DataMember]
        public Dictionary<string, string> DisplayNameLocalizations { get; set; }

        [DataMember]
        public Dictionary<string, string> DescriptionLocalizations { get; set; }

        public LayoutPackUploadDto()
        {
            DescriptionLocalizations = new Dictionary<string, string>();
            DisplayNameLocalizations = new Dictionary<string, string>();
            // Building the inner pack here means its SupportedLanguages and ThumbnailImages lists
            // are also ready, through LayoutPackDto's own constructor.
            InnerLayoutPackDto = new LayoutPackDto();
        }
    }
}
