// Written for the build: the list behind the add-files, open, save and delete pages. It holds every
// file or job item (AllItems) and the ones the current page shows (DisplayItems): the recent ones,
// those of one category, those that match a search, or those picked in the browse dialog. The
// checked items of the list shown are the selection.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TORVOVO.Common.Components;

namespace TORVOVO.BatchPrint.App
{
    public class ItemModel<TItem, TMetadata> : ModelBase
        where TItem : ItemBase<TMetadata>
        where TMetadata : MetadataBase
    {
        private ObservableCollection<TItem> _displayItems = new ObservableCollection<TItem>();
        private string _currentCategory;
        private string _searchText;

        public ObservableCollection<TItem> AllItems { get; } = new ObservableCollection<TItem>();

        public ObservableCollection<TItem> DisplayItems
        {
            get { return _displayItems; }
            set
            {
                _displayItems = value;
                RaisePropertyChanged(nameof(DisplayItems));
            }
        }

        public List<TItem> SelectedItems => DisplayItems.Where(x => x.IsChecked).ToList();

        public string CurrentCategory
        {
            get { return _currentCategory; }
            set
            {
                _currentCategory = value;
                RaisePropertyChanged(nameof(CurrentCategory));
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                RaisePropertyChanged(nameof(SearchText));
            }
        }

        /// <summary>Shows every item, the last saved first.</summary>
        public void SetRecent()
        {
            Show(AllItems.OrderByDescending(x => LastSave(x.Metadata)));
        }

        /// <summary>Shows the items of CurrentCategory (the category compared without case).</summary>
        public void SetByCategory()
        {
            Show(AllItems.Where(x => string.Equals(x.Metadata.Category ?? string.Empty, CurrentCategory ?? string.Empty, StringComparison.CurrentCultureIgnoreCase)));
        }

        /// <summary>Shows the items whose name, keywords, site, area, equipment or category hold the text; an empty text shows none.</summary>
        public void SetBySearch(string searchText)
        {
            if (string.IsNullOrWhiteSpace(searchText))
            {
                Show(Enumerable.Empty<TItem>());
                return;
            }

            string text = searchText.Trim();
            Show(AllItems.Where(x => new[] { x.Metadata.FileName, x.Metadata.Keywords, x.Metadata.Site, x.Metadata.Area, x.Metadata.Equipment, x.Metadata.Category }
                .Any(value => value != null && value.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)));
        }

        /// <summary>Shows the items picked in the browse dialog.</summary>
        public void SetByBrowse(List<TItem> items)
        {
            Show(items);
        }

        private void Show(IEnumerable<TItem> items)
        {
            foreach (var item in AllItems)
            {
                item.IsChecked = false;
            }

            DisplayItems = new ObservableCollection<TItem>(items);
        }

        private static DateTime LastSave(MetadataBase metadata)
        {
            return (metadata as JobMetadata)?.LastSaveDateTime ?? metadata.LastWriteTimeUTC;
        }
    }

    /// <summary>One row of those lists: its metadata and whether the user checked it.</summary>
    public abstract class ItemBase<TMetadata> : ModelBase
        where TMetadata : MetadataBase
    {
        private bool _isChecked;
        private TMetadata _metadata;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                RaisePropertyChanged(nameof(IsChecked));
            }
        }

        public TMetadata Metadata
        {
            get { return _metadata; }
            set
            {
                _metadata = value;
                RaisePropertyChanged(nameof(Metadata));
            }
        }
    }

    /// <summary>A saved job package in the open, save and delete lists.</summary>
    public class JobItem : ItemBase<JobMetadata>
    {
    }

    /// <summary>A label file in the add-files list; its design is opened when first asked for.</summary>
    public class FileItem : ItemBase<FileMetadata>
    {
        private LabelDesignFile _labelDesignFile;
        private System.Windows.Media.ImageSource _appIcon;

        public LabelDesignFile LabelDesignFile
        {
            get { return _labelDesignFile ?? (_labelDesignFile = Metadata == null ? null : new LabelDesignFile(Metadata.FilePath, false, true)); }
            set { _labelDesignFile = value; }
        }

        public System.Windows.Media.ImageSource AppIcon
        {
            get { return _appIcon; }
            set
            {
                _appIcon = value;
                RaisePropertyChanged(nameof(AppIcon));
            }
        }
    }

    /// <summary>A page whose category and search controls fill its list.</summary>
    public interface IFilesSetter
    {
        TORVOVO.Common.Components.Commands.RelayCommand SetFilesByCategoryCommand { get; }

        TORVOVO.Common.Components.Commands.RelayCommand SetFilesBySearchCommand { get; }
    }

    public enum FileViews
    {
        Recent,
        Category,
        Search,
        Browse
    }

    public enum DeleteJobViews
    {
        Recent,
        Category,
        Search
    }

    public enum CloseJobDialogResult
    {
        Save,
        NoSave,
        Exit,
        Cancel
    }
}
