/*
 * Shows a selectable list of category names, or of cloud classifications, next to a list of
 * file-metadata thumbnails that belong to the chosen entry, and lets the user create, rename and
 * delete categories through one shared popup. Changes to SelectedCategory or CurrentFileLocation,
 * a ThumbnailList notice from the FileMetadataManager and cloud list changes all lead to
 * PopulateThumbnails. That method either filters the cloud list or starts one loader task per
 * folder. Each loader adds its first matches on the UI thread and the rest from a pool thread
 * through the dispatcher, and all loaders share one cancellation source that a later population
 * cancels and replaces. Scrolling then attaches label thumbnails only to items inside the
 * viewport. Many members read MetadataManager, so Initialize, or the visibility handler that takes
 * the manager from the service locator, must supply it first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using log4net;
using Link360.Common;
using TORVOVO.Common.Components.Helpers;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using TORVOVO.Presentation;
using TORVOVO.Presentation.Controls;
using Prism.Commands;

namespace TORVOVO.Common.Components
{
    [TemplatePart(Name = PART_DELETE_CATEGORY_BUTTON, Type = typeof(Button))]
    [TemplatePart(Name = PART_CATEGORY_SELECTOR, Type = typeof(ListBox))]
    public partial class CategoriesControl : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region --- Dependency Properties ---
        /// <summary>
        /// Logger for the cancellation and background loading paths. It is requested under the
        /// FileMetadataManager type, so its entries appear under that type's logger name.
        /// </summary>
        private static readonly ILog _logger = BWServiceLocator.Current.GetLogger<FileMetadataManager>();

        /// <summary>
        /// When true, the flag is copied into _suppressPopulateThumbnails by the constructor and
        /// again at the end of Initialize, after which PopulateThumbnails returns without loading
        /// anything.
        /// </summary>
        public static readonly DependencyProperty NeverPopulateThumbnailsProperty = DependencyProperty.Register(
            "NeverPopulateThumbnails", typeof(bool), typeof(CategoriesControl), new PropertyMetadata(false));

        public static readonly DependencyProperty IsRenameCategoriesEnabledProperty = DependencyProperty.Register(
            "IsRenameCategoriesEnabled", typeof(bool), typeof(CategoriesControl));

        public static readonly DependencyProperty IsDeleteCategoriesEnabledProperty = DependencyProperty.Register(
            "IsDeleteCategoriesEnabled", typeof (bool), typeof (CategoriesControl), new PropertyMetadata(false));

        /// <summary>
        /// A change to this value, whether from a binding or from code in this class, runs
        /// SelectedCategoryChanged, which raises CategoryChanged and then reloads the thumbnails.
        /// WPF runs that callback only when the new value differs from the old one.
        /// </summary>
        public static readonly DependencyProperty SelectedCategoryProperty = DependencyProperty.Register(
            "SelectedCategory", typeof (string), typeof (CategoriesControl),
            new PropertyMetadata(SelectedCategoryChanged));

        public static readonly DependencyProperty ShowCurrentAppCategoriesOnlyProperty = DependencyProperty.Register(
            "ShowCurrentAppCategoriesOnly", typeof(bool), typeof(CategoriesControl), new PropertyMetadata(false));

        /// <summary>
        /// Chooses which manager list GetFileMetadataListFromManager copies: FileMetadataList when
        /// true, which is the default, or FullFileMetadataList when false.
        /// </summary>
        public static readonly DependencyProperty ShowCurrentAppThumbnailsOnlyProperty = DependencyProperty.Register(
            "ShowCurrentAppThumbnailsOnly", typeof(bool), typeof(CategoriesControl), new PropertyMetadata(true));

        public static readonly DependencyProperty ThumbnailsVisibilityProperty = DependencyProperty.Register(
            "ThumbnailsVisibility", typeof(Visibility), typeof(CategoriesControl),
            new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Folder whose files are shown when DisplayAllLocations is false. Every change reloads the
        /// thumbnails through CurrentFilePathChanged.
        /// </summary>
        private static readonly DependencyProperty CurrentFileLocationProperty = DependencyProperty.Register(
            "CurrentFileLocation", typeof (string), typeof (CategoriesControl),
            new PropertyMetadata(CurrentFilePathChanged));

        /// <summary>
        /// Each change raises CategoryItemChanged and passes the new item, which is null when the
        /// selection is cleared.
        /// </summary>
        public static readonly DependencyProperty SelectedCategoryItemProperty = DependencyProperty.Register(
            "SelectedCategoryItem", typeof(FileMetadata), typeof(CategoriesControl),
            new PropertyMetadata(SelectedCategoryItemChanged));

        /// <summary>
        /// Registered without a default value. The constructor assigns the collection that the
        /// loaders fill and that GetItemsView wraps.
        /// </summary>
        public static readonly DependencyProperty ThumbnailItemsProperty = DependencyProperty.Register(
            "ThumbnailItems", typeof(ObservableCollection<IFileMetadata>), typeof(CategoriesControl));

        /// <summary>
        /// When true, PopulateThumbnails starts one loader for each directory in the manager's safe
        /// location list instead of one for CurrentFileLocation only.
        /// </summary>
        private static readonly DependencyProperty DisplayAllLocationsProperty = DependencyProperty.Register(
            "DisplayAllLocations", typeof(bool), typeof(CategoriesControl));

        /// <summary>
        /// When false, FileListBox_SelectionChanged clears any selection the user makes in the
        /// thumbnail list.
        /// </summary>
        private static readonly DependencyProperty CanSelectCategoryItemProperty = DependencyProperty.Register(
            "CanSelectCategoryItem", typeof(bool), typeof(CategoriesControl));

        private static readonly DependencyProperty AddCategoryItemVisibilityProperty = DependencyProperty.Register(
            "AddCategoryItemVisibility", typeof(Visibility), typeof(CategoriesControl));

        /// <summary>
        /// Identifies the RenamedCategory routed event.
        /// </summary>
        public static readonly RoutedEvent RenamedCategoryEvent = EventManager.RegisterRoutedEvent(
            "RenamedCategory", RoutingStrategy.Bubble, typeof(EventHandler), typeof(CategoriesControl));

        /// <summary>
        /// Identifies the AddedCategory routed event.
        /// </summary>
        public static readonly RoutedEvent AddedCategoryEvent = EventManager.RegisterRoutedEvent(
            "AddedCategory", RoutingStrategy.Bubble, typeof(EventHandler), typeof(CategoriesControl));

        /// <summary>
        /// Identifies the RemovedCategory routed event.
        /// </summary>
        public static readonly RoutedEvent RemovedCategoryEvent = EventManager.RegisterRoutedEvent(
            "RemovedCategory", RoutingStrategy.Bubble, typeof(EventHandler), typeof(CategoriesControl));

        /// <summary>
        /// The constructor fills this from the control's own resources, under
        /// DELETE_BUTTON_STYLE_KEY.
        /// </summary>
        public static readonly DependencyProperty DeleteButtonStyleProperty = DependencyProperty.Register(
            "DeleteButtonStyle", typeof(Style), typeof(CategoriesControl), new PropertyMetadata(default(Style)));

        /// <summary>
        /// Applies a predicate to the default collection view of the thumbnail list and refreshes
        /// that view at once. If FileListBox has no ItemsSource yet, the setter returns before it
        /// stores the value, so the getter keeps returning the previous predicate.
        /// </summary>
        public Predicate<object> Filter
        {
            get
            {
                return this._filter;
            }
            set
            {
                if (FileListBox?.ItemsSource == null)
                    return;

                _filter = value;
                CollectionViewSource.GetDefaultView(FileListBox.ItemsSource).Filter = value;
                CollectionViewSource.GetDefaultView(FileListBox.ItemsSource).Refresh();
            }
        }

        /// <summary>
        /// Collection shown by the category list. Outside cloud mode it is assigned the manager's
        /// CategoryList; in cloud mode it is a new collection of classifications. PropertyChanged
        /// is raised only when a different instance is assigned, so edits inside the same
        /// collection rely on that collection's own notices.
        /// </summary>
        public ObservableCollection<string> CategoriesOrClassifications
        {
            get
            {
                return _categoriesOrClassifications;
            }
            set
            {
                if (_categoriesOrClassifications == value)
                    return;

                _categoriesOrClassifications = value;

                OnPropertyChanged("CategoriesOrClassifications");
            }
        }

        public bool IsCloudFileLocation
        {
            get
            {
                return _isCloudFileLocation;
            }
            set
            {
                // An unchanged value returns here, so the classification list is not rebuilt.
                if (_isCloudFileLocation == value)
                    return;

                _isCloudFileLocation = value;

                // Entering cloud mode with a cloud manager rebuilds the list. The
                // all-classifications entry comes first when IsShowAllCatsOrClassification is set,
                // followed by either the writable classifications or all of them. For example,
                // with ShowOnlyWriteClassifications false and three classifications in total, the
                // list holds four entries.
                if (_isCloudFileLocation && CloudMetadataManager != null)
                {
                    var lastSelectedCategory = this.SelectedCategory;

                    var listOfCategories = new List<string>();

                    if (IsShowAllCatsOrClassification)
                    {
                        listOfCategories.Add(Properties.Resources.CategoriesControl_AllClassifications);
                    }

                    if (this.ShowOnlyWriteClassifications)
                    {
                        listOfCategories.AddRange(this.CloudMetadataManager.WriteClassificationsList);
                    }
                    else
                    {
                        listOfCategories.AddRange(this.CloudMetadataManager.AllClassificationsList);
                    }

                    CategoriesOrClassifications = new ObservableCollection<string>(listOfCategories);
                    // The earlier selection is passed to SelectCategory. When that selection was
                    // null, SelectCategory picks the first entry, which is the all-classifications
                    // item if it was added.
                    this.SelectCategory(lastSelectedCategory);
                }
                else
                {
                    // Leaving cloud mode, or entering it without a cloud manager, brings back the
                    // manager's own CategoryList instance.
                    CategoriesOrClassifications = MetadataManager.CategoryList;
                }
            }
        }

        /// <summary>
        /// True by default through its field initializer. The value decides whether cloud lists
        /// start with the all-classifications entry, is passed on to the manager's AddCategory, and
        /// when false stops the visibility handler from switching modes.
        /// </summary>
        public bool IsShowAllCatsOrClassification
        {
            get
            {
                return _isShowAllCatsOrClassification;
            }
            set
            {
                _isShowAllCatsOrClassification = value;
                OnPropertyChanged("_isShowAllCatsOrClassification");
            }
        }

        public bool NeverPopulateThumbnails
        {
            get
            {
                return (bool)GetValue(NeverPopulateThumbnailsProperty);
            }
            set
            {
                SetValue(NeverPopulateThumbnailsProperty, value);
            }
        }

        public bool IsRenameCategoriesEnabled
        {
            get
            {
                return (bool)GetValue(IsRenameCategoriesEnabledProperty);
            }
            set
            {
                SetValue(IsRenameCategoriesEnabledProperty, value);
            }
        }

        public bool IsDeleteCategoriesEnabled
        {
            get { return (bool)GetValue(IsDeleteCategoriesEnabledProperty); }
            set { SetValue(IsDeleteCategoriesEnabledProperty, value); }
        }

        public string SelectedCategory
        {
            get
            {
                return (string)GetValue(SelectedCategoryProperty);
            }
            set
            {
                SetValue(SelectedCategoryProperty, value);
            }
        }

        /// <summary>
        /// Raises CategoryChanged before reloading, so subscribers see the new category while
        /// ThumbnailItems still holds the old items. MetadataManager must already be set, because
        /// the trace calls read it.
        /// </summary>
        private static void SelectedCategoryChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            CategoriesControl control = (CategoriesControl)d;

            LoggingUtilities.TraceMethodStarts("SelectedCategoryChanged, isInitializing=" + control.MetadataManager.IsInitializing);

            CategoryChangedEventArgs eventArgs = new CategoryChangedEventArgs();
            eventArgs.Category = control.SelectedCategory;
            control.OnCategoryChanged(eventArgs);
            control.PopulateThumbnails();

            LoggingUtilities.TraceMethodEnds("SelectedCategoryChanged, isInitializing=" + control.MetadataManager.IsInitializing);
        }

        public bool ShowCurrentAppCategoriesOnly
        {
            get
            {
                return (bool)GetValue(ShowCurrentAppCategoriesOnlyProperty);
            }
            set
            {
                SetValue(ShowCurrentAppCategoriesOnlyProperty, value);
            }
        }

        public bool ShowCurrentAppThumbnailsOnly
        {
            get
            {
                return (bool)GetValue(ShowCurrentAppThumbnailsOnlyProperty);
            }
            set
            {
                SetValue(ShowCurrentAppThumbnailsOnlyProperty, value);
            }
        }

        public Visibility ThumbnailsVisibility
        {
            get
            {
                return (Visibility)GetValue(ThumbnailsVisibilityProperty);
            }
            set
            {
                SetValue(ThumbnailsVisibilityProperty, value);
            }
        }

        public string NewCategoryName
        {
            get
            {
                return _newCategoryName;
            }
            set
            {
                if (value == _newCategoryName)
                    return;

                _newCategoryName = value;

                // The popup's action button is enabled only while the text contains a
                // non-whitespace character; typing three spaces leaves it disabled. The null
                // checks cover assignments made before InitializeComponent creates the button,
                // such as the one in the constructor.
                if (string.IsNullOrWhiteSpace(_newCategoryName))
                {
                    if (CategoryPopupActionButton != null) CategoryPopupActionButton.IsEnabled = false;
                }
                else
                {
                    if (CategoryPopupActionButton != null) CategoryPopupActionButton.IsEnabled = true;
                }

                OnPropertyChanged("NewCategoryName");
            }
        }

        public string CurrentFileLocation
        {
            get
            {
                return (string)GetValue(CurrentFileLocationProperty);
            }
            set
            {
                SetValue(CurrentFileLocationProperty, value);
            }
        }

        /// <summary>
        /// Every location change reloads the thumbnails. PopulateThumbnails then decides whether to
        /// load now, wait for older loaders or do nothing.
        /// </summary>
        private static void CurrentFilePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CategoriesControl)d).PopulateThumbnails();
        }

        public FileMetadata SelectedCategoryItem
        {
            get
            {
                return (FileMetadata)GetValue(SelectedCategoryItemProperty);
            }
            set
            {
                SetValue(SelectedCategoryItemProperty, value);
            }
        }

        private static void SelectedCategoryItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CategoriesControl control = (CategoriesControl)d;
            var item = control.SelectedCategoryItem;
            CategoryItemChangedEventArgs eventArgs = new CategoryItemChangedEventArgs();
            eventArgs.CategoryItem = item;
            control.OnSelectedCategoryItemChanged(eventArgs);
        }

        private ObservableCollection<IFileMetadata> ThumbnailItems
        {
            get
            {
                return (ObservableCollection<IFileMetadata>)GetValue(ThumbnailItemsProperty);
            }
            set
            {
                SetValue(ThumbnailItemsProperty, value);
            }
        }

        public bool DisplayAllLocations
        {
            get { return (bool)GetValue(DisplayAllLocationsProperty); }
            set { SetValue(DisplayAllLocationsProperty, value); }
        }

        public bool CanSelectCategoryItem
        {
            get { return (bool)GetValue(CanSelectCategoryItemProperty); }
            set { SetValue(CanSelectCategoryItemProperty, value); }
        }

        public Visibility AddCategoryItemVisibility
        {
            get { return (Visibility)GetValue(AddCategoryItemVisibilityProperty); }
            set { SetValue(AddCategoryItemVisibilityProperty, value); }
        }

        public FileMetadataManager MetadataManager
        {
            get
            {
                return _fileMetadataManager;
            }
            set
            {
                _fileMetadataManager = value;

                OnPropertyChanged("MetadataManager");
            }
        }

        public CloudMetadataManager CloudMetadataManager
        {
            get
            {
                return _cloudMetadataManager;
            }
            set
            {
                _cloudMetadataManager = value;

                OnPropertyChanged("CloudMetadataManager");
            }
        }

        /// <summary>
        /// Reads the field directly, so a manager must have been set through Initialize or through
        /// the visibility handler.
        /// </summary>
        public string DefaultCategory
        {
            get
            {
                return _fileMetadataManager.DefaultCategory;
            }
        }

        /// <summary>
        /// True puts the shared popup into rename mode and false into create mode. The setter
        /// relabels the action button, and OnCategoryPopupActionClick reads the flag to choose
        /// between RenameCategory and AddCategory. The button must already exist, so this is set
        /// only after InitializeComponent.
        /// </summary>
        private bool ActualCategoryPopupAction
        {
            get
            {
                return _actualCategoryPopupAction;
            }
            set
            {
                this._actualCategoryPopupAction = value;

                if (value)
                {
                    CategoryPopupActionButton.Content = Properties.Resources.CategoriesControl_Rename;
                }
                else
                {
                    CategoryPopupActionButton.Content = Properties.Resources.CategoriesControl_Create;
                }
            }
        }

        /// <summary>
        /// Read only when IsCloudFileLocation switches to true, so changing it later does not
        /// rebuild the classification list.
        /// </summary>
        public bool ShowOnlyWriteClassifications
        {
            get
            {
                return _showWriteClassifications;
            }
            set
            {
                _showWriteClassifications = value;

                OnPropertyChanged("_showWriteClassifications");
            }
        }

        public DelegateCommand ShowRenameCategoryPopupCommand { get; private set; }

        public DelegateCommand DeleteCategoryCommand { get; private set; }

        #endregion

        #region --- Fields ---

        /// <summary>
        /// Loader tasks keyed by folder path. A second loader for the same folder replaces the
        /// first entry. PopulateThumbnails checks whether any entry is unfinished to decide whether
        /// it must cancel first.
        /// </summary>
        private Dictionary<string, Task> GetThumbnailsTasks = new Dictionary<string, Task>();
        /// <summary>
        /// Thumbnail lists keyed by category name. PopulateThumbnails serves a category from here
        /// without starting any loader. WaitGetThumbnailsToCompleteAsync replaces an entry only
        /// when its key is already present and more than 800 items were loaded.
        /// </summary>
        private Dictionary<string, List<IFileMetadata>> _cacheThumbnailItems = new Dictionary<string, List<IFileMetadata>>();
        #endregion

        public CategoriesControl()
        {
            DeleteCategoryCommand = new DelegateCommand(OnDeleteCategory);
            ShowRenameCategoryPopupCommand = new DelegateCommand(ShowRenameCategoryPopup);
            // The control is its own DataContext, so the bindings in its XAML resolve against
            // these properties.
            this.DataContext = this;

            NewCategoryName = string.Empty;
            AddCategoryItemVisibility = Visibility.Collapsed;
            // The collection and the cancellation source exist before InitializeComponent, so the
            // bindings it creates attach to an existing collection.
            ThumbnailItems = new ObservableCollection<IFileMetadata>();
            _cancelTaskToken = new CancellationTokenSource();
            InitializeComponent();
            // The style is looked up after InitializeComponent has loaded the control's resources.
            // A missing entry, or one that is not a Style, gives null.
            this.DeleteButtonStyle = this.Resources[DELETE_BUTTON_STYLE_KEY] as Style;

            // Values set in the caller's markup are applied after the constructor returns, so this
            // copies the property's current value, normally the default false. Initialize copies
            // the flag again later.
            _suppressPopulateThumbnails = NeverPopulateThumbnails;
        }

        /// <summary>
        /// Filled on the first read and refreshed whenever a template is applied.
        /// GetBlacklistedCategories returns an empty list for each missing piece, so this is not
        /// null.
        /// </summary>
        public IList<string> BlacklistedCategories
        {
            get
            {
                if (_blacklistedCategories == null)
                {
                    _blacklistedCategories = GetBlacklistedCategories();
                }

                return _blacklistedCategories;
            }
        }

        /// <summary>
        /// Forces the category list to apply its template immediately, then reads the
        /// hidden-category names again.
        /// </summary>
        public override void OnApplyTemplate()
        {
            var categoryListBox = this.PART_CategoryListBox;
            base.OnApplyTemplate();

            if (categoryListBox != null)
            {
                categoryListBox.ApplyTemplate();
            }

            _blacklistedCategories = GetBlacklistedCategories();
        }

        /// <summary>
        /// Reads the Blacklisted names from the HiddenCategoryVisibilityConverter stored under that
        /// key in the resources of the category list's style. A missing list box, a missing
        /// converter or a null name list each give an empty list.
        /// </summary>
        protected IList<string> GetBlacklistedCategories()
        {
            var categoryList = this.PART_CategoryListBox;
            if (categoryList == null)
            {
                return new List<string>();
            }

            var converter = categoryList.Style.Resources["HiddenCategoryVisibilityConverter"] as HiddenCategoryVisibilityConverter;
            if (converter == null)
            {
                return new List<string>();
            }

            return converter.Blacklisted ?? new List<string>();
        }

        /// <summary>
        /// Refreshes only the items recorded by the last scroll event. Before the first scroll,
        /// nothing happens.
        /// </summary>
        public void RefreshThumbnailsInView()
        {
            if (_lastItemsInView == null)
                return;

            foreach (var metadata in _lastItemsInView)
            {
                metadata.RefreshThumbnail();
            }
        }

        /// <summary>
        /// Does nothing while the manager is initializing. An exact, case-sensitive match is
        /// selected unless the all-categories entry is the current selection, in which case the
        /// selection stays. A null name selects the first entry. For example, with [Reports,
        /// Photos] and Reports selected, SelectCategory("Photos") selects Photos,
        /// SelectCategory(null) selects Reports, and SelectCategory("Misc") changes nothing.
        /// </summary>
        public void SelectCategory(string categoryName)
        {
            if (MetadataManager.IsInitializing) return;

            // Monitor locks are re-entrant, so the thumbnail reload triggered by the selection
            // change can take the same manager lock again on this thread.
            lock (MetadataManager.ResourceLock)
            {
                var selectedCategoryTemp = new ObservableCollection<string>(CategoriesOrClassifications.Where(x => x == categoryName));

                if (selectedCategoryTemp.Count > 0 && !string.Equals(SelectedCategory, Properties.Resources.CategoriesControl_AllCategories, StringComparison.InvariantCultureIgnoreCase))
                    SelectedCategory = selectedCategoryTemp[0];
                else if (categoryName == null && CategoriesOrClassifications.Count > 0)
                    SelectedCategory = CategoriesOrClassifications.FirstOrDefault();
            }
        }

        /// <summary>
        /// Opens the shared popup in rename mode, anchored to the container of the selected list
        /// entry. The text is pre-filled with the selected name and fully selected, so typing
        /// replaces it.
        /// </summary>
        private void ShowRenameCategoryPopup()
        {
            ActualCategoryPopupAction = true;

            CategoryPopup.PlacementTarget = (ListBoxItem)PART_CategoryListBox.ItemContainerGenerator.ContainerFromItem(PART_CategoryListBox.SelectedItem);
            CategoryPopup.IsOpen = true;
            NewCategoryName = (string)PART_CategoryListBox.SelectedItem;
            CategoryTextBox.Focus();
            CategoryTextBox.SelectAll();
        }

        /// <summary>
        /// The selected name is read before the confirmation question, and the question is asked
        /// before the manager's lock is taken, so the dialog never holds that lock. After a yes,
        /// the name is removed from the shown collection and from the manager's CategoryList, and
        /// RemovedCategory bubbles up.
        /// </summary>
        private void OnDeleteCategory()
        {
            var selectedCategory = PART_CategoryListBox.SelectedItem as string;

            if (!this._uiService.ShowYesNoQuestion(Properties.Resources.CategoryControl_DeleteCategoryConfirmation)) return;

            lock (MetadataManager.ResourceLock)
            {
                if (!string.IsNullOrEmpty(selectedCategory))
                {
                    CategoriesOrClassifications.Remove(selectedCategory);
                    _fileMetadataManager.CategoryList.Remove(selectedCategory);

                    RoutedEventArgs routedEventArgs = new RoutedEventArgs(RemovedCategoryEvent);
                    RaiseEvent(routedEventArgs);
                }
            }
        }

        /// <summary>
        /// A null manager leaves the control unchanged. If the manager is still initializing, a
        /// background wait shows the spinner and reloads once the wait ends, because
        /// PopulateThumbnails returns early until then.
        /// </summary>
        public void Initialize(FileMetadataManager metadataManager)
        {
            if (metadataManager == null) return;

            MetadataManager = metadataManager;

            if (_fileMetadataManager.IsInitializing)
            {
                WaitForInitToCompleteInBackground();
            }

            // Follows the manager's ActiveTabFileMetadata and ThumbnailList notices. Dispose
            // removes this handler.
            MetadataManager.PropertyChanged += MetadataManager_PropertyChanged;

            if (!IsCloudFileLocation)
            {
                // Loading is suppressed while the list and the default selection are assigned,
                // because the SelectedCategory change would otherwise start a load by itself. One
                // explicit load follows after the flag is restored from NeverPopulateThumbnails.
                _suppressPopulateThumbnails = true;
                CategoriesOrClassifications = _fileMetadataManager.CategoryList;
                SelectedCategory = DefaultCategory;
                _suppressPopulateThumbnails = NeverPopulateThumbnails;
                this.PopulateThumbnails();
            }
        }


        /// <summary>
        /// Returns false when no loader is unfinished, so the caller can load right away. Otherwise
        /// it returns true and makes sure at most one cancel-and-reload wait is running. Calls made
        /// during that wait start nothing new, and the wait itself calls PopulateThumbnails when it
        /// finishes, so a burst of changes ends in a single reload.
        /// </summary>
        private bool IsWaitForPopThumbnailsToCancelInBackground()
        {
            if (!GetThumbnailsTasks.Values.Any(t => !t.IsCompleted))
            {
                return false;
            }

            if (_waitForPopThumbnailsToCancel != null &&
                !_waitForPopThumbnailsToCancel.IsCompleted)
            {
                return true;
            }

            _waitForPopThumbnailsToCancel = WaitForPopThumbnailsToCancelAsync();
            return true;
        }

        /// <summary>
        /// Shows the spinner over the list, which stays visible, cancels and clears the old loaders
        /// on a pool thread, and then reloads on the UI thread at Background priority. Cancelling
        /// on a pool thread lets it wait for loaders whose per-item Dispatcher.Invoke calls need
        /// the UI thread to be free. ConfigureAwait(false) leaves the continuation off the UI
        /// thread, which is why the reload goes through Dispatcher.Invoke. By then
        /// GetThumbnailsTasks is empty, so the reload proceeds as a fresh load.
        /// </summary>
        private async Task WaitForPopThumbnailsToCancelAsync()
        {
            ShowSpinner(false);

            // calling task - waits until existing tasks are cleared
            await Task.Run(() => PrepareCancelAndClearExistingTasks()).ConfigureAwait(false);

            Dispatcher.Invoke(() =>
            {
                PopulateThumbnails();
                HideSpinner();
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        private void WaitGetThumbnailsToCompleteInBackground()
        {
            _waitForGetThumbnailsToComplete = WaitGetThumbnailsToCompleteAsync();
        }

        /// <summary>
        /// Waits on a pool thread for the loaders in GetThumbnailsTasks. Then, on the UI thread, it
        /// stores the loaded items for the selected category, but only when that category already
        /// has a cache entry and more than 800 items are shown. An exception from Task.WaitAll, for
        /// example from a loader that was cancelled before it started, ends the method before the
        /// cache step.
        /// </summary>
        private async Task WaitGetThumbnailsToCompleteAsync()
        {
            // calling task - waits until existing tasks are cleared
            await Task.Run(() =>
            {
                Task.WaitAll(GetThumbnailsTasks.Values.ToArray());
            }).ConfigureAwait(false);

            Dispatcher.Invoke(() =>
            {
                if (SelectedCategory != null && this._cacheThumbnailItems.Keys.Contains(this.SelectedCategory) && this.ThumbnailItems.Count > 800)
                {
                    this._cacheThumbnailItems[this.SelectedCategory] = new List<IFileMetadata>(this.ThumbnailItems);
                }
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        private void WaitForInitToCompleteInBackground()
        {
            _waitForInitToComplete = WaitForInitMetadataAsync();
        }

        /// <summary>
        /// Hides the file list behind the spinner until the manager's WaitFor(1) returns on a pool
        /// thread. Then, on the UI thread, it shows the list, loads thumbnails and scrolls the
        /// category list to the selected entry.
        /// </summary>
        private async Task WaitForInitMetadataAsync()
        {
            ShowSpinner(true);

            await Task.Run(() => MetadataManager.WaitFor(1)).ConfigureAwait(false);

            Dispatcher.Invoke(() =>
            {
                HideSpinner();
                PopulateThumbnails();
                PART_CategoryListBox.ScrollIntoView(SelectedCategory);
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// hideFileList is true only for the initialization wait. The cancel-and-reload wait keeps
        /// the current list visible.
        /// </summary>
        private void ShowSpinner(bool hideFileList)
        {
            this.spinnerPanel.Visibility = Visibility.Visible;
            if (hideFileList)
            {
                this.FileListBox.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Makes the file list visible whichever form of ShowSpinner was used.
        /// </summary>
        private void HideSpinner()
        {
            this.spinnerPanel.Visibility = Visibility.Collapsed;
            this.FileListBox.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Resolves the UI service, and the analytics service when none is passed, from the service
        /// locator, then runs the manager setup. A null cloud manager still replaces any earlier
        /// one and skips the subscription.
        /// </summary>
        public void Initialize(
            FileMetadataManager metadataManager,
            IAnalyticsService analyticsService,
            CloudMetadataManager cloudMetadataManager = null)
        {
            _uiService = this.GetUiService();
            _analyticsService = analyticsService ?? BWServiceLocator.Current.GetAnalyticsService();
            Initialize(metadataManager);

            CloudMetadataManager = cloudMetadataManager;

            if (CloudMetadataManager == null)
                return;

            // The handler is removed before it is added, so repeated calls keep a single
            // subscription.
            CloudMetadataManager.CloudMetadataListChanged -= CloudMetaDataList_Changed;
            CloudMetadataManager.CloudMetadataListChanged += CloudMetaDataList_Changed;
        }

        /// <summary>
        /// Rejects any name that contains a character listed by Path.GetInvalidFileNameChars, using
        /// a regex character class built from those characters after escaping. On Windows, for
        /// example, "Q1/Q2" fails because of the slash, while "Q1-Q2" passes. Regex.IsMatch throws
        /// for a null input, and the caller trims the name before calling.
        /// </summary>
        internal static bool IsValidCategoryName(string categoryName)
        {
            string invalidChars = new string(Path.GetInvalidFileNameChars());
            Regex containsABadCharacter = new Regex("[" + Regex.Escape(invalidChars) + "]");
            if (containsABadCharacter.IsMatch(categoryName))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ignores the message service argument and forwards the other two arguments.
        /// </summary>
        [Obsolete("Obsolete! Use overload without MessageService parameter.")]
        public void Initialize(FileMetadataManager fileMetadataManager, MessageService getMessageService,
            IAnalyticsService getAnalyticsService)
        {
            this.Initialize(fileMetadataManager, getAnalyticsService);
        }

        #region --- Events ---

        public event EventHandler<CategoryChangedEventArgs> CategoryChanged;

        /// <summary>
        /// The handler is copied into a local first, so a subscriber that leaves between the check
        /// and the call cannot turn the call into a null call.
        /// </summary>
        protected virtual void OnCategoryChanged(CategoryChangedEventArgs e)
        {
            EventHandler<CategoryChangedEventArgs> handler = CategoryChanged;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler<CategoryItemChangedEventArgs> CategoryItemChanged;

        protected virtual void OnSelectedCategoryItemChanged(CategoryItemChangedEventArgs e)
        {
            EventHandler<CategoryItemChangedEventArgs> handler = CategoryItemChanged;
            if (handler != null) handler(this, e);
        }
        #endregion

        #region --- INotifyPropertyChanged ---

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region --- EventHandlers ---

        /// <summary>
        /// Opens the shared popup in create mode under the create button, with an empty name, which
        /// keeps the action button disabled until text is typed.
        /// </summary>
        private void OnCreateCategoryButtonClick(object sender, RoutedEventArgs e)
        {
            CategoryPopup.PlacementTarget = CreateCategoryButton;
            ActualCategoryPopupAction = false;
            NewCategoryName = string.Empty;
            CategoryPopup.IsOpen = true;
        }

        /// <summary>
        /// When the active tab's metadata has a non-empty category that differs from the current
        /// one, the selection follows it, and that reloads the thumbnails. A ThumbnailList notice
        /// reloads them directly. Other property names are ignored.
        /// </summary>
        private void MetadataManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Compare(e.PropertyName, "ActiveTabFileMetadata") == 0)
            {
                if (MetadataManager.ActiveTabFileMetadata != null && !String.IsNullOrEmpty(MetadataManager.ActiveTabFileMetadata.Category)
                 && SelectedCategory != MetadataManager.ActiveTabFileMetadata.Category)
                {
                    SelectedCategory = MetadataManager.ActiveTabFileMetadata.Category;
                }
            }
            else if (string.Compare(e.PropertyName, "ThumbnailList") == 0)
            {
                PopulateThumbnails();
            }
        }

        /// <summary>
        /// Reloads on every cloud list change. Outside cloud mode, this runs the local loader path
        /// instead.
        /// </summary>
        private void CloudMetaDataList_Changed(object sender, EventArgs e)
        {
            PopulateThumbnails();
        }

        /// <summary>
        /// A false result from the manager is shown as an already-exists error, and nothing else
        /// happens. On success, the analytics event and AddedCategory are raised before the new
        /// name is selected, and selecting it reloads the thumbnails.
        /// </summary>
        private void AddCategory(string newCategoryName)
        {
            if (!MetadataManager.AddCategory(newCategoryName, false, this.IsShowAllCatsOrClassification))
            {
                _uiService.ShowError(string.Format(Properties.Resources.CategoryControl_CategoryAlreadyExists, newCategoryName));
                return;
            }

            if (_analyticsService != null)
                _analyticsService.TrackEvent("Save As page. Category added event");

            var routedEventArgs = new RoutedEventArgs(AddedCategoryEvent);
            RaiseEvent(routedEventArgs);

            SelectedCategory = newCategoryName;
        }

        /// <summary>
        /// A failed rename is reported in one of two ways. If the manager filled lockedFile, the
        /// error names that file by its file name only, so docs\plan.pdf appears as plan.pdf.
        /// Otherwise the failure is shown as the new name already existing. On success, the renamed
        /// entry is selected in the list box.
        /// </summary>
        private void RenameCategory(string oldCategoryName, string newCategoryName)
        {
            string lockedFile = null;
            if (!MetadataManager.RenameCategory(oldCategoryName, newCategoryName, ref lockedFile))
            {
                if (lockedFile != null)
                {
                    _uiService.ShowError(string.Format(Properties.Resources.CategoryControl_CategoryInUse, Path.GetFileName(lockedFile)));
                }
                else
                {
                    _uiService.ShowError(string.Format(Properties.Resources.CategoryControl_CategoryAlreadyExists, newCategoryName));
                }

                return;
            }

            if (_analyticsService != null)
                _analyticsService.TrackEvent("Save As page. Category rename event");

            var routedEventArgs = new RoutedEventArgs(RenamedCategoryEvent);
            RaiseEvent(routedEventArgs);

            PART_CategoryListBox.SelectedItem = newCategoryName;
        }

        /// <summary>
        /// Closes the popup first, then trims and checks the name. An empty result is dropped
        /// without a message, while invalid file-name characters and names longer than 128
        /// characters are reported. For example, "  Q3 Reports " becomes "Q3 Reports" before the
        /// checks, so surrounding spaces never count toward the length. The mode flag then chooses
        /// between renaming the selected entry and creating a new one.
        /// </summary>
        private void OnCategoryPopupActionClick(object sender, RoutedEventArgs e)
        {
            CategoryPopup.IsOpen = false;
            NewCategoryName = NewCategoryName.Trim();

            if (string.IsNullOrEmpty(NewCategoryName)) return;

            if (!IsValidCategoryName(NewCategoryName))
            {
                _uiService.ShowError(string.Format(Properties.Resources.CategoryControl_CategoryInvalidCharacters, NewCategoryName));
                return;
            }

            if (NewCategoryName.Length > 128)
            {
                _uiService.ShowError(NewCategoryName + Environment.NewLine + Properties.Resources.CategoryControl_CategoryNameTooLong);
                return;
            }

            if (ActualCategoryPopupAction)
            {
                RenameCategory((string)PART_CategoryListBox.SelectedItem, NewCategoryName);
            }
            else
            {
                AddCategory(NewCategoryName);
            }
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            CategoryPopup.IsOpen = false;
        }

        /// <summary>
        /// Re-enables the category list after both the cancel path and the action path close the
        /// popup.
        /// </summary>
        private void CategoryPopup_Closed(object sender, EventArgs e)
        {
            PART_CategoryListBox.IsEnabled = true;
        }

        /// <summary>
        /// While the popup is open, the category list is disabled, so the selected entry that a
        /// rename reads cannot change. The action button stays disabled until NewCategoryName
        /// receives non-blank text.
        /// </summary>
        private void CategoryPopup_Opened(object sender, EventArgs e)
        {
            PART_CategoryListBox.IsEnabled = false;
            CategoryPopupActionButton.IsEnabled = false;
            CategoryTextBox.Focus();
        }

        /// <summary>
        /// Turns the manager's safe location list into the directory paths used when all locations
        /// are shown.
        /// </summary>
        private List<string> GetFileLocationList()
        {
            return MetadataManager.GetSafeFileLocationList().Select(f => f.DirectoryPath).ToList();
        }

        #endregion

        #region --- Private Methods ---

        /// <summary>
        /// Populates the visible thumbnails.
        /// The entry point where other callers start by calling PopulateThumbnails(). The name of this method is not
        /// a good indication because it can only populate part of thumbnails and it's never complete.
        /// </summary>
        private void PopulateThumbnails()
        {
            // Nothing loads while the manager is initializing; the initialization wait started by
            // Initialize calls this method again afterwards. Nothing loads either while
            // suppression from Initialize or from NeverPopulateThumbnails is on.
            if (MetadataManager.IsInitializing || _suppressPopulateThumbnails)
            {
                return;
            }

            if (IsCloudFileLocation)
            {
                PopulateThumbnailsForCloudFiles();
            }
            else
            {
                LoggingUtilities.TraceMethodStarts(MethodInfo.GetCurrentMethod().Name);

                // This returns false when no earlier load is still running. Otherwise it starts a
                // new wait, unless one is already running, which calls PopulateThumbnails again
                // once cleanup ends.
                if (IsWaitForPopThumbnailsToCancelInBackground())
                {
                    LoggingUtilities.TraceMethodEnds(MethodInfo.GetCurrentMethod().Name + " with " + "WaitForPopThumbnailsToCancelInBackground");
                    return;
                }

                // Starts a fresh load. The finished task records and the shown items are dropped,
                // and a new cancellation source is created, so loaders started now get a token
                // that no earlier cancel has set.
                GetThumbnailsTasks.Clear();
                ThumbnailItems.Clear();
                _cancelTaskToken = new CancellationTokenSource();

                // A cached list for the category is copied in directly and no loader starts, so
                // the next call finds nothing to cancel.
                if (this.SelectedCategory != null && this._cacheThumbnailItems.Keys.Contains(this.SelectedCategory))
                {
                    foreach (var thumbnailItem in this._cacheThumbnailItems[this.SelectedCategory])
                    {
                        this.ThumbnailItems.Add(thumbnailItem);
                    }

                    LoggingUtilities.TraceMethodEnds(MethodInfo.GetCurrentMethod().Name + " with cached items.");
                    return;
                }

                // With all locations shown, one loader runs for each folder, and each one runs
                // synchronously up to its first await before the next one starts.
                if (DisplayAllLocations)
                {
                    foreach (string location in GetFileLocationList())
                    {
                        GetThumbnailsInBackground(location);
                    }
                }
                else
                {
                    GetThumbnailsInBackground(CurrentFileLocation);
                }

                LoggingUtilities.TraceMethodEnds(MethodInfo.GetCurrentMethod().Name + " with " + GetThumbnailsTasks.Where(t => !t.Value.IsCompleted).Count().ToString() + " tasks running in background");
                // Starts the wait that caches large results after every loader has finished.
                WaitGetThumbnailsToCompleteInBackground();
            }
        }

        /// <summary>
        /// Runs on a pool thread from WaitForPopThumbnailsToCancelAsync. Errors are logged at debug
        /// level and swallowed. A new cancellation source is created in every case, so the next
        /// load never starts with the cancelled token.
        /// </summary>
        private void PrepareCancelAndClearExistingTasks()
        {
            try
            {
                CancelGetThumbnailsTasks();
                GetThumbnailsTasks.Clear();
                ThumbnailItems.Clear();
            }
            catch (Exception e)
            {
                _logger.Debug("PrepareCancelAndClearExistingTasks error: " + e.Message);
            }
            finally
            {
                _cancelTaskToken = new CancellationTokenSource();
            }
        }

        /// <summary>
        /// Signals the shared source only when some loader is unfinished. When the manager reports
        /// that this is the main thread, it does not wait: loaders add items through synchronous
        /// Dispatcher.Invoke calls, so blocking that thread while they run would leave them waiting
        /// on it. Loaders check the token after each item.
        /// </summary>
        private void CancelGetThumbnailsTasks()
        {
            var currentTasks = GetThumbnailsTasks.Where(t => !t.Value.IsCompleted);
            if (currentTasks.Any())
            {
                LoggingUtilities.TraceMethodStarts("CancelGetThumbnailsTasks");
                _cancelTaskToken.Cancel();

                if (!MetadataManager.IsInMainThread)
                {
                    // wait until existing tasks are cancelled.
                    Task.WaitAll(GetThumbnailsTasks.Values.ToArray());
                }

                foreach (var task in currentTasks)
                {
                    _logger.DebugFormat("Tracking - location {0} not finishing population thumbnails", task.Key);
                }

                LoggingUtilities.TraceMethodEnds("CancelGetThumbnailsTasks");
            }
        }

        /// <summary>
        /// GetThumbnailsAsync runs synchronously up to its first await, and its task is recorded
        /// only if it has not already finished. A folder whose matches all fit in the first batch
        /// therefore leaves no entry. A null location loads nothing.
        /// </summary>
        private void GetThumbnailsInBackground(string location)
        {
            if (location == null) return;

            var getThumbnailTasks = GetThumbnailsAsync(location);
            if (getThumbnailTasks.Status != TaskStatus.RanToCompletion)
            {
                GetThumbnailsTasks[location] = getThumbnailTasks;
            }
        }

        /// <summary>
        /// Shows only cloud entries that have a label thumbnail: all of them for the
        /// all-classifications entry, otherwise those whose classification equals the selection,
        /// ignoring case. Without a cloud manager or a cloud list, the thumbnail list ends up
        /// empty. This path starts no tasks and does not touch GetThumbnailsTasks.
        /// </summary>
        private void PopulateThumbnailsForCloudFiles()
        {
            if (ThumbnailItems != null && ThumbnailItems.Count > 0)
            {
                ThumbnailItems.Clear();
            }

            var allCloudList = this.CloudMetadataManager?.CloudMetadataList?.Where(t => t.LabelThumbnail != null);

            if (string.Equals(this.SelectedCategory, Properties.Resources.CategoriesControl_AllClassifications, StringComparison.InvariantCultureIgnoreCase))
            {
                allCloudList?.ForEach(t =>
                    {
                        this.ThumbnailItems.Add(t);
                    });
            }
            else
            {
                var tempCloudList = allCloudList?.Where(t => string.Equals(t.Classification, this.SelectedCategory, StringComparison.InvariantCultureIgnoreCase));

                tempCloudList?.ForEach(t =>
                {
                    this.ThumbnailItems.Add(t);
                });
            }
        }

        /// <summary>
        /// Loads one folder's matching items in two phases. Up to the first await it runs on the
        /// caller's thread and adds matches in FileName order until ThumbnailItems reaches
        /// INITIAL_THUMBNAILS_COUNT, while currentIndex counts the items examined. For example,
        /// with 50 files all matching "All categories", the loop stops after 20 with currentIndex
        /// at 20, and the other 30 go to a pool thread. If the loop runs out before reaching the
        /// limit, currentIndex equals the count and nothing runs in the background.
        /// </summary>
        private async Task GetThumbnailsAsync(string fileLocation)
        {
            if (MetadataManager == null || MetadataManager.IsInitializing) return;

            LoggingUtilities.TraceMethodStarts("GetThumbnailsAsync - location: " + fileLocation);

            var fileMetadataList = GetFileMetadataListFromManager();
            var metadataInThisLocation = new List<IFileMetadata>();

            // Keeps the files whose directory equals the location under the path comparison helper
            // and sorts them by file name, so the background phase continues in the same order.
            metadataInThisLocation = fileMetadataList.Where(single => StringExtensions.IsPathEqual(fileLocation, Path.GetDirectoryName(single.FilePath))).OrderBy(single => single.FileName).ToList();

            var currentIndex = 0;

            for (var i = 0; i < metadataInThisLocation.Count; i++)
            {
                currentIndex++;

                // The all-categories entry takes every file in the folder. Any other selection
                // takes the files whose category matches the trimmed selection, ignoring case.
                if (string.Compare(SelectedCategory, Properties.Resources.CategoriesControl_AllCategories, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    ThumbnailItems.Add(metadataInThisLocation[i]);

                    if (ThumbnailItems.Count == INITIAL_THUMBNAILS_COUNT)
                    {
                        break;
                    }
                }
                else
                {
                    if (string.Compare(metadataInThisLocation[i].Category, SelectedCategory == null ? null : SelectedCategory.Trim(), StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        ThumbnailItems.Add(metadataInThisLocation[i]);

                        if (ThumbnailItems.Count == INITIAL_THUMBNAILS_COUNT)
                        {
                            break;
                        }
                    }
                }
            }

            if (currentIndex < metadataInThisLocation.Count)
            {
                // The category and the culture are read here on the UI thread and passed in,
                // because the dependency properties behind SelectedCategory may only be read on
                // the thread that owns the control. The token is the one current when the task is
                // queued, and a task queued with an already cancelled token does not start.
                var category = SelectedCategory.Substring(0);

                var resultThumbnailItems = Task.Run(() =>
                {
                    LoadThumbnailItems(category, currentIndex, metadataInThisLocation, MetadataManager.CurrentCulture);
                }, _cancelTaskToken.Token);

                await resultThumbnailItems;
            }

            LoggingUtilities.TraceMethodEnds("GetThumbnailsAsync - location: " + fileLocation);
        }

        /// <summary>
        /// Copies the chosen manager list under its lock, so the loaders enumerate their own list
        /// rather than the manager's live one.
        /// </summary>
        private IEnumerable<IFileMetadata> GetFileMetadataListFromManager()
        {
            lock (MetadataManager.ResourceLock)
            {
                return ShowCurrentAppThumbnailsOnly ? MetadataManager.FileMetadataList.ToList() : MetadataManager.FullFileMetadataList.ToList();
            }
        }

        /// <summary>
        /// Runs on a pool thread and adds every remaining match from startIndex onward. Each add is
        /// a synchronous Dispatcher.Invoke at Background priority, so the lambda reads index before
        /// the loop moves it on. The all-categories name is fetched from the resources in the
        /// culture passed by the caller. The token is captured on entry and checked after each
        /// item, so a later replacement of _cancelTaskToken does not affect this loop. Any
        /// exception is logged and swallowed, so the task still completes normally.
        /// </summary>
        private void LoadThumbnailItems(string category, int startIndex, List<IFileMetadata> metadataInThisLocation, CultureInfo ci)
        {
            var cancelToken = _cancelTaskToken.Token;
            int index;
            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                _logger.DebugFormat("Tracking - Starts LoadThumbnailItems() looping {0} items", metadataInThisLocation.Count);
                string folderPath = string.Empty;
                for (index = startIndex; index < metadataInThisLocation.Count; index++)
                {
                    if (string.Compare(category, Properties.Resources.ResourceManager.GetString("CategoriesControl_AllCategories", ci), StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        this.Dispatcher.Invoke(() =>
                            {
                                ThumbnailItems.Add(metadataInThisLocation[index]);
                            }, System.Windows.Threading.DispatcherPriority.Background);
                    }
                    else
                    {
                        if (string.Compare(metadataInThisLocation[index].Category, category, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                ThumbnailItems.Add(metadataInThisLocation[index]);
                            }, System.Windows.Threading.DispatcherPriority.Background);
                        }
                    }

                    // folderPath is used only in the timing log line.
                    if (folderPath == string.Empty)
                        folderPath = Path.GetDirectoryName(metadataInThisLocation[index].FilePath);

                    if (cancelToken.IsCancellationRequested)
                    {
                        break;
                    }
                }
                sw.Stop();
                _logger.DebugFormat("Tracking - Ends  LoadThumbnailItems() looping {0}/{1} items in {2} sec, location={3}", index, metadataInThisLocation.Count, sw.ElapsedMilliseconds / (double)1000, folderPath);
            }
            catch (Exception e)
            {
                _logger.Info("LoadThumbnailItems exception: " + e.Message);
            }
        }

        /// <summary>
        /// Refreshes the manager's categories, then settles the list and the selection under the
        /// manager's lock. In cloud mode, the first entry is selected. Otherwise, a null or empty
        /// list is replaced by the manager's CategoryList and the manager's default category is
        /// moved to the front. The selection then becomes the active tab's category when it has
        /// one, else the default. For example, [A, B, Default] with no active tab becomes [Default,
        /// A, B] with Default selected. Each change to the selection reloads the thumbnails.
        /// </summary>
        public void PopulateCategories()
        {
            if (MetadataManager == null || MetadataManager.IsInitializing) return;
            LoggingUtilities.TraceMethodStarts(MethodInfo.GetCurrentMethod().Name);

            MetadataManager.UpdateCategories();

            lock (MetadataManager.ResourceLock)
            {
                if (IsCloudFileLocation)
                {
                    this.SelectedCategory = this.CategoriesOrClassifications?.FirstOrDefault();
                    return;
                }

                if (CategoriesOrClassifications == null || !CategoriesOrClassifications.Any())
                {
                    CategoriesOrClassifications = _fileMetadataManager.CategoryList;
                }

                //We don't want a null selected category.
                if (SelectedCategory == null)
                {
                    SelectedCategory = DefaultCategory;
                }

                //the last saved default category always shows up first
                var newDefaultCategoryIndex = CategoriesOrClassifications.IndexOf(MetadataManager.DefaultCategory);
                if (newDefaultCategoryIndex >= 0)
                {
                    CategoriesOrClassifications.Move(newDefaultCategoryIndex, 0);
                }

                if (MetadataManager.ActiveTabFileMetadata != null &&
                    !String.IsNullOrEmpty(MetadataManager.ActiveTabFileMetadata.Category))
                {
                    SelectedCategory = MetadataManager.ActiveTabFileMetadata.Category;
                }
                else
                {
                    SelectedCategory = MetadataManager.DefaultCategory;
                }
            }

            LoggingUtilities.TraceMethodEnds(MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Gets whether or not the current IDE is in design mode.
        /// </summary>
        private static bool IsInDesignerMode
        {
            // Reads the registered default of the design-mode property rather than asking a
            // particular element.
            get
            {
                return (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue;
            }
        }

        #endregion

        #region --- Fun stuff ---

        public Style DeleteButtonStyle
        {
            get { return (Style)GetValue(DeleteButtonStyleProperty); }
            set { SetValue(DeleteButtonStyleProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }


        public new static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(
            "ItemTemplate", typeof(DataTemplate), typeof(CategoriesControl), new PropertyMetadata(null));

        #endregion

        /// <summary>
        /// When item selection is turned off, any new selection is cleared at once. The reset
        /// raises this handler again with SelectedIndex at -1, and that call does nothing.
        /// </summary>
        private void FileListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!CanSelectCategoryItem && FileListBox.SelectedIndex != -1)
                FileListBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Runs on each visibility change and looks up the UI and analytics services again, plus
        /// the file manager when the locator has one. The manager is written to the field directly,
        /// so no PropertyChanged is raised and no handler is attached. In design mode it stops
        /// there. When the control becomes visible and IsShowAllCatsOrClassification is set, the
        /// mode follows whether a cloud manager exists, and local mode gets the default category if
        /// nothing is selected.
        /// </summary>
        private void CategoriesControlVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _uiService = this.GetUiService();
            _analyticsService = BWServiceLocator.Current.GetAnalyticsService();

            if (BWServiceLocator.Current.GetInstance<FileMetadataManager>() != null)
            {
                this._fileMetadataManager = BWServiceLocator.Current.GetInstance<FileMetadataManager>();
            }

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            if (IsVisible)
            {
                if (this.IsShowAllCatsOrClassification == false)
                {
                    return;
                }

                if (this.CloudMetadataManager != null)
                {
                    this.IsCloudFileLocation = true;
                }
                else
                {
                    this.IsCloudFileLocation = false;

                    if (SelectedCategory == null)
                    {
                        SelectedCategory = DefaultCategory;
                    }
                }
            }
        }

        #region --- IDisposable impl. ---

        /// <summary>
        /// Returns WPF's shared default view of ThumbnailItems, so sorting or filtering it affects
        /// every binding that uses that default view.
        /// </summary>
        public ICollectionView GetItemsView()
        {
            return CollectionViewSource.GetDefaultView(ThumbnailItems);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeated calls return at once. With disposing set, it detaches from the manager, removes
        /// the label thumbnails from the last visible items and cancels any unfinished loaders. The
        /// cancellation does not wait when the manager reports the main thread.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing)
            {
                if (MetadataManager != null)
                {
                    MetadataManager.PropertyChanged -= MetadataManager_PropertyChanged;
                }

                if (_lastItemsInView != null)
                {
                    foreach (var f in _lastItemsInView)
                    {
                        f.RemoveLabelThumbnail();
                    }

                    _lastItemsInView.Clear();
                    _lastItemsInView = null;
                }
                CancelGetThumbnailsTasks();
            }

            _disposed = true;
        }

        #endregion

        /// <summary>
        /// Keeps label thumbnails only on items inside the viewport. Items now visible get
        /// SetLabelThumbnail, and items that were visible last time but are not now get
        /// RemoveLabelThumbnail. The new list becomes _lastItemsInView for the next event, for
        /// RefreshThumbnailsInView and for Dispose.
        /// </summary>
        private void FileListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var thumbnailsInView = this.GetThumbnailsInView(e);

            var forUpdate =  
                from fileMetadata in thumbnailsInView
                select fileMetadata;

            foreach (var fileMetadata in forUpdate)
                fileMetadata.SetLabelThumbnail();

            if (_lastItemsInView != null)
            {
                foreach (var fileMetadata in _lastItemsInView)
                {
                    if (!thumbnailsInView.Contains(fileMetadata))
                        fileMetadata.RemoveLabelThumbnail();
                }

                // The old list is cleared only after the comparison, and it is a different list
                // object from the one stored next.
                _lastItemsInView.Clear();
            }

            _lastItemsInView = thumbnailsInView;
        }

        /// <summary>
        /// Works out the visible items from a grid of equal cells the size of the first container,
        /// without asking each container for its position. A row holds floor(viewport width / item
        /// width) items, and the viewport spans ceil(height / item height) rows. The first row that
        /// overlaps the viewport starts a run of rows times columns items. For example, a 600x400
        /// viewport with 150x120 items gives 4 per row and 4 rows; at offset 250 the row at y 240
        /// is the first to overlap, so items 8 to 23 are returned.
        /// </summary>
        private List<FileMetadata> GetThumbnailsInView(ScrollChangedEventArgs e)
        {
            var lstVisibleObjects  = new List<FileMetadata>();

            var count = this.FileListBox.Items.Count;
            if (count == 0)
                return lstVisibleObjects;

            // The cast requires the first container to be generated and to be a ListViewItem. Its
            // DesiredSize stands in for the size of every item.
            var itemSize = ((ListViewItem) FileListBox.ItemContainerGenerator.ContainerFromIndex(0)).DesiredSize;
            var listBoxSize = new Size(e.ViewportWidth, e.ViewportHeight);

            var numberPerRow = (int)Math.Floor(listBoxSize.Width / itemSize.Width);
            var rowNum = (int) Math.Ceiling(listBoxSize.Height / itemSize.Height);

            // current index position (scroll didn't arrive at its position) 
            double positionY = 0;

            for (int i = 0; i < count; i+=numberPerRow)
            {
                // A row counts as visible when its top edge or its bottom edge lies inside the
                // viewport.
                if (positionY >= e.VerticalOffset && positionY < e.VerticalOffset + listBoxSize.Height
                    || positionY + itemSize.Height >= e.VerticalOffset && positionY + itemSize.Height < e.VerticalOffset + listBoxSize.Height)
                {
                    var count2 = numberPerRow * rowNum;

                    for (var j = 0; j < count2; j++)
                    {
                        if (i >= FileListBox.Items.Count)
                            break;

                        // The inner loop moves i forward itself, and the break after it ends the
                        // outer loop, so only one run of items is collected.
                        lstVisibleObjects.Add((FileListBox.Items[i] as FileMetadata));
                        i++;

                        if (i >= count)
                            break;
                    }

                    break;
                }

                positionY += itemSize.Height;
            }

            return lstVisibleObjects;
        }

        #region --- Fields ---

        private FileMetadataManager _fileMetadataManager;
        private Selector partCategory;
        private CloudMetadataManager _cloudMetadataManager;
        private IUserInteractionService _uiService;
        /// <summary>
        /// Shared by all loaders of one load. PopulateThumbnails and
        /// PrepareCancelAndClearExistingTasks replace it, while LoadThumbnailItems keeps the token
        /// it read on entry.
        /// </summary>
        private CancellationTokenSource _cancelTaskToken;
        /// <summary>
        /// Number of items that GetThumbnailsAsync adds synchronously before handing the rest to a
        /// pool thread.
        /// </summary>
        private const int INITIAL_THUMBNAILS_COUNT = 20;
        /// <summary>
        /// When true, PopulateThumbnails returns at once. Initialize sets it around its first
        /// selection and then restores it from NeverPopulateThumbnails.
        /// </summary>
        private bool _suppressPopulateThumbnails;
        private Task _waitForInitToComplete;
        /// <summary>
        /// The current cancel-and-reload wait. IsWaitForPopThumbnailsToCancelInBackground starts
        /// another one only after this task has completed.
        /// </summary>
        private Task _waitForPopThumbnailsToCancel;
        private Task _waitForGetThumbnailsToComplete;
        /// <summary>
        /// Items that had label thumbnails attached at the last scroll. It is null before the first
        /// scroll and after Dispose.
        /// </summary>
        private List<FileMetadata> _lastItemsInView;
        private IAnalyticsService _analyticsService;
        private Predicate<object> _filter;
        private ObservableCollection<string> _categoriesOrClassifications;
        private bool _isCloudFileLocation;
        private string _newCategoryName;
        private bool _actualCategoryPopupAction;
        private bool _showWriteClassifications;
        private IList<string> _blacklistedCategories;
        private bool _disposed;
        /// <summary>
        /// These names match the TemplatePart attributes on the class.
        /// </summary>
        public const string PART_DELETE_CATEGORY_BUTTON = "PART_DeleteCategoryButton";
        public const string DELETE_BUTTON_STYLE_KEY = "DeleteButtonStyle";
        public const string PART_CATEGORY_SELECTOR = "PART_CategoryListBox";
        #endregion

        /// <summary>
        /// True by default, so the visibility handler switches modes unless a caller turns this
        /// off.
        /// </summary>
        private bool _isShowAllCatsOrClassification = true;
    }
}
