/*
 * Lets a hosted dialog user pick one graphic file, either from a library described by a metadata
 * XML file, from a list of recently used graphics, or from a file browser. LoadMetadata has to run
 * after construction: it fills _manageGraphics and the recent-graphics store, and every later
 * category, subcategory, tooltip and regulatory lookup reads
 * _manageGraphics.CurrentGraphicFileBase. On the categories tab, the color checkbox, the selected
 * category and subcategory, the regulatory standard and the search text are combined into each
 * PreviewSurface.LoadGraphics call, whose returned count drives the no-results message. Choosing a
 * thumbnail or browsing sets SelectedGraphicPath, records it as recent and closes the host with
 * DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Reflection;
using GraphicManager;
using System.Windows.Automation.Peers;
using TORVOVO.Common.Components.Controls.GraphicDialog;
using TORVOVO.Core;
using TORVOVO.Core.Services;
using TORVOVO.Core.Application;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Presentation;
using TORVOVO.Core.Ninject;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for GraphicControl.xaml
    /// </summary>
    public partial class GraphicControl : HostableControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Graphic type names compared with GraphicTypeName in the metadata; the color checkbox
        /// picks which one every load and category build uses.
        /// </summary>
        private const string COLOR_GRAPHIC_TYPE = "Color";
        private const string MONOCHROME_GRAPHIC_TYPE = "Monochrome";
        private const string IMAGE_FOLDER_NAME = "Images";
        /// <summary>
        /// Cap on the visual recent list; when it holds this many, AddThumbnailToRecentFilesVisual
        /// drops the last element before inserting a new one at the front.
        /// </summary>
        private const int MAX_NUM_OF_RECENT = 35;
        /// <summary>
        /// Width and height given to every thumbnail made by CreateImage; the image itself is sized
        /// by GRAPHIC_CONTROL_IMAGE_SIZE inside this box, which also gets an 8-unit margin.
        /// </summary>
        private const int BOUNDING_BOX_DIMENSION = 80;
		private const string GraphicKeywordAnalytics = "Graphic Keyword";
		private const string GRAPHIC_PREVIEW_CONTROL_NAME = "graphicPreviewControl";
		/// <summary>
		/// Image size passed to each GraphicThumbnail, smaller than the 80-unit bounding box so the
		/// image sits inside its border.
		/// </summary>
		private const int GRAPHIC_CONTROL_IMAGE_SIZE = 70;
		/// <summary>
		/// File name appended to the library folder (or to the assembly folder when no folder is
		/// given) by LoadGraphicManager.
		/// </summary>
		private const string METADATAFILE = "graphicMetadata.xml";

		/// <summary>
		/// Raised when a graphic was chosen on the browse tab
		/// </summary>
		public static readonly RoutedEvent BrowseTabUsedEvent = EventManager.RegisterRoutedEvent(
			"BrowseTabUsed", 
			RoutingStrategy.Bubble, 
			typeof(EventHandler<RoutedEventArgs>), 
			typeof(GraphicControl));

		// library
		private GraphicManager.ManageGraphics _manageGraphics;
		/// <summary>
		/// Persistent store of recent selections; it is loaded from the data folder in LoadMetadata
		/// and written through AddRecentFileToCurrent, while RecentGraphics holds only the
		/// thumbnails built from it.
		/// </summary>
		private TORVOVO.Common.Components.Controls.GraphicDialog.RecentGraphics _recentGraphics;
		/// <summary>
		/// Taken from _manageGraphics in the constructor and used for every category, subcategory,
		/// keyword and tooltip text shown to the user.
		/// </summary>
		public GraphicManager.GraphicTranslationHelper _graphicTranslationHelper;

		// Categories Tab
		private ObservableCollection<string> _graphicTypes; // grayscale or color
		private List<GraphicsCategoryHelper> _categories;
		private List<TORVOVO.Common.Components.Controls.GraphicDialog.GraphicSubCategoryHelper> _subCategoriesList;
		/// <summary>
		/// Thumbnails on the recent tab, newest first; elements are matched by their Tag, which
		/// CreateImage sets to the file path.
		/// </summary>
		private ObservableCollection<FrameworkElement> _recentGraphicsCollection;
		private ObservableCollection<RegulatoryStandard> _regulatoryStandards; //regulations
		private RegulatoryStandard _regulatoryStandard; //regulation
		/// <summary>
		/// Dropdowns built by SetAllCategoryThumbnails; ClearDropDownControls detaches their
		/// thumbnail handlers and empties this list before each rebuild.
		/// </summary>
		private List<GraphicCategoryDropDown> _categoryDropDowns; //graphic categories list
		private string _searchValue;
		/// <summary>
		/// Either "Color" or "Monochrome"; it is recomputed from the checkbox before most
		/// LoadGraphics calls and also as a side effect of building the category lists.
		/// </summary>
		private string _selectedGraphicTypeName;
		/// <summary>
		/// Root folder of the shared library; relative metadata file names are combined with it,
		/// and a selected path that contains it marks the selection as a provided library graphic.
		/// </summary>
		private string _sharedImageLibraryComponentPath;
		/// <summary>
		/// Armed by a mouse press on a Border thumbnail and cleared when a selection completes or
		/// the dialog is cancelled, so a release only selects when the press was armed first.
		/// </summary>
		private bool _canAddFile;
		/// <summary>
		/// Stays true until the control first becomes visible with categories loaded; while true, a
		/// category selection copies ColorGraphicsAsDefault to the checkbox and regulatory changes
		/// do not reload previews.
		/// </summary>
		bool _isFirstLoad = true;
		bool _categoryShouldLoadThumbnail = true;
		/// <summary>
		/// Gates lstSubCategories_SelectionChanged: a category selection sets it to whether the
		/// category supports filters, and a regulatory change turns it off.
		/// </summary>
		bool _subCategoryShouldLoadThumbnail;
		private bool _showCategoryList = true;
		/// <summary>
		/// Read by SelectSubcategory: true keeps the current subcategory when it is still listed,
		/// false resets to the "All" entry.
		/// </summary>
		bool _retainSubcategorySelection;
		bool _displayNoResults;
		bool _switchedGraphicType;
		/// <summary>
		/// When true, becoming visible forces the color checkbox to ColorGraphicsAsDefault; the
		/// first manual checkbox change clears it so the user's choice is not overwritten.
		/// </summary>
		public bool SetCheckBoxBasedOnPrinter;

		//search
		bool _categoriesTabSelected;

		//analytics
		private IAnalyticsService _analyticsService;

		private Guid _selectedCategoryId;

		/// <summary>
		/// Like most setters here, it raises PropertyChanged only when the value really changes,
		/// which is why callers set Guid.Empty and then the old value to force a notification.
		/// </summary>
		public Guid SelectedCategoryId
		{
			get { return _selectedCategoryId; }
			set
			{
				if (value != _selectedCategoryId)
				{
					_selectedCategoryId = value;
					NotifyPropertyChanged("SelectedCategoryId");
				}
			}
		}

		/// <summary>
		/// The list type is not observable, so bound views only see a new list instance; Clear or
		/// Add on the current list raise nothing.
		/// </summary>
		public List<GraphicsCategoryHelper> Categories
		{
			get { return _categories; }
			set
			{
				if (value != _categories)
				{
					_categories = value;
					NotifyPropertyChanged("Categories");
				}
			}
		}

		public List<GraphicSubCategoryHelper> SubCategoriesList
		{
			get { return _subCategoriesList; }
			set
			{
				if (value != _subCategoriesList)
				{
					_subCategoriesList = value;
					NotifyPropertyChanged("SubCategoriesList");
				}
			}
		}

		/// <summary>
		/// Plain accessor with no change notification; SetAllCategoryThumbnails fills this same
		/// list and returns it.
		/// </summary>
		public List<GraphicCategoryDropDown> CategoryDropDowns
		{
			get
			{
				return _categoryDropDowns;
			}
			set
			{
				_categoryDropDowns = value;
			}
		}

		public ObservableCollection<RegulatoryStandard> RegulatoryStandards
		{
			get { return _regulatoryStandards; }
			set
			{
				if (_regulatoryStandards != value)
				{
					_regulatoryStandards = value;
					NotifyPropertyChanged("RegulatoryStandards");
				}
			}
		}

		public RegulatoryStandard RegulatoryStandard
		{
			get { return _regulatoryStandard; }
			set
			{
				if (_regulatoryStandard != value)
				{
					_regulatoryStandard = value;
					NotifyPropertyChanged("RegulatoryStandard");
				}
			}
		}

		public string SearchValue
		{
			get { return _searchValue; }
			set
			{
				if (_searchValue != value)
				{
					_searchValue = value;
					NotifyPropertyChanged("SearchValue");
				}
			}
		}

		public ObservableCollection<FrameworkElement> RecentGraphics
		{
			get { return _recentGraphicsCollection; }
			set { _recentGraphicsCollection = value; }
		}

		/// <summary>
		/// Result read by the host after the dialog closes; set by thumbnail selection and by both
		/// browse paths.
		/// </summary>
		public string SelectedGraphicPath { get; set; }
		/// <summary>
		/// True when the selected path contains _sharedImageLibraryComponentPath, found by a
		/// substring test rather than a path comparison.
		/// </summary>
		public bool IsSelectedProvidedSyranexGraphic { get; private set; }

		//commonprintersettings
		private bool _colorGraphicsAsDefault;

		private bool _colorGraphicsEnabled = true;

		/// <summary>
		/// Raises PropertyChanged on every set, even with an unchanged value; GetSVGControls sets
		/// it false while building thumbnails and true afterwards.
		/// </summary>
		public bool ColorGraphicsEnabled
		{
			get
			{
				return _colorGraphicsEnabled;
			}
			set
			{
				_colorGraphicsEnabled = value;
				NotifyPropertyChanged("ColorGraphicsEnabled");
			}
		}

		//commonprintersettings
		private bool _categoriesAsDefaultTab;

		/// <summary>
		/// When true, each time the control becomes visible it switches to the categories tab and
		/// rebuilds the category list.
		/// </summary>
		public bool CategoriesAsDefaultTab
		{
			get { return _categoriesAsDefaultTab; }
			set
			{
				_categoriesAsDefaultTab = value;
				NotifyPropertyChanged("CategoriesAsDefaultTab");
			}
		}

		//commonprintersettings
		public bool ColorGraphicsAsDefault
		{
			// Only a real change pushes the value into the checkbox and notifies; CheckBox_Checked
			// writes the checkbox state back here, and the equality test keeps that round trip
			// from repeating work.
			get { return _colorGraphicsAsDefault; }
			set
			{
				if (_colorGraphicsAsDefault != value)
				{
					_colorGraphicsAsDefault = value;
					UpdateCheckBox(value);
					NotifyPropertyChanged("ColorGraphicsAsDefault");
				}
			}
		}

		/// <summary>
		/// Sets the color checkbox directly so the UI follows the stored default.
		/// </summary>
		private void UpdateCheckBox(bool isCkecked)
		{
			chkBoxShowColorGraphics.IsChecked = isCkecked;
		}

		private GraphicsCategoryHelper _selectedCategoryItem;

		/// <summary>
		/// Equality is decided by the incoming value's Equals, so GraphicsCategoryHelper's own
		/// equality rules decide whether a change is announced.
		/// </summary>
		public GraphicsCategoryHelper SelectedCategoryItem
		{
			get
			{
				return _selectedCategoryItem;
			}
			set
			{
				if (!value.Equals(_selectedCategoryItem))
				{
					_selectedCategoryItem = value;
					NotifyPropertyChanged("SelectedCategoryItem");
				}
			}
		}

		private GraphicSubCategoryHelper _selectedSubCategoryItem;

		public GraphicSubCategoryHelper SelectedSubCategoryItem
		{
			get { return _selectedSubCategoryItem; }
			set
			{
                // The "All" subcategory is assigned and announced even when equal to the current
                // item, so choosing it again still raises a notification.
                if (!value.Equals(_selectedSubCategoryItem) || value.SubCategoryId == ALL_SUBCATEGORIES_ID)
                {
					_selectedSubCategoryItem = value;
					NotifyPropertyChanged("SelectedSubCategoryItem");
				}
			}
		}

		private Guid _selectedSubCategoryId;
		public Guid SelectedSubCategoryId
		{
			get { return _selectedSubCategoryId; }
			set
			{
				if (value != _selectedSubCategoryId)
				{
					_selectedSubCategoryId = value;
					NotifyPropertyChanged("SelectedSubCategoryId");
				}
			}
		}

		private bool _supportFilters;
		public bool SupportFilters
		{
			get { return _supportFilters; }
			set
			{
				if (value != _supportFilters)
				{
					_supportFilters = value;
					NotifyPropertyChanged("SupportFilters");
				}
			}
		}

		//created to force update of category list if settings changed while current editor tab is showing
		private bool _isMetaDataLoaded;

		public bool IsMetaDataLoaded
		{
			get
			{
				return _isMetaDataLoaded;
			}
			set
			{
				_isMetaDataLoaded = value;
				NotifyPropertyChanged("IsMetaDataLoaded");
			}
		}

		public bool DisplayNoResults
		{
			get
			{
				return _displayNoResults;
			}
			set
			{
				if (_displayNoResults != value)
				{
					_displayNoResults = value;
					NotifyPropertyChanged("DisplayNoResults");
				}
			}
		}

		/// <summary>
		/// Only an actual change resizes the column: 28 star units show the category list and 0
		/// collapses it, giving search results the full width.
		/// </summary>
		public bool ShowCategoryList
		{
			get
			{
				return _showCategoryList;
			}

			set
			{
				if (_showCategoryList != value)
				{
					_showCategoryList = value;

					if (ShowCategoryList) //show category list
						this.CategoryListColumn.Width = new GridLength(28, GridUnitType.Star);
					else
						this.CategoryListColumn.Width = new GridLength(0);
				}

			}
		}

		//the dialog that holds the graphic preview control
		private TORVOVO.Common.Components.Controls.GraphicDialog.GraphicPreviewControl _previewSurface;
		/// <summary>
		/// Located in the visual tree once in the constructor; every preview load and refresh goes
		/// through it.
		/// </summary>
		public TORVOVO.Common.Components.Controls.GraphicDialog.GraphicPreviewControl PreviewSurface
		{
			get
			{
				return _previewSurface;
			}

			set
			{
				if (value != _previewSurface)
				{
					_previewSurface = value;
				}
			}
		}

        /// <summary>
        /// Ids of the synthetic "All" entries that this control inserts into the subcategory,
        /// regulatory and category lists; comparisons against them choose the unfiltered paths.
        /// </summary>
        readonly Guid ALL_SUBCATEGORIES_ID = new Guid("e049d528-bb37-4640-85ed-2f8359e7560f");
        readonly Guid ALL_REGULATORYSTANDARDS_ID = new Guid("9593CE71-3BB1-4ECE-AAE4-0BE512A8E392");
        readonly Guid ALL_CATEGORIES_ID = new Guid("CDDE130C-A175-4DF5-AD77-A812BAE59D59");

        /// <summary>
        /// default constructor for graphic control
        /// </summary>
        public GraphicControl()
		{
			// Must come first, since the following lines use named XAML elements such as
			// categoryDropdowns and cb_RegulatoryStandards.
			InitializeComponent();

			// Makes the XAML bindings resolve against this control's own properties.
			this.DataContext = this;
			_analyticsService = TORVOVO.Core.ServiceLocatorExtension.GetAnalyticsService(TORVOVO.Core.BWServiceLocator.Current);

			// Created empty; metadata only arrives when LoadMetadata hands a stream to
			// LoadGraphicManager.
			_manageGraphics = new GraphicManager.ManageGraphics(null);
			_recentGraphics = new TORVOVO.Common.Components.Controls.GraphicDialog.RecentGraphics();
			_graphicTranslationHelper = _manageGraphics.GraphicTranslationHelper;

			_graphicTypes = new ObservableCollection<string>();
			_categories = new List<GraphicsCategoryHelper>();
			_subCategoriesList = new List<GraphicSubCategoryHelper>();
			_recentGraphicsCollection = new ObservableCollection<FrameworkElement>();
			_regulatoryStandards = new ObservableCollection<RegulatoryStandard>();
			_categoryDropDowns = new List<GraphicCategoryDropDown>();
			_searchValue = string.Empty;

			// Needs the template applied, which GetGraphicPreviewControl forces, because the
			// control is searched for before the element is shown.
			PreviewSurface = this.GetGraphicPreviewControl(categoryDropdowns);

			// Inserts the "All" regulatory entry at construction, so it stays first when
			// LoadRegulatoryStandards later appends the metadata standards.
			SetupRegulatoryStandardsList();
		}



		/// <summary>
		/// Supplies the custom automation peer for accessibility and UI automation clients.
		/// </summary>
		protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
		{
			return new GraphicControlAutomationPeer(this);
		}

		/// <summary>
		/// loads the graphics metadata
		/// </summary>
		/// <param name="sharedImageLibraryComponentPath"></param>
		/// <param name="pathToDataFolder"></param>
		public void LoadMetadata(string sharedImageLibraryComponentPath, string pathToDataFolder)
		{
			// Order matters: the library metadata must be in _manageGraphics before LoadCategories
			// and LoadRegulatoryStandards read it, and the recent store must be loaded before
			// AddRecentFiles builds thumbnails from it.
			_sharedImageLibraryComponentPath = sharedImageLibraryComponentPath;
			LoadGraphicManager(sharedImageLibraryComponentPath, _manageGraphics);

			_recentGraphics.LoadMetadata(pathToDataFolder);

			//Categories Tab
			LoadCategories();
			LoadRegulatoryStandards();

			//Recent Files Tab
			AddRecentFiles();
		}

		/// <summary>
		/// Load Metadata of graphics for the Graphics Control with default category
		/// </summary>
		/// <param name="sharedImageLibraryComponentPath"></param>
		/// <param name="pathToDataFolder"></param>
		/// <param name="defaultCategory"></param>
		public void LoadMetadata(string sharedImageLibraryComponentPath, string pathToDataFolder, Guid defaultCategory)
		{
			// Unlike the two-argument overload, this one does not append the metadata regulatory
			// standards; it selects the given category once the list is built.
			LoadGraphicManager(sharedImageLibraryComponentPath, _manageGraphics);
			_recentGraphics.LoadMetadata(pathToDataFolder);

			_sharedImageLibraryComponentPath = sharedImageLibraryComponentPath;

			//Categories Tab
			LoadCategories();
			// Leaves the selection untouched when the id is not among the loaded categories.
			ChangeSelectedCategory(defaultCategory);
			//Recent Files Tab
			AddRecentFiles();
		}

		/// <summary>
		/// loadGraphicManager loads the metadata from the graphicXmlFilePath
		/// </summary>
		/// <param name="graphicXmlFilePath"></param>
		/// <param name="manageGraphics"></param>
		/// <returns></returns>
		public static bool LoadGraphicManager(string graphicXmlFilePath, GraphicManager.ManageGraphics manageGraphics)
		{
			// The metadata file is read only when both its folder and the file exist; otherwise
			// manageGraphics is left as it was and no exception is raised.
			bool result = false;
			String pathToFile;
			if (graphicXmlFilePath == null)
			{
				// With no folder given, the file is looked for next to the executing assembly;
				// CodeBase is a URI, so LocalPath turns it into a file system path before the
				// directory is taken.
				Uri uri = new Uri(Assembly.GetExecutingAssembly().CodeBase);
				pathToFile = Path.Combine(Path.GetDirectoryName(uri.LocalPath), METADATAFILE);
			}
			else
			{
				pathToFile = Path.Combine(graphicXmlFilePath, METADATAFILE);
			}

			if (!Directory.Exists(Path.GetDirectoryName(pathToFile)) || !File.Exists(pathToFile))
				result = false;
			else
			{
				//read the XML file
				using
				(
					var testXmlFileStream = new FileStream(pathToFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)
				)
				{
					// Opened read-only with FileShare.ReadWrite so a file another process holds
					// open for writing can still be read; the using block closes the stream once
					// LoadMetadata returns.
					manageGraphics.LoadMetadata(testXmlFileStream);
				}
			}

			return result;
		}

		/// <summary>
		/// update the category - Set Categories that is checked
		/// </summary>
		/// <param name="categoryId"></param>
		/// <returns></returns>
		public bool ChangeSelectedCategory(Guid categoryId)
		{
			// Returns true and sets SelectedCategoryItem only when a category with this id exists;
			// otherwise returns false with no change.
			bool retValue = false;
			if (Categories.Any(x => x.CategoryId.Equals(categoryId)))
			{
				SelectedCategoryItem = Categories.FirstOrDefault(x => x.CategoryId.Equals(categoryId));
				retValue = true;
			}
			return retValue;
		}

		/// <summary>
		/// check if image valid color SVG is really grayscale SVG
		/// </summary>
		/// <returns></returns>
		public bool IsSelectedFileColor()
		{
			// Path.GetFileName keeps the extension and strips only the folder, e.g. a path ending
			// in "\sign.svg" gives "sign.svg", which is the key passed to GetIsGraphicColor.
			String fileNameWithoutExtention = Path.GetFileName(SelectedGraphicPath);

			return _manageGraphics.GetIsGraphicColor(fileNameWithoutExtention);
		}

		#region Browse Tab

		/// <summary>
		/// On a confirmed file dialog, the chosen file becomes the selection, is stored as recent
		/// and closes the host; any exception, including one from building the thumbnail, is
		/// swallowed and leaves the dialog open.
		/// </summary>
		private void btnBrowse_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialogViewModel openFileDialog = new OpenFileDialogViewModel(Properties.Resources.GraphicDialog_ImageFilter, Properties.Resources.FileExtension_JPG);
			if (this.GetUiService().Show(openFileDialog))
			{
				try
				{
					//add the image that the user chose straight to the recent files.
					//add the image & svg control to the thumbnail
					var control = CreateImage(openFileDialog.FileName);
					SelectedGraphicPath = openFileDialog.FileName;
					_recentGraphics.AddRecentFileToCurrent(SelectedGraphicPath);
					Host.DialogResult = true;
					//add to recent files
					AddThumbnailToRecentFilesVisual(control);
				}
				catch
				{
					//ignore
				}
			}
		}

		/// <summary>
		/// Disarms thumbnail selection and closes the host with a false result.
		/// </summary>
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			_canAddFile = false;
			Host.DialogResult = false;
		}

		#endregion //Browse Tab

		#region Categories Tab

		private void btnClearSearch_Click(object sender, RoutedEventArgs e)
		{
			ClearSearchInfo();
		}

		/// <summary>
		/// Search always covers every category, so the selection is forced to "All" before loading.
		/// </summary>
		private void btnSearchGraphics_Click(object sender, RoutedEventArgs e)
		{
			//display all categories
			SetToAllCategories();

			// A non-blank term hides the category list to give results the full width; a blank one
			// shows it again.
			if (!string.IsNullOrEmpty(SearchValue?.Trim()))
				ShowCategoryList = false;
			else
				ShowCategoryList = true;

			// The term is trimmed and lower-cased before the search, and the returned count of
			// found files decides whether the no-results message appears.
			var filesFound = PreviewSurface.LoadGraphics(this, this._manageGraphics, this._selectedGraphicTypeName, SelectedCategoryItem.CategoryName, RegulatoryStandard, SearchValue?.Trim().ToLower());
			if (filesFound == 0)
			{
				DisplayNoResults = true;
				ShowNoResultsMessage();
			}
			
			PreviewSurface.RefreshPreview();
			// The raw search text is tracked even when nothing was found.
			_analyticsService?.TrackEvent("Editor. Graphics search terms used", SearchValue);
		}

		/// <summary>
		/// key down in search text box
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void SearchGraphicsKeyDown(object sender, KeyEventArgs e)
		{
			// Passes the key to the base handler first; only Return then runs the same search as
			// the search button.
			base.OnKeyDown(e); //bubble event
			if (e.Key == Key.Return)
			{
				//display all categories
				SetToAllCategories();

				if (!string.IsNullOrEmpty(SearchValue?.Trim()))
					ShowCategoryList = false;
				else
					ShowCategoryList = true;

				var filesFound = PreviewSurface.LoadGraphics(this, this._manageGraphics, this._selectedGraphicTypeName, SelectedCategoryItem.CategoryName, RegulatoryStandard, SearchValue?.Trim().ToLower());
				if (filesFound == 0)
				{
					DisplayNoResults = true;
					ShowNoResultsMessage();
				}

				PreviewSurface.RefreshPreview();
				_analyticsService?.TrackEvent("Editor. Graphics search terms used", SearchValue);
			}
		}

		/// <summary>
		/// Picks the synthetic "All" entry; if none is found RegulatoryStandard keeps its value,
		/// and the combo box is set to that value either way.
		/// </summary>
		private void SetToAllRegulatoryStandards()
		{
			//set selection to all regulatory standards
			foreach (var regulatoryStandard in RegulatoryStandards)
			{
				if (regulatoryStandard.Id == ALL_REGULATORYSTANDARDS_ID)
				{
					RegulatoryStandard = regulatoryStandard;
					break;
				}
			}
			cb_RegulatoryStandards.SelectedItem = RegulatoryStandard;
		}


		private void SetToAllCategories()
		{
			//set selection to all categories
			SelectedCategoryId = ALL_CATEGORIES_ID;
		}

		/// <summary>
		/// loads the categories from the metadata
		/// </summary>
		private void LoadCategories()
		{
			// Assigns a new list, which raises the Categories notification for bound views.
			this.Categories = this.GetAllCategoriesList();
		}

		/// <summary>
		/// clear the search information on clear button
		/// </summary>
		private void ClearSearchInfo()
		{
			// Resets in order: empty term, "All" regulatory standard, category flags rebuilt
			// against the unfiltered standard, then previews reloaded for the current category
			// with no term and the category list shown again.
			SearchValue = String.Empty;
			SetToAllRegulatoryStandards();
			//reset the categories list
			SetCategoriesList();

			PreviewSurface.LoadGraphics(this, this._manageGraphics, this._selectedGraphicTypeName, SelectedCategoryItem.CategoryName, RegulatoryStandard, SearchValue);

			PreviewSurface.RefreshPreview();
			ShowCategoryList = true;
		}

		/// <summary>
		/// Load the Categories that gets displayed in the ItemsStyle
		/// Set the Categories that is active
		/// </summary>
		/// <param name="graphicTypeName"></param>
		/// <param name="selectedCategoryId"></param>
		/// <returns></returns>
		private List<GraphicSubCategoryHelper> GetListOfSubCategories(string graphicTypeName, Guid selectedCategoryId)
		{
			// get the list of subctegories of the selected category for the given graphictypename
			GraphicSubCategoryHelper subCategory = new GraphicSubCategoryHelper();
			// Returned empty when the graphic type or category is unknown; otherwise the "All"
			// entry is always at index 0.
			List<GraphicSubCategoryHelper> subCategoriesList = new List<GraphicSubCategoryHelper>();

			// Looks up the type list by name; an unknown type name yields an empty list with no
			// "All" entry.
			GraphicType graphicType = _manageGraphics.CurrentGraphicFileBase.GraphicTypeList.FirstOrDefault(gt => gt.GraphicTypeName == graphicTypeName);

			if (graphicType == null)
				return subCategoriesList;

			GraphicCategory graphicCategory = graphicType.CategoryList.FirstOrDefault(gc => gc.CategoryId == selectedCategoryId);

			String allSubcategoriesString = Properties.Resources.GraphicsControl_FilterAllSubCategories;

			// The "All categories" pseudo category has no metadata entry, so it gets only the
			// "All" subcategory.
			if (selectedCategoryId == ALL_CATEGORIES_ID) //Display ALL Categories
			{
                subCategory.GraphicsubCategoryName = allSubcategoriesString;
                subCategory.SubCategoryId = ALL_SUBCATEGORIES_ID;
                subCategoriesList.Add(subCategory);
				return subCategoriesList;
			}
			else if (graphicCategory == null)
			{
				return subCategoriesList;
			}

            subCategory.GraphicsubCategoryName = allSubcategoriesString;
            subCategory.SubCategoryId = ALL_SUBCATEGORIES_ID;

            //add subcategories to the list
            foreach (GraphicSubCategory graphicSubCategory in graphicCategory.SubCategoryList)
			{
				// Hidden subcategories are left out; Convert.ToBoolean reads the metadata flag.
				if (!Convert.ToBoolean(graphicSubCategory.IsHidden))
				{
					// An empty id is replaced with a new Guid written back into the metadata
					// object, so later lookups in this session see a stable id.
					if (graphicSubCategory.CategoryId == Guid.Empty)
					{
						graphicSubCategory.CategoryId = Guid.NewGuid();
					}
					GraphicSubCategoryHelper sub = new GraphicSubCategoryHelper();
					sub.GraphicsubCategoryName = _graphicTranslationHelper.TranslateString(graphicSubCategory.SubCategoryName);
					sub.SubCategoryId = graphicSubCategory.CategoryId;
					sub.FilesList = graphicSubCategory.FilesList;
					subCategoriesList.Add(sub);
				}
			}
			// Distinct uses GraphicSubCategoryHelper's own equality; the "All" entry is inserted
			// after it so it cannot be removed and always ends up first.
			subCategoriesList = subCategoriesList.Distinct().ToList();
			subCategoriesList.Insert(0, subCategory);
			return subCategoriesList;
		}

		/// <summary>
		/// Get all the Categories in the xml file
		/// This list gets displayed on the screen
		/// </summary>
		/// <returns></returns>
		private List<GraphicsCategoryHelper> GetAllCategoriesList()
		{
			List<GraphicsCategoryHelper> categoryList = new List<GraphicsCategoryHelper>();
			// Without type data the result is empty, with no "All" entry.
			List<GraphicType> lstGraphicType = _manageGraphics.CurrentGraphicFileBase.GraphicTypeList;

			if (lstGraphicType == null)
				return categoryList;

			// Also records the chosen type in _selectedGraphicTypeName, which later LoadGraphics
			// calls reuse.
			_selectedGraphicTypeName = (chkBoxShowColorGraphics.IsChecked.GetValueOrDefault()) ?
				COLOR_GRAPHIC_TYPE : MONOCHROME_GRAPHIC_TYPE;

			var graphicCategories = lstGraphicType.FirstOrDefault(t => t.GraphicTypeName.Equals(_selectedGraphicTypeName)).CategoryList;

			foreach (GraphicCategory graphicCategory in graphicCategories)
			{
				// Gives id-less categories a new Guid stored back in the metadata so selection by
				// id works for the rest of the session.
				if (graphicCategory.CategoryId == Guid.Empty)
				{
					graphicCategory.CategoryId = Guid.NewGuid();
				}

				GraphicsCategoryHelper graphicsCategoryHelper = new GraphicsCategoryHelper();
				graphicsCategoryHelper.CategoryId = graphicCategory.CategoryId;
				graphicsCategoryHelper.CategoryName = _graphicTranslationHelper.TranslateString(graphicCategory.CategoryName);
				graphicsCategoryHelper.IncludeFilter = Convert.ToBoolean(graphicCategory.IncludeFilter);
				graphicsCategoryHelper.IncludeHeadings = Convert.ToBoolean(graphicCategory.IncludeHeadings);
				var count = 0;

				// A category without subcategories is shown disabled and not bold.
				if (graphicCategory.SubCategoryList.Count == 0)
				{
					graphicsCategoryHelper.CategoryEnabledFlag = false;
					graphicsCategoryHelper.IsNotBoldFlag = true;
				}
				else
				{
					// More than one subcategory forces headings on, whatever the metadata flag
					// says.
					if (graphicCategory.SubCategoryList.Count > 1)
						graphicsCategoryHelper.IncludeHeadings = true;

					// Counts empty subcategories until the first one with files. Example: file
					// counts 0, 0, 2 give count 2, below 3, so the category is enabled; 0, 0, 0
					// give count 3 and disable it.
					foreach (GraphicSubCategory subcategory in graphicCategory.SubCategoryList)
					{
						if (subcategory.FilesList.Count > 0)
							break;
						else
							count++;
					}
					if (count < graphicCategory.SubCategoryList.Count)
						graphicsCategoryHelper.CategoryEnabledFlag = true;
					else
					{
						graphicsCategoryHelper.CategoryEnabledFlag = false;
						graphicsCategoryHelper.IsNotBoldFlag = true;
					}
				}
				categoryList.Add(graphicsCategoryHelper);
			}

			// Adds categories that exist only in the other graphic type, disabled, so the list
			// shows the same categories in color and monochrome.
			var missingCategories = AddMissingCategories(categoryList);

			foreach (GraphicsCategoryHelper missingCategory in missingCategories)
			{
				categoryList.Add(missingCategory);
			}

			// Sorted by translated name; "All categories" is inserted afterwards so it stays at
			// the top regardless of its name.
			var sortedCategories = categoryList.OrderBy(c => c.CategoryName).ToList();

			categoryList = sortedCategories;
			categoryList = SetupAllCategoriesCategory(categoryList);
			return categoryList;
		}

		/// <summary>
		/// Deal with the missing entries in the local metadata file if category doesnt
		/// exist in local metadata file, then its not enabled
		/// </summary>
		/// <param name="categoryList"></param>
		/// <returns></returns>
		private List<GraphicsCategoryHelper> AddMissingCategories(List<GraphicsCategoryHelper> categoryList)
		{
			List<GraphicsCategoryHelper> missingCategoriesList = new List<GraphicsCategoryHelper>();
			List<GraphicType> lstGraphicType = _manageGraphics.CurrentGraphicFileBase.GraphicTypeList;

			// Recomputed here too, so this method can be called without GetAllCategoriesList
			// running first.
			_selectedGraphicTypeName = (chkBoxShowColorGraphics.IsChecked.GetValueOrDefault()) ?
				COLOR_GRAPHIC_TYPE : MONOCHROME_GRAPHIC_TYPE;

			GraphicType selectedGraphicType = lstGraphicType.FirstOrDefault(t => t.GraphicTypeName.Equals(_selectedGraphicTypeName));


			// The comparison list is the first type whose name differs from the selected one, e.g.
			// the monochrome list when color is checked.
			var graphicCategories = lstGraphicType.FirstOrDefault(t => !t.GraphicTypeName.Equals(_selectedGraphicTypeName)).CategoryList;

			foreach (GraphicCategory category in graphicCategories)
			{
				// A category counts as missing when its id is absent from the selected type; it is
				// added translated but disabled and not bold.
				var missingCategory = selectedGraphicType.CategoryList.Where(x => x.CategoryId == category.CategoryId).FirstOrDefault();
				if (missingCategory == null)
				{
					GraphicsCategoryHelper graphicsCategoryHelper = new GraphicsCategoryHelper();
					graphicsCategoryHelper.CategoryId = category.CategoryId;
					graphicsCategoryHelper.CategoryName = _graphicTranslationHelper.TranslateString(category.CategoryName);
					graphicsCategoryHelper.IncludeFilter = Convert.ToBoolean(category.IncludeFilter);
					graphicsCategoryHelper.IncludeHeadings = Convert.ToBoolean(category.IncludeHeadings);
					graphicsCategoryHelper.CategoryEnabledFlag = false;
					graphicsCategoryHelper.IsNotBoldFlag = true;
					missingCategoriesList.Add(graphicsCategoryHelper);
				}
			}

			return missingCategoriesList;
		}

		/// <summary>
		/// Add the "all categories" category to the list
		/// </summary>
		/// <param name="allCategories"></param>
		/// <returns></returns>
		private List<GraphicsCategoryHelper> SetupAllCategoriesCategory(List<GraphicsCategoryHelper> allCategories)
		{
			// Builds the "All categories" entry with the sentinel id: always enabled, with
			// headings and no subcategory filter.
			GraphicsCategoryHelper graphicsCategoryHelper = new GraphicsCategoryHelper();
			graphicsCategoryHelper.CategoryId = ALL_CATEGORIES_ID;
			graphicsCategoryHelper.CategoryName = Properties.Resources.CategoriesControl_AllCategories;
			graphicsCategoryHelper.CategoryEnabledFlag = true;
			graphicsCategoryHelper.IncludeHeadings = true;
			graphicsCategoryHelper.IncludeFilter = false;
            // Inserted at index 0 of the same list instance, which is also returned.
            allCategories.Insert(0, graphicsCategoryHelper);
			return allCategories;
		}

		/// <summary>
		/// Adds the "ALL" regulatory standards
		/// </summary>
		private void SetupRegulatoryStandardsList()
		{
			// Builds the synthetic "All" standard that every regulatory comparison treats as no
			// filter.
			RegulatoryStandard all = new RegulatoryStandard();
			all.Name = Properties.Resources.GraphicControl_AllRegulatoryStandards;
			all.Id = ALL_REGULATORYSTANDARDS_ID;

			RegulatoryStandards.Add(all);
			cb_RegulatoryStandards.SelectedItem = all;
			RegulatoryStandard = all;
		}


		/// <summary>
		/// add the regulatory standards from the metadata to the list
		/// </summary>
		private void LoadRegulatoryStandards()
		{
			TORVOVO.Common.Components.Controls.GraphicDialog.GraphicsRegulatoryStandardHelper graphicsRegulatoryStandardHelper = new TORVOVO.Common.Components.Controls.GraphicDialog.GraphicsRegulatoryStandardHelper();

			// Each standard from the metadata is appended after the "All" entry as the metadata
			// object itself, with its Name left untranslated.
			foreach (var regulatoryStandard in _manageGraphics.CurrentGraphicFileBase.RegulatoryStandards)
			{
				graphicsRegulatoryStandardHelper.RegulatoryStandardId = regulatoryStandard.Id;
				graphicsRegulatoryStandardHelper.RegulatoryStandardName = _graphicTranslationHelper.TranslateString(regulatoryStandard.Name);
				RegulatoryStandards.Add(regulatoryStandard);
			}
		}

		#endregion //Categories Tab

		#region Categories Tab Events

		/// <summary>
		/// Regulatory Combo box selection changed
		/// Triggers the load of the thumbnail rectangles
		/// </summary>
		void RegulatoryStandard_Changed(object sender, SelectionChangedEventArgs e)
		{
			// Reacts only when an item was added to the selection, not on pure deselection.
			if (e.AddedItems.Count > 0)
			{
				// After a standard change, subcategory selection changes stop reloading previews
				// until the next category selection sets this flag again.
				_subCategoryShouldLoadThumbnail = false;

				//find the selected regulatory standard
				foreach (var regulatoryStandard in RegulatoryStandards)
				{
					// The new standard is matched by comparing the added item's ToString with each
					// Name; with no match RegulatoryStandard keeps its old value.
					if (e.AddedItems[0].ToString() == regulatoryStandard.Name)
					{
						RegulatoryStandard = regulatoryStandard;
						break;
					}
				}
				cb_RegulatoryStandards.SelectedItem = RegulatoryStandard;

				//only refresh after the first load
				if (!_isFirstLoad)
				{
					// Nothing reloads before the first visible load, or when no category is
					// selected by name.
					if (!String.IsNullOrEmpty(SelectedCategoryItem.CategoryName))
					{
						var type = (chkBoxShowColorGraphics.IsChecked.HasValue && chkBoxShowColorGraphics.IsChecked.Value) ?
                        COLOR_GRAPHIC_TYPE : MONOCHROME_GRAPHIC_TYPE;

						// The subcategory is reset to "All" only when the standard is "All" and
						// the category has no filters; in every other case the current subcategory
						// is kept if it is still listed.
						if (RegulatoryStandard.Id == ALL_REGULATORYSTANDARDS_ID)
						{
							if (!SelectedCategoryItem.IncludeFilter)
								_retainSubcategorySelection = false;
							else
								_retainSubcategorySelection = true;
						}
						else
							_retainSubcategorySelection = true;

						SelectSubcategory(type);

						// Non-filter categories: without a search term the current category is
						// reloaded, and when it has no files under the new standard the view falls
						// back to all categories before showing no results.
						if (!SelectedCategoryItem.IncludeFilter)
						{
							//to clear out the search results when subcategory is "All"
							if (String.IsNullOrEmpty(SearchValue))
							{
								//not search mode
								var filesFound = PreviewSurface.LoadGraphics(this, this._manageGraphics, this._selectedGraphicTypeName, SelectedCategoryItem.CategoryName, RegulatoryStandard, SearchValue);
								// If "All categories" itself is already empty, there is nothing to
								// fall back to, so the message appears at once.
								if (SelectedCategoryId == ALL_CATEGORIES_ID && filesFound == 0)
								{
									DisplayNoResults = true;
									ShowNoResultsMessage();
								}
								else if (filesFound == 0)
								{
									// Falls back to every category and loads again; the message
									// appears only if that is empty too.
									SetToAllCategories();
									var dropped2 = PreviewSurface.LoadGraphics(this, this._manageGraphics, this._selectedGraphicTypeName, SelectedCategoryItem.CategoryName, RegulatoryStandard, SearchValue);
									if (dropped2 == 0)
									{
										DisplayNoResults = true;
										ShowNoResultsMessage();
									}
								}
								// Rebuilds the enabled and bold flags so categories without files
								// under the new standard are greyed out.
								SetCategoriesList();
								PreviewSurface.RefreshPreview();
							}
							else
							{
								//search mode
								ClearDropDownControls();
								this._selectedGraphicTypeName = (chkBoxShowColorGraphics.IsChecked.GetValueOrDefault()) ? COLOR_GRAPHIC_TYPE : MONOCHROME_GRAPHIC_TYPE;
								var dropped = PreviewSurface.LoadGraphics(this, this._manageGraphics, this._selectedGraphicTypeName, SelectedCategoryItem.CategoryName, RegulatoryStandard, SearchValue);
								if (dropped == 0)
								{
									DisplayNoResults = true;
									ShowNoResultsMessage();
								}
								else
									SetToAllCategories();

								SetCategoriesList();

								PreviewSurface.RefreshPreview();
							}
						}
						else
						{
							// Filter categories: the same fallback to all categories when the
							// current one has no files under the standard.
							var filesFound = PreviewSurface.LoadGraphics(this, this._manageGraphics, this._selectedGraphicTypeName, SelectedCategoryItem.CategoryName, RegulatoryStandard, SearchValue);
							if (filesFound == 0)
							{
								SetToAllCategories();
								var filesFound2 = PreviewSurface.LoadGraphics(this, this._manageGraphics, this._selectedGraphicTypeName, SelectedCategoryItem.CategoryName, RegulatoryStandard, SearchValue);
								if (filesFound2 == 0)
								{
									DisplayNoResults = true;
									ShowNoResultsMessage();
								}
							}
							SetCategoriesList();
							PreviewSurface.RefreshPreview();
						}
					}
				}
			}
		}

		/// <summary>
		/// Populate the Category List
		/// </summary>
		/// <param name="hoverCategory"></param>
		private void SetCategoriesList(String hoverCategory = null)
		{
			// Rebuilds the category list with enabled flags that respect the current regulatory
			// standard, unlike GetAllCategoriesList which only checks for any files.
			List<GraphicsCategoryHelper> categoryList = new List<GraphicsCategoryHelper>();

			List<GraphicType> lstGraphicType = _manageGraphics.CurrentGraphicFileBase.GraphicTypeList;

			_selectedGraphicTypeName = (chkBoxShowColorGraphics.IsChecked.GetValueOrDefault()) ?
				COLOR_GRAPHIC_TYPE : MONOCHROME_GRAPHIC_TYPE;

			var graphicCategories = lstGraphicType.FirstOrDefault(t => t.GraphicTypeName.Equals(_selectedGraphicTypeName)).CategoryList;

			foreach (GraphicCategory graphicCategory in graphicCategories)
			{
				GraphicsCategoryHelper graphicsCategoryHelper = new GraphicsCategoryHelper();
				graphicsCategoryHelper.CategoryId = graphicCategory.CategoryId;
				graphicsCategoryHelper.CategoryName = _graphicTranslationHelper.TranslateString(graphicCategory.CategoryName);
				graphicsCategoryHelper.IncludeFilter = Convert.ToBoolean(graphicCategory.IncludeFilter);
				graphicsCategoryHelper.IncludeHeadings = Convert.ToBoolean(graphicCategory.IncludeHeadings);

				bool hasFiles = false;

				foreach (GraphicSubCategory graphicSubCategory in graphicCategory.SubCategoryList)
				{
					List<String> fileNames = new List<string>();
					// With the "All" standard every file counts; otherwise only files whose
					// Regulations text equals the standard's Name exactly.
					if (RegulatoryStandard.Id == ALL_REGULATORYSTANDARDS_ID)
					{
						fileNames = graphicSubCategory.FilesList.Select(x => x.FileName).ToList();
					}
					else
					{
						fileNames = graphicSubCategory.FilesList.Where(r => r.Regulations == RegulatoryStandard.Name).Select(x => x.FileName).ToList();
					}

					// One matching file in any subcategory is enough to enable the category.
					if (fileNames.Count > 0)
					{
						hasFiles = true;
						break;
					}
				}
				if (!hasFiles)
				{
					graphicsCategoryHelper.CategoryEnabledFlag = false;
					graphicsCategoryHelper.IsNotBoldFlag = true;
				}
				else
				{
					graphicsCategoryHelper.CategoryEnabledFlag = true;
					graphicsCategoryHelper.IsNotBoldFlag = false;
				}

				// Marks the category whose translated name equals the hovered dropdown's name, so
				// the list can highlight it while "All categories" is shown.
				if (graphicsCategoryHelper.CategoryName == hoverCategory)
				{
					graphicsCategoryHelper.IsHoveredOverAllCategories = true;
				}

				categoryList.Add(graphicsCategoryHelper);
			}

			var missingCategories = AddMissingCategories(categoryList);

			foreach (GraphicsCategoryHelper missingCategory in missingCategories)
			{
				categoryList.Add(missingCategory);
			}

			var sortedCategories = categoryList.OrderBy(cl => cl.CategoryName).ToList();
			categoryList = sortedCategories;
			// Assigns a new list with "All categories" first, which raises the Categories
			// notification.
			Categories = SetupAllCategoriesCategory(categoryList);
		}

		/// <summary>
		/// Catgory list selection changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void lstCategories_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Runs only when a category was added to the selection.
			if (e.AddedItems.Count > 0)
			{
				ClearDropDownControls();
				// Cleared in place, which raises no notification; the new list is assigned a few
				// lines later.
				SubCategoriesList.Clear(); //clear the subcategories for changing categories

				// On first load the checkbox is set to the default before the graphic type is read
				// from it.
				if (_isFirstLoad)
				{
					chkBoxShowColorGraphics.IsChecked = ColorGraphicsAsDefault;
				}

				// Filter categories reload previews when their subcategory changes; other
				// categories reload only through this handler.
				SupportFilters = SelectedCategoryItem.IncludeFilter;
				_subCategoryShouldLoadThumbnail = SupportFilters;
				_categoryShouldLoadThumbnail = !SupportFilters;

				this._selectedGraphicTypeName = (chkBoxShowColorGraphics.IsChecked.HasValue && chkBoxShowColorGraphics.IsChecked.Value) ?
                    COLOR_GRAPHIC_TYPE : MONOCHROME_GRAPHIC_TYPE;

				//Set Each Category GraphicSubcategory
				SubCategoriesList = GetListOfSubCategories(this._selectedGraphicTypeName, this.SelectedCategoryId);

				// Filter categories keep the current subcategory if it is still listed; others
				// reset to "All".
				if (SupportFilters)
				{
					_retainSubcategorySelection = true;
				}
				else
				{
					_retainSubcategorySelection = false;
				}

				SelectSubcategory(this._selectedGraphicTypeName);

				/*
				 * Now Load the Graphic Previews based on the 
				 * Category
				 * SubCategory
				 * Regulatory Standard
				 * Colour/Mono Chrome
				 */
				PreviewSurface.LoadGraphics(this, this._manageGraphics, this._selectedGraphicTypeName, SelectedCategoryItem.CategoryName, RegulatoryStandard, SearchValue);

				// Previews are loaded before the category list is rebuilt, and the rebuild
				// replaces Categories with a new list.
				PreviewSurface.RefreshPreview();
				// Refreshes the enabled flags against the current regulatory standard.
				SetCategoriesList();
			}
		}

		/// <summary>
		/// Select the subcategory when a different category is chosen (to ALL ie: 1st subcategory in list)
		/// </summary>
		private void SelectSubcategory(string graphicType)
		{
			// Nothing to select in an empty or null list.
			if (SubCategoriesList == null || !SubCategoriesList.Any())
				return;

			// Keeping the selection: the id is set to Guid.Empty and back, so the setter raises
			// two notifications and bound controls reapply the same subcategory.
			if (_retainSubcategorySelection && SubCategoriesList.Any(x => x.SubCategoryId.Equals(SelectedSubCategoryId)))
			{
				var tmp = SelectedSubCategoryId;
				SelectedSubCategoryId = Guid.Empty; //reset
				SelectedSubCategoryId = tmp;
			}
			else
			{
				// Otherwise both the id and the item are set to the "All" entry, which
				// GetListOfSubCategories places first.
				SelectedSubCategoryId = ALL_SUBCATEGORIES_ID;
				SelectedSubCategoryItem = SubCategoriesList.Where(subcat => subcat.SubCategoryId == ALL_SUBCATEGORIES_ID).FirstOrDefault();
			}
		}

		/// <summary>
		/// Subcategory list selection changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void lstSubCategories_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Ignored while a search term is present, so search results are not replaced by a
			// subcategory view.
			if (e.AddedItems.Count > 0 && string.IsNullOrEmpty(SearchValue))
			{
				ClearDropDownControls();
				// Old dropdowns are already cleared at this point even when no reload follows.
				if (!_subCategoryShouldLoadThumbnail)
				{
					return;
				}

				this._selectedGraphicTypeName = (chkBoxShowColorGraphics.IsChecked.HasValue && chkBoxShowColorGraphics.IsChecked.Value) ?
                    COLOR_GRAPHIC_TYPE : MONOCHROME_GRAPHIC_TYPE;

				PreviewSurface.LoadGraphics(this, this._manageGraphics, this._selectedGraphicTypeName, SelectedCategoryItem.CategoryName, RegulatoryStandard, SearchValue);
				PreviewSurface.RefreshPreview();
			}
		}

		private void ListBox_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			// Releases mouse capture while the left button is held, so dragging across the list
			// box does not keep it capturing the mouse.
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				(sender as ListBox).ReleaseMouseCapture();
			}
		}

		#region Thumbnail Display

		/// <summary>
		/// set the thumbnails for all values in the dictionary
		/// note: will not set color/non-color in combination
		/// </summary>
		/// <param name="files"></param>
		public List<GraphicCategoryDropDown> SetAllCategoryThumbnails(Dictionary<string, Dictionary<KeyValuePair<Guid, String>, List<String>>> files)
		{
			// An empty result shows the no-results message, but the old dropdowns are still
			// cleared and the now empty list is returned.
			if (files.Count == 0)
			{
				DisplayNoResults = true;
				ShowNoResultsMessage();
			}

			ClearDropDownControls();
			// Only the first category dropdown is created expanded.
			bool expandDropDown = true;

			foreach (var entry in files)
			{
				List<GraphicSubcategoryDropDown> drops = new List<GraphicSubcategoryDropDown>();
				for (int i = 0; i < entry.Value.Count; i++)
				{
					KeyValuePair<Guid, string> subCategoryCollectionGuid = entry.Value.Keys.ElementAt(i);

					string subCategory = subCategoryCollectionGuid.Value;

					// Subcategories with a null or empty name get no dropdown.
					if (subCategory != null && !String.IsNullOrEmpty(subCategory))
					{
						// Capitalizes the first letter before translation, e.g. "arrows" becomes
						// "Arrows" and "a" becomes "A".
						String subCategoryNameTitle = char.ToUpper(subCategory[0]) + (subCategory.Length > 1 ? subCategory.Substring(1) : string.Empty);
						GraphicSubcategoryDropDown gsc = new GraphicSubcategoryDropDown();
                        // Search results get a 750-unit wide panel instead of 500, matching the
                        // collapsed category list.
                        gsc.WrapPanelWidth = SearchValue.Trim() != string.Empty ? 750 : 500;
						gsc.SubCategoryName = _graphicTranslationHelper.TranslateString(subCategoryNameTitle);
						gsc.SubCategoryGuid = subCategoryCollectionGuid.Key;
						gsc.txtSubcategoryName.Text = _graphicTranslationHelper.TranslateString(subCategoryNameTitle);

						// Subcategory headings are shown only when the category has more than one
						// subcategory in the result.
						if (entry.Value.Count > 1)
							gsc.IncludeHeadings = true;
						else
							gsc.IncludeHeadings = false;

						gsc.GraphicFilesList = entry.Value[subCategoryCollectionGuid];

						// Only subcategories with at least one file get thumbnails and a dropdown;
						// any such hit clears the no-results flag.
						if (gsc.GraphicFilesList.Count > 0 && RegulatoryStandard.Id == ALL_REGULATORYSTANDARDS_ID)
						{
							this.GetSVGControls(gsc);
							drops.Add(gsc);
							DisplayNoResults = false;
						}

						else if (gsc.GraphicFilesList.Count > 0 && RegulatoryStandard.Id != ALL_REGULATORYSTANDARDS_ID)
						{
							this.GetSVGControls(gsc);
							drops.Add(gsc);
							DisplayNoResults = false;
						}

					}
				}

				// The category title is the translated dictionary key, and the subcategory
				// dropdowns built above go into it.
				GraphicCategoryDropDown drop = new GraphicCategoryDropDown(_graphicTranslationHelper.TranslateString(entry.Key.ToString()), drops, expandDropDown);
				expandDropDown = false;

				drop.GraphicSubcategoryDropDowns = drops;

				// Hovering a category dropdown highlights that category in the list when "All
				// categories" is selected.
				drop.MouseEnter += new MouseEventHandler(graphicCategory_MouseEntered);
				drop.MouseLeave += new MouseEventHandler(graphicCategory_MouseLeave);

				// Appended to the shared list that ClearDropDownControls empties at the start of
				// this method.
				CategoryDropDowns.Add(drop);
			}

			_switchedGraphicType = false;
			return CategoryDropDowns;
		}

		/// <summary>
		/// load the thumbnail controls for each subcategory based on graphics files list
		/// </summary>
		/// <param name="dropdown"></param>
		private void GetSVGControls(GraphicSubcategoryDropDown dropdown)
		{
            // Held false while thumbnails are created and set back to true afterwards.
            ColorGraphicsEnabled = false;

			//for each graphic in files list, creates the svgcontrol based on the subcategory guid
			foreach (var file in dropdown.GraphicFilesList)
			{
				// Metadata file names are relative to the library folder.
				string fileName = System.IO.Path.Combine(_sharedImageLibraryComponentPath, file);
				var control = CreateSVGControl(fileName, dropdown.SubCategoryGuid);
                dropdown.Elements.Add(control);
			}

            ColorGraphicsEnabled = true;
        }

		#endregion //Thumbnail Display

		#region MouseEvents imageIcon

		/// <summary>
		/// handles the thumbnail click and add image to preview surface
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void imageIcon_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// Completes a selection: disarms the press, closes the host with true (logging any
			// exception from that), then flags whether the path lies in the shared library.
			Action selectComplete = () =>
			{
				_canAddFile = false;
				try
				{
					Host.DialogResult = true;
				}
				catch (Exception ex)
				{
					BWServiceLocator.Current.GetLogger<log4net.ILog>()?.Error("Exception in GraphicControl imageIcon_MouseUp", ex);
				}

				if (SelectedGraphicPath.Contains(_sharedImageLibraryComponentPath))
				{
					IsSelectedProvidedSyranexGraphic = true;
				}
				else
				{
					IsSelectedProvidedSyranexGraphic = false;
				}
			};
			
			// Selects only when the sender is a thumbnail and a press armed _canAddFile
			// beforehand.
			if (sender is GraphicThumbnail && _canAddFile)
			{
				// Left and right button releases both select.
				if (e.ChangedButton == MouseButton.Left || e.ChangedButton == MouseButton.Right)
				{
					// The super event wraps all tracking below and is disposed on every exit,
					// including the early return.
					using (_analyticsService?.StartSuperEvent("Graphic selection"))
					{
						// The thumbnail supplies the full file path, which becomes the selection.
						SelectedGraphicPath = ((GraphicThumbnail)sender).GetImageFilePath();

						//get category & subcategory from xml file
						GraphicManager.ManageGraphics.GetCategoryAndSubCategoryFromFileName(Path.GetFileName(SelectedGraphicPath),
						 _manageGraphics.CurrentGraphicFileBase, out var category, out var subCategory);

						// Translated keywords replace the metadata names only when the translation
						// is not blank.
						var translatedCategory = _graphicTranslationHelper.GetTranslatedKeyword(category);
						var translatedSubCategory = _graphicTranslationHelper.GetTranslatedKeyword(subCategory);
						category = string.IsNullOrWhiteSpace(translatedCategory) ? category : translatedCategory;
						subCategory = string.IsNullOrWhiteSpace(translatedSubCategory) ? subCategory : translatedSubCategory;

						_analyticsService?.TrackEvent("Editor. Graphic category & subcategory",
							$"Category: {category}, Subcategory: {subCategory}");

						//track graphic selection full path (name)
						_analyticsService?.TrackEvent("Editor. Graphic selected from library", 
							$"Graphic: {Path.GetFileNameWithoutExtension(SelectedGraphicPath)}");

						//track selected tab, for search, track search terms, if tabcategories, track any more subitems, etc:
						string selectedGraphicSource = ((TabItem)graphicsTabControl.SelectedItem).Name;
						// Tab names identify the source; categories are reported as search results
						// when a term is present.
						if (selectedGraphicSource == "tabCategories") //categories
						{
							selectedGraphicSource = SearchValue != "" ? "Search results" : "Categories tab";

							//regulatory filter
							_analyticsService?.TrackEvent("Editor. Graphic regulatory filter", this._regulatoryStandard.Name);
							if(FiltersComboBox.SelectedItem != null)
								_analyticsService?.TrackEvent("Editor. Secondary filter", ((GraphicSubCategoryHelper)FiltersComboBox.SelectedItem).GraphicsubCategoryName);
						}
						else if (selectedGraphicSource == "tabRecentFiles") //recent files
						{
							selectedGraphicSource = "Recent graphics";
						}
						
						//track source graphic was selected from (recent files, categories, browse, search results)
						_analyticsService?.TrackEvent("Editor. Graphic source", selectedGraphicSource);

						// A missing file shows an error with its name and leaves the dialog open.
						if (File.Exists(SelectedGraphicPath))
						{
							// A declined large-file prompt has already set the host result to
							// false, so nothing else happens.
							if (!PromptIfImageTooLarge())
							{
								return;
							}

							//Check if the file already exists in the list of recent files, if it is then just select otherwise add and select
							if (!_recentGraphics.RecentSelectedGraphics.Any(r => r.GraphicPath.Equals(SelectedGraphicPath)))
							{
								_recentGraphics.AddRecentFileToCurrent(SelectedGraphicPath);//add & save to recent files
								var control = CreateImage(SelectedGraphicPath);
								//add to recent files in graphics control
								AddThumbnailToRecentFilesVisual(control);
							}
							selectComplete();
						}
						else
						{
							String filename = Path.GetFileNameWithoutExtension(SelectedGraphicPath);

							this.GetUiService().ShowError(String.Format(Properties.Resources.Common_ErrorMessages_FileNotFound, filename));
						}
					}
				}
			}
			// Marked handled in every case so the release does not bubble further.
			e.Handled = true;
		}

		private void imageIcon_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Only a Border press arms selection and shows the pressed border color.
			if (sender is Border)
			{
				if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
				{
					var color = (Brush)this.TryFindResource("L360ButtonPressed");
					((Border)sender).BorderBrush = color;
					_canAddFile = true;
				}
			}
			e.Handled = true;
		}

		/// <summary>
		/// The tooltip is refreshed on every entry; the border shows the pressed color while a
		/// button is held, otherwise the hover color.
		/// </summary>
		private void imagePreview_MouseEnter(object sender, MouseEventArgs e)
		{
			if (sender is GraphicThumbnail)
			{
				GraphicThumbnail thumbnail = (GraphicThumbnail)sender;
				SetToolTipMessage(thumbnail);

				if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
				{
					var color = (Brush)this.TryFindResource("L360ButtonPressed");
					thumbnail.BorderBrush = color;
				}
				else
				{
					var color = (Brush)this.TryFindResource("L360TintHover");
					thumbnail.BorderBrush = color;
				}
			}
			e.Handled = true;
		}

		/// <summary>
		/// Resets the border only for Border senders.
		/// </summary>
		private void imagePreview_MouseLeave(object sender, MouseEventArgs e)
		{
			if (sender is Border)
			{
				((Border)sender).BorderBrush = Brushes.Transparent;
			}
			e.Handled = true;
		}

		/// <summary>
		/// Hover highlighting only applies while "All categories" is selected, found by comparing
		/// the displayed name with the resource string.
		/// </summary>
		private void graphicCategory_MouseEntered(object sender, MouseEventArgs e)
		{
			if (sender is GraphicCategoryDropDown)
			{
				if (SelectedCategoryItem.CategoryName == Properties.Resources.CategoriesControl_AllCategories)
				{
					String categoryName = ((GraphicCategoryDropDown)sender).CategoryName;
					SetCategoriesList(categoryName);
				}
			}
			e.Handled = true;
		}

		/// <summary>
		/// Leaving rebuilds the list without a hovered category, clearing the highlight.
		/// </summary>
		private void graphicCategory_MouseLeave(object sender, MouseEventArgs e)
		{
			if (SelectedCategoryItem.CategoryName == Properties.Resources.CategoriesControl_AllCategories)
			{
				SetCategoriesList();
			}
			e.Handled = true;
		}

		#endregion //MouseEvents imageIcon

		/// <summary>
		/// color graphics checkbox checked
		///  - change the graphic type name from color to monochrome
		///  - refresh the control thumbnails
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			// Reacts to the color checkbox: stores the new default, reselects the category so
			// views rebuild, then reloads previews.
			var checkbox = sender as CheckBox;
			// Set here and cleared by SetAllCategoryThumbnails once thumbnails are rebuilt.
			_switchedGraphicType = true;
			if (checkbox != null)
			{
				ColorGraphicsAsDefault = checkbox.IsChecked.Value;
				_retainSubcategorySelection = true; //allows subcategory selection to change in method
				var selectedCategory = SelectedCategoryId;

				// Clearing the id first makes restoring the same id raise a fresh change
				// notification.
				SelectedCategoryId = Guid.Empty;

				// Restores the previous category when it is still listed, otherwise picks the
				// first entry, which is "All categories" in any list built here.
				if (Categories.Any(x => x.CategoryId.Equals(selectedCategory)))
				{
					SelectedCategoryId = selectedCategory;
				}
				else if (Categories.Any())
				{
					SelectedCategoryId = Categories.FirstOrDefault().CategoryId;
				}

				_retainSubcategorySelection = false;
				// The user's choice now wins over the printer-based default on later visibility
				// changes.
				SetCheckBoxBasedOnPrinter = false;
				var filesFound = PreviewSurface.LoadGraphics(this, this._manageGraphics, this._selectedGraphicTypeName, SelectedCategoryItem.CategoryName, RegulatoryStandard, SearchValue);
				if (filesFound == 0)
				{
					//show in current display
					SetCategoriesList();
					DisplayNoResults = true;
					ShowNoResultsMessage();
				}

				PreviewSurface.RefreshPreview();
				SetCategoriesList();
				_analyticsService?.TrackEvent("Editor. Show color graphics selection change", $"Show color graphics set to {checkbox.IsChecked}");
			}
		}

		/// <summary>
		/// determine if the element is in view
		/// </summary>
		/// <param name="element"></param>
		/// <param name="container"></param>
		/// <returns></returns>
		private bool IsUserVisible(FrameworkElement element, FrameworkElement container)
		{
			Rect rect = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
			Rect rect2 = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);

			if (rect.Top < 0)
				return rect.Height > Math.Abs(rect.Top);

			return rect2.Height > rect.Top;
		}

		/// <summary>
		/// add recent files to controls based on recent graphics path
		/// </summary>
		private void AddRecentFiles()
		{
			// The stored list is walked from its last entry to its first, so the last stored path
			// becomes the first thumbnail.
			RecentGraphics.Clear();
			for (int x = _recentGraphics.Current.RecentSelectedGraphics.Count; x > 0; x--)
			{
				var fileString = _recentGraphics.Current.RecentSelectedGraphics[x - 1].GraphicPath;
				// Paths whose files no longer exist are removed from the stored list; walking
				// backwards keeps the remaining indices valid while removing.
				if (File.Exists(fileString))
				{
					try
					{
						var recentControl = CreateImage(fileString);
						RecentGraphics.Add(recentControl);
					}
					catch
					{
						//ignore
					}
				}
				else
				{
					_recentGraphics.Current.RecentSelectedGraphics.Remove(_recentGraphics.Current.RecentSelectedGraphics[x - 1]);
				}
			}
		}

		private FrameworkElement CreateSVGControl(String pathToSvgImage, Guid subCategoryId)
		{
			// Same as CreateImage with the subcategory id, which later narrows the tooltip lookup
			// to that subcategory.
			var control = CreateImage(pathToSvgImage, subCategoryId);

			return control;
		}

		/// <summary>
		/// create thumbnail image item based on path to image and sets up mouse events to add image to surface
		/// </summary>
		/// <param name="pathToImage"></param>
		/// <param name="subCategoryId"></param>
		/// <returns></returns>
		private GraphicThumbnail CreateImage(String pathToImage, Guid? subCategoryId = null)
		{
			// Every thumbnail gets the same four mouse handlers, so selection, arming, hover and
			// leave behave alike on all tabs.
			GraphicThumbnail control = new GraphicThumbnail(_sharedImageLibraryComponentPath, pathToImage, subCategoryId, GRAPHIC_CONTROL_IMAGE_SIZE);
			control.PreviewMouseUp += new MouseButtonEventHandler(imageIcon_MouseUp);
			control.MouseDown += new MouseButtonEventHandler(imageIcon_MouseDown);
			control.MouseEnter += new MouseEventHandler(imagePreview_MouseEnter);
			control.MouseLeave += new MouseEventHandler(imagePreview_MouseLeave);
			// The path in Tag is the key AddThumbnailToRecentFilesVisual uses to detect
			// duplicates.
			control.Tag = pathToImage;

			control.Height = BOUNDING_BOX_DIMENSION;
			control.Width = BOUNDING_BOX_DIMENSION;
			control.Padding = new Thickness(0);
			control.Margin = new Thickness(8); //for space between horizontal and vertical

			SetToolTipMessage(control);

			return control;
		}

		/// <summary>
		/// set the tooltip message for the file based on the information in the xml
		/// </summary>
		/// <param name="thumbnail"></param>
		private void SetToolTipMessage(GraphicThumbnail thumbnail)
		{
			// The metadata is matched on the file's base name plus ".svg", so other extensions
			// never match.
			var fileInfo = Path.GetFileNameWithoutExtension(thumbnail.GetImageFilePath());
			StringBuilder sb = new StringBuilder();
			//find the match in the xml and return the value of the "nomenclature"
			foreach (var graphicType in _manageGraphics.CurrentGraphicFileBase.GraphicTypeList)
			{
				foreach (var category in graphicType.CategoryList)
				{
					foreach (var subcat in category.SubCategoryList)
					{
						// A thumbnail made for a subcategory only looks inside that subcategory;
						// others search every subcategory of every type.
						if (thumbnail.SubCategoryId.HasValue)
						{
							if (subcat.CategoryId != thumbnail.SubCategoryId.GetValueOrDefault())
							{
								continue;
							}
						}

						foreach (var file in subcat.FilesList)
						{
							if (file.FileName.Equals(fileInfo + ".svg"))
							{
								// The builder is cleared per match, so the last matching entry
								// across all types and categories decides the tooltip.
								sb.Clear();
								if (!String.IsNullOrEmpty(file.Nomenclature))
								{
									sb.Append(_graphicTranslationHelper.TranslateString(file.Nomenclature) + "\n");
								}
								if (!String.IsNullOrEmpty(file.MainKeyword))
								{
									sb.Append(_graphicTranslationHelper.TranslateString(file.MainKeyword) + "\n");
								}
								if (!String.IsNullOrEmpty(file.Regulations))
								{
									sb.Append(_graphicTranslationHelper.TranslateString(file.Regulations));
								}

								// Trim drops the trailing newline when a later part is missing; an
								// empty result leaves any existing tooltip unchanged.
								var tooltip = sb.ToString().Trim();

								if (!String.IsNullOrEmpty(tooltip))
								{
									thumbnail.ToolTip = tooltip;
								}

							}
						}
					}
				}
			}
		}

		/// <summary>
		/// clear the dropdown controls and events from the list
		/// </summary>
		private void ClearDropDownControls()
		{
			// Walks every item of every subcategory panel to detach handlers, then empties the
			// list.
			foreach (var categorydrop in _categoryDropDowns)
			{
				foreach (var subcatdrop in categorydrop.GraphicSubcategoryDropDowns)
				{
					foreach (UIElement element in subcatdrop.graphicsPanel.Items)
					{
						ClearDropDownControl(element);
					}
				}
			}
			_categoryDropDowns.Clear();
		}

		/// <summary>
		/// subtract (-=) the handled events
		/// </summary>
		/// <param name="element"></param>
		private void ClearDropDownControl(UIElement element)
		{
			// Only Border elements are touched; anything else is left as is.
			if (element is Border)
			{
				((Border)element).MouseUp -= new MouseButtonEventHandler(imageIcon_MouseUp);
				((Border)element).MouseDown -= new MouseButtonEventHandler(imageIcon_MouseDown);
				((Border)element).MouseEnter -= new MouseEventHandler(imagePreview_MouseEnter);
				((Border)element).MouseLeave -= new MouseEventHandler(imagePreview_MouseLeave);
				((Border)element).MouseEnter -= new MouseEventHandler(graphicCategory_MouseEntered);
				((Border)element).MouseLeave -= new MouseEventHandler(graphicCategory_MouseLeave);
			}
		}

		/// <summary>
		/// add elements to the Recent Files list 
		/// </summary>
		/// <param name="elementToAdd"></param>
		private void AddThumbnailToRecentFilesVisual(FrameworkElement elementToAdd)
		{
			// Thumbnails are matched on their path in Tag; a new path goes to the front.
			if (!RecentGraphics.Any(rg => (string)rg.Tag == (string)elementToAdd.Tag))
			{
				// When full, the last element goes first. Example: with 35 items, index 34 is
				// removed and the new one inserted at 0, keeping 35.
				if (RecentGraphics.Count == MAX_NUM_OF_RECENT)
				{
					RecentGraphics.RemoveAt(34);
				}
				RecentGraphics.Insert(0, elementToAdd);
			}
			else
			{
				// A known path is moved to the front, with the new element replacing the old one.
				FrameworkElement existingElement = RecentGraphics.FirstOrDefault(rg => (string)rg.Tag == (string)elementToAdd.Tag);
				var index = RecentGraphics.IndexOf(existingElement);
				RecentGraphics.RemoveAt(index);
				RecentGraphics.Insert(0, elementToAdd);
			}
			wrpRecentGraphics.Items.Refresh();
		}

		/// <summary>
		/// handles the click event on the browse tab and raises an browsetabused event to the editor
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tabBrowse_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// Opens the file dialog only when the browse tab is already selected as the mouse is
			// released.
			if (tabBrowse.IsSelected)
			{
				OpenFileDialogViewModel openFileDialogViewModel = new OpenFileDialogViewModel(Properties.Resources.GraphicDialog_ImageFilter, Properties.Resources.FileExtension_JPG);
				if (this.GetUiService().Show(openFileDialogViewModel))
				{
					SelectedGraphicPath = openFileDialogViewModel.FileName;
					// A declined large-file prompt returns at once, with the host result already
					// set to false.
					if (!PromptIfImageTooLarge())
					{
						return;
					}

					_recentGraphics.AddRecentFileToCurrent(SelectedGraphicPath);

					try
					{
						// Setting the host result can throw InvalidOperationException; it is
						// logged and the rest of the flow still runs.
						Host.DialogResult = true;
					}
					catch (InvalidOperationException ex)
					{
						BWServiceLocator.Current.GetLogger<log4net.ILog>()?.Error("InvalidOperationException in GraphicControl tabBrowse_MouseUp", ex);
					}

					AddRecentFiles();

					//Need to raise event upto root and then need to fill the editor.
					RoutedEventArgs args = new RoutedEventArgs(BrowseTabUsedEvent);
					// Bubbles BrowseTabUsed up the element tree so an ancestor can react to the
					// browsed file.
					this.RaiseEvent(args);
					_analyticsService?.TrackEvent("Editor. Graphic source", "Browse tab");
				}

				// The library flag is recomputed even when the dialog was cancelled, from whatever
				// SelectedGraphicPath holds.
				if (SelectedGraphicPath != null)
				{
					if (SelectedGraphicPath.Contains(_sharedImageLibraryComponentPath))
					{
						IsSelectedProvidedSyranexGraphic = true;
					}
					else
					{
						IsSelectedProvidedSyranexGraphic = false;
					}
				}
				else
				{
					IsSelectedProvidedSyranexGraphic = false;
				}

				// Switches to the recent tab so the browse tab is not left selected.
				graphicsTabControl.SelectedItem = tabRecentFiles;
			}
		}

		/// <summary>
		/// search
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tabCategories_MouseUp(object sender, MouseButtonEventArgs e)
		{
			//only reset the data, avoid first time select
			if (_categoriesTabSelected)
			{
				// Every click after the first resets search and filters and hides the no-results
				// message.
				ClearSearchInfo();
				DisplayNoResults = false; //if a file was found, remove the no results message
			}
			// Set after the check, so only the first click skips the reset.
			_categoriesTabSelected = true;
		}

		/// <summary>
		/// show the message if the image is maybe too large to fit on the preview surface
		/// </summary>
		/// <returns></returns>
		private bool PromptIfImageTooLarge()
		{
			// Reads only the file length; the stream is closed before any prompt result is acted
			// on.
			using (FileStream imageRaw = new FileStream(SelectedGraphicPath, FileMode.Open, FileAccess.Read))
			{
				// Threshold in bytes, about 3.15 MB; smaller files pass without a prompt.
				if (imageRaw.Length > 3150000) // 3150000 / 1000000 == 3.15 MB
				{
					var result = this.GetUiService().ShowYesNoQuestion(Properties.Resources.GraphicsControl_LargeFile_Warning);
					// A null answer or false both count as declining: the host result is set to
					// false and the caller stops.
					if (result == null || (result is bool && (bool)result == false))
					{
						Host.DialogResult = false;
						return false;
					}
				}
			}

			return true;
		}

		#endregion //Categories Tab Events

		#region Property Changed

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised for every property of this control, since it is its own data context.
		/// </summary>
		private void NotifyPropertyChanged(String propName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}

		#endregion //Property Changed

		/// <summary>
		/// occurs when the graphic control becomes visible on the form that it is on
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Only becoming visible triggers work; hiding is ignored.
			var visible = (bool)e.NewValue;
			if (!visible)
			{
				return;//not visible - ignores
			}

			//set the categories ID to force an update 
			Guid selectedCategory = SelectedCategoryId;

			// Setting the list's value to an empty Guid and back makes it raise a fresh selection
			// change, which reloads previews with the current settings.
			lstCategories.SelectedValue = default(Guid);

			lstCategories.SelectedValue = selectedCategory;

			// Printer-based default wins only until the user changes the checkbox.
			if (SetCheckBoxBasedOnPrinter)
			{
				if (chkBoxShowColorGraphics.IsChecked != ColorGraphicsAsDefault)
					chkBoxShowColorGraphics.IsChecked = ColorGraphicsAsDefault;
			}

			// Re-announces both lists so bound views reread them even when the instances did not
			// change.
			NotifyPropertyChanged("Categories");
			NotifyPropertyChanged("SubCategoriesList");

			//Set Default ONLY if its the first load
			if (_isFirstLoad && _categories.Count > 0)
			{
				// First load with categories selects the first entry, "All categories", when
				// nothing is selected, then ends the first-load phase.
				if (SelectedCategoryId == Guid.Empty)
					SelectedCategoryId = Categories.First().CategoryId;
				_isFirstLoad = false;
			}
			else if (SelectedCategoryId != Guid.Empty) //not first load - use current selected value
			{
				// On later loads the list is set to the current category again.
				lstCategories.SelectedValue = SelectedCategoryId;
			}

            if (CategoriesAsDefaultTab)
            {
                graphicsTabControl.SelectedItem = tabCategories;
                UpdateColorGraphics();
            }
        }

        private void UpdateColorGraphics()
        {
            // The selected id is saved before the list is rebuilt and then restored if the
            // category still exists, otherwise the first entry is selected.
            var selectedCategory = SelectedCategoryId;

            // Cleared in place; LoadCategories then assigns a freshly built list, which raises the
            // notification.
            Categories.Clear();

            this.LoadCategories();

            if (Categories.Any(x => x.CategoryId.Equals(selectedCategory)))
            {
                SelectedCategoryId = selectedCategory;
            }
            else
            {
                SelectedCategoryId = Categories.FirstOrDefault().CategoryId;
            }
        }

        /// <summary>
        /// message if there are no graphics found
        /// </summary>
        private void ShowNoResultsMessage()
		{
			// Without a search term the message blames the regulatory filter; with one, it names
			// the term.
			if (String.IsNullOrEmpty(SearchValue))
			{
				TextBlockBehavior.SetFormattedText(txtNoResults, Properties.Resources.GraphicsControl_NoRegulatoryStandardResults);
			}
			else
			{
				TextBlockBehavior.SetFormattedText(this.txtNoResults, String.Format(Properties.Resources.GraphicsControl_NoSearchResults, SearchValue));
			}
		}

		/// <summary>
		/// get the graphics prevuiew control from the items control
		/// </summary>
		/// <param name="itemsControlName"></param>
		/// <returns></returns>
		private TORVOVO.Common.Components.Controls.GraphicDialog.GraphicPreviewControl GetGraphicPreviewControl(DependencyObject itemsControlName)
		{
			// Finds the first CustomItemsControl under mainGrid and applies its template so its
			// visual children exist before the control is shown.
			TORVOVO.Common.Components.Controls.GraphicDialog.CustomItemsControl control = this.mainGrid.GetChild<TORVOVO.Common.Components.Controls.GraphicDialog.CustomItemsControl>();
			control.ApplyTemplate();
			// For each direct child, descends up to eight levels, taking the child at the same
			// index as the outer loop at each level.
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(control); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(control, i);
				// Known container types get their template applied so the next level exists; the
				// first GraphicPreviewControl is returned, and any other type ends the search with
				// null.
				for (int x = 7; x >= 0; child = VisualTreeHelper.GetChild(child, i), x--)
				{
					if (child is ScrollViewer)
						((ScrollViewer)child).ApplyTemplate();
					else if (child is Grid)
						((Grid)child).ApplyTemplate();
					else if (child is ScrollContentPresenter)
						((ScrollContentPresenter)child).ApplyTemplate();
					else if (child is ItemsPresenter)
						((ItemsPresenter)child).ApplyTemplate();
					else if (child is GraphicPreviewControl)
						return (child) as GraphicPreviewControl;
					else
						return null;
				}
			}
			return null;
		}
	}
}
