using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Holds the fields of IMetadataBase with change notification; FileMetadata and JobMetadata
    /// derive from it. Author, category and keywords start empty: a new batch print job has none of
    /// them, and JobMetadata.WriteXml writes each one.
    /// </summary>
    public abstract class MetadataBase : IMetadataBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Fields without an initializer stay null until they are set or copied.
        /// </summary>
        private string _application;
        private string _area;
        private string _author = string.Empty;
        private string _category = string.Empty;
        private string _createDate;
        private string _equipment;
        private string _fileName;
        private string _filePath;
        private bool _isTemplateFile;
        private string _keywords = string.Empty;
        private string _lastSaveDate;
        private string _site;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Application { get { return _application; } set { SetField(ref _application, value); } }
        public string Area { get { return _area; } set { SetField(ref _area, value); } }
        public string Author { get { return _author; } set { SetField(ref _author, value); } }
        public string Category { get { return _category; } set { SetField(ref _category, value); } }
        public string CreateDate { get { return _createDate; } set { SetField(ref _createDate, value); } }
        public string Equipment { get { return _equipment; } set { SetField(ref _equipment, value); } }
        public string FileName { get { return _fileName; } set { SetField(ref _fileName, value); } }
        public string FilePath { get { return _filePath; } set { SetField(ref _filePath, value); } }
        public bool IsTemplateFile { get { return _isTemplateFile; } set { SetField(ref _isTemplateFile, value); } }
        public string Keywords { get { return _keywords; } set { SetField(ref _keywords, value); } }
        public string LastSaveDate { get { return _lastSaveDate; } set { SetField(ref _lastSaveDate, value); } }
        public string Site { get { return _site; } set { SetField(ref _site, value); } }

        /// <summary>
        /// The file's last write time when the metadata was read; compared with the file to tell
        /// whether a cached entry is stale.
        /// </summary>
        [XmlIgnore]
        public DateTime LastWriteTimeUTC { get; set; }

        /// <summary>
        /// Virtual, so derived types can copy their own fields as well. A null target is ignored.
        /// Each value goes through the target's setters and their notifications.
        /// </summary>
        public virtual void CopyTo(IMetadataBase metadata)
        {
            if (metadata == null)
                return;

            metadata.Application = Application;
            metadata.Area = Area;
            metadata.Author = Author;
            metadata.Category = Category;
            metadata.CreateDate = CreateDate;
            metadata.Equipment = Equipment;
            metadata.FileName = FileName;
            metadata.FilePath = FilePath;
            metadata.IsTemplateFile = IsTemplateFile;
            metadata.Keywords = Keywords;
            metadata.LastSaveDate = LastSaveDate;
            metadata.Site = Site;
        }

        /// <summary>
        /// Reads the shared fields from the source itself, since a cache model's CopyTo refuses.
        /// </summary>
        public void CopyFrom(IMetadataBase metadata)
        {
            // A null source is ignored. Only fields whose value differs raise PropertyChanged.
            if (metadata == null)
                return;

            Application = metadata.Application;
            Area = metadata.Area;
            Author = metadata.Author;
            Category = metadata.Category;
            CreateDate = metadata.CreateDate;
            Equipment = metadata.Equipment;
            FileName = metadata.FileName;
            FilePath = metadata.FilePath;
            IsTemplateFile = metadata.IsTemplateFile;
            Keywords = metadata.Keywords;
            LastSaveDate = metadata.LastSaveDate;
            Site = metadata.Site;
        }

        /// <summary>
        /// CallerMemberName fills in the name of the property whose setter called this.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Detaches every handler at once, so later changes notify nobody.
        /// </summary>
        protected void SetPropertyChangedToNull()
        {
            PropertyChanged = null;
        }

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // The static Equals handles null on either side and compares strings by value. Setting
            // the same value again raises no event.
            if (Equals(field, value))
                return;

            field = value;
            RaisePropertyChanged(propertyName);
        }
    }
}
