using System.IO;
using PrintEngine.LabelPartsDB;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Metadata of a label or template file: the printer it was designed for and its thumbnail.
    /// </summary>
    public interface IFileMetadata : IMetadataBase
    {
        string PrinterName { get; set; }
        string DriverName { get; set; }
        LabelPartInfo PartInfo { get; set; }
        MemoryStream LabelThumbnail { get; set; }
    }
}
