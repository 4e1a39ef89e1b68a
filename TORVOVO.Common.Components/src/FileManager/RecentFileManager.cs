using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace TORVOVO.Common.Components.FileManager
{
    /// <summary>
    /// The stored list of recent files: paths for local files, label ids for cloud labels, the most
    /// recent first.
    /// </summary>
    [XmlRoot("RecentFiles")]
    public class RecentFileList
    {
        [XmlElement("File")]
        public List<string> Files { get; set; } = new List<string>();
    }

    /// <summary>
    /// Keeps the recent files of an application: the list of names, stored as XML in the
    /// application's data folder, and the metadata of those that could be read.
    /// </summary>
    public class RecentFileManager
    {
        public const string DefaultListFileName = "RecentFiles.xml";

        private readonly int _maxNumberOfFiles;
        private readonly string _listFileName;
        private string _listFilePath;

        public RecentFileManager(int maxNumberOfFiles)
            : this(maxNumberOfFiles, DefaultListFileName)
        {
        }

        public RecentFileManager(int maxNumberOfFiles, string listFileName)
        {
            _maxNumberOfFiles = maxNumberOfFiles;
            _listFileName = listFileName;
        }

        public RecentFileList RecentFileList { get; set; } = new RecentFileList();

        public ObservableCollection<IFileMetadata> RecentFilesMetadata { get; set; } = new ObservableCollection<IFileMetadata>();

        /// <summary>
        /// Reads the list stored in the application's data folder; a missing or unreadable list
        /// gives an empty one. Later changes are stored there.
        /// </summary>
        public void LoadFileNameList(string appDataPath, string applicationId)
        {
            if (string.IsNullOrEmpty(appDataPath))
            {
                return;
            }

            _listFilePath = Path.Combine(appDataPath, _listFileName);
            RecentFileList = ReadList(_listFilePath) ?? new RecentFileList();
        }

        /// <summary>
        /// Joins the lists stored in several applications' data folders, in the order given, each
        /// name once, up to the maximum; shouldSave stores the result as this manager's list.
        /// </summary>
        public void LoadFileNameList(List<string> dataPaths, bool shouldSave)
        {
            var files = new List<string>();
            foreach (string dataPath in dataPaths ?? new List<string>())
            {
                RecentFileList list = ReadList(Path.Combine(dataPath, _listFileName));
                if (list?.Files != null)
                {
                    files.AddRange(list.Files.Where(f => !files.Contains(f, StringComparer.OrdinalIgnoreCase)));
                }
            }

            RecentFileList = new RecentFileList { Files = files.Take(_maxNumberOfFiles).ToList() };

            if (shouldSave)
            {
                SaveFileNameList();
            }
        }

        /// <summary>
        /// Puts the file at the top of the list (cloud labels by their id, other files by path),
        /// drops the oldest beyond the maximum and stores the list.
        /// </summary>
        public void AddFileToList(IFileMetadata file, bool isCloudFile)
        {
            string key = GetKey(file, isCloudFile);
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            RecentFileList.Files.RemoveAll(f => string.Equals(f, key, StringComparison.OrdinalIgnoreCase));
            RecentFileList.Files.Insert(0, key);

            IFileMetadata existing = RecentFilesMetadata.FirstOrDefault(m => string.Equals(GetKey(m, isCloudFile), key, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                RecentFilesMetadata.Remove(existing);
            }
            RecentFilesMetadata.Insert(0, file);

            while (RecentFileList.Files.Count > _maxNumberOfFiles)
            {
                RecentFileList.Files.RemoveAt(RecentFileList.Files.Count - 1);
            }
            while (RecentFilesMetadata.Count > _maxNumberOfFiles)
            {
                RecentFilesMetadata.RemoveAt(RecentFilesMetadata.Count - 1);
            }

            SaveFileNameList();
        }

        public void RemoveFileFromList(IFileMetadata file)
        {
            if (file == null)
            {
                return;
            }

            string key = GetKey(file, file is ICloudFileMetadata);
            RecentFileList.Files.RemoveAll(f => string.Equals(f, key, StringComparison.OrdinalIgnoreCase));
            RecentFilesMetadata.Remove(file);
            SaveFileNameList();
        }

        /// <summary>
        /// Takes the metadata of the files that could be read and drops the names of those that
        /// could not, then stores the list.
        /// </summary>
        public void UpdateRecentFileList(List<IFileMetadata> filesToBeAdded, List<string> filesToBeRemoved)
        {
            foreach (string file in filesToBeRemoved ?? new List<string>())
            {
                RecentFileList.Files.RemoveAll(f => string.Equals(f, file, StringComparison.OrdinalIgnoreCase));
            }

            RecentFilesMetadata = new ObservableCollection<IFileMetadata>(filesToBeAdded ?? new List<IFileMetadata>());
            SaveFileNameList();
        }

        public void SaveFileNameList()
        {
            if (string.IsNullOrEmpty(_listFilePath))
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(_listFilePath));
            var serializer = new XmlSerializer(typeof(RecentFileList));
            using (var stream = new FileStream(_listFilePath, FileMode.Create, FileAccess.Write))
            {
                serializer.Serialize(stream, RecentFileList);
            }
        }

        private static string GetKey(IFileMetadata file, bool isCloudFile)
        {
            if (isCloudFile && file is ICloudFileMetadata cloudFile)
            {
                return cloudFile.LabelId;
            }

            return file?.FilePath;
        }

        private static RecentFileList ReadList(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                var serializer = new XmlSerializer(typeof(RecentFileList));
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    return (RecentFileList)serializer.Deserialize(stream);
                }
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}
