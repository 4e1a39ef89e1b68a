using System;
using System.IO;
using TORVOVO.Common.Components.Extensions;
using TORVOVO.Core;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Metadata of a cloud label (mapped from the enterprise LabelMetadata), with the access the
    /// user has to its classification and, once downloaded, the label's content.
    /// </summary>
    public class CloudFileMetadata : FileMetadata, ICloudFileMetadata
    {
        public CloudFileMetadata()
        {
        }

        /// <summary>
        /// Takes the fields of a local label's metadata, e.g. to save it to the cloud.
        /// </summary>
        public CloudFileMetadata(FileMetadata source)
        {
            source?.CopyTo(this);
        }

        public string LabelId { get; set; }
        public string Classification { get; set; }
        public Guid PartId { get; set; }
        public bool CanRead { get; set; }
        public bool CanWrite { get; set; }

        /// <summary>
        /// The downloaded label file.
        /// </summary>
        public Stream LabelStream { get; set; }

        /// <summary>
        /// Downloads the label from the cloud for the signed-in user into LabelStream, locking it
        /// for that user unless told not to (a preview only reads it).
        /// </summary>
        public void PopulateLabel(string labelId, bool lockLabel = true)
        {
            IBWServiceLocator locator = BWServiceLocator.Current;
            LabelStream = locator.GetEnterpriseLabelsClient().GetStream(locator.GetUserProfile()?.Email, labelId, lockLabel);
        }

        public override void CopyTo(IMetadataBase metadata)
        {
            base.CopyTo(metadata);

            if (metadata is CloudFileMetadata cloud)
            {
                cloud.LabelId = LabelId;
                cloud.Classification = Classification;
                cloud.PartId = PartId;
                cloud.CanRead = CanRead;
                cloud.CanWrite = CanWrite;
                cloud.LabelStream = LabelStream;
            }
        }
    }
}
