/*
 * Describes one prepackaged download file by its id, whether the shell is included, the app and
 * suite ids bundled in it, and the URL of the file.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AppStoreServiceDtos.DTO
{
    [DataContract]
    public class PrepackagedFileDto
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public bool IsShellIncluded { get; set; }

        /// <summary>
        /// No constructor runs here, so both id sequences stay null until a caller or the
        /// deserializer assigns them.
        /// </summary>
        [DataMember]
        public IEnumerable<int> AppsIncludedInPackage { get; set; }

        [DataMember]
        public IEnumerable<int> SuitesIncludedInPackage { get; set; }

        [DataMember]
        public string UrlToPrepackagedFile { get; set; }
    }
}
