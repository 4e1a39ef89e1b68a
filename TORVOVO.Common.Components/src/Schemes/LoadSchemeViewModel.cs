/*
 * Lists scheme files of four kinds (sequence and import schemes, each in two extensions) for a
 * load-scheme view, and lets the user check, search, filter, add, delete, duplicate and rename
 * them while previewing one file's settings. File locations held by the metadata manager become
 * FileItemViewModel entries in ItemsSource, and the default collection view over ItemsSource is
 * filtered by extension according to SchemeFilters. When an item is selected and exactly one item
 * is checked, that file is validated and read into the preview properties, either from XML
 * elements or through DataImportSchemeSerializer. The check and selection actions reset
 * IsValidFilePath and InvalidFileErrorMessage, so the view only shows a file as valid after a load
 * succeeds. Environment must be set before AddDefaultFileLocations or the fallback metadata
 * manager is used, and MessageService must be set before any command that asks the user or reports
 * an error.
 */
using log4net;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Common.Components.Controls.LoadSchemeControl.Scheme;
using TORVOVO.Common.Components.Controls.LoadSchemeControl.Services;
using TORVOVO.Common.Components.CustomApp;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using PrintEngine.LabelEditor;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Enumerations;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;

namespace TORVOVO.Common.Components.Schemes
{
    /// <summary>
    /// ViewModel class of the LoadScheme
    /// </summary>
    public class LoadSchemeViewModel : BindableBase
    {
        #region Fields and Constants
        /// <summary>
        /// Custom format pattern for the created and last-saved dates of list items: month/day/year
        /// with no leading zeros and no time, used with the invariant culture so the text is the
        /// same on every machine.
        /// </summary>
        private static readonly string US_NoTime_DateFormat = "M/d/yyyy";

        /// <summary>
        /// ObjectTypePreview only ever takes one of these two values; any object-type setting other
        /// than exactly "Text", including a missing one, is shown as "Barcode".
        /// </summary>
        private const string OBJECT_TYPE_PREVIEW_TEXT = "Text";
        private const string OBJECT_TYPE_PREVIEW_BARCODE = "Barcode";

        /// <summary>
        /// Default value of the Independently index
        /// </summary>
        private const int INDEPENDENTLY_DEFAULT_INDEX = -1;

        /// <summary>
        /// Value of the priority default 
        /// </summary>
        private const int PRIORITY_DEFAULT_VALUE = 0;

        /// <summary>
        /// Minimum value of the priority
        /// </summary>
        private const int PRIORITY_MIN_VALUE_NOT_REFERENCE = 1;

        /// <summary>
        /// Fixed file extension Label Marker Data Definition File
        /// </summary>
        private const string LABELMARK_DEFINITION_EXTENSION = ".LMD";

        /// <summary>
        /// Fixed file extension Label Marker Scheme File
        /// </summary>
        private const string LABELMARK_SCHEME_EXTENSION = ".LMS";

        /// <summary>
        /// Fixed file extension Advanced Sequence Scheme Filter
        /// </summary>
        protected const string ADVSEQUENCE_SCHEME_EXTENSION = ".BWAS";

        /// <summary>
        /// Fixed file extension Advanced Import Scheme Filter
        /// </summary>
        protected const string ADVIMPORT_SCHEME_EXTENSION = ".BWAI";

        /// <summary>
        /// Processing direction text horizontal
        /// </summary>
        private const string PROCESSING_DIRECTION_HORIZONTAL_TEXT = "Horizontal";

        /// <summary>
        /// Validates a selected path before it is previewed; its result decides IsValidFilePath and
        /// the error text in LoadSchemeFile.
        /// </summary>
        private readonly DataSourceValidatorService _dataSourceValidator;
        /// <summary>
        /// The five permission flags below only back bindable properties; nothing in this class
        /// reads them to block an action.
        /// </summary>
        private bool _isDeleteAllowed;
        private bool _isAddAllowed;
        private bool _isBrowseAllowed;
        private bool _isFilteringAllowed;
        private bool _isImportAllowd;
        /// <summary>
        /// True for sequence schemes and false for import schemes; LoadSchemeFile sets it to true
        /// first and back to false only in the import branch.
        /// </summary>
        private bool _isSequenceScheme;
        private bool _checkAllFilesIsChecked;

        /// <summary>
        /// Backing field for SelectedItem; the setter also starts or clears the preview.
        /// </summary>
        private FileItemViewModel _selectedItem;
        private LoadSchemeScreen _currentScreen;
        private string _searchResultText;
        /// <summary>
        /// Path of the file whose settings are currently in the preview; null while nothing valid
        /// is loaded.
        /// </summary>
        private string _selectedFilePath;

        //// DATAFILTER PREVIEW

        /// <summary>
        /// Gets or sets the object type for data filter
        /// </summary>
        private string _objectType;

        /// <summary>
        /// Gets or sets the number of labels for data filter
        /// </summary>
        private string _numberOfLabels;

        /// <summary>
        /// Gets or sets the prefix for data filter
        /// </summary>
        private string _prefix;

        /// <summary>
        /// Gets or sets the suffix for data filter
        /// </summary>
        private string _suffix;

        /// <summary>
        /// Gets or sets the label order for data filter
        /// </summary>
        private string _labelOrder;

        /// <summary>
        /// Gets or sets the label placement for data filter
        /// </summary>
        private string _labelPlacement;

        /// <summary>
        /// Gets or sets the numbesr of copies for data filter
        /// </summary>
        private string _numberOfCopies;

        /// <summary>
        /// Gets or sets the data string preview for data filter
        /// </summary>
        private string _preview;

        //// AUTHOR DESCRIPTION PREVIEW

        /// <summary>
        /// Gets or sets the author preview
        /// </summary>
        private string _author;

        /// <summary>
        /// Gets or sets the comment preview
        /// </summary>
        private string _comment;

        ////ADVANCED IMPORT

        /// <summary>
        /// Gets or sets the Processing Direction Preview
        /// </summary>
        private string _processingDirectionPreview;

        /// <summary>
        /// Gets or sets the Vertical Labels flows down Preview
        /// </summary>
        private string _verticalLabelsDown;

        /// <summary>
        /// Gets or sets the SelectedColumn Preview
        /// </summary>
        private ObservableCollection<DataSourceColumnMetadata> _selectedColumnsPreview;

        /// <summary>
        /// Gets or sets the Selected Table Preview
        /// </summary>
        private string _selectedTable;

        /// <summary>
        /// Gets or sets the Source Location Preview
        /// </summary>
        private string _sourceLocationPreview;

        /// <summary>
        /// Together with InvalidFileErrorMessage this is the validation state of the preview; it is
        /// reset by checking, unchecking and selection changes, and only set to true at the end of
        /// LoadSchemeFile.
        /// </summary>
        private bool _isValidFilePath;
        private string _invalidFileErrorMessage;
        /// <summary>
        /// Starts as SchemeFilter.All, so the list is unfiltered until SchemeFilters is assigned.
        /// </summary>
        private SchemeFilter _schemeFilters;
        /// <summary>
        /// Cache for the fallback metadata manager, built only when the service locator cannot
        /// supply one.
        /// </summary>
        private FileMetadataManager _fileMetadataManager;

        /// <summary>
        /// Machine-wide application data folder, the root of the two default scheme folders and the
        /// settings files read in AddDefaultFileLocations.
        /// </summary>
        private static string userProgramDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);

        /// <summary>
        /// Default scheme folders for the LM5 and LM6 layouts; AddDefaultFileLocations may replace
        /// them per call with a path read from a settings file when these folders are missing.
        /// </summary>
        public static string LM5SchemesFileLocation = userProgramDataPath + "\\Syranex\\LabelMark\\Data and Serialization Schemes";
        public static string LM6SchemesFileLocation = userProgramDataPath + "\\Syranex\\LabelMark6\\Data and Serialization Schemes";
        #endregion

        #region Constructors

        /// <summary>
        /// Builds empty collections and wires the commands; Environment, MessageService and the
        /// icon delegate are left for the caller to set afterwards.
        /// </summary>
        public LoadSchemeViewModel()
        {
            _schemeFilters = SchemeFilter.All;
            ItemsSource = new ObservableCollection<FileItemViewModel>();
            _dataSourceValidator = new DataSourceValidatorService();

            SearchResults = new ObservableCollection<FileItemViewModel>();
            ElementsPreview = new ObservableCollection<SequenceDetailModel>();

            // DeleteCommand is only enabled while CanDeleteItems is true, that is while some
            // checked item also passes the current extension filter.
            DeleteCommand = new RelayCommand(param => OnDelete(), param => CanDeleteItems);
            DeleteSchemeActionCommand = new RelayCommand(param => OnDeleteSchemeAction());
            DuplicateSchemeActionCommand = new RelayCommand(param => OnDuplicateSchemeAction());
            RenameSchemeActionCommand = new RelayCommand(param => OnRenameSchemeAction());
            SaveRenamedSchemeActionCommand = new RelayCommand(param => OnSaveRenamedSchemeAction());
            AddCommand = new RelayCommand(param => OnAdd());

            // The check-all and uncheck-all actions set every item at once and also clear the
            // validation state through SetChecked.
            OnCheckAll = () => SetChecked(true);
            OnUncheckAll = () => SetChecked(false);
            // A null item or an item of another type that casts to null reports false rather than
            // throwing.
            IsItemChecked = item => ((FileItemViewModel)item)?.IsChecked ?? false;

        }
        #endregion

        #region

        /// <summary>
        /// Gets or sets whether deletion of scheme is allowed
        /// This is a property to LoadScheme control.
        /// This should be read from the Load data scheme button tag
        /// </summary>
        public bool IsDeleteAllowed
        {
            get { return _isDeleteAllowed; }
            set
            {
                _isDeleteAllowed = value;
                this.RaisePropertyChanged(nameof(IsDeleteAllowed));
            }
        }

        /// <summary>
        /// Gets or sets whether addition of scheme is allowed
        /// This is a property to LoadScheme control.
        /// This should be read from the Load data scheme button tag
        /// </summary>
        public bool IsAddAllowed
        {
            get { return _isAddAllowed; }
            set
            {
                _isAddAllowed = value;
                this.RaisePropertyChanged(nameof(IsAddAllowed));
            }
        }

        /// <summary>
        /// Gets or sets whether browse for files is allowed or not
        /// This is a property to LoadScheme control.
        /// This should be read from the Load data scheme button tag
        /// </summary>
        public bool IsBrowseAllowed
        {
            get { return _isBrowseAllowed; }
            set
            {
                _isBrowseAllowed = value;
                this.RaisePropertyChanged(nameof(IsBrowseAllowed));
            }
        }

        /// <summary>
        /// Gets or sets whether filtering of schemes is allowed
        /// This is a property to LoadScheme control.
        /// This should be read from the Load data scheme button tag
        /// </summary>
        public bool IsFilteringAllowed
        {
            get { return _isFilteringAllowed; }
            set
            {
                _isFilteringAllowed = value;
                this.RaisePropertyChanged(nameof(IsFilteringAllowed));
            }
        }

        /// <summary>
        /// Gets or sets whether advanced import is allowed or not
        /// This is a property to LoadScheme control.
        /// This should be read from the Load data scheme button tag
        /// </summary>
        public bool IsImportAllowed
        {
            get { return _isImportAllowd; }
            set
            {
                _isImportAllowd = value;
                this.RaisePropertyChanged(nameof(IsImportAllowed));
            }
        }

        /// <summary>
        /// Gets or sets whether the current scheme being loaded is a sequence scheme
        /// </summary>
        public bool IsSequenceScheme
        {
            get { return _isSequenceScheme; }
            set
            {
                _isSequenceScheme = value;
                this.RaisePropertyChanged(nameof(IsSequenceScheme));
            }
        }

        /// <summary>
        /// Gets or sets whether check all file is checked or not
        /// </summary>
        public bool CheckAllFilesIsChecked
        {
            get { return _checkAllFilesIsChecked; }
            set
            {
                // Any change to the check-all box invalidates the current preview result, so the
                // validity flag and error text are cleared before notifying.
                _checkAllFilesIsChecked = value;
                IsValidFilePath = false;
                InvalidFileErrorMessage = null;
                this.RaisePropertyChanged(nameof(CheckAllFilesIsChecked));
            }
        }

        /// <summary>
        /// Check all item CheckBox
        /// </summary>
        public void CheckAllCheckbox()
        {
            // An empty list can never be all checked, so the box is cleared.
            if (ItemsSource.Count <= 0)
            {
                this.CheckAllFilesIsChecked = false;
                return;
            }

            // The loop stops at the first checked item and leaves the box unchanged; the box is
            // only written when no item is checked, and then it is set to false.
            var isAllChecked = true;
            foreach (var item in ItemsSource)
            {
                if (item.IsChecked)
                {
                    return;
                }

                isAllChecked = false;
            }

            this.CheckAllFilesIsChecked = isAllChecked;
        }

        #endregion

        #region

        /// <summary>
        /// Hold the dragging operation
        /// </summary>
        internal void HoldSelection()
        {
            // Sets HoldDrag on every item; UnholdSelection below is its exact counterpart and the
            // two are meant to be called as a pair around a drag.
            if (this.ItemsSource == null)
            {
                return;
            }

            foreach (var item in this.ItemsSource)
            {
                item.HoldDrag = true;
            }
        }

        /// <summary>
        /// Allow the dragging operation
        /// </summary>
        internal void UnholdSelection()
        {
            if (this.ItemsSource == null)
            {
                return;
            }

            foreach (var item in this.ItemsSource)
            {
                item.HoldDrag = false;
            }
        }

        /// <summary>
        /// Gets or sets the ItemsSource of the control. This is a collection of <see cref="FileItemViewModel"/>
        /// </summary>
        public ObservableCollection<FileItemViewModel> ItemsSource { get; private set; }

        /// <summary>
        /// Gets or sets the appplicationId.
        /// Used to filter schemes/definition files applicable to the invoking application.
        /// </summary>
        public string ApplicationId { get; set; }

        /// <summary>
        /// Gets the Search results
        /// </summary>
        public ObservableCollection<FileItemViewModel> SearchResults { get; private set; }

        public ICommand DeleteCommand { get; set; }

        public ICommand DeleteSchemeActionCommand { get; set; }

        public ICommand DuplicateSchemeActionCommand { get; set; }

        public ICommand RenameSchemeActionCommand { get; set; }

        public ICommand SaveRenamedSchemeActionCommand { get; set; }

        public ICommand ImportCommand { get; set; }

        public ICommand AddCommand { get; set; }

        /// <summary>
        /// Gets or sets the Selected Item. This is the selected file item on the <see cref="ItemsSource"/>
        /// </summary>
        public FileItemViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Only a non-null selection triggers work; setting null just stores it and leaves
                // the preview as it was.
                _selectedItem = value;
                if (_selectedItem == null)
                {
                    return;
                }

                // The preview follows the checked items, not the selected one: with exactly one
                // checked item that item's file is loaded, even if another item is selected.
                var itemSelected = this.ItemsSource.Where(item => item.IsChecked).ToArray();
                if (itemSelected.Length == 1)
                {
                    LoadSchemeFile(itemSelected.FirstOrDefault().Path);
                }
                else
                {
                    // With zero or several checked items nothing can be previewed, so the path and
                    // validation state are cleared.
                    SelectedFilePath = null;
                    IsValidFilePath = false;
                    InvalidFileErrorMessage = null;
                }
            }
        }

        /// <summary>
        /// Reading or writing this needs a non-null SelectedItem; writing it sets both IsChecked
        /// and IsSelected to the same value.
        /// </summary>
        public bool SelectedItemIsChecked
        {
            get
            {
                return SelectedItem.IsChecked;
            }

            set
            {
                SelectedItem.IsChecked = value;
                SelectedItem.IsSelected = value;
                this.RaisePropertyChanged(nameof(SelectedItemIsChecked));
            }
        }

        /// <summary>
        /// Gets the message service.Used to show/display messagebox like Information,Error messages.
        /// </summary>
        public IUserInteractionService MessageService { get; set; }

        /// <summary>
        /// Gets or sets the current screen to display.
        /// Possibles values are Open (i.e The scheme import window alone) or BrowseWindow (i.e. Standalone main window).
        /// </summary>
        public LoadSchemeScreen CurrentScreen
        {
            get { return _currentScreen; }
            set
            {
                // Setting the same screen again raises no notification.
                if (_currentScreen == value) return;

                _currentScreen = value;
                this.RaisePropertyChanged(nameof(CurrentScreen));
            }
        }

        /// <summary>
        /// Gets or sets the Search result text
        /// For display in the Search results panel
        /// </summary>
        public string SearchResultText
        {
            get { return _searchResultText; }
            set
            {
                _searchResultText = value;
                this.RaisePropertyChanged(nameof(SearchResultText));
            }
        }

        /// <summary>
        /// Gets or sets the Selected File Path
        /// </summary>
        public string SelectedFilePath
        {
            get { return _selectedFilePath; }
            set
            {
                _selectedFilePath = value;
                this.RaisePropertyChanged(nameof(SelectedFilePath));
            }
        }

        /// <summary>
        /// Gets or sets whether the Load Scheme dialog has been invoked from
        /// Change Label Template
        /// </summary>
        public bool IsChangeTemplateModal { get; set; }

        #endregion

        #region

        /// <summary>
        /// Gets or sets the Text for object type for data filter
        /// </summary>
        public string ObjectTypePreview
        {
            get { return _objectType; }
            set
            {
                _objectType = value;
                this.RaisePropertyChanged(nameof(ObjectTypePreview));

            }
        }

        /// <summary>
        /// Gets or sets the text for number of labels for data filter
        /// </summary>
        public string NumberOfLabelsPreview
        {
            get { return _numberOfLabels; }
            set
            {
                _numberOfLabels = value;
                this.RaisePropertyChanged(nameof(NumberOfLabelsPreview));

            }
        }

        /// <summary>
        /// Gets or sets the prefix for data filter
        /// </summary>
        public string PrefixPreview
        {
            get { return _prefix; }
            set
            {
                _prefix = value;
                this.RaisePropertyChanged(nameof(PrefixPreview));

            }
        }

        /// <summary>
        /// Gets or sets the suffix for data filter
        /// </summary>
        public string SuffixPreview
        {
            get { return _suffix; }
            set
            {
                _suffix = value;
                this.RaisePropertyChanged(nameof(SuffixPreview));

            }
        }

        /// <summary>
        /// Gets or sets the label order for data filter
        /// </summary>
        public string LabelOrderPreview
        {
            get { return _labelOrder; }
            set
            {
                _labelOrder = value;
                this.RaisePropertyChanged(nameof(LabelOrderPreview));

            }
        }

        /// <summary>
        /// Gets or sets the label placement for data filter
        /// </summary>
        public string LabelPlacement
        {
            get { return _labelPlacement; }
            set
            {
                _labelPlacement = value;
                this.RaisePropertyChanged(nameof(LabelPlacement));

            }
        }

        /// <summary>
        /// Gets or sets the number of copies for data filter
        /// </summary>
        public string NumberOfCopiesPreview
        {
            get { return _numberOfCopies; }
            set
            {
                _numberOfCopies = value;
                this.RaisePropertyChanged(nameof(NumberOfCopiesPreview));

            }
        }

        /// <summary>
        /// Gets or sets the Data string preview for data filter
        /// </summary>
        public string DataStringPreview
        {
            get { return _preview; }
            set
            {
                _preview = value;
                this.RaisePropertyChanged(nameof(DataStringPreview));

            }
        }
        /// <summary>
        /// Gets or sets the author preview
        /// </summary>
        public string AuthorPreview
        {
            get { return _author; }
            set
            {
                _author = value;
                this.RaisePropertyChanged(nameof(AuthorPreview));

            }
        }

        /// <summary>
        /// Gets or sets the comment preview
        /// </summary>
        public string CommentPreview
        {
            get { return _comment; }
            set
            {
                _comment = value;
                this.RaisePropertyChanged(nameof(CommentPreview));

            }
        }

        /// <summary>
        /// Gets or sets the Processing Direction preview (Advanced Import)
        /// </summary>
        public string ProcessingDirectionPreview
        {
            get { return _processingDirectionPreview; }
            set
            {
                _processingDirectionPreview = value;
                this.RaisePropertyChanged(nameof(ProcessingDirectionPreview));

            }
        }

        /// <summary>
        /// Gets or sets the Vertical Processing preview (Advanced Import)
        /// </summary>
        public string VerticalLabelsDown
        {
            get { return _verticalLabelsDown; }
            set
            {
                _verticalLabelsDown = value;
                this.RaisePropertyChanged(nameof(VerticalLabelsDown));

            }
        }

        /// <summary>
        /// Gets or sets the Selected Column preview (Advanced Import)
        /// </summary>
        public ObservableCollection<DataSourceColumnMetadata> SelectedColumnsPreview
        {
            get { return _selectedColumnsPreview; }
            set
            {
                _selectedColumnsPreview = value;
                this.RaisePropertyChanged(nameof(SelectedColumnsPreview));

            }
        }

        /// <summary>
        /// Gets or sets the selected table preview (Advanced Import)
        /// </summary>
        public string SelectedTablePreview
        {
            get { return _selectedTable; }
            set
            {
                _selectedTable = value;
                this.RaisePropertyChanged(nameof(SelectedTablePreview));

            }
        }

        /// <summary>
        /// Gets or sets the source location preview (Advanced Import)
        /// </summary>
        public string SourceLocationPreview
        {
            get { return _sourceLocationPreview; }
            set
            {
                _sourceLocationPreview = value;
                this.RaisePropertyChanged(nameof(SourceLocationPreview));

            }
        }

        public bool IsValidFilePath
        {
            get { return _isValidFilePath; }
            set
            {
                _isValidFilePath = value;
                this.RaisePropertyChanged(nameof(IsValidFilePath));
            }
        }

        public string InvalidFileErrorMessage
        {
            get { return _invalidFileErrorMessage; }
            set
            {
                _invalidFileErrorMessage = value;
                this.RaisePropertyChanged(nameof(InvalidFileErrorMessage));
            }
        }


        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the file metadata manager
        /// </summary>
        public FileMetadataManager FileMetadataManager
        {
            // The service locator is asked on every access; only when that throws is the locally
            // built manager used, and it is then created once and reused.
            get
            {
                try
                {
                    return BWServiceLocator.Current.GetInstance<FileMetadataManager>();
                }
                catch
                {
                    // The manager receives bare extensions without the dot, for example ".BWAS"
                    // becomes "BWAS"; the same list is passed for both extension arguments.
                    var fileExtensions = new List<string>
                    {
                        ADVSEQUENCE_SCHEME_EXTENSION.Replace(".", ""),
                        ADVIMPORT_SCHEME_EXTENSION.Replace(".", ""),
                        LABELMARK_SCHEME_EXTENSION.Replace(".", ""),
                        LABELMARK_DEFINITION_EXTENSION.Replace(".", "")
                    };

                    // Environment must already be set here, since its DocumentsPath and
                    // AddinsCommonDataPath are read when the fallback manager is first created.
                    return _fileMetadataManager ?? (_fileMetadataManager = new FileMetadataManager(Environment.DocumentsPath, Environment.AddinsCommonDataPath, fileExtensions, fileExtensions, null));
                }
            }
        }

        /// <summary>
        /// Gets the application environment.
        /// </summary>
        public ApplicationEnvironment Environment { get; set; }

        /// <summary>
        /// Gets or sets the scheme filters to be applied
        /// </summary>
        public SchemeFilter SchemeFilters
        {
            get { return _schemeFilters; }
            set
            {
                // Each assignment reapplies the view filter at once, even if the value is
                // unchanged.
                _schemeFilters = value;
                this.RaisePropertyChanged(nameof(SchemeFilters));
                ApplyFilter();
            }
        }

        /// <summary>
        /// Gets the file extensions for filtering
        /// </summary>
        public string[] FilterExtensions
        {
            get
            {
                // Sequence schemes take precedence: if both the sequence and import flags are set,
                // only the two sequence extensions are returned. With neither flag the array is
                // empty, so MatchesExtension rejects every item.
                return SchemeFilters.HasFlag(SchemeFilter.SequenceSchemes) ? new[] { ADVSEQUENCE_SCHEME_EXTENSION, LABELMARK_SCHEME_EXTENSION } :
                                                                SchemeFilters.HasFlag(SchemeFilter.ImportSchemes) ? new[] { ADVIMPORT_SCHEME_EXTENSION, LABELMARK_DEFINITION_EXTENSION } :
                                                                new string[] { };
            }
        }

        /// <summary>
        /// Gets the Element list of a data scheme
        /// </summary>
        public ObservableCollection<SequenceDetailModel> ElementsPreview { get; private set; }

        /// <summary>
        /// Not read by this class; icons come from the GetApplicationIcon delegate instead.
        /// </summary>
        public Dictionary<string, byte[]> AppIcons { get; set; }

        public Action OnCheckAll { get; set; }

        public Action OnUncheckAll { get; set; }

        public Func<object, bool> IsItemChecked { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Search the label files within the specified folders
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public int SearchForFileAsync(string keyword)
        {
            // Results are cleared before anything else, so an empty keyword returns 0 and leaves
            // SearchResultText as it was.
            this.SearchResults.Clear();
            if (keyword != string.Empty)
            {
                // The list is rebuilt from the metadata manager first, so every search sees files
                // added to its locations since the last refresh.
                ConvertMetadataFilesToFileItems();
                for (var i = 0; i < ItemsSource.Count; i++)
                {
                    if (ContainsSearchTerms(ItemsSource[i], keyword))
                    {
                        this.SearchResults.Add(ItemsSource[i]);
                    }

                    // The text is rewritten on every pass, so after the loop it holds the final
                    // count; it uses the singular resource only when exactly one result was found.
                    // With an empty list the text is not touched.
                    if (this.SearchResults.Count == 1)
                    {
                        this.SearchResultText = string.Format(Properties.Resources.OpenFileSearchResultSingularText, keyword, this.SearchResults.Count);
                    }
                    else
                    {
                        this.SearchResultText = string.Format(Properties.Resources.OpenFileSearchResultText, keyword, this.SearchResults.Count);
                    }
                }
            }

            return this.SearchResults.Count;
        }

        /// <summary>
        /// Prepare file for loading in data source filter
        /// </summary>
        public void OpenFile()
        {
            // Shorthand that always passes true; the flag is not read by the overload below.
            OpenFile(isLastFileAdded: true);
        }

        /// <summary>
        /// Prepare file for loading in data source filter
        /// </summary>
        public void OpenFile(bool isLastFileAdded)
        {
            var metadata = new FileMetadata();
            var docPath = string.Empty;

            // Any failure while reading is caught below and shown through MessageService, so this
            // method does not throw for missing or corrupt files.
            try
            {
                docPath = SelectedFilePath;

                string extension = Path.GetExtension(SelectedFilePath);

                metadata.FilePath = SelectedFilePath;
                metadata.FileName = Path.GetFileNameWithoutExtension(SelectedFilePath);

                // Only the sequence extension is matched here, case-insensitively; every other
                // extension is read with the LMS element layout.
                if (string.Equals(extension, ADVSEQUENCE_SCHEME_EXTENSION, StringComparison.OrdinalIgnoreCase))
                {
                    LoadBWASSchemeFile(SelectedFilePath);
                }
                else
                {
                    LoadLMSSchemeFile(SelectedFilePath);
                }

                if (metadata != null)
                {
                    // After a successful read the file's folder is registered as a location and
                    // the filter is reapplied. If the file has disappeared, a not-found error is
                    // shown instead.
                    if (File.Exists(metadata.FilePath))
                    {
                        var fileLocation = new FileLocation();
                        fileLocation.DirectoryPath = Path.GetDirectoryName(metadata.FilePath);
                        fileLocation.Title = new DirectoryInfo(fileLocation.DirectoryPath).Name;
                        this.FileMetadataManager.AddFileLocation(fileLocation);
                        ApplyFilter();
                    }
                    else
                    {
                        MessageService.ShowError(string.Format(Properties.Resources.Common_ErrorMessages_FileNotFound, metadata.FileName));
                    }
                }
            }
            catch (FileNotFoundException ex)
            {
                // A missing file gets its own message that includes the exception text; the two
                // handlers below report any other failure as a corrupt file named by docPath.
                string message = string.Format(Properties.Resources.ErrOpenLabelFile, SelectedFilePath);
                message = message + "\n" + ex.Message;
                MessageService.ShowError(message, Resources.OpenFile_Error);
            }
            catch (EndOfStreamException ex)
            {
                ex.ToString();
                string error = docPath + " " + Properties.Resources.ErrFileIsCorrupt;
                MessageService.ShowError(error, Properties.Resources.ErrFileIsCorruptTitle);
            }
            catch (Exception)
            {
                string error = docPath + " " + Properties.Resources.ErrFileIsCorrupt;
                MessageService.ShowError(error, Properties.Resources.ErrFileIsCorruptTitle);
            }
        }

        /// <summary>
        /// Loads the BWAS xml scheme file
        /// </summary>
        /// <param name="filePath"></param>
        public void LoadBWASSchemeFile(string filePath)
        {
            // A null or empty path does nothing and keeps the previous preview values.
            if (!string.IsNullOrEmpty(filePath))
            {
                var docreader = XDocument.Load(filePath);

                this.AuthorPreview = ReadSetting(docreader, "author");
                this.CommentPreview = ReadSetting(docreader, "comment");
                // Any object-type other than exactly "Text" shows as Barcode.
                this.ObjectTypePreview = ReadSetting(docreader, "object-type") == OBJECT_TYPE_PREVIEW_TEXT ? OBJECT_TYPE_PREVIEW_TEXT : OBJECT_TYPE_PREVIEW_BARCODE;
                this.NumberOfLabelsPreview = ReadSetting(docreader, "number-of-labels");
                this.PrefixPreview = ReadSetting(docreader, "prefix");
                this.SuffixPreview = ReadSetting(docreader, "suffix");
                this.NumberOfCopiesPreview = ReadSetting(docreader, "number-of-copies");
                this.DataStringPreview = ReadSetting(docreader, "preview");
                // In this layout label-step feeds the label order and label-placement feeds the
                // placement, unlike the LMS layout below.
                this.LabelOrderPreview = ReadSetting(docreader, "label-step");
                var verticalLabelsDown = ReadSetting(docreader, "vertical-override");
                // A missing or empty vertical-override is shown as "1".
                this.VerticalLabelsDown = string.IsNullOrEmpty(verticalLabelsDown) ? "1" : verticalLabelsDown;
                this.LabelPlacement = ReadSetting(docreader, "label-placement");
                // Each "Element" node becomes one row of ElementsPreview; the previous rows are
                // cleared first.
                this.ReadElementsSetting(docreader, "Element");
            }
        }

        /// <summary>
        /// Loads the LMS xml scheme file
        /// </summary>
        /// <param name="filePath"></param>
        public void LoadLMSSchemeFile(string filePath)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                // Read the same way as the BWAS file, except for how label order, placement and
                // element rows are found.
                var docreader = XDocument.Load(filePath);

                this.AuthorPreview = ReadSetting(docreader, "author");
                this.CommentPreview = ReadSetting(docreader, "comment");
                this.ObjectTypePreview = ReadSetting(docreader, "object-type") == OBJECT_TYPE_PREVIEW_TEXT ? OBJECT_TYPE_PREVIEW_TEXT : OBJECT_TYPE_PREVIEW_BARCODE;
                this.NumberOfLabelsPreview = ReadSetting(docreader, "number-of-labels");
                this.PrefixPreview = ReadSetting(docreader, "prefix");
                this.SuffixPreview = ReadSetting(docreader, "suffix");
                this.NumberOfCopiesPreview = ReadSetting(docreader, "number-of-copies");
                this.DataStringPreview = ReadSetting(docreader, "preview");
                var processingDirection = ReadSetting(docreader, "processing-direction");
                // "Horizontal" maps to OverThenDown; any other value, including a missing one,
                // maps to DownThenOver.
                this.LabelOrderPreview = processingDirection == PROCESSING_DIRECTION_HORIZONTAL_TEXT ? LabelOrderType.OverThenDown.ToString() : LabelOrderType.DownThenOver.ToString();
                var verticalLabelsDown = ReadSetting(docreader, "vertical-override");
                this.VerticalLabelsDown = string.IsNullOrEmpty(verticalLabelsDown) ? "1" : verticalLabelsDown;
                // In this layout label-step feeds LabelPlacement, and the element rows are read
                // from "counter" nodes.
                this.LabelPlacement = ReadSetting(docreader, "label-step");
                this.ReadElementsSetting(docreader, "counter");
            }
        }

        /// <summary>
        /// Clears the preview values 
        /// </summary>
        public void ClearValues()
        {
            // Resets the sequence preview fields to empty strings and removes all element rows.
            // ProcessingDirectionPreview, SelectedColumnsPreview, SelectedTablePreview,
            // SourceLocationPreview and the validation state are left as they are.
            this.AuthorPreview = string.Empty;
            this.CommentPreview = string.Empty;
            this.ObjectTypePreview = string.Empty;
            this.NumberOfLabelsPreview = string.Empty;
            this.PrefixPreview = string.Empty;
            this.SuffixPreview = string.Empty;
            this.NumberOfCopiesPreview = string.Empty;
            this.DataStringPreview = string.Empty;
            this.LabelOrderPreview = string.Empty;
            this.LabelPlacement = string.Empty;
            this.VerticalLabelsDown = string.Empty;

            this.ElementsPreview.Clear();
        }

        /// <summary>
        /// Loads the file through the standard open dialog box
        /// </summary>
        /// <param name="fileExtensionFilter"></param>
        /// <param name="canSelectMultipleFiles"></param>
        /// <returns></returns>
        public string OpenFileDialog(string fileExtensionFilter, bool canSelectMultipleFiles)
        {
            // The editor surface is told that a system file dialog is showing before the dialog
            // opens.
            EditorSurfaceView.ShowingWindowsFileSelectionDialog = true;

            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = fileExtensionFilter,
                Multiselect = canSelectMultipleFiles
            };

            var result = openFileDialog.ShowDialog();

            // A cancelled or closed dialog gives an empty string, never null. With multiselect on,
            // only FileName is returned.
            if (result == false || result == null)
            {
                return string.Empty;
            }

            return openFileDialog.FileName;
        }

        /// <summary>
        /// Refreshes the metadata files
        /// </summary>
        public void Refresh()
        {
            // Clears the preview, then rebuilds ItemsSource from the manager's current file list.
            this.ClearValues();
            ConvertMetadataFilesToFileItems();
        }

        /// <summary>
        /// Add LabelMark 6 Scheme Folder as default file location
        /// </summary>
        public void AddDefaultFileLocations()
        {
            // Each LM folder starts at its default path; if that folder is missing, the matching
            // settings file may supply another path.
            var lm5DefaultFileLocation = new FileLocation
            {
                DirectoryPath = LM5SchemesFileLocation
            };
            var lm6DefaultFileLocation = new FileLocation
            {
                DirectoryPath = LM6SchemesFileLocation
            };
            var xmlDoc = new XmlDocument();
            if (!Directory.Exists(lm6DefaultFileLocation.DirectoryPath))
            {
                try
                {
                    // In the LM6 settings file, the child whose first attribute has the value
                    // "SchemeFilesLocation" supplies the folder; if several match, the last one
                    // wins.
                    if (File.Exists(userProgramDataPath + "\\Syranex\\LabelMark6\\Settings\\LabelMark.SchemeManagerModule.DataSchemeSettings.xml"))
                    {
                        xmlDoc.Load(userProgramDataPath + "\\Syranex\\LabelMark6\\Settings\\LabelMark.SchemeManagerModule.DataSchemeSettings.xml");
                        foreach (XmlNode childNode in xmlDoc.DocumentElement.ChildNodes)
                        {
                            if (childNode.Attributes.Item(0).Value == "SchemeFilesLocation")
                            {
                                lm6DefaultFileLocation.DirectoryPath = childNode.InnerText;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A missing, unreadable or unexpected settings file is only logged at debug
                    // level, and the default path is kept.
                    BWServiceLocator.Current.GetLogger<CustomExtensionBase>()?.Debug(ex);
                }
            }
            if (!Directory.Exists(lm5DefaultFileLocation.DirectoryPath))
            {
                try
                {
                    if (File.Exists(userProgramDataPath + "\\Syranex\\LabelMark\\Settings\\LabelMarkAllUsersSettings.xml"))
                    {
                        // A fresh document is used, so nothing from the LM6 file carries over.
                        xmlDoc = new XmlDocument();
                        xmlDoc.Load(userProgramDataPath + "\\Syranex\\LabelMark\\Settings\\LabelMarkAllUsersSettings.xml");
                        foreach (XmlNode childNode in xmlDoc.DocumentElement.ChildNodes)
                        {
                            // In the LM5 settings file the folder is the text of the element named
                            // SCHEMES_FILES_LOCATION.
                            if (childNode.Name == "SCHEMES_FILES_LOCATION")
                                lm5DefaultFileLocation.DirectoryPath = childNode.InnerText;
                        }
                    }
                }
                catch (Exception ex)
                {
                    BWServiceLocator.Current.GetLogger<CustomExtensionBase>()?.Debug(ex);
                }
            }

            // A folder is only registered if it exists after any override. The order of
            // registration is LM5, then LM6, then the application documents folder.
            if (Directory.Exists(lm5DefaultFileLocation.DirectoryPath))
            {
                this.FileMetadataManager.AddFileLocation(lm5DefaultFileLocation);
            }
            if (Directory.Exists(lm6DefaultFileLocation.DirectoryPath))
            {
                this.FileMetadataManager.AddFileLocation(lm6DefaultFileLocation);
            }

            // Environment must be set before this call, since DocumentsPath is read here.
            var appFolderFileLocation = new FileLocation
            {
                DirectoryPath = this.Environment.DocumentsPath
            };

            if (Directory.Exists(appFolderFileLocation.DirectoryPath))
            {
                this.FileMetadataManager.AddFileLocation(appFolderFileLocation);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Adds one file
        /// </summary>
        private void OnAdd()
        {
            // The filter offers two groups: the two scheme extensions of this application, and the
            // two LM extensions.
            var dialog = new OpenFileDialogViewModel(Resources.LoadSchemes_FileType_VELMENIX + "|*.BWAI;*.BWAS"
                                                             + "|" + Resources.LoadSchemes_FileType_LM + "|*.LMD;*.LMS");

            dialog.Multiselect = true;
            var dialogResult = MessageService.Show(dialog, null);
            // Nothing happens if the dialog is cancelled.
            if (dialogResult)
            {
                FileLocation fileLocation = new FileLocation();
                foreach (var filePath in dialog.FileNames)
                {
                    // Each chosen file's folder is registered as a location, so the file is still
                    // listed after the list is rebuilt from the manager.
                    fileLocation.DirectoryPath = Path.GetDirectoryName(filePath);
                    if (fileLocation.DirectoryPath != null) fileLocation.Title = new DirectoryInfo(fileLocation.DirectoryPath).Name;
                    this.FileMetadataManager.AddFileLocation(fileLocation);

                    // Paths are compared case-insensitively, so a file already in the list is not
                    // added twice; new entries are marked as selected.
                    if (!ItemsSource.Any(item => string.Equals(filePath, item.Path, StringComparison.OrdinalIgnoreCase))) // Checks if the file already exists.
                    {
                        var fileItem = ConvertMetadataFileToFileItem(filePath);
                        if (fileItem != null)
                        {
                            fileItem.IsSelected = true;
                            ItemsSource.Add(fileItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes file item from the ItemsSource
        /// </summary>
        private void OnDelete()
        {
            // Only checked items that also pass the current extension filter are deleted, matching
            // what CanDeleteItems reports.
            FileItemViewModel[] itemsSelected = this.ItemsSource.Where(item => item.IsChecked && MatchesExtension(item)).ToArray();

            if (itemsSelected.Any() is false)
            {
                return;
            }

            string message;
            // Several items get a general confirmation; a single item gets a confirmation that
            // names its file.
            if (itemsSelected.Length > 1)
            {
                message = Properties.Resources.DeleteFilesConfirmation;
            }
            else
            {
                message = string.Format(Properties.Resources.DeleteFileConfirmation, itemsSelected.First().FileName);
            }

            if (this.MessageService.ShowYesNoQuestion(message) is false)
            {
                return;
            }

            foreach (var item in itemsSelected)
            {
                // Each item is handled on its own: if deleting the file throws, the item stays in
                // the list and the loop moves on. A file that no longer exists on disk is just
                // removed from the list.
                try
                {
                    if (File.Exists(item.Path))
                    {
                        File.Delete(item.Path);
                    }

                    this.ItemsSource.Remove(item);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Removes the currently selected file from the list view item
        /// </summary>
        private void OnDeleteSchemeAction()
        {
            // Acts on the selected item, not the checked ones, and always asks for confirmation
            // naming the file.
            if (this.SelectedItem != null)
            {
                string message = string.Format(Properties.Resources.DeleteFileConfirmation, this.SelectedItem.FileName);
                if (this.MessageService.ShowYesNoQuestion(message) is false)
                {
                    return;
                }

                // The list entry is removed only after the file delete succeeds or the file is
                // already gone; any failure is swallowed and the entry is kept.
                try
                {
                    if (File.Exists(this.SelectedItem.Path))
                    {
                        File.Delete(this.SelectedItem.Path);
                    }

                    this.ItemsSource.Remove(this.SelectedItem);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Duplicates the currently selected scheme file
        /// </summary>
        private void OnDuplicateSchemeAction()
        {
            if (this.SelectedItem != null)
            {
                try
                {
                    // The copy goes into the same folder as the source file.
                    var directory = Path.GetDirectoryName(this.SelectedItem.Path);

                    var newFileName = new StringBuilder();
                    // The new name is the resource prefix followed by the full file name,
                    // extension included, so the copy keeps the source's extension.
                    newFileName.Append(Properties.Resources.DuplicateFiles_CopyOf);
                    newFileName.Append(this.SelectedItem.FileName);

                    string newFilePath = Path.Combine(directory, newFileName.ToString());

                    // The new list entry takes author, comment and image from the source item, and
                    // today's date in the current culture's short date pattern for both dates.
                    var duplicateFile = new FileItemViewModel
                    {
                        Path = newFilePath,
                        FileName = newFileName.ToString(),
                        Author = this.SelectedItem.Author,
                        Comment = this.SelectedItem.Comment,
                        Image = this.SelectedItem.Image,
                        DateCreated = DateTime.Now.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern),
                        LastSaved = DateTime.Now.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern)
                    };

                    // If file already exists, it may ask the user if they are sure they want to overwrite.
                    if (File.Exists(newFilePath))
                    {
                        string message = string.Format(Properties.Resources.RenameFilesConfirmation_FileAlreadyExists, newFileName);
                        if (this.MessageService.ShowYesNoQuestion(message) is false)
                        {
                            return;
                        }

                        // When the user agrees to overwrite, the existing list entry with that
                        // name is replaced in place rather than a second one being added.
                        File.Copy(this.SelectedItem.Path, newFilePath, true);

                        int indexOfCreatedScheme = GetCreatedSchemeIndex(duplicateFile.FileName);

                        this.ItemsSource[indexOfCreatedScheme] = duplicateFile;
                    }
                    else
                    {
                        // The index is taken before copying, so the new entry is placed directly
                        // after the source item in the list.
                        int indexOfSelectedItem = this.ItemsSource.IndexOf(this.SelectedItem);

                        File.Copy(this.SelectedItem.Path, newFilePath);

                        this.ItemsSource.Insert(indexOfSelectedItem + 1, duplicateFile);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns the position of the first item whose FileName matches case-insensitively, or -1
        /// when none matches.
        /// </summary>
        private int GetCreatedSchemeIndex(string fileName)
        {
            int index = 0;
            foreach (var item in ItemsSource)
            {
                if (string.Equals(item.FileName, fileName, StringComparison.OrdinalIgnoreCase))
                {
                    return index;
                }

                index++;
            }

            return -1;
        }

        /// <summary>
        /// Switches the selected item into edit mode; the new name is committed by
        /// OnSaveRenamedSchemeAction.
        /// </summary>
        private void OnRenameSchemeAction()
        {
            if (SelectedItem != null)
            {
                SelectedItem.IsEditingDisabled = false;
                SelectedItem.IsEditingEnabled = true;
            }
        }

        private void OnSaveRenamedSchemeAction()
        {
            if (SelectedItem != null)
            {
                try
                {
                    // The target path is built from the item's current FileName, which holds the
                    // edited name at this point.
                    string newFilePath = Path.Combine(Path.GetDirectoryName(SelectedItem.Path), SelectedItem.FileName);

                    // An unchanged name, compared case-insensitively, just ends edit mode without
                    // touching the file.
                    if (string.Equals(SelectedItem.Path, newFilePath, StringComparison.OrdinalIgnoreCase))
                    {
                        SelectedItem.IsEditingDisabled = true;
                        SelectedItem.IsEditingEnabled = false;
                        return;
                    }

                    // A name without one of the four scheme extensions needs the user's consent;
                    // if they decline, the item stays in edit mode.
                    if (IsValidFileName(SelectedItem.FileName) is false && MessageService.ShowYesNoQuestion(Properties.Resources.RenameFilesConfirmation_InvalidExtension) is false)
                    {
                        return;
                    }

                    // The item's Path is only updated after the move succeeds; if the move throws,
                    // the error is swallowed and the item stays in edit mode with its old Path.
                    File.Move(SelectedItem.Path, newFilePath);
                    SelectedItem.Path = newFilePath;

                    SelectedItem.IsEditingDisabled = true;
                    SelectedItem.IsEditingEnabled = false;
                }
                catch (Exception)
                {
                }
            }
        }

        private bool IsValidFileName(string fileName)
        {
            var validExtensions = new List<string>
            {
                ADVSEQUENCE_SCHEME_EXTENSION,
                ADVIMPORT_SCHEME_EXTENSION,
                LABELMARK_SCHEME_EXTENSION,
                LABELMARK_DEFINITION_EXTENSION
            };

            string extension = Path.GetExtension(fileName) ?? string.Empty;
            // The extension is upper-cased before the check, so "a.bwas" is accepted as ".BWAS"; a
            // name with no extension gives an empty string and is rejected.
            return validExtensions.Contains(extension.ToUpper());
        }

        /// <summary>
        /// Read the sequences of a data sheme
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="settingname"></param>
        private void ReadElementsSetting(XDocument doc, string settingname)
        {
            // Rows from the previous file are removed first, so a file without matching nodes
            // leaves the grid empty.
            this.ElementsPreview.Clear();
            var docreader = doc.Descendants(settingname).ToArray();
            if (!docreader.Any())
            {
                return;
            }

            foreach (var item in docreader)
            {
                var sequenceSetting = new SequenceDetailModel();
                // Child values are looked up anywhere under each element node; a missing child
                // gives null for the text fields.
                sequenceSetting.DataType = GetDataTypeFromString(item.Descendants("base-type").FirstOrDefault()?.Value);
                sequenceSetting.StartValue = item.Descendants("start-value").FirstOrDefault()?.Value;

                // int.Parse throws if step-value is missing or not an integer, which ends the
                // whole load.
                sequenceSetting.StepValue = int.Parse(item.Descendants("step-value").FirstOrDefault()?.Value);
                sequenceSetting.EndValue = item.Descendants("end-value").FirstOrDefault()?.Value;
                sequenceSetting.Priority = item.Descendants("priority").FirstOrDefault()?.Value;

                this.ElementsPreview.Add(sequenceSetting);
            }
        }

        /// <summary>
        /// Searches files that meets the filter condition
        /// </summary>
        /// <param name="fileMetadata"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        private static bool ContainsSearchTerms(FileItemViewModel fileMetadata, string filter)
        {
            // The filter is split on single spaces and a file matches if any term occurs in its
            // name, author or comment, ignoring case. For example "abc def" matches a file named
            // "xdefy.LMS". An empty term, such as one from two adjacent spaces, matches every
            // item, because IndexOf of an empty string returns 0.
            var searchTerms = filter.Split(' ');
            var searchComparison = StringComparison.InvariantCultureIgnoreCase;

            if (searchTerms.Any(item => fileMetadata.FileName.IndexOf(item, searchComparison) >= 0)) return true;
            if (searchTerms.Any(item => fileMetadata.Author != null && (fileMetadata.Author.IndexOf(item, searchComparison) >= 0))) return true;
            if (searchTerms.Any(item => fileMetadata.Comment != null && (fileMetadata.Comment.IndexOf(item, searchComparison) >= 0))) return true;

            return false;
        }

        private BaseSequenceType GetDataTypeFromString(string baseType)
        {
            // A missing or empty base-type gives Alphabetic, while an unknown value falls to
            // Numeric in the default case.
            if (string.IsNullOrEmpty(baseType))
                return BaseSequenceType.Alphabetic;

            switch (baseType)
            {
                case "Numeric": return BaseSequenceType.Numeric;
                case "Alphabetic": return BaseSequenceType.Alphabetic;
                case "AlphaNumeric": return BaseSequenceType.AlphaNumeric;
                case "Hex": return BaseSequenceType.Hex;
                case "Octal": return BaseSequenceType.Octal;
                case "Binary": return BaseSequenceType.Binary;
                case "Custom": return BaseSequenceType.Custom;
                case "Constant": return BaseSequenceType.Constant;
                default:
                    return BaseSequenceType.Numeric;
            }
        }

        /// <summary>
        /// Returns the text of the first element with that name anywhere in the document, including
        /// the text of its child elements, or an empty string if there is none.
        /// </summary>
        private static string ReadSetting(XDocument doc, string settingname)
        {
            var docreader = doc.Descendants(settingname).ToArray();
            if (!docreader.Any())
                return string.Empty;

            return docreader.First().Value;
        }

        /// <summary>
        /// Looks at the named attribute on all matching elements and returns the first one found.
        /// </summary>
        private static string ReadAttributeSetting(XDocument doc, string settingName, string attributeName)
        {
            var docreader = doc.Descendants(settingName).ToArray();
            if (docreader.Any())
            {
                // Gives an empty string if the element exists but lacks the attribute.
                return docreader.Attributes(attributeName).FirstOrDefault()?.Value ?? string.Empty;
            }

            return string.Empty;
        }

        private void ConvertMetadataFilesToFileItems()
        {
            // The list is rebuilt from scratch, so checks and selections on the old items are
            // lost.
            ItemsSource.Clear();

            var fileMetadataList = new ObservableCollection<FileMetadata>();
            fileMetadataList = this.FileMetadataManager.FileMetadataList;

            if (fileMetadataList.Any())
            {
                foreach (var fileMetadata in fileMetadataList)
                {
                    // Files listed by the manager that no longer exist give null and are skipped.
                    var fileItem = ConvertMetadataFileToFileItem(fileMetadata.FilePath);
                    if (fileItem != null)
                    {
                        ItemsSource.Add(fileItem);
                    }
                }
            }
        }

        /// <summary>
        ///  Checks if XML file is valid.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private bool IsValidXDocumentFile(string filePath)
        {
            // Only XmlException is turned into false; other errors, such as a locked or missing
            // file, propagate to the caller.
            try
            {
                var xmldoc = new XmlDocument();
                xmldoc.Load(filePath);
                XDocument.Parse(xmldoc.OuterXml);
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        private FileItemViewModel ConvertMetadataFileToFileItem(string filePath)
        {
            // Returns null for a path that does not exist; both callers skip null results.
            if (File.Exists(filePath) == false)
            {
                return null;
            }

            var fileInfo = new FileInfo(filePath);
            var fileItem = new FileItemViewModel();

            fileItem.Path = filePath;
            fileItem.FileName = Path.GetFileName(filePath);
            fileItem.LastSaved = fileInfo.LastWriteTime.ToString(US_NoTime_DateFormat, CultureInfo.InvariantCulture);
            fileItem.DateCreated = fileInfo.CreationTime.ToString(US_NoTime_DateFormat, CultureInfo.InvariantCulture);

            // The icon is looked up by application id derived from the extension; with no delegate
            // set, or a null result, the item has no image.
            var imageContent = GetApplicationIcon?.Invoke(GetApplicationId(fileItem.Path));
            if (imageContent != null)
            {
                fileItem.Image = ByteToImage(imageContent);
            }

            // Files that are not well-formed XML are still listed, but with empty author and
            // comment.
            if (IsValidXDocumentFile(filePath))
            {
                var docreader = XDocument.Load(filePath);
                var extension = Path.GetExtension(filePath);
                var fileExtensions = new List<string>
                {
                    ADVIMPORT_SCHEME_EXTENSION,
                    LABELMARK_DEFINITION_EXTENSION
                };

                // Sequence files carry lowercase "author" and "comment" elements, while the two
                // import extensions (matched upper-cased) keep the author in an "Author" attribute
                // of "DataImport" and the comment in a "Comment" element.
                if (extension != null && fileExtensions.Contains(extension.ToUpper()) == false)
                {
                    fileItem.Author = ReadSetting(docreader, "author");
                    fileItem.Comment = ReadSetting(docreader, "comment");
                }
                else
                {
                    fileItem.Author = ReadAttributeSetting(docreader, "DataImport", "Author");
                    fileItem.Comment = ReadSetting(docreader, "Comment");
                }
            }
            else
            {
                fileItem.Author = string.Empty;
                fileItem.Comment = string.Empty;
            }

            return fileItem;
        }

        /// <summary>
        /// Gets or sets the delegate that returns an icon bitmap given an application ID.
        /// </summary>
        public Func<string, byte[]> GetApplicationIcon { get; set; }

        /// <summary>
        /// Falls back to a new empty collection when no default view exists, so sort descriptions
        /// added in that case have no effect.
        /// </summary>
        public SortDescriptionCollection SortDescriptions => CollectionViewSource.GetDefaultView(ItemsSource)?.SortDescriptions ?? new SortDescriptionCollection();

        /// <summary>
        /// Depends on the current extension filter as well as the check state.
        /// </summary>
        public bool CanDeleteItems => this.ItemsSource.Any(item => item.IsChecked && MatchesExtension(item));

        /// <summary>
        /// Maps the two sequence extensions to "AdvancedSequence" and the two import extensions to
        /// "AdvancedImport", ignoring case; any other extension gives an empty string.
        /// </summary>
        private static string GetApplicationId(string fileName)
        {
            string extension = Path.GetExtension(fileName) ?? string.Empty;

            if (ADVSEQUENCE_SCHEME_EXTENSION.Equals(extension, StringComparison.OrdinalIgnoreCase) ||
                LABELMARK_SCHEME_EXTENSION.Equals(extension, StringComparison.OrdinalIgnoreCase))
            {
                return "AdvancedSequence";
            }

            if (ADVIMPORT_SCHEME_EXTENSION.Equals(extension, StringComparison.OrdinalIgnoreCase) ||
                LABELMARK_DEFINITION_EXTENSION.Equals(extension, StringComparison.OrdinalIgnoreCase))
            {
                return "AdvancedImport";
            }

            return string.Empty;
        }

        private static ImageSource ByteToImage(byte[] imageData)
        {
            // The byte array is wrapped in a MemoryStream that becomes the image's source between
            // BeginInit and EndInit.
            BitmapImage biImg = new BitmapImage();
            MemoryStream ms = new MemoryStream(imageData);
            biImg.BeginInit();
            biImg.StreamSource = ms;
            biImg.EndInit();
            return biImg;
        }

        private void ApplyFilter()
        {
            // The filter is set on the default view of ItemsSource, which is what a control bound
            // directly to the collection displays.
            ICollectionView view = CollectionViewSource.GetDefaultView(ItemsSource);
            if (view == null)
            {
                return;
            }

            // When the All flag is present, the filter is removed and the view refreshed;
            // otherwise only items whose extension is in FilterExtensions stay visible.
            if (SchemeFilters.HasFlag(SchemeFilter.All))
            {
                view.Filter = null;
                view.Refresh();
                return;
            }

            view.Filter = obj => MatchesExtension(obj);
            view.Refresh();
        }

        private bool MatchesExtension(object obj)
        {
            // A null item gives an empty extension, which no filter entry matches.
            string extension = Path.GetExtension(((FileItemViewModel)obj)?.Path ?? string.Empty);
            return FilterExtensions.Any(item => item.Equals(extension, StringComparison.OrdinalIgnoreCase));
        }

        private void SetChecked(bool isChecked)
        {
            // Does nothing for an empty list, so the validation state is only reset when some item
            // was actually changed.
            if (this.ItemsSource == null || this.ItemsSource.Any() == false)
            {
                return;
            }

            foreach (var item in this.ItemsSource)
            {
                item.IsChecked = isChecked;
            }

            // Checking or unchecking all items invalidates the current preview result.
            IsValidFilePath = false;
            InvalidFileErrorMessage = null;
        }

        public Stream CreateReadStream(string filePath)
        {
            return File.OpenRead(filePath);
        }

        private bool ValidateDataSource(string path, out string errorMessage)
        {
            // The result's ErrorContent is turned into text for the caller, and IsValid decides
            // whether loading goes ahead.
            var validationResult = _dataSourceValidator.Validate(path, CultureInfo.InvariantCulture);
            errorMessage = validationResult.ErrorContent.ToString();

            return validationResult.IsValid;
        }

        private void LoadSchemeFile(string filePath)
        {
            // The state is cleared before the check, and the error text is set even for a valid
            // file; a generic invalid-format message is used when the validator gives none. A
            // successful load clears the text at the end.
            var isFileValid = ValidateDataSource(filePath, out string error);
            SelectedFilePath = null;
            IsValidFilePath = false;
            InvalidFileErrorMessage = !string.IsNullOrEmpty(error) ? error : Resources.DataSourceValidator_Validate_InvalidDataSourceFileFormat;

            if (!isFileValid)
            {
                return;
            }

            SelectedFilePath = filePath;

            string extension = Path.GetExtension(SelectedFilePath);

            // Assumed to be a sequence scheme until the import branch says otherwise.
            IsSequenceScheme = true;
            // The sequence and import extensions of this application are compared exactly as
            // written, while the LMS and LMD extensions are compared after upper-casing.
            if (string.Equals(extension, ADVSEQUENCE_SCHEME_EXTENSION))
            {
                LoadBWASSchemeFile(SelectedFilePath);
            }
            else if (string.Equals(extension.ToUpper(), LABELMARK_SCHEME_EXTENSION))
            {
                LoadLMSSchemeFile(SelectedFilePath);
            }
            else if (string.Equals(extension, ADVIMPORT_SCHEME_EXTENSION) ||
                        string.Equals(extension.ToUpper(), LABELMARK_DEFINITION_EXTENSION))
            {
                // Import schemes are read through the serializer from a stream, which the using
                // block closes after the preview is filled.
                using (var stream = CreateReadStream(SelectedFilePath))
                {

                    // The serializer receives the extension so it can tell the two import formats
                    // apart.
                    var dataImportSchemeLoad = new DataImportScheme("AdvancedImport");
                    DataImportSchemeSerializer.Load(dataImportSchemeLoad, stream, extension);

                    AuthorPreview = dataImportSchemeLoad.Author;
                    CommentPreview = dataImportSchemeLoad.Description;
                    ProcessingDirectionPreview = dataImportSchemeLoad.ProcessingDirection.ToString();
                    VerticalLabelsDown = dataImportSchemeLoad.VerticalLabelsDown.ToString();
                    NumberOfCopiesPreview = dataImportSchemeLoad.NumberOfCopies.ToString();
                    LabelOrderPreview = dataImportSchemeLoad.LabelStep.ToString();
                    SelectedColumnsPreview = new ObservableCollection<DataSourceColumnMetadata>(dataImportSchemeLoad.SelectedColumns);
                    SelectedTablePreview = dataImportSchemeLoad.SelectedTable.Name;
                    SourceLocationPreview = dataImportSchemeLoad.Database;

                }
                IsSequenceScheme = false;
            }

            // Reached for any file that passes validation, including one whose extension matched
            // none of the branches above, in which case the preview keeps its earlier values.
            IsValidFilePath = true;
            InvalidFileErrorMessage = string.Empty;
        }
    }
    #endregion
}
