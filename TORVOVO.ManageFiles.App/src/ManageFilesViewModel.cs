// Written for the build: the state of the Manage Files tabs (the listed files, the current screen, the
// search text, the check-all and open/delete states).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Extensions;
using TORVOVO.Core;
using TORVOVO.Core.Services;
using TORVOVO.Enterprise.Contracts;
using TORVOVO.Presentation;
using TORVOVO.ShellAppCommunication.AddInView;

namespace TORVOVO.ManageFiles.App
{
    /// <summary>
    /// Lists the model's entries for one screen at a time (ManageType: Recent, Category, CloudRecent)
    /// or for a text search.
    /// </summary>
    public class ManageFilesViewModel : TORVOVO.Presentation.ViewModelBase
    {
        private bool _openDeleteButtonEnabled;
        private bool _checkAllFilesIsChecked;
        private LabelFileEntry _hoverPopupFileEntry;
        private IEnterpriseLabelsClient _labelClient;
        private IUser _userProfile;

        public ManageFilesViewModel(ManageFilesModel model, IUserInteractionService messageService)
        {
            Model = model;
            MessageService = messageService;
            CurrentScreen = ManageType.Recent;
        }

        public ManageFilesModel Model { get; }

        public IUserInteractionService MessageService { get; }

        /// <summary>The entries the current screen shows.</summary>
        public ObservableCollection<LabelFileEntry> LabelFileList { get; } = new ObservableCollection<LabelFileEntry>();

        /// <summary>One of the ManageType names.</summary>
        public string CurrentScreen { get; private set; }

        /// <summary>True while the list shows cloud labels.</summary>
        public bool IsCloud => CurrentScreen == ManageType.CloudRecent;

        public string CurrentSearchText { get; set; }

        public bool OpenDeleteButtonEnabled
        {
            get { return _openDeleteButtonEnabled; }
            set { _openDeleteButtonEnabled = value; OnPropertyChanged(nameof(OpenDeleteButtonEnabled)); }
        }

        public bool CheckAllFilesIsChecked
        {
            get { return _checkAllFilesIsChecked; }
            set { _checkAllFilesIsChecked = value; OnPropertyChanged(nameof(CheckAllFilesIsChecked)); }
        }

        /// <summary>The entry whose thumbnail the hover pop-up shows.</summary>
        public LabelFileEntry HoverPopupFileEntry
        {
            get { return _hoverPopupFileEntry; }
            set { _hoverPopupFileEntry = value; OnPropertyChanged(nameof(HoverPopupFileEntry)); }
        }

        public IEnterpriseLabelsClient LabelClient => _labelClient ?? (_labelClient = BWServiceLocator.Current.GetEnterpriseLabelsClient());

        public IUser UserProfile => _userProfile ?? (_userProfile = BWServiceLocator.Current.GetUserProfile());

        /// <summary>The classifications the user may share labels to (the grid's share pop-up lists them).</summary>
        public IEnumerable<string> WriteClassifications => Model.CloudMetadataManager?.WriteClassificationsList ?? Enumerable.Empty<string>();

        /// <summary>The checked entries of the current list.</summary>
        public List<LabelFileEntry> CheckedFiles => LabelFileList.Where(f => f.IsChecked).ToList();

        /// <summary>Fills the list with the screen's entries and makes it the current screen.</summary>
        public void LoadFilesForTab(string screen)
        {
            CurrentScreen = screen;
            OnPropertyChanged(nameof(IsCloud));

            IEnumerable<LabelFileEntry> entries;
            switch (screen)
            {
                case ManageType.Recent:
                    entries = Model.LabelFileEntries.Where(f => Model.IsRecentFile(f.FileMetadata)).ToList();
                    break;
                case ManageType.CloudRecent:
                    entries = LoadCloudRecentFiles();
                    break;
                default:
                    entries = Model.LabelFileEntries.ToList();
                    break;
            }

            Fill(entries);
        }

        /// <summary>Lists the local entries whose name, keywords or category hold the search text (any case).</summary>
        public void SearchForFile()
        {
            var text = CurrentSearchText ?? string.Empty;
            Fill(Model.LabelFileEntries.Where(f => Contains(f.FileMetadata.FileName, text)
                || Contains(f.FileMetadata.Keywords, text)
                || Contains(f.FileMetadata.Category, text)).ToList());
        }

        /// <summary>
        /// Open and delete are possible when something is checked and, for cloud labels, every
        /// checked one is writable and unlocked; check-all follows whether every entry is checked.
        /// </summary>
        public void CheckEnableOpenDeleteButtonAndCheckAllCheckbox()
        {
            var checkedFiles = CheckedFiles;
            OpenDeleteButtonEnabled = checkedFiles.Any() && (!IsCloud || checkedFiles.All(f =>
                !f.IsLocked && (!(f.FileMetadata is CloudFileMetadata cloud) || cloud.CanWrite)));
            CheckAllFilesIsChecked = LabelFileList.Any() && checkedFiles.Count == LabelFileList.Count;
        }

        /// <summary>Freezes the rows' selection for a drag.</summary>
        public void HoldSelection()
        {
            foreach (var entry in LabelFileList)
            {
                entry.HoldDrag = true;
            }
        }

        public void UnholdSelection()
        {
            foreach (var entry in LabelFileList)
            {
                entry.HoldDrag = false;
            }
        }

        /// <summary>Removes the user's lock from a cloud label.</summary>
        public void UnlockFile(LabelFileEntry entry)
        {
            var cloudMetadata = entry.FileMetadata as ICloudFileMetadata;
            if (cloudMetadata == null)
            {
                return;
            }

            LabelClient.RemoveLock(UserProfile.Email, cloudMetadata.LabelId);
            entry.IsLocked = false;
            entry.LockedBy = null;
        }

        private IEnumerable<LabelFileEntry> LoadCloudRecentFiles()
        {
            if (Model.CloudMetadataManager == null)
            {
                return Enumerable.Empty<LabelFileEntry>();
            }

            var entries = Model.ConvertMetataIntoFileEntries(Model.RecentCloudFiles).ToList();
            var locks = LabelClient.RetrieveLocks(entries.Select(e => ((ICloudFileMetadata)e.FileMetadata).LabelId).ToList())
                ?? Enumerable.Empty<LabelLock>();
            foreach (var entry in entries)
            {
                var labelLock = locks.FirstOrDefault(l => l.LabelId == ((ICloudFileMetadata)entry.FileMetadata).LabelId);
                entry.IsLocked = labelLock != null;
                entry.LockedBy = labelLock?.LockedBy;
            }

            return entries;
        }

        private void Fill(IEnumerable<LabelFileEntry> entries)
        {
            LabelFileList.Clear();
            foreach (var entry in entries)
            {
                entry.IsChecked = false;
                entry.HoldDrag = false;
                entry.IsSelected = false;
                LabelFileList.Add(entry);
            }

            OpenDeleteButtonEnabled = false;
            CheckAllFilesIsChecked = false;
        }

        private static bool Contains(string value, string text)
        {
            return value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
