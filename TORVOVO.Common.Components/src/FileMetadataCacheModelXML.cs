/*
 * Holds the XML-serializable snapshot of one file's metadata: descriptive text fields, printer and
 * driver names, a template flag and a last-write timestamp. CopyFrom fills it from any
 * IMetadataBase, and also takes printer, driver, part info and a byte copy of the thumbnail when
 * the source implements IFileMetadata. Only members marked XmlElement reach the XML. The thumbnail
 * stream, its buffer and the part info are XmlIgnore and exist only in memory.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PrintEngine.LabelPartsDB;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// This is the serialized portion of the FileMetadataCacheModel
    /// </summary>
    public class FileMetadataCacheModelXML : IMetadataBase, IFileMetadata, IDisposable
    {
        #region serialized parts

        /// <summary>
        /// CopyFrom leaves this untouched, so it keeps whatever value was set before, or its
        /// default.
        /// </summary>
        [XmlElement]
        public DateTime LastWriteTimeUTC { get; set; }

        #region IMetadataBase members

        [XmlElement]
        public string Application { get; set; }

        [XmlElement]
        public string Area { get; set; }

        [XmlElement]
        public string Author { get; set; }

        [XmlElement]
        public string Category { get; set; }

        [XmlElement]
        public string CreateDate { get; set; }

        [XmlElement]
        public string Equipment { get; set; }

        [XmlElement]
        public string FileName { get; set; }

        [XmlElement]
        public string FilePath { get; set; }

        [XmlElement]
        public bool IsTemplateFile { get; set; }

        [XmlElement]
        public string Keywords { get; set; }

        [XmlElement]
        public string LastSaveDate { get; set; }

        [XmlElement]
        public string Site { get; set; }

        /// <summary>
        /// Copying out is not supported and this always throws, so data enters this type only
        /// through CopyFrom or the setters.
        /// </summary>
        public void CopyTo(IMetadataBase metadata)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region IFileMetadata Members

        [XmlElement]
        public string DriverName { get; set; }

        [XmlIgnore]
        public MemoryStream LabelThumbnail { get; set; }

        [XmlIgnore]
        public byte[] LabelThumbnailBuffer { get; set; }

        [XmlIgnore]
        public LabelPartInfo PartInfo { get; set; }

        [XmlElement]
        public string PrinterName { get; set; }

        #endregion


        #endregion serialized parts



        /// <summary>
        /// Throws instead of releasing anything, so instances must not be placed in a using block
        /// or otherwise disposed.
        /// </summary>
        public void Dispose()
        {
            throw new NotSupportedException();
        }

        public void CopyFrom(IMetadataBase metadata)
        {
            this.FileName = metadata.FileName;
            this.FilePath = metadata.FilePath;

            this.Author = metadata.Author;
            this.Keywords = metadata.Keywords;

            this.Site = metadata.Site;
            this.Area = metadata.Area;
            this.Equipment = metadata.Equipment;
            this.Category = metadata.Category;
            this.Application = metadata.Application;
            this.IsTemplateFile = metadata.IsTemplateFile;
            this.CreateDate = metadata.CreateDate;
            this.LastSaveDate = metadata.LastSaveDate;

            // Printer-related members exist only on IFileMetadata; a plain IMetadataBase source
            // leaves them, the thumbnail buffer and PartInfo at their previous values.
            if (metadata is IFileMetadata source)
            {
                this.PrinterName = source.PrinterName;
                this.DriverName = source.DriverName;
                this.PartInfo = source.PartInfo;

                MemoryStream samMemoryStream = source.LabelThumbnail;
                if (samMemoryStream != null)
                {
                    // ToArray copies the whole stream contents regardless of the current position,
                    // so the buffer keeps the thumbnail even if the source stream changes later;
                    // LabelThumbnail itself is not assigned here.
                    LabelThumbnailBuffer = samMemoryStream.ToArray();

                    // Rewinds the source stream so its owner can read the thumbnail from the start
                    // afterwards.
                    samMemoryStream.Seek(0, System.IO.SeekOrigin.Begin);
                }

                this.IsTemplateFile = source.IsTemplateFile;
            }
        }
    }
}
