using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TORVOVO.Common.Components.FileManager;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Holds the cloud labels listed in the open and save pages, the classifications the user may
    /// read or write, and the recent cloud labels (kept by label id).
    /// </summary>
    public class CloudMetadataManager
    {
        private const int MAX_NUM_OF_RECENT_FILES = 15;

        public CloudMetadataManager(string appDataPath, string applicationId)
        {
            RecentFilesManager = new RecentFileManager(MAX_NUM_OF_RECENT_FILES, "CloudRecentFiles.xml");
            RecentFilesManager.LoadFileNameList(appDataPath, applicationId);
        }

        public event EventHandler CloudMetadataListChanged;

        public ObservableCollection<ICloudFileMetadata> CloudMetadataList { get; } = new ObservableCollection<ICloudFileMetadata>();

        public List<string> ReadClassificationsList { get; } = new List<string>();

        public List<string> WriteClassificationsList { get; } = new List<string>();

        /// <summary>
        /// The classifications the user may read or write, each once.
        /// </summary>
        public List<string> AllClassificationsList
        {
            get { return ReadClassificationsList.Union(WriteClassificationsList).ToList(); }
        }

        public RecentFileManager RecentFilesManager { get; }

        public ObservableCollection<ICloudFileMetadata> RecentCloudMetadataList
        {
            get { return new ObservableCollection<ICloudFileMetadata>(RecentFilesManager.RecentFilesMetadata.OfType<ICloudFileMetadata>()); }
        }

        public void OnCloudMetadataListChanged()
        {
            CloudMetadataListChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
