/*
 * Hosts the save-file form and mirrors its dependency properties into a view model that the
 * constructor creates and sets as DataContext. Each registered property except Thumbnails has a
 * change callback that copies the control's current value into the matching view-model property,
 * so values set by bindings or code flow one way into the view model. Showing or hiding the
 * control reloads the view-model defaults, and showing also toggles the unsupported-objects info.
 * InitializeControl passes the metadata, analytics and cloud managers to both the view model and
 * the category list.
 */
using log4net;
using TORVOVO.Common.Components.Helpers;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Presentation;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for SaveFileControl.xaml
    /// </summary>
    public partial class SaveFileControl : VELMENIXUserControl
    {
        /// <summary>
        /// Resolved once from the service locator when the type is first used.
        /// </summary>
        private static readonly ILog _logger = BWServiceLocator.Current.GetLogger<ILog>();

        private const string DEFAULT_FILENAME = "Default Filename";
        private static readonly DependencyProperty FileNameProperty =
            DependencyProperty.Register("FileName", typeof(string),
            typeof(SaveFileControl), new PropertyMetadata(new PropertyChangedCallback(FileNameChanged)));
        private static readonly DependencyProperty CurrentFileLocationProperty =
            DependencyProperty.Register("CurrentFileLocation", typeof(FileLocation),
            typeof(SaveFileControl), new PropertyMetadata(new PropertyChangedCallback(CurrentFileLocationChanged)));
        /// <summary>
        /// Registered under the name CategoryName although the field is called CategoryProperty;
        /// bindings refer to the registered name.
        /// </summary>
        private static readonly DependencyProperty CategoryProperty =
            DependencyProperty.Register("CategoryName", typeof(string),
            typeof(SaveFileControl), new PropertyMetadata(new PropertyChangedCallback(CategoryNameChanged)));
        private static readonly DependencyProperty AuthorProperty =
            DependencyProperty.Register("Author", typeof(string), typeof(SaveFileControl), new FrameworkPropertyMetadata(new PropertyChangedCallback(AuthorPropertyChanged)));
        private static readonly DependencyProperty KeywordsProperty =
            DependencyProperty.Register("Keywords", typeof(string), typeof(SaveFileControl), new FrameworkPropertyMetadata(new PropertyChangedCallback(KeywordsChanged)));

        /// <summary>
        /// Registered without metadata, so changes to it are not forwarded to the view model.
        /// </summary>
        private static readonly DependencyProperty ThumbnailsProperty =
            DependencyProperty.Register("Thumbnails", typeof(System.Collections.ObjectModel.ObservableCollection<System.IO.MemoryStream>), typeof(SaveFileControl));

        /// <summary>
        /// Public field whose name differs from the registered name IsSaveButtonEnabled; the CLR
        /// property below wraps it.
        /// </summary>
        public static readonly DependencyProperty IsSaveButtonEnabledButtonProperty =
            DependencyProperty.Register("IsSaveButtonEnabled", typeof(bool),
            typeof(SaveFileControl), new PropertyMetadata(new PropertyChangedCallback(IsSaveButtonEnabledChanged)));
        private string FileName
        {
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        /// <summary>
        /// Runs on every change of FileName and reads the value back through the wrapper, which
        /// already holds e.NewValue. The view model must exist by then, which the constructor
        /// ensures by creating it before InitializeComponent.
        /// </summary>
        private static void FileNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SaveFileControl control = (SaveFileControl)d;
            control._saveFileControlViewModel.FileName = control.FileName;
        }

        private FileLocation CurrentFileLocation
        {
            get { return (FileLocation)GetValue(CurrentFileLocationProperty); }
            set { SetValue(CurrentFileLocationProperty, value); }
        }

        private static void CurrentFileLocationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SaveFileControl control = (SaveFileControl)d;
            control._saveFileControlViewModel.CurrentFileLocation = control.CurrentFileLocation;
        }

        private string CategoryName
        {
            get { return (string)GetValue(CategoryProperty); }
            set { SetValue(CategoryProperty, value); }
        }

        private static void CategoryNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SaveFileControl control = (SaveFileControl)d;
            control._saveFileControlViewModel.CategoryName = control.CategoryName;
        }

        private string Author
        {
            get { return (string)GetValue(AuthorProperty); }
            set { SetValue(AuthorProperty, value); }
        }

        private static void AuthorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SaveFileControl control = (SaveFileControl)d;
            control._saveFileControlViewModel.Author = control.Author;
        }

        private string Keywords
        {
            get { return (string)GetValue(KeywordsProperty); }
            set { SetValue(KeywordsProperty, value); }
        }

        private static void KeywordsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SaveFileControl control = (SaveFileControl)d;
            control._saveFileControlViewModel.Keywords = control.Keywords;
        }

        private System.Collections.ObjectModel.ObservableCollection<System.IO.MemoryStream> Thumbnails
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<System.IO.MemoryStream>)GetValue(ThumbnailsProperty); }
            set { SetValue(ThumbnailsProperty, value); }
        }

        public bool IsSaveButtonEnabled
        {
            get
            {
                return (bool)GetValue(IsSaveButtonEnabledButtonProperty);
            }

            set
            {
                SetValue(IsSaveButtonEnabledButtonProperty, value);
            }
        }

        /// <summary>
        /// Same pattern as the other callbacks; the flag that outside code sets on the public
        /// property reaches the view model here.
        /// </summary>
        private static void IsSaveButtonEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SaveFileControl control = (SaveFileControl)d;
            control._saveFileControlViewModel.IsSaveButtonEnabled = control.IsSaveButtonEnabled;
        }

        private FileMetadata _saveFileMetadata;
        private FileMetadataManager _fileMetadataManager;
        private IAnalyticsService _analyticsService;
        private CommonUserSettingsManager _commonSettings;

        private bool _isCustomFilename;
        /// <summary>
        /// The instance that is the DataContext and that every callback writes to; it is separate
        /// from the public SaveFileControlViewModel property.
        /// </summary>
        private SaveFileControlViewModel _saveFileControlViewModel;

        public SaveFileControlViewModel SaveFileControlViewModel { get; set; }

        /// <summary>
        /// Order matters: the view model is created and set as DataContext before
        /// InitializeComponent, so bindings and property callbacks that fire while the XAML loads
        /// have a target. The PNG export flag is read before the named elements exist and applied
        /// to SaveAsPngFileParameters after they are created.
        /// </summary>
        public SaveFileControl()
        {
            _saveFileControlViewModel = new SaveFileControlViewModel(this);
            DataContext = _saveFileControlViewModel;

            var showExportPngFile = SaveFileControlViewModel.ShowExportPngFile;

            InitializeComponent();

            IsVisibleChanged += SaveFileControlIsVisibleChanged;

            SaveAsPngFileParameters.Visibility = showExportPngFile ? Visibility.Visible : Visibility.Collapsed;

            // Turns the unsupported-objects save message into formatted text whose hyperlink is
            // tied to the help command and shows it in InfoText.
            var infoText = OpenHyperlinkHelper.AddCommandToHyperlink(Properties.Resources.UnsupportedObjects_SaveMessage, "HelpCommand");
            TextBlockBehavior.SetFormattedText(InfoText, infoText);
        }

        /// <summary>
        /// Runs on both show and hide: the view model gets the new visibility and reloads its
        /// defaults each time, but the separator and info panel are only updated when the control
        /// becomes visible, so they keep their last state while hidden.
        /// </summary>
        private void SaveFileControlIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _saveFileControlViewModel.IsVisible = IsVisible ? true : false;
            _saveFileControlViewModel.LoadDefaults();
            if (IsVisible)
            {
                var showUnsupportedObjectsInfo = _saveFileControlViewModel.IsShowUnsupportedObjectsInfo;
                UnsupportedObjectsInfoSepLine.Visibility = showUnsupportedObjectsInfo ? Visibility.Visible : Visibility.Collapsed;
                UnsupportedObjectsInfoPanel.Visibility = showUnsupportedObjectsInfo ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The analytics and cloud managers may be null; the same three objects go to the view
        /// model and the category list so both work from the same metadata.
        /// </summary>
        public void InitializeControl(FileMetadataManager metadataManager, IAnalyticsService analyticsService = null, CloudMetadataManager cloudMetadataManager = null)
        {
            _saveFileControlViewModel.InitializeControl(metadataManager, analyticsService, cloudMetadataManager);
            categoryListControl.Initialize(metadataManager, analyticsService, cloudMetadataManager);
        }
    }
}
