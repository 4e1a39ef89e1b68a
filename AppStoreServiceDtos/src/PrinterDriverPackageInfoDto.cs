using System;
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    /// <summary>
    /// Driver install package entry for a printer; it has the same shape as PrinterUpgradeInfoDto
    /// apart from the type field.
    /// </summary>
    [DataContract]
    public class PrinterDriverPackageInfoDto
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int PrinterId { get; set; }

        [DataMember]
        public DateTime PublishDate { get; set; }

        /// <summary>
        /// The version string of a install Package
        /// </summary>
        [DataMember]
        public string Version { get; set; }

        /// <summary>
        /// The file size of an install Package in bytes.
        /// </summary>
        [DataMember]
        public long FileSize { get; set; }

        [DataMember]
        public string Location { get; set; }

        [DataMember]
        public DriverType DriverTypeValue { get; set; }

        [DataMember]
        public string PrinterName { get; set; }

        [DataMember]
        public Guid PrinterTypeId { get; set; }

        /// <summary>
        /// Package bytes; this may be absent when only Location is used.
        /// </summary>
        [DataMember]
        public byte[] PackageContent { get; set; }
    }
}
