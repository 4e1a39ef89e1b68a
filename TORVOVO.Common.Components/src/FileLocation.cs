using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// A folder whose label files are listed; the list is kept in XML by FileMetadataManager.
    /// </summary>
    public class FileLocation : INotifyPropertyChanged
    {
        private string _title;
        private string _directoryPath;
        private bool _defaultDocumentsLocation;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged(); }
        }

        public string DirectoryPath
        {
            get { return _directoryPath; }
            set { _directoryPath = value; OnPropertyChanged(); }
        }

        public bool DefaultDocumentsLocation
        {
            get { return _defaultDocumentsLocation; }
            set { _defaultDocumentsLocation = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The cloud entry of the save page's location list (no folder on disk).
        /// </summary>
        [XmlIgnore]
        public bool IsCloudFileLocation { get; set; }

        /// <summary>
        /// Whether the folder's files have been read into the metadata lists in this session.
        /// </summary>
        [XmlIgnore]
        public bool FileMetadataHarvested { get; set; }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
