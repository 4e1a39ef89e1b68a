namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Metadata of a label stored in the cloud: its id there and its classification.
    /// </summary>
    public interface ICloudFileMetadata : IFileMetadata
    {
        string LabelId { get; set; }
        string Classification { get; set; }
    }
}
