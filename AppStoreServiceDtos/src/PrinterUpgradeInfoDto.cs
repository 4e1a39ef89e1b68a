using System;
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    /// <summary>
    /// Firmware upgrade entry for a printer, with optional inline package bytes.
    /// </summary>
    [DataContract]
    public class PrinterUpgradeInfoDto
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int PrinterId { get; set; }

        [DataMember]
        public DateTime PublishDate { get; set; }

        /// <summary>
        /// The version string of a firmware update file
        /// </summary>
        [DataMember]
        public string Version { get; set; }

        /// <summary>
        /// The file size of a firmware update file in bytes.
        /// </summary>
        [DataMember]
        public long FileSize { get; set; }

        [DataMember]
        public string Location { get; set; }

        [DataMember]
        public UpdateType UpdateTypeValue { get; set; }

        [DataMember]
        public InstallMode InstallModeValue { get; set; }

        [DataMember]
        public string PrinterName { get; set; }

        [DataMember]
        public Guid PrinterTypeId { get; set; }

        [DataMember]
        public byte[] PackageContent { get; set; }

        /// <summary>
        /// Null means no minimum memory value was given.
        /// </summary>
        [DataMember]
        public double? MinMemoryRequired { get; set; }
    }
}
