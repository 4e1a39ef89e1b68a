/*
 * Lets the user pick label files for a batch, either from files the FileMetadataManager already
 * knows or by browsing disk. The constructor refreshes metadata, loads every known file that has
 * an application into Model.AllItems, and fills the display for the current FileViews value.
 * Changing CurrentFileView runs that dispatch again; each Set* method stores its input first but
 * only updates the display when its own view is current. BrowseFile builds FileItems from the
 * chosen files, fills in missing .l6f data and registers metadata. It keeps reopening the dialog
 * until at least one file without a design-only printer is picked.
 */
using TORVOVO.BatchPrint.App.Properties;
using TORVOVO.Common;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Core;
using TORVOVO.Core.Services;
using Microsoft.Win32;
using PrintEngine.LabelPartsDB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TORVOVO.BatchPrint.App
{
    public class AddFilesViewModel : ViewModelBase<ItemModel<FileItem, FileMetadata>>, IFilesSetter
    {
        private FileViews _currentFileView;

        public RelayCommand SetFilesBySearchCommand { get; private set; }
        public RelayCommand SetFilesByCategoryCommand { get; private set; }

        public FileViews CurrentFileView
        {
            get { return _currentFileView; }
            set
            {
                // Setting the same value returns early, so there is neither a notification nor a
                // display refresh. The field is written before SetFilesToView because every Set*
                // method checks CurrentFileView.
                if (_currentFileView == value)
                {
                    return;
                }
                _currentFileView = value;
                RaisePropertyChanged("CurrentFileView");
                SetFilesToView();
            }
        }

        public AddFilesViewModel()
        {
            Model = new ItemModel<FileItem, FileMetadata>();

            // Metadata is refreshed before LoadAllFilesCollection reads FullFileMetadataList, and
            // the collection is loaded before SetFilesToView fills the display from it.
            BatchPrintApp.Current.RefreshFileMetadata();
            // The command parameter arrives as the search text or category object; the handlers
            // treat null as an empty string.
            SetFilesBySearchCommand = new RelayCommand(SearchForFile);
            SetFilesByCategoryCommand = new RelayCommand(SetCategoryFiles);
            LoadAllFilesCollection();
            SetFilesToView();
        }

        /// With a list of FileItem, remove those that contain LabelDesignFile objects that are design-only.  Option to show warning message if you do this.
        ///   If all of the items remain in the list, do not show warning message.
        public List<FileItem> FilterOutDesignOnlyPrinterFiles(List<FileItem> selectedItems = null, bool showMessage = false)
        {
            //use the given selected items if they are given.  Otherwise, look at all of the currently selected items.
            if (selectedItems == null)
            {
                // Without an explicit list, the model's current selection is filtered.
                selectedItems = Model.SelectedItems;
            }

            //include only those label files that are not design-only
            IEnumerable<FileItem> designOnlyFilesRemoved = selectedItems.Where(f => f.LabelDesignFile.IsUsingDesignOnlyPrinter(false) == false);

            //show warning message only if this optional param is true and at least one item was removed from the list due to design-only usage
            if (showMessage == true && designOnlyFilesRemoved.Count() != selectedItems.Count)
            {
                // Reached only when showMessage is true and at least one file was dropped. The
                // Where above is lazy, so each Count() call runs IsUsingDesignOnlyPrinter on every
                // item again.
                string invalidPrinters = GetDesignOnlyPrinters(selectedItems);

                // If every file was dropped, the shared single-file warning is used; if some
                // remain, the multi-selection warning is used. For example, with 3 selected and 1
                // design-only, 2 remain, so the multi-selection text is filled with that one
                // file's printer name.
                string messageTemplate = (designOnlyFilesRemoved.Count() == 0)
                    ? TORVOVO.Common.Components.Properties.Resources.DesignOnlyPrinter_WarningMessage
                    : Resources.DesignOnlyPrinter_MultiSelectionWarning;

                // With no interaction service there is neither a warning nor an analytics event,
                // but the filtered list is still returned.
                IUserInteractionService uis = BWServiceLocator.Current.GetUserInteractionService();
                if (uis != null)
                {
                    uis.ShowWarning(string.Format(messageTemplate, invalidPrinters));

                    //Track the attempt to use a design-only file.
                    BWServiceLocator.Current.GetAnalyticsService().TrackEvent(
                           "Batch Print. Design only file use attempt", "TRUE", null);
                }
            }

            //convert IEnumerable to List
            return designOnlyFilesRemoved.ToList<FileItem>();
        }

        /// <summary>
        /// Returns true when browsing ends with at least one usable file and false when the user
        /// cancels the dialog.
        /// </summary>
        public bool BrowseFile()
        {
            //default filename extensions
            string l6fExtension = ".l6f".ToLower();
            // Unlike l6fExtension, this value has no leading dot, so the format strings below add
            // one for it.
            string velmenixExtension = "VELMENIX".ToLower();

            //get registered apps
            var registeredApps = BWServiceLocator.Current.GetInstance<Dictionary<string, Dictionary<string, object>>>("InstalledApplications");
            var fileMetadataManager = BWServiceLocator.Current.GetInstance<FileMetadataManager>();
            var partsDatabase = BWServiceLocator.Current.GetPartsDatabase();

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = string.Format(".{0}", velmenixExtension);
            // With the extensions as written, this gives "<label> (*.velmenix;*.l6f)|*.velmenix;*.l6f".
            dlg.Filter = string.Format("{0} (*.{1};*{2})|*.{1};*{2}", Resources.BrowseDialog_LabelsFilter, velmenixExtension, l6fExtension);
            dlg.Multiselect = true;
            bool done = false;
            List<FileItem> selectedItems = new List<FileItem>();

            // The same dialog is reopened whenever every picked file turns out to be design-only;
            // only a usable pick or a cancel ends the loop.
            do
            {
                if (dlg.ShowDialog() == true)
                {
                    for (int i = 0; i < dlg.FileNames.Count(); i++)
                    {
                        string fileName = dlg.FileNames.ElementAt(i);
                        var item = new FileItem();

                        //load file
                        item.LabelDesignFile = new LabelDesignFile(fileName, false, true);

                        //if file is l6f, we need to update missing data
                        if (string.Equals(System.IO.Path.GetExtension(fileName), l6fExtension, StringComparison.OrdinalIgnoreCase))
                        {
                            // Reached only for .l6f files, with the extension compared ignoring
                            // case. An empty name falls back to the file name without its
                            // extension, so "Shelf.l6f" gets "Shelf".
                            if (string.IsNullOrEmpty(item.LabelDesignFile.Name))
                            {
                                item.LabelDesignFile.Name = System.IO.Path.GetFileNameWithoutExtension(fileName);
                            }

                            if (item.LabelDesignFile.PrinterName == null)
                            {
                                Guid partId = item.LabelDesignFile.PartInfo.Id;
                                // When the file has no printer, the first printer type listed for
                                // its part in the parts database supplies both the printer name
                                // and the driver name.
                                string name = partsDatabase.GetLabelPartById(partId).PrinterTypes.FirstOrDefault().Name;

                                item.LabelDesignFile.PrinterName = name.ToString();
                                item.LabelDesignFile.PrinterDriverName = name.ToString();
                            }

                            //PrinterColor shouldn't ever return a value of ColorType.None

                            if (item.LabelDesignFile.PartInfo.ColorType == PrintEngine.Common.ColorType.None)
                            {
                                item.LabelDesignFile.PartInfo.ColorType = PrintEngine.Common.ColorType.Monochrome;
                            }

                            //generate AppName
                            if (item.LabelDesignFile.AppName == null)
                            {
                                item.LabelDesignFile.AppName = "Custom";
                            }
                        }

                        //create metadata
                        var metadata = LabelDesignFile.CreateFileMetadataFromLabelFile(item.LabelDesignFile, true);
                        // Metadata is built and registered with the manager for every picked file,
                        // before the design-only filter runs.
                        item.Metadata = metadata;

                        //add to file manager
                        fileMetadataManager.AddNewFileMetadata(metadata);

                        //set icon in Add Files View
                        if (item.Metadata.Application != null && registeredApps.ContainsKey(item.Metadata.Application))
                        {
                            // The icon is set only when the file names a registered application;
                            // otherwise AppIcon stays unset.
                            item.AppIcon = ByteToImage((byte[])registeredApps[item.Metadata.Application]["Icon"]);
                        }

                        // Browsed files arrive already checked.
                        item.IsChecked = true;

                        selectedItems.Add(item);
                    }

                    //At this point, selectedItems has been selected from a hypothetical file-browse prior to checks for design-only files.

                    //Filter out design-only files.  Loop until valid file before moving on to the next function call.

                    List<FileItem> filteredItems = FilterOutDesignOnlyPrinterFiles(selectedItems, showMessage: true);

                    // The filter has already warned about any dropped files. A non-empty result is
                    // shown through SetByBrowse; an empty one clears the picks, and the loop
                    // reopens the dialog.
                    if (filteredItems.Count != 0)
                    {
                        done = true;
                        selectedItems = filteredItems;
                        SetByBrowse(selectedItems);
                        return true;
                    }
                    else
                    {
                        //revert the file browse and loop again

                        selectedItems.Clear();
                    }
                }
                else
                {
                    // Cancelling switches to the Recent view, whose setter refreshes the display
                    // unless Recent is already current.
                    CurrentFileView = FileViews.Recent;
                    done = true;
                }
            } while (!done);

            return false;
        }

        //given a list of selected files, generate a comma-separated list of design-only printer names used.
        private string GetDesignOnlyPrinters(List<FileItem> selectedFiles)
        {
            //only include items that are design-only files
            IEnumerable<FileItem> designOnly = selectedFiles.Where(f => f.LabelDesignFile.IsUsingDesignOnlyPrinter(false) == true);

            // Design-only printer names are joined with ", " in first-seen order, each name once,
            // so files on printers A, B, A give "A, B".
            string printerNames = string.Empty;
            List<string> alreadySeen = new List<string>();

            foreach (FileItem f in designOnly)
            {
                if (!alreadySeen.Contains(f.LabelDesignFile.PrinterName))
                {
                    alreadySeen.Add(f.LabelDesignFile.PrinterName);

                    if (printerNames.Length > 0)
                    {
                        printerNames += ", ";
                    }
                    printerNames += f.LabelDesignFile.PrinterName;
                }
            }

            return printerNames;
        }

        private void LoadAllFilesCollection()
        {
            var registeredApps = BWServiceLocator.Current.GetInstance<Dictionary<string, Dictionary<string, object>>>("InstalledApplications");

            // AllItems is rebuilt from scratch on each call.
            Model.AllItems.Clear();

            IEnumerable<FileMetadata> fullFileMetadataList = BWServiceLocator.Current
                .GetInstance<FileMetadataManager>().FullFileMetadataList;

            foreach (FileMetadata fileMetadata in fullFileMetadataList)
            {
                FileItem fileItem = new FileItem { Metadata = fileMetadata, IsChecked = false };
                
                // Metadata without an application is left out. A file whose application is not
                // registered is still listed, only without an icon.
                if (fileItem.Metadata.Application != null)
                {
                    if (registeredApps.ContainsKey(fileItem.Metadata.Application))
                    {
                        fileItem.AppIcon = ByteToImage((byte[])registeredApps[fileItem.Metadata.Application]["Icon"]);
                    }
                    
                    Model.AllItems.Add(fileItem);
                }
            }
        }

        private void SetFilesToView()
        {
            // FileViews.Browse has no case here, so switching to it leaves the display for
            // BrowseFile and SetByBrowse to fill.
            switch (CurrentFileView)
            {
                case FileViews.Recent:
                    SetRecentFiles();
                    break;
                case FileViews.Category:
                    SetCategoryFiles(Model.CurrentCategory);
                    break;
                case FileViews.Search:
                    SearchForFile(Model.SearchText);
                    break;
            }
        }

        private void SetRecentFiles()
        {
            if (CurrentFileView != FileViews.Recent)
            {
                return;
            }

            Model.SetRecent();
        }

        private void SetCategoryFiles(object category)
        {
            if (category == null)
            {
                category = string.Empty;
            }

            // The category is stored even when another view is current, so a later switch to
            // Category through SetFilesToView reuses it.
            Model.CurrentCategory = category.ToString();

            if (CurrentFileView != FileViews.Category)
            {
                return;
            }

            Model.SetByCategory();
        }

        private void SearchForFile(object searchText)
        {
            if (searchText == null)
            {
                searchText = string.Empty;
            }

            // Stored before the view check for the same reason as the category, so a later switch
            // to Search repeats this search.
            Model.SearchText = searchText.ToString();
            
            if (CurrentFileView != FileViews.Search)
            {
                return;
            }

            Model.SetBySearch(Model.SearchText);
        }

        private void SetByBrowse(List<FileItem> items)
        {
            // Browse results reach the model only while the Browse view is current; otherwise the
            // items from BrowseFile are not displayed.
            if (CurrentFileView != FileViews.Browse)
            {
                return;
            }

            Model.SetByBrowse(items);
        }

        private ImageSource ByteToImage(byte[] imageData)
        {
            BitmapImage biImg = new BitmapImage();
            // The stream is not disposed here and stays as the image's StreamSource; a null array
            // makes the MemoryStream constructor throw.
            MemoryStream ms = new MemoryStream(imageData);
            biImg.BeginInit();
            biImg.StreamSource = ms;
            biImg.EndInit();

            return biImg;
        }
    }
}
