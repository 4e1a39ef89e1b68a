/*
 * Holds the metadata for one label design file: printer and driver names, part info and a
 * thumbnail image stream, on top of the fields of MetadataBase. The thumbnail is loaded on demand
 * from the file's header through LabelDesignFile, without loading its entities, and a shared
 * placeholder image is used when the header has no thumbnail. CopyTo and InitializeFromCacheModel
 * copy these fields between instances and cache models. Dispose detaches property-changed
 * listeners and releases the thumbnail stream.
 */
using PrintEngine.LabelPartsDB;
using System;
using System.IO;

namespace TORVOVO.Common.Components
{
    public class FileMetadata : MetadataBase, IFileMetadata
    {
        /// <summary>
        /// Only an explicit Dispose sets this to true; the finalizer path detaches listeners but
        /// leaves it false.
        /// </summary>
        private bool _isDisposed = false;

        /// <summary>
        /// Printer and driver names start as empty strings rather than null, while PartInfo and the
        /// thumbnail stay null until they are set.
        /// </summary>
        public FileMetadata()
        {
            PrinterName = string.Empty;
            DriverName = string.Empty;
        }

        ~FileMetadata()
        {
            // Passes false, so the thumbnail stream is not touched from the finalizer thread.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The object has already been cleaned up here, so the finalizer is suppressed and will
            // not repeat the work.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (_isDisposed)
                {
                    return;
                }

                // Listeners are detached on both the explicit and the finalizer path, before the
                // flag is set.
                SetPropertyChangedToNull();

                _isDisposed = disposing;

                if (disposing)
                {
                    // The stream is disposed, but the field still refers to it afterwards.
                    LabelThumbnail?.Dispose();
                }
            }
            catch (Exception)
            {

            }
        }

        public string PrinterName { get; set; }
        public string DriverName { get; set; }
        public LabelPartInfo PartInfo { get; set; }

        private MemoryStream _labelThumbnail;

        /// <summary>
        /// The setter compares by reference, so assigning the current stream raises no
        /// notification. It does not dispose the stream it replaces.
        /// </summary>
        public MemoryStream LabelThumbnail 
        { 
            get { return _labelThumbnail; }
            set 
            { 
                if (_labelThumbnail == value)
                    return;

                _labelThumbnail = value;
                RaisePropertyChanged("LabelThumbnail");
            }
        }

        /// <summary>
        /// Loads the thumbnail lazily. An already loaded stream returns true without checking the
        /// file, and a missing file returns false. The result tells whether a stream is now
        /// present, which can be an empty one taken from the header.
        /// </summary>
        public bool SetLabelThumbnail()
        {
            if (LabelThumbnail == null)
            {
                if (!File.Exists(FilePath))
                {
                    return false;
                }

                SetFileStreamForThumbnail();
            }

            return (LabelThumbnail != null);
        }

        /// <summary>
        /// Reloads only a thumbnail that is already loaded. If none is loaded, this returns false
        /// without reading the file.
        /// </summary>
        public bool RefreshThumbnail()
        {
            if (LabelThumbnail != null && File.Exists(FilePath))
            {
                // The old stream is closed before it is replaced, because the property setter does
                // not release it.
                LabelThumbnail.Close();
                SetFileStreamForThumbnail();
            }

            return (LabelThumbnail != null);
        }

        private void SetFileStreamForThumbnail()
        {
            // FileShare.ReadWrite lets the header be read while another process has the file open
            // for writing.
            using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                LabelDesignFile file = new LabelDesignFile(false); // do not load entities as we only want thumbnail extracted
                file.OpenHeaderData(fs);

                // The placeholder is used only when the header thumbnail is null or has zero
                // length. If the placeholder is null too, the header value is assigned as it is,
                // even when that is null or empty.
                if ((file.UDFDesign.ThumbnailView == null || file.UDFDesign.ThumbnailView.Length == 0)
                    && LabelDesignFile.ThumbnailNotAvailableImage != null)
                {
                    LabelThumbnail = new MemoryStream(LabelDesignFile.ThumbnailNotAvailableImage);
                }
                else
                {
                    LabelThumbnail = file.UDFDesign.ThumbnailView;
                }
            }
        }

        public void RemoveLabelThumbnail()
        {
            LabelThumbnail?.Dispose();
            LabelThumbnail = null;
        }

        /// <summary>
        /// The base fields are always copied. The fields below are copied only when the target is a
        /// FileMetadata. PartInfo is shared by reference, not duplicated.
        /// </summary>
        public override void CopyTo(IMetadataBase metadata)
        {
            base.CopyTo(metadata);

            if (!(metadata is FileMetadata))
                return;

            FileMetadata fileMetadata = metadata as FileMetadata;

            fileMetadata.PrinterName = PrinterName;
            fileMetadata.DriverName = DriverName;
            fileMetadata.PartInfo = PartInfo;
            // Each object holds its own copy of the stream, so disposing one leaves the other intact.
            fileMetadata.LabelThumbnail = LabelThumbnail == null ? null : new MemoryStream(LabelThumbnail.ToArray());
            fileMetadata.IsTemplateFile = IsTemplateFile;
        }

        /// <summary>
        /// A null model leaves this object unchanged. CopyFrom fills the base fields first, and
        /// then the fields specific to this type are copied.
        /// </summary>
        public void InitializeFromCacheModel(FileMetadataCacheModelXML fileMetaDataCacheModel)
        {
            if (fileMetaDataCacheModel == null)
                return;

            CopyFrom(fileMetaDataCacheModel);
            PrinterName = fileMetaDataCacheModel.PrinterName;
            DriverName = fileMetaDataCacheModel.DriverName;
            PartInfo = fileMetaDataCacheModel.PartInfo;
            IsTemplateFile = fileMetaDataCacheModel.IsTemplateFile;
            LastWriteTimeUTC = fileMetaDataCacheModel.LastWriteTimeUTC;
        }

        /// <summary>
        /// Sets FileName to the path's file name without its extension, so that "Labels\Rack A.lbl"
        /// gives "Rack A". FileName is assigned only when the two differ.
        /// </summary>
        public void UpdateFileNameFromPath()
        {
            if (string.IsNullOrEmpty(FilePath))
                return;

            try
            {
                string pathName = Path.GetFileNameWithoutExtension(FilePath);

                if (FileName != pathName)
                    FileName = pathName;
            }
            catch (ArgumentException) // To handle weird character in the file name.
            {
            }
        }
    }
}
