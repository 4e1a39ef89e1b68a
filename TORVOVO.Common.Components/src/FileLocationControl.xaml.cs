/*
 * Lets the user pick a storage location from a list rebuilt from the file metadata manager, with a
 * cloud entry first when the signed-in profile holds a valid token. The list and the selection are
 * dependency properties, and the control is its own data context. Choosing a location tries to
 * create its folder, scrolls it into view and raises FileLocationChanged. If the folder cannot be
 * created, the previous valid choice is put back on a later dispatcher pass. The list is rebuilt
 * on first load, each time the control becomes visible, and while visible whenever the manager
 * reports that its location list changed.
 */
namespace TORVOVO.Common.Components
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;

    using TORVOVO.Common.Components.Extensions;
    using TORVOVO.Core;

    using PrintEngine.Common.Extensions;

    using Color = System.Windows.Media.Color;
    using ColorConverter = System.Windows.Media.ColorConverter;
    using UserControl = System.Windows.Controls.UserControl;

    public partial class FileLocationControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store for the location list; PopulateFileLocations replaces the whole collection
        /// on every rebuild instead of editing it.
        /// </summary>
        private static readonly DependencyProperty FileLocationsProperty = DependencyProperty.Register("FileLocations", typeof(ObservableCollection<FileLocation>), typeof(FileLocationControl));

        /// <summary>
        /// The change callback does the folder creation, scrolling and event raising, so every
        /// assignment, from code or from a binding, goes through it.
        /// </summary>
        private static readonly DependencyProperty SelectedFileLocationProperty = DependencyProperty.Register("SelectedFileLocation", typeof(FileLocation), typeof(FileLocationControl), new PropertyMetadata(new PropertyChangedCallback(SelectedFileLocationChanged)));

        private FileMetadataManager _fileMetadataManager;

        public FileLocation previousSelectedFileLocation;

        private ObservableCollection<FileLocation> FileLocations
        {
            get { return (ObservableCollection<FileLocation>)this.GetValue(FileLocationsProperty); }
            set { this.SetValue(FileLocationsProperty, value); }
        }

        public FileLocation SelectedFileLocation
        {
            get { return (FileLocation)this.GetValue(SelectedFileLocationProperty); }
            set { this.SetValue(SelectedFileLocationProperty, value); }
        }

        /// <summary>
        /// Runs after every change of SelectedFileLocation. A null new value ends here, so clearing
        /// the selection raises no event.
        /// </summary>
        private static void SelectedFileLocationChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var instance = (FileLocationControl)d;

            FileLocation selectedFileLocation = instance.SelectedFileLocation;
            if (selectedFileLocation == null)
            {
                return;
            }

            // If the folder cannot be created, the old value is restored only when it is still in
            // the current list and its directory exists. The restore is queued on the dispatcher,
            // so it happens after this callback finishes; when it runs, this callback fires again
            // for the restored value and raises a second event.
            var folderCreated = FileMetadataManager.TryCreateStorageFolder(selectedFileLocation.DirectoryPath);
            if (folderCreated == false)
            {
                var previousFileLocation = e.OldValue as FileLocation;
                if (previousFileLocation != null &&
                    instance.FileLocations.Contains(previousFileLocation) &&
                    Directory.Exists(previousFileLocation.DirectoryPath))
                {
                    // Restore the previous selection
                    instance.Dispatcher.BeginInvoke(new Action(() => instance.SelectedFileLocation = previousFileLocation), DispatcherPriority.Normal);
                }
            }

            // Scrolling and the event below happen for the new value even when a restore has just
            // been queued.
            instance.FileLocationListBox.ScrollIntoView(selectedFileLocation);
            // Fire event even if the folder couldnt be saved..
            var eventArgs = new FileLocationChangedEventArgs();
            eventArgs.FileLocation = selectedFileLocation;
            eventArgs.IsCloudFileLocation = selectedFileLocation.IsCloudFileLocation;

            instance.OnFileLocationChanged(eventArgs);
        }

        private FileMetadataManager MetadataManager
        {
            get { return this._fileMetadataManager; }
            set { this._fileMetadataManager = value; }
        }

        /// <summary>
        /// DataContext is set to the control before InitializeComponent so that bindings created
        /// from the XAML resolve against this control's properties.
        /// </summary>
        public FileLocationControl()
        {
            this.DataContext = this;
            this.InitializeComponent();
        }

        /// <summary>
        /// Stores the manager used by the selection and list methods; the visibility handler can
        /// later replace it with the one from the service locator.
        /// </summary>
        public void Initialize(FileMetadataManager metadataManager)
        {
            this._fileMetadataManager = metadataManager;
        }

        /// <summary>
        /// Selects the first listed location whose DirectoryPath is exactly equal to locationPath,
        /// compared ordinally and case-sensitively. With no match the selection is left as it is.
        /// Needs a manager from Initialize or from the visibility handler.
        /// </summary>
        public void SelectFileLocation(string locationPath)
        {
            foreach (FileLocation fileLocation in this.MetadataManager.GetSafeFileLocationList())
            {
                if (System.Object.Equals(locationPath, fileLocation.DirectoryPath))
                {
                    this.SelectedFileLocation = fileLocation;
                    return;
                }
            }
        }

        /// <summary>
        /// Same lookup as SelectFileLocation but by exact Title; a title that fails IsValid, or one
        /// that matches nothing, leaves the selection unchanged.
        /// </summary>
        public void SelectFileLocationByTitle(string title)
        {
            if (title.IsValid() == false)
            {
                return;
            }

            foreach (FileLocation fileLocation in this._fileMetadataManager.GetSafeFileLocationList())
            {
                if (string.Equals(title, fileLocation.Title))
                {
                    this.SelectedFileLocation = fileLocation;
                    return;
                }
            }
        }

        /// <summary>
        /// Rebuilds the list and selects again. Example: with a valid token and manager locations A
        /// and B, the list becomes cloud, A, B; if B was selected before and a location with B's
        /// path is still reported, that one is selected, otherwise the cloud entry is. Without a
        /// token the first entry is A.
        /// </summary>
        public void PopulateFileLocations()
        {
            if (IsInDesignerMode)
            {
                return;
            }

            // Captured before the collection is replaced so the old choice can be matched by path
            // afterwards.
            FileLocation currentFileLocation = null;
            if (this.SelectedFileLocation != null)
            {
                currentFileLocation = this.SelectedFileLocation;
            }

            this.FileLocations = new ObservableCollection<FileLocation>();

            int defaultIndex = 0;

            var userProfile = BWServiceLocator.Current.GetUserProfile();
            if (userProfile != null && userProfile.IsValidToken())
            {
                // The cloud entry uses the process's current directory as its path, so the folder
                // check in the change callback runs against that directory.
                this.FileLocations.Add(new FileLocation()
                {
                    Title = Properties.Resources.SaveFileControl_SyranexCloud,
                    DirectoryPath = Environment.CurrentDirectory,
                    IsCloudFileLocation = true,
                });
            }

            // Without a manager the list holds at most the cloud entry and nothing is selected.
            if (this.MetadataManager == null)
            {
                return;
            }

            var physicalLocations = this.MetadataManager.GetSafeFileLocationList();
            foreach (FileLocation fileLocation in physicalLocations)
            {
                defaultIndex++;
                if (defaultIndex > Int32.MaxValue)
                {
                    continue;
                }

                this.FileLocations.Add(fileLocation);
            }

            if (this.FileLocations.Count > 0)
            {
                // Matching is by DirectoryPath against the manager's locations only, so a previous
                // cloud selection falls back to the first entry unless a manager location shares
                // its path.
                if (currentFileLocation != null && physicalLocations.Any(x => x.DirectoryPath == currentFileLocation?.DirectoryPath))
                {
                    this.SelectedFileLocation = physicalLocations.First(x => x.DirectoryPath == currentFileLocation?.DirectoryPath);
                }
                else
                {
                    this.SelectedFileLocation = this.FileLocations[0];
                }
            }
        }

        #region Event Handlers

        /// <summary>
        /// The delegate is copied to a local before the null check, so a handler removed between
        /// the check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnFileLocationChanged(FileLocationChangedEventArgs e)
        {
            EventHandler<FileLocationChangedEventArgs> handler = this.FileLocationChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        // Event raised by a FileLocationChanged
        public event EventHandler<FileLocationChangedEventArgs> FileLocationChanged;

        #endregion

        #region INotify PropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Private methods
        private static Action EmptyDelegate = delegate () { };

        /// <summary>
        /// Populates only on the first Loaded event; after that, refreshes come from the visibility
        /// handler.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (IsInDesignerMode == false && this.IsFirstLoad)
            {
                this.PopulateFileLocations();
                this.IsFirstLoad = false;
            }
        }

        /// <summary>
        /// Rebuilds only for the FileLocationList property name; other manager notifications are
        /// ignored.
        /// </summary>
        private void MetadataManager_PropertyChanged(object sender,
                                                     PropertyChangedEventArgs e)
        {
            if (string.Compare(e.PropertyName, "FileLocationList") == 0)
            {
                this.PopulateFileLocations();
            }
        }

        /// <summary>
        /// Reads the default of the design-mode property. It is false at run time and true when a
        /// designer has overridden it, so run-time-only work can be skipped in the designer.
        /// </summary>
        private static bool IsInDesignerMode
        {
            get { return (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue; }
        }

        #endregion Private methods

        /// <summary>
        /// Cleared after the first Loaded populate so later Loaded events do not rebuild again.
        /// </summary>
        private bool IsFirstLoad = true;

        /// <summary>
        /// On each visibility change the manager is taken from the service locator when it provides
        /// one, replacing the stored one. Becoming visible rebuilds the list and then subscribes to
        /// manager changes. Becoming hidden unsubscribes, so manager-driven rebuilds happen only
        /// while the control is shown.
        /// </summary>
        private void FLCIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsInDesignerMode)
            {
                return;
            }

            FileMetadataManager fileMetadataManager = BWServiceLocator.Current.GetInstance<FileMetadataManager>();
            if (fileMetadataManager != null)
            {
                this._fileMetadataManager = fileMetadataManager;
            }

            if (this.IsVisible)
            {
                // Update the list
                this.PopulateFileLocations();

                this._fileMetadataManager.PropertyChanged += this.MetadataManager_PropertyChanged;
            }
            else
            {
                this._fileMetadataManager.PropertyChanged -= this.MetadataManager_PropertyChanged;
            }
        }
    }

    /// <summary>
    /// Payload of FileLocationChanged; IsCloudFileLocation repeats the flag of FileLocation for
    /// handlers that need only that.
    /// </summary>
    public class FileLocationChangedEventArgs : EventArgs
    {
        public FileLocation FileLocation { get; set; }
        public bool IsCloudFileLocation { get; set; }
    }
}
