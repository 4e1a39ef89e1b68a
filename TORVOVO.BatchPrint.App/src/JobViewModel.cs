/*
 * Runs a batch print job screen: label design files become job items, grouped first by their
 * mapped printer (JobGroup) and then by label part (LabelPartGroup), and are previewed, checked
 * against the supplies the printer reports, and printed. Most adds and removals go through
 * AddJobItemToJob, AddJobItemsToJob and RemoveFileFromGroup. These keep Model.Groups, the job
 * metadata file list and the file observer's watched paths in step, then call MakeJobDirtyAction.
 * Printing validates settings and supplies first. It then sends each region to a per-region print
 * processor, or queues one combined direct print action per group that runs when a notification
 * helper starts it. Supply saver mode keeps a per-printer supply snapshot in _supplySaverState;
 * turning it on or off, or changing a group's printer, rebuilds every group through
 * ReloadAllFiles.
 */
using log4net;
using Microsoft.Win32;
using TORVOVO.BatchPrint.App.Properties;
using TORVOVO.Common;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Extensions;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Packages;
using TORVOVO.Core.Services;
using TORVOVO.Presentation;
using TORVOVO.Presentation.Controls;
using TORVOVO.Presentation.Helpers;
using Ninject;
using PrintEngine.BarcodeLibrary;
using PrintEngine.Common;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelPartsDB;
using PrintEngine.Printing;
using PrintEngine.Printing.Direct;
using PrintEngine.PrinterServices;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.LegacyData;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CommonResources = TORVOVO.Common.Components.Properties.Resources;
using CartridgeType = PrintEngine.PrinterServices.Caltenor.CartridgeType;
using Constants = PrintEngine.Common.Framework.Constants;
using PrinterStatus = TORVOVO.Presentation.PrinterStatus;
using ProgressBar_Control = TORVOVO.Presentation.Controls.ProgressBar_Control;

namespace TORVOVO.BatchPrint.App
{
    /// <summary>
    /// Implements IFileObserver so the injected IFileObservable can report changes, deletions and
    /// renames of watched design files through FileChanged, FileDeleted and FileRenamed. The
    /// instance subscribes itself in the constructor and disposes the observable in Dispose.
    /// </summary>
    public class JobViewModel : ViewModelBase<JobModel>, IFileObserver
    {
        /// <summary>
        /// Compared with NativeBiDi.SubstrateMode in GetFlashSubstrateManualInstalled; only an
        /// i7500 driver reporting this exact mode sets IsFlashManualPartInstalled on a group.
        /// </summary>
        private const int ManualSubstrateMode = 3;

        private string _previewHeader;
        private int _allJobPrintQuantity = 1;
        private bool _isAllPrintQuantityChecked;
        private bool _isAllPrintQuantityEnabled;
        private IFileObservable _fileObserver;
        private PartsDatabase _partsDatabase;
        private BatchPrintAnalyticsTracker _analyticsTracker;
        private bool _isDirectPrintingWorking;
        private LabelLengthsDatabase _labelLengthsDatabase;
        private DirectPrintingNotificationHelper _directPrintNotificationHelper;
        /// <summary>
        /// Version of the printer name mappings used by the last ReloadAllFiles;
        /// OnJobViewModelActivated compares it with the current version to decide whether the
        /// groups must be rebuilt.
        /// </summary>
        private Guid _printerNameMappingGuidVersion;
        /// <summary>
        /// Last set of seven warning flags seen by a single-group print;
        /// ValidateSuppliesBeforePrintingForSingleGroupPrint lets a repeat print with the same
        /// flags go ahead without asking again. It is one field for the whole view model, not one
        /// per group.
        /// </summary>
        private JobWarningStates _previousWarningStates;
        private IAnalyticsService _analyticsService;
        /// <summary>
        /// Holds the processor created for the most recent direct-print group. The queued direct
        /// print actions and the IsPiclLitePrintJobComplete setter read this field when they run,
        /// not a value captured when they were queued.
        /// </summary>
        private IPrintProcessor _printProcessor;
        private readonly MessageService _messageServiceVELMENIX;
        private ILog _log;
        private readonly PrinterServicesWrapper _printerServicesWrapper;
        private readonly IUserInteractionService _uiService;
        private bool _refreshingList;
        private PrinterListSource _printersSource;

        private bool _isSupplySaverEnabled;
        private bool _canEnableSupplySaver;
        /// <summary>
        /// One entry per job group, captured when supply saver is turned on: printer name, driver
        /// name and the supply info read from that printer. AddJobItemToJob and AddJobItemsToJob
        /// copy a matching entry's SupplyInfo onto the group's SupplySaverBidiInfo, so this list
        /// must be filled before the groups are rebuilt.
        /// </summary>
        private readonly List<SupplySaverInfo> _supplySaverState = new List<SupplySaverInfo>();
        private ObservableCollection<PrintPreviewItem> _printPreviewItems;
        private bool _isDrawLabelOutlineOnPreview;
        private Size? _previewLabelOutlineSize;

        public JobViewModel()
        {
            Model = new JobModel();
            // Subscribed here and removed in Dispose; every add or removal of a job group
            // recomputes CanEnableSupplySaver through this handler.
            Model.Groups.CollectionChanged += OnGroupsCollectionChanged;
            _log = BWServiceLocator.Current.GetLogger<MainControl>();
            _analyticsTracker = BatchPrintAnalyticsTracker.FromServiceLocator();
            _uiService = BWServiceLocator.Current.GetUserInteractionService();
            _fileObserver = BWServiceLocator.Current.GetInstance<IFileObservable>();
            // From here on, any path added to _fileObserver.Files is reported back to this
            // instance.
            _fileObserver.Subscribe(this);
            _partsDatabase = BWServiceLocator.Current.GetInstance<PartsDatabase>();
            _labelLengthsDatabase = BWServiceLocator.Current.GetInstance<LabelLengthsDatabase>();
            PrintPreviewItems = new ObservableCollection<PrintPreviewItem>();
            _printerServicesWrapper = BWServiceLocator.Current.GetInstance<PrinterServicesWrapper>();
            // GetPrintersList is handed to the source as the function that produces the printers
            // it lists.
            PrintersSource = new PrinterListSource(_printerServicesWrapper, GetPrintersList);
            // Seven false flags, one per warning that
            // ValidateSuppliesBeforePrintingForSingleGroupPrint tracks, serve as the baseline for
            // its first comparison.
            _previousWarningStates = new JobWarningStates(false, false, false, false, false, false, false);
            _messageServiceVELMENIX = BWServiceLocator.Current.GetMessageService();
            _directPrintNotificationHelper = new DirectPrintingNotificationHelper();
            IsDirectPrintingWorking = false;
            // Both handlers are attached to static events, so the static publisher keeps a
            // reference to this instance until Dispose detaches them.
            Type1DirectPrintProcessor.RibbonNotInstalled += Type1DirectPrintProcessor_RibbonNotInstalled;
            Type1DirectPrintProcessor.M511BatchPrintComplete += Type1DirectPrintProcessor_M511BatchPrintComplete;
            // On each activation OnJobViewModelActivated rebuilds the groups and rechecks supply
            // saver, but only if the printer name mappings changed since the last reload.
            OnActivated += OnJobViewModelActivated;
            _analyticsService = BWServiceLocator.Current.GetAnalyticsService();

            //PICL Lite does not get the task complete message as actual print is done by the print service, so
            //ideally marker is set to true at PICL lite start.
            IsPiclLitePrintJobComplete = true;
        }

        public PrinterListSource PrintersSource
        {
            get { return _printersSource; }
            private set
            {
                _printersSource = value;
                RaisePropertyChanged("PrintersSource");
            }
        }

        public ObservableCollection<PrintPreviewItem> PrintPreviewItems
        {
            get { return _printPreviewItems; }
            set
            {
                if (_printPreviewItems == value) return;
                _printPreviewItems = value;
                RaisePropertyChanged("PrintPreviewItems");
            }
        }

        public Size? PreviewLabelOutlineSize
        {
            get { return _previewLabelOutlineSize; }
            set
            {
                if (_previewLabelOutlineSize == value) return;
                _previewLabelOutlineSize = value;
                RaisePropertyChanged("PreviewLabelOutlineSize");
            }
        }

        /// <summary>
        /// Raised when an M511 batch finishes. For M511 printers postAction does not clear
        /// IsDirectPrintingWorking, so this handler and the queued action's finally block are where
        /// the flag is cleared.
        /// </summary>
        private void Type1DirectPrintProcessor_M511BatchPrintComplete(object sender, EventArgs e)
        {
            IsDirectPrintingWorking = false;
        }

        public string PreviewHeader
        {
            get { return _previewHeader; }
            set
            {
                _previewHeader = value;
                RaisePropertyChanged("PreviewHeader");
            }
        }

        public int AllJobPrintQuantity
        {
            get { return _allJobPrintQuantity; }
            set
            {
                _allJobPrintQuantity = value;
                RaisePropertyChanged("AllJobPrintQuantity");
            }
        }

        public bool IsAllPrintQuantityChecked
        {
            get { return _isAllPrintQuantityChecked; }
            set
            {
                _isAllPrintQuantityChecked = value;
                RaisePropertyChanged("IsAllPrintQuantityChecked");
            }
        }

        public bool IsAllPrintQuantityEnabled
        {
            get { return _isAllPrintQuantityEnabled; }
            set
            {
                _isAllPrintQuantityEnabled = value;
                RaisePropertyChanged("IsAllPrintQuantityEnabled");
            }
        }

        public Action MakeJobDirtyAction { get; set; }

        public bool IsDirectPrintingWorking
        {
            get { return _isDirectPrintingWorking; }
            set
            {
                _isDirectPrintingWorking = value;
                RaisePropertyChanged("IsDirectPrintingWorking");
            }
        }

        public bool IsSupplySaverEnabled
        {
            get { return _isSupplySaverEnabled; }
            set
            {
                if (_isSupplySaverEnabled == value) return;
                // The order matters. The preview is cleared, the per-printer snapshot list is
                // built or emptied, and ReloadAllFiles rebuilds every group so each group picks up
                // or loses SupplySaverBidiInfo. The backing field changes last, so during the
                // rebuild the property still reports the old value. If SetSupplySaverState throws,
                // the reload and the assignment are skipped and the property keeps its old value.
                CrearPreview();
                if (value)
                {
                    SetSupplySaverState();
                }
                else
                {
                    _supplySaverState.Clear();
                }
                ReloadAllFiles();
                _isSupplySaverEnabled = value;
                RaisePropertyChanged("IsSupplySaverEnabled");
            }
        }

        public bool CanEnableSupplySaver
        {
            get { return _canEnableSupplySaver; }
            private set
            {
                if (_canEnableSupplySaver == value) return;
                _canEnableSupplySaver = value;
                RaisePropertyChanged("CanEnableSupplySaver");
            }
        }

        public bool IsPiclLitePrintJobComplete
        {
            get { return false; }
            set
            {
                // The setter forwards the value to _printProcessor only while that field holds a
                // Type1DirectPrintProcessor; with any other processor, or none, it does nothing.
                // The getter does not read this state back.
                if (_printProcessor is Type1DirectPrintProcessor)
                {
                    _printProcessor.IsPrintJobComplete = value;
                }
            }
        }

        #region Item Commands

        public void OnPrint(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter must be a LabelPartGroup, or the cast throws. A single group
            // goes through the same Print path as Print All, with isPrintedAll false, so the
            // single-group supply check and its repeat-warning memory are used.
            LabelPartGroup labelPartGroup = (LabelPartGroup)e.Parameter;
            Print(new List<LabelPartGroup>() { labelPartGroup }, false);
        }

        public void IsCanPrint(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disables printing in three cases: a null or non-group parameter, a group without
            // files, or a CMYK group with a color mode mismatch on a printer that supports
            // alternate color sets. The driver name comes from the first file's mapped printer; a
            // group without files never reaches that lookup.
            var labelPartGroup = e.Parameter as LabelPartGroup;
            if (labelPartGroup != null)
            {
                if (!labelPartGroup.HasFiles)
                {
                    e.CanExecute = false;
                    return;
                }

                string printderDriver = labelPartGroup.Files.FirstOrDefault()?.LabelDesignFile?.GetMappedPrinterDriverName();
                if (AlternateColorHelper.PrinterSupportsAlternateColorSets(printderDriver) &&
                    labelPartGroup.IsColorModeMismatch &&
                    labelPartGroup.ColorType == ColorType.CMYK)
                {
                    e.CanExecute = false;
                    return;
                }
            }
            else
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
        }

        #endregion

        #region JobGroup Commands

        public void PrintAll(object sender, ExecutedRoutedEventArgs e)
        {
            var allLabelPartGroups = Model.Groups.SelectMany(group => group.LabelPartGroups);
            Print(allLabelPartGroups, true);
        }

        public void IsCanPrintAll(object sender, CanExecuteRoutedEventArgs e)
        {
            // Print All is allowed only when at least one job group exists, no job group holds
            // more than one label part group, and no CMYK group on an alternate-color printer has
            // a color mode mismatch. Example: one printer with two label part groups disables the
            // command even if both groups are valid.
            if (Model.Groups.Count < 1)
            {
                e.CanExecute = false;
                return;
            }

            if (Model.Groups.Any(x => x.LabelPartGroups.Count > 1))
            {
                e.CanExecute = false;
                return;
            }

            foreach (var group in Model.Groups.Where((g) => AlternateColorHelper.PrinterSupportsAlternateColorSets(g.DriverName)))
            {
                if (group.LabelPartGroups.Count > 0)
                {
                    if (group.LabelPartGroups.Any(lpg => lpg.ColorType == ColorType.CMYK && lpg.IsColorModeMismatch))
                    {
                        e.CanExecute = false;
                        return;
                    }
                }
            }
            e.CanExecute = true;
        }

        #endregion

        #region Option Commands

        public void AfterPrintSettingsChangedInGroup(LabelPartGroup labelPartGroup)
        {
            // Groups are rebuilt so files sit under their current printers, and supply saver is
            // rechecked against the new groups. The job is then marked dirty, and the changed
            // group is previewed again without rerunning refresh data.
            ReloadAllFiles();
            VerifySupplySaverState();
            
            MakeJobDirtyAction();
            Preview(labelPartGroup, false);
        }

        private void VerifySupplySaverState()
        {
            //Clear supply saver too, as submitted in case of mixed device types or device disconnected from
            if (IsSupplySaverEnabled)
            {
                // Assigning false runs the full setter: the preview is cleared, the snapshot list
                // emptied and every group rebuilt.
                IsSupplySaverEnabled = CanEnableSupplySaver;
            }

            if (IsSupplySaverEnabled)
            {
                // Supply saver is switched off when no current group printer name matches any name
                // in the snapshot list.
                if (!Model.Groups.Select(x => x.PrinterName).Intersect(_supplySaverState.Select(x => x.PrinterName)).Any()) IsSupplySaverEnabled = false;
            }

            //Verify that EZ Supply saver selections still exist.
            if (IsSupplySaverEnabled)
            {
                foreach (JobGroup jobGroup in Model.Groups)
                {
                    jobGroup.VerifySupplySaverGroupsAppearence();
                }
            }
        }

        #endregion 

        #region Preview Commands

        public void Preview(object sender, ExecutedRoutedEventArgs e)
        {
            var labelPartGroup = e.Parameter as LabelPartGroup;
            Preview(labelPartGroup, true);
        }

        private void Preview(LabelPartGroup labelPartGroup, bool refreshData)
        {
            // A null group is ignored here, so the current preview stays; ShowPreview itself would
            // clear the preview for null.
            if (labelPartGroup == null) return;
            ShowPreview(labelPartGroup, refreshData);
        }

        public void IsCanPreview(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        #endregion

        #region JobFileItem Commands

        public void PrintQuantityChanged(object sender, ExecutedRoutedEventArgs e)
        {
            // Any parameter that is not a JobFileItem is ignored.
            if (e.Parameter == null || !(e.Parameter is JobFileItem)) return;

            var jobFileItem = (JobFileItem)e.Parameter;
            // The quantity becomes the label copy count. The print ranges are then regenerated
            // from it before the preview refresh, so an open preview shows the new number of
            // copies.
            jobFileItem.PrintOptions.LabelCopies = jobFileItem.Quantity;
            SetPrintRange(jobFileItem);
            RefreshPreviewOnFileChanged(jobFileItem);

            MakeJobDirtyAction();
        }

        #endregion

        #region Batch Properties
        
        public void PrintQuantityForAllChanged(object sender, ExecutedRoutedEventArgs e)
        {
            // Stores the batch quantity in the job metadata under the key AllJobPrintQuantity. It
            // then locks each label part group's own quantity control and writes the same quantity
            // into every file. It neither regenerates print ranges nor marks the job dirty itself.
            Model.JobMetadata.AditionalFields["AllJobPrintQuantity"] = AllJobPrintQuantity.ToString();
            foreach (JobGroup jobGroup in Model.Groups)
            {
                foreach (LabelPartGroup labelPartGroup in jobGroup.LabelPartGroups)
                {
                    labelPartGroup.IsPrintQuantityEnabled = false;
                    foreach (JobFileItem jobFile in labelPartGroup.Files)
                    {
                        jobFile.Quantity = AllJobPrintQuantity;
                    }
                }
            }
        }

        #endregion Batch Properties

        #region LabelPartGroup Commands

        #region Remove Group

        public void RemoveFilesGroup(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter == null)
                return;

            // The parameter must be a LabelPartGroup, or the cast throws.
            var labelPartGroup = (LabelPartGroup)e.Parameter;
            // Only a group that has not been printed asks for confirmation; answering No leaves
            // the job unchanged.
            if (!labelPartGroup.IsPrinted)
            {
                var result = BWServiceLocator.Current.GetMessageService().Show(null, string.Format(Resources.JobView_CloseGroupText, labelPartGroup.LabelPartName), MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.No)
                    return;
            }
            //Multiple files in label part group
            var oneJobFileItem = labelPartGroup.Files.First();
            // Files.First() throws on an empty group, so a group reaching this command must still
            // hold files. Its first file is used both to find the owning job group by path and to
            // tell whether this group is the one being previewed.
            var jobGroup = GetGroupForFile(oneJobFileItem);
            if (GetIsFileInPreview(oneJobFileItem))
                CrearPreview();

            // Each file stops being watched and is deleted if it lives in the Windows temp folder.
            // The group is then disposed and detached, and CheckGroupForDeleting drops the job
            // group if it became empty, refreshes metadata and marks the job dirty.
            foreach (JobFileItem jobFileItem in labelPartGroup.Files)
            {
                _fileObserver.Files.Remove(jobFileItem.OriginalFilePath);
                DeleteFileIfTemporary(jobFileItem);
            }
            labelPartGroup.Dispose();
            jobGroup.LabelPartGroups.Remove(labelPartGroup);
            CheckGroupForDeleting(jobGroup);
        }

        public void IsCanRemoveFilesGroup(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        #endregion

        #region Remove File

        public void RemoveFileFromGroup(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter == null)
                return;

            var jobFileItem = (JobFileItem)e.Parameter;
            RemoveFileFromGroup(jobFileItem);
        }

        public void IsCanRemoveFileFromGroup(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        #endregion

        #region Refresh Supply Information

        public void OnRefreshSupplyInfo(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter == null)
                return;

            var labelPartGroup = (LabelPartGroup)e.Parameter;

            // The splash screen stays up while CheckForSupplyMismatch queries the printer and
            // rewrites the group's warning flags; disposing the helper at the end of the block
            // closes it.
            using (var _ = new SplashScreenHelper(ApplicationBase.MainWindowHandleForSingleton))
            {
                _.Show(() =>
                    ProgressBar_Control.CenteredCircularProgressBar.Create(
                        CommonResources.PrintControl_CheckingSuppliesSplashScreen), 1000, false);

                CheckForSupplyMismatch(labelPartGroup);
            }
        }

        public void IsCanRefreshSupplyInfo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        #endregion Refresh Supply Information

        #region Supply Saver Mode Support

        public void OnEnableSupplySaver(object sender, ExecutedRoutedEventArgs e)
        {
            // Enabling may throw InvalidOperationException from SetSupplySaverState when a printer
            // returns no installed part or the part is not continuous; the message is shown and
            // the mode stays off. On success each job group resets the shared print options of its
            // supply saver groups and the switch is tracked. VerifySupplySaverState runs in every
            // case.
            if (!CanEnableSupplySaver) return;
            try
            {
                IsSupplySaverEnabled = true;
                if (IsSupplySaverEnabled)
                {
                    foreach (JobGroup jobGroup in Model.Groups)
                    {
                        jobGroup.ResetSharedPrintOptionsInSupplySaverGroups();
                    }
                }
                _analyticsTracker.TrackSupplySaverOn();
            }
            catch (InvalidOperationException exception)
            {
                BWServiceLocator.Current.GetMessageService().ShowError(null, exception.Message);
            }

            //Verify that EZ Supply saver selections still exist.
            VerifySupplySaverState();
        }

        public void OnDisableSupplySaver(object sender, ExecutedRoutedEventArgs e)
        {
            IsSupplySaverEnabled = false;
        }

        #endregion Supply Saver Mode Support

        #endregion

        #region Add file methods

        public void AddFileToJob(string filePath, bool refreshData)
        {
            // Builds a LabelDesignFile from the path, then follows the same steps as adding an
            // already loaded design.
            var labelDesignFile = new LabelDesignFile(filePath, false, true);
            AddFileToJob(labelDesignFile, refreshData);
        }

        public void AddFileToJob(LabelDesignFile file, bool refreshData)
        {
            // Designs that target a design-only printer are never added.
            if (file.IsUsingDesignOnlyPrinter()) return;

            // A path already in the job is removed first, so adding it again replaces the old item
            // and its group membership instead of duplicating it.
            var existingJobItem = GetExistingJobItemForFile(file.FilePath);
            if (existingJobItem != null)
                RemoveFileFromGroup(existingJobItem);

            var installedApplications = BWServiceLocator.Current
                .GetInstance<Dictionary<string, Dictionary<string, object>>>("InstalledApplications");

            string name = Resources.JobView_Unknown;
            byte[] picture = null;
            // The application name and icon come from the InstalledApplications dictionary, keyed
            // by the design's application name. A null or unlisted name falls back to the Unknown
            // text and no icon.
            if (file.AppName != null && installedApplications.ContainsKey(file.AppName))
            {
                name = installedApplications[file.AppName]["Name"].ToString();
                picture = (byte[])installedApplications[file.AppName]["Icon"];
            }

            JobFileItem jobItem = new JobFileItem
            {
                FileName = file.Name,
                OriginalFilePath = file.FilePath,
                ApplicationName = name,
                LabelDesignFile = file,
                AppIcon = picture,
                PrintOptions = file.PersistedPrintOptions.Clone()
            };

            if (!string.IsNullOrWhiteSpace(file.PrintQualityMode))
                //Warm: Do not assign a null value here, otherwise the Clone Print Options will fail due to incompatible type
                jobItem.PrintOptions.SetQualityMode = file.PrintQualityMode;

            var printerPartAdjustmentsExtensions = BWServiceLocator.Current
                .GetInstance<PrinterPartAdjustmentsExtensions>();
            // The part info is replaced with the version carrying the latest printer part
            // adjustments before the item is grouped.
            jobItem.PrintOptions.LabelPartInfo =
                printerPartAdjustmentsExtensions.GetLabelPartWithLatestAdjustment(file.PartInfo);
            // Here the print ranges are generated after the item joins a group, while
            // AddFilesToJob generates them before grouping. Either way the label count comes only
            // from the design's own regions.
            AddJobItemToJob(jobItem, refreshData);
            SetPrintRange(jobItem);
            // The new file may add a second printer group or a printer with no snapshot, either of
            // which can switch supply saver off.
            VerifySupplySaverState();
        }

        public void AddFilesToJob(IEnumerable<LabelDesignFile> files, bool refreshData)
        {
            // Batch form of AddFileToJob. The InstalledApplications lookup and the adjustments
            // service are fetched once, and every item is built first. AddJobItemsToJob then
            // places them all and adds new job groups to the model in one call.
            var installedApplications = BWServiceLocator.Current
                .GetInstance<Dictionary<string, Dictionary<string, object>>>("InstalledApplications");

            PrinterPartAdjustmentsExtensions printerPartAdjustmentsExtensions =
                BWServiceLocator.Current.GetInstance<PrinterPartAdjustmentsExtensions>();

            List<JobFileItem> newJobItemToAddToJob = new List<JobFileItem>();
            foreach (LabelDesignFile file in files)
            {
                if (file.IsUsingDesignOnlyPrinter()) continue;

                var existingJobItem = GetExistingJobItemForFile(file.FilePath);
                if (existingJobItem != null)
                    RemoveFileFromGroup(existingJobItem);

                string name = Resources.JobView_Unknown;
                byte[] picture = null;
                if (file.AppName != null && installedApplications.ContainsKey(file.AppName))
                {
                    name = installedApplications[file.AppName]["Name"].ToString();
                    picture = (byte[])installedApplications[file.AppName]["Icon"];
                }

                JobFileItem jobItem = new JobFileItem
                {
                    FileName = file.Name,
                    OriginalFilePath = file.FilePath,
                    ApplicationName = name,
                    LabelDesignFile = file,
                    AppIcon = picture,
                    PrintOptions = file.PersistedPrintOptions.Clone()
                };

                if (!string.IsNullOrWhiteSpace(file.PrintQualityMode))
                    //Warm: Do not assign a null value here, otherwise the Clone Print Options will fail due to incompatible type
                    jobItem.PrintOptions.SetQualityMode = file.PrintQualityMode;
                jobItem.PrintOptions.LabelPartInfo =
                    printerPartAdjustmentsExtensions.GetLabelPartWithLatestAdjustment(file.PartInfo);

                SetPrintRange(jobItem);
                newJobItemToAddToJob.Add(jobItem);
            }
            AddJobItemsToJob(newJobItemToAddToJob, refreshData);
            VerifySupplySaverState();
        }

        public void AddJobItemToJob(JobFileItem newJobItem, bool refreshData)
        {
            AddJobItemToJob(newJobItem, false, refreshData);
        }

        public void RefreshMetadata()
        {
            // Rebuilds the metadata file list from every file in every group, leaving out files
            // stored in the Windows temp folder so they are not listed in the saved job. Callers
            // run it after each change to the groups.
            Model.JobMetadata.Files =
                new ObservableCollection<JobFileItem>(
                    Model.Groups.SelectMany(
                        group =>
                            group.LabelPartGroups.SelectMany(labelPartGroup => labelPartGroup.Files)
                                .Where(f => !f.IsFileStoredInWindowsTempFolder)));
        }

        #endregion

        #region Standalone methods

        public void CheckFilesForProblemGraphics(List<FileItem> fileItems)
        {
            // Warns once, listing every file whose alternate-color design contains graphics its
            // printer's color set cannot show. Files that no longer exist on disk are skipped
            // without notice.
            List<FileItem> badFiles = new List<FileItem>();
            foreach (FileItem temp in fileItems)
            {
                if (File.Exists(temp.LabelDesignFile.FilePath))
                {
                    if (LabelDesignFileHasProblemGraphics(temp.LabelDesignFile))
                    {
                        badFiles.Add(temp);
                    }
                }
            }

            if (badFiles.Any())
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(CommonResources.ColorMismatchWarningMultiple_Message);
                sb.AppendLine();
                sb.AppendLine(Resources.BrowseDialog_LabelsFilter);
                foreach (FileItem f in badFiles)
                {
                    sb.Append("\t");
                    sb.AppendLine(f.LabelDesignFile.Name);
                }

                BWServiceLocator.Current.GetInstance<MessageService>().Show(null, sb.ToString(), CommonResources.ColorMismatchWarning_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        #endregion

        #region File Observer

        public LabelPartGroup GetLabelPartGroupForFile(JobFileItem file)
        {
            // Returns null when no job group holds a file with the same path.
            JobGroup jobGroup = GetGroupForFile(file);
            if (jobGroup == null)
                return null;

            return jobGroup.GetLabelPartGroupForFile(file);
        }

        public void FileChanged(string filePath)
        {
            // Whether the file was on screen must be read before AddFileToJob, because the re-add
            // removes the old item and that removal refreshes or clears the preview.
            // GetIsFileInPreview dereferences the item, so this relies on the path being in the
            // job whenever any preview item is shown. The re-add creates a new item, which is
            // looked up again to preview its group.
            var jobFileItem = GetExistingJobItemForFile(filePath);
            bool isFileInPreview = GetIsFileInPreview(jobFileItem);
            AddFileToJob(filePath, false);
            if (isFileInPreview)
            {
                jobFileItem = GetExistingJobItemForFile(filePath);
                var labelPartGroup = GetLabelPartGroupForFile(jobFileItem);
                ShowPreview(labelPartGroup, false);
            }
        }

        public void FileDeleted(string filePath)
        {
            // The path is expected to belong to the job; RemoveFileFromGroup reads the item's
            // design path to find its group without a null check.
            var jobFileItem = GetExistingJobItemForFile(filePath);
            RemoveFileFromGroup(jobFileItem);
        }

        public void FileRenamed(string newFilePath, string oldFilePath)
        {
            // Renames of files that are not in the job are ignored.
            var jobFileItem = GetExistingJobItemForFile(oldFilePath);
            if (jobFileItem == null)
                return;

            bool isFileInPreview = GetIsFileInPreview(jobFileItem);
            // A rename is handled as removing the old path and adding the new one, which also
            // moves the file watch to the new path.
            RemoveFileFromGroup(jobFileItem);
            AddFileToJob(newFilePath, false);

            jobFileItem = GetExistingJobItemForFile(newFilePath);
            // The display name is recomputed from the new file name and written to both the design
            // and the job item; see GetNameFromFileName for the rule.
            jobFileItem.LabelDesignFile.Name = GetNameFromFileName(jobFileItem.LabelDesignFile);
            jobFileItem.FileName = jobFileItem.LabelDesignFile.Name;
            if (isFileInPreview)
            {
                var labelPartGroup = GetLabelPartGroupForFile(jobFileItem);
                ShowPreview(labelPartGroup, false);
            }
        }

        #endregion File Observer

        protected override void Dispose(bool dispose)
        {
            base.Dispose(dispose);
            if (dispose)
            {
                // The static processor events are detached so their publisher no longer references
                // this instance.
                PrintersSource.Dispose();
                Type1DirectPrintProcessor.RibbonNotInstalled -= Type1DirectPrintProcessor_RibbonNotInstalled;
                Type1DirectPrintProcessor.M511BatchPrintComplete -= Type1DirectPrintProcessor_M511BatchPrintComplete;
                OnActivated -= OnJobViewModelActivated;
                // Unhooked before the groups are removed, so the teardown below does not recompute
                // CanEnableSupplySaver for every removal.
                Model.Groups.CollectionChanged -= OnGroupsCollectionChanged;
                _fileObserver.Dispose();

                // The loops run from the last index down, so removing the current entry never
                // shifts one still to be visited. Every file leaves the metadata list and
                // temp-folder copies are deleted; each label part group and job group is then
                // detached and disposed.
                for (int index = Model.Groups.Count - 1; index >= 0; index--)
                {
                    JobGroup jobGroup = Model.Groups[index];
                    for (int indexLabelPartGroup = jobGroup.LabelPartGroups.Count - 1; indexLabelPartGroup >= 0; indexLabelPartGroup--)
                    {
                        LabelPartGroup labelPartGroup = jobGroup.LabelPartGroups[indexLabelPartGroup];
                        for (int jobIndex = labelPartGroup.Files.Count - 1; jobIndex >= 0; jobIndex--)
                        {
                            JobFileItem jobFileItem = labelPartGroup.Files[jobIndex];
                            Model.JobMetadata.Files.Remove(jobFileItem);
                            DeleteFileIfTemporary(jobFileItem);
                        }
                        Model.Groups[index].LabelPartGroups.Remove(labelPartGroup);
                        labelPartGroup.Dispose();
                    }
                    Model.Groups.Remove(jobGroup);
                    jobGroup.Dispose();
                }
            }
        }

        #region Bussiness logic Methods

        /// <summary>
        /// Obtain a list of all the jobs printer in a Label Part Group and pass that list to the PrintProcessor.
        /// </summary>
        private void Print(IEnumerable<LabelPartGroup> groupsToPrint, bool isPrintedAll)
        {
            // Returns early, printing nothing, when the advanced settings check or the supply
            // check is declined; otherwise every group is processed in order inside the printer
            // name mapping cache scope. Driver-based printers print during the loop. Direct
            // printers only get an action queued in directPrintProcesses; those run after the
            // scope has closed, when _directPrintNotificationHelper invokes postAction.
            var isCancelled = false;

            if (!ValidateAdvancedSettingsValues(groupsToPrint)) return;

            LabelPartGroup[] groupsToPrintArray = groupsToPrint.ToArray();
            Printers installedPrinters = _printerServicesWrapper.InstalledPrinters;
            // Declared outside the group loop, so postAction and the queued direct print actions
            // read the printer name of the last group processed, not of the group that queued
            // them.
            var currentPrinterName = string.Empty;
            ShapeBase.ErrorColorForHandlesOn = false;
            ShapeBase.ErrorColorOn = false;

            List<Action> directPrintProcesses = new List<Action>();

            using (new PrinterNameMappingUtilityCache())
            {
                // Print All uses the aggregated check, which asks every time; a single group uses
                // the check that remembers its last warning states. Single() requires exactly one
                // group when isPrintedAll is false.
                if (isPrintedAll ? ValidateSuppliesBeforePrintingForPrintAll(groupsToPrintArray) : ValidateSuppliesBeforePrintingForSingleGroupPrint(groupsToPrintArray.Single()))
                    return;

                //collect files that have problem graphics, so we can warn user later
                List<JobFileItem> problemFiles = new List<JobFileItem>();

                foreach (LabelPartGroup labelPartGroup in groupsToPrintArray)
                {
                    //Remember some info for later, as we will reset some things.
                    bool isAltColorPartWithFullColorPrint = labelPartGroup.IsColorModeMismatch && labelPartGroup.ColorType == ColorType.AlternateColor;
                    // check each file if has substitution issue to prompt later
                    foreach (JobFileItem temp in labelPartGroup.Files)
                    {
                        //Component - Prompt later (but Refresh Data has existed prior to printing.)
                        if (temp.LabelDesignFile.RunRefreshDataWithQuenstion(
                            x => x.RefreshDataBeforePrinted,
                            x =>
                            {
                            }, string.Format(Resources.RefreshDataErrorMessage, temp.LabelDesignFile.Name), Resources.RefreshDataErrorQuestion, out isCancelled).Any() &&
                            GetIsFileInPreview(temp))
                        { ShowPreview(labelPartGroup, true); }
                        if (!isCancelled) return;
                        //Collect Files with issues
                        if (File.Exists(temp.LabelDesignFile.FilePath))
                        {
                            // Groups printing an alternate-color part in full color are left out
                            // because their files are printed with ColorType forced to CMYK
                            // further down.
                            if (LabelDesignFileHasProblemGraphics(temp.LabelDesignFile) && !isAltColorPartWithFullColorPrint)
                            {
                                problemFiles.Add(temp);
                            }
                        }

                        // add analytics
                        if (temp.LabelDesignFile.HeaderData.ContainsKey("SourceLayoutId"))
                            BWServiceLocator.Current.GetAnalyticsService().TrackEvent("Layouts. Layout printed", $"Layout Id: {temp.LabelDesignFile.SourceLayoutId}, Printer: {temp.PrintOptions.SelectedPrinter}, Part: {temp.PrintOptions.LabelPartInfo.Name}, Number of Labels: {temp.TotalLabelsToPrint}");
                    }
                }

                // One prompt for problem dataset.
                if (problemFiles.Any())
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (JobFileItem temp in problemFiles)
                    {
                        sb.Append("\t");
                        sb.AppendLine(temp.LabelDesignFile.Name);
                    }

                    var message = String.Format(CommonResources.InkCartridge_MultiFilePrintJobWarning, sb.ToString(),
                        CommonResources.CartridgeName_J20_CMY);
                    var result = BWServiceLocator.Current.GetInstance<MessageService>()
                        .ShowMessageBoxWithCustomOKButton(
                            null,
                            message,
                            CommonResources.ColorMismatchWarning_Title,
                            CommonResources.ContinuePrintButtonText,
                            MessageBoxImage.Warning);
                    // A false or null result from the dialog cancels the print for every group,
                    // including those already validated.
                    if (result == false || result == null) return;
                }

                foreach (LabelPartGroup labelPartGroup in groupsToPrintArray)
                {
                    // The group's first file decides the printer and driver for the whole group.
                    var firstFile = labelPartGroup.Files.First();
                    currentPrinterName = firstFile.LabelDesignFile.GetMappedPrinterName();
                    string currentDriverName = firstFile.LabelDesignFile.GetMappedPrinterDriverName();

                    // A group with cut entities on a printer that cannot cut is reported with the
                    // printer's indexed name and skipped; the remaining groups still print.
                    if (labelPartGroup.IsCutError)
                    {
                        //Show N-cut message:
                        var device = PrintersSource.FindMatchingPrinter(currentPrinterName, currentDriverName);

                        var plusWarning = $"{Resources.JobView_PreviewPrinter} {device.PrinterNameWithIndex}" +
                                          Environment.NewLine + Resources.UncuttablePartInstalledWarning;

                        BWServiceLocator.Current
                            .GetInstance<MessageService>()
                            .ShowError(
                                null,
                                plusWarning);
                    }
                    else
                    {
                        // Set before the printer lookup, so even a group skipped below for a
                        // missing printer interface no longer asks for confirmation when it is
                        // removed.
                        labelPartGroup.IsPrinted = true;

                        // Maps each file's first region to the print options prepared for it. This
                        // dictionary and commonPrintOptions are declared inside the group loop, so
                        // each queued direct print action captures its own pair.
                        Dictionary<Region, PrintOptions> allPrintContent = new Dictionary<Region, PrintOptions>();
                        PrintOptions commonPrintOptions = null;

                        IPrinter installedPrinter = null;
                        try
                        {
                            // A missing interface or a lookup exception is logged and the group is
                            // skipped without telling the user.
                            installedPrinter = installedPrinters.GetPrinterInterface(currentPrinterName);
                            if (installedPrinter == null)
                            {
                                _log.Error("FAILED to Get Printer Interface.");
                                continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.Error("FAIL to Set CurrentPrinter. " + ex.Message);
                            continue;
                        }

                        IPrinter selectedDevice = installedPrinter;

                        // Files are walked from last to first because
                        // RemoveFileFromGroupIfNotExists can remove the current file from
                        // labelPartGroup.Files during the loop.
                        for (int index = labelPartGroup.Files.Count-1; index >= 0; index--)
                        {
                            var jobItem = labelPartGroup.Files[index];
                            LabelPartInfo partInfo = jobItem.LabelDesignFile.PartInfo;
                            
                            if (RemoveFileFromGroupIfNotExists(jobItem))
                            {
                                //The current job got removed, so skip it.
                                continue;
                            }

                            // Options come from the job item and then get the resolved device, so
                            // every file of the group prints on the same printer object.
                            var printOptions = jobItem.PreparePrintOptions();
                            printOptions.SelectedPrinter = selectedDevice;

                            // Alternate-color designs whose group has a cartridge mismatch are
                            // printed as CMYK.
                            if (labelPartGroup.IsColorModeMismatch && labelPartGroup.ColorType == ColorType.AlternateColor)
                            {
                                printOptions.ColorType = ColorType.CMYK;
                            }

                            // For this printer family a missing quality mode becomes "Default".
                            // For its driver-based models, the job item's cut and mirror choices
                            // replace the options' values whenever they are set.
                            if (selectedDevice.IsSyranexJ7300Printer())
                            {
                                printOptions.SetQualityMode = printOptions.SetQualityMode ?? "Default";

                                if(selectedDevice.PrinterInfo.PrintMethodType != PrintMethodType.Direct)
                                {
                                    printOptions.EndOfJobCutOption = jobItem.J7300DriverCutOption ?? printOptions.EndOfJobCutOption;
                                    printOptions.MirrorPrint = jobItem.IsJ7300DriverMirroredPrint ?? printOptions.MirrorPrint;
                                }
                            }
                            //For Wraptor-prompt a dialog asking for job name
                            if (!string.IsNullOrEmpty(currentDriverName))
                            {
                                if (currentDriverName.StartsWith("Wraptor",
                                        StringComparison.InvariantCultureIgnoreCase) ||
                                    currentDriverName.Equals("A5500", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    //prompt the dialog asking for job name
                                    var wraptorPrintDlg = new WraptorPrintDialog();
                                    // The job name defaults to the file name. Cancelling the
                                    // dialog skips only this file; the other files of the group
                                    // still print.
                                    wraptorPrintDlg.wraptorPrintJobText.Text = jobItem.FileName;
                                    //if the user clicked ok, then assign that name else dont print at all
                                    if (BWServiceLocator.Current.GetUserInteractionService().Show(wraptorPrintDlg,
                                            CommonResources.WraptorPrintPromptTitle))
                                        printOptions.DocumentName = wraptorPrintDlg.wraptorPrintJobText.Text;
                                    else
                                        continue;
                                }
                            }

                            // Only the first region is printed; a second region, if present, is
                            // attached to it as side 2.
                            var region = jobItem.LabelDesignFile.UDFDesign.Regions[0];
                            if (jobItem.LabelDesignFile.UDFDesign.Regions.Count > 1)
                            {
                                region.Side2RegionReference = jobItem.LabelDesignFile.UDFDesign.Regions[1];
                            }

                            // For continuous parts, each content that already has an override
                            // length is resized to fit its entities within the printer's minimum
                            // and maximum length.
                            if (partInfo.IsContinuous)
                            {
                                var lengthInfo = GetPrinterLengthInfo(partInfo.ColorType, jobItem.LabelDesignFile);
                                foreach (LabelContent labelContent in region.LabelContents)
                                {
                                    if (labelContent.OverrideLabelLength != null)
                                    {
                                        UpdateItemAutosize(labelContent, partInfo, lengthInfo.MinLength, lengthInfo.MaxLength);
                                    }
                                }
                            }

                            // Marks each barcode printable or not before the region is handed to a
                            // processor.
                            ValidateBarcodes(region);

                            allPrintContent.Add(region, printOptions);
                        }
                        // The files were collected backwards, so the pairs are reversed to follow
                        // the group's file order again.
                        allPrintContent = allPrintContent.Reverse().ToDictionary(item => item.Key, item => item.Value);

                        if (allPrintContent.Count != 0)
                        {
                            // Direct printers print the whole group as one job later; other
                            // printers print region by region right away.
                            if (selectedDevice.PrinterInfo.PrintMethodType == PrintMethodType.Direct)
                            {
                                // A new processor is stored in the shared field for every
                                // direct-print group; the queued action reads the field only when
                                // it runs.
                                this._printProcessor = PrintProcessorFactory.CreateProcessor(Constants.Type1DirectPrintProcessorID);
                                if(this._printProcessor is Type1DirectPrintProcessor)
                                {
                                    IsPiclLitePrintJobComplete = true;
                                }
                                directPrintProcesses.Add(() =>
                                {
                                    // Each file's options are cloned and their ranges rewritten:
                                    // every range takes Copies from LabelCopies, and LabelCopies
                                    // becomes 1. Example: LabelCopies 3 with ranges 1–2 and 5–6
                                    // gives both ranges Copies 3 and LabelCopies 1.
                                    var prioritizedPrintOptions = new List<PrintOptions>();
                                    foreach (PrintOptions option in allPrintContent.Values)
                                    {
                                        var printOption = option.Clone();
                                        foreach (PrintRange printOptionsPrintRange in printOption.PrintRanges)
                                        {
                                            //hack, set copies to LabelCopies and LabelCopies to 1 in every
                                            //print range. Because I dont know what it does originally.
                                            printOptionsPrintRange.Copies = printOption.LabelCopies;
                                            printOptionsPrintRange.LabelCopies = 1;
                                        }
                                        prioritizedPrintOptions.Add(printOption);
                                    }

                                    //hack, take one of the print options and turn off the print range
                                    //adjustments in it. I have no idea what they do and why they are there

                                    //Because we need to pass in the combined print ranges of all
                                    //the jobs to the DirectPrintProcessor since we have to print all
                                    //the job at once, we are taking one of the print ranges as the
                                    //bases since they all should be the same for the type 1 printers.
                                    //However just to enusure no print adjustments are done, I assign
                                    //0 to them.
                                    commonPrintOptions = allPrintContent.First().Value.Clone();
                                    // The shared job options use the Partial page fill search
                                    // type, the same one GetSupplySaverPreview sets when it builds
                                    // its preview job.
                                    commonPrintOptions.SupplySaverPageFillSearchType = SupplySaverPageFillSearchType.Partial;
                                    commonPrintOptions.PrintAdjustmentHorizontal = 0;
                                    commonPrintOptions.PrintAdjustmentVertical = 0;

                                    // Uses the parent job group's supply saver snapshot when one
                                    // exists; when it is null, the i7500 check below queries the
                                    // printer itself.
                                    var printingInformation = labelPartGroup.ParentJobGroup.SupplySaverBidiInfo?.NativeBiDi;
                                    // Returning here skips only this group's print; the other
                                    // queued actions still run.
                                    if (IsI7500TwoSidedPrintingMismatchedWithPrinterOptions(commonPrintOptions.PrintToFile, currentDriverName, currentPrinterName, labelPartGroup.LabelPart.IsDoubleSided, printingInformation))
                                        return;

                                    try
                                    {
                                        // All files of the group go to the processor in one call:
                                        // the per-file options, the regions, the bidi info and the
                                        // shared options.
                                        _printProcessor.Print(prioritizedPrintOptions, allPrintContent.Keys.ToList(), printingInformation, commonPrintOptions);
                                    }
                                    catch (Exception ex)
                                    {
                                        _log.Error("Error while printing, in JobViewModel.Print(), exception: " + ex);
                                        // A failure while printing to a file is shown to the user
                                        // and swallowed; any other failure is rethrown out of the
                                        // queued action.
                                        if (commonPrintOptions.PrintToFile)
                                        {
                                            var errMessage = String.Format(Resources.ErrSavingFile, commonPrintOptions.PrintFileName);
                                            errMessage += Environment.NewLine + ex.Message;
                                            BWServiceLocator.Current
                                             .GetMessageService()
                                             .Show(null, errMessage, BatchPrintApp.Current.ApplicationInfo.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                                        }
                                        else 
                                            throw;
                                    }
                                    finally
                                    {
                                        // For M511 printers the busy flag is cleared here, after
                                        // the print call returns or fails, because postAction
                                        // leaves it set for them.
                                        if (currentDriverName.IsSyranexM511Printer())
                                            IsDirectPrintingWorking = false;
                                    }
                                });
                            }
                            else
                            {
                                foreach (KeyValuePair<Region, PrintOptions> keyValuePair in allPrintContent)
                                {
                                    Region region = keyValuePair.Key;
                                    PrintOptions printOptions = keyValuePair.Value;
                                    // The cloned, range-rewritten options are used only by the
                                    // synchronous branch below; other drivers fall through to
                                    // PrintAsync with the unmodified options.
                                    PrintOptions prioritizedPrintOption = printOptions.Clone();
                                    foreach (PrintRange pr in prioritizedPrintOption.PrintRanges)
                                    {
                                        //hack, set copies to LabelCopies and LabelCopies to 1 in every
                                        //print range. Because I dont know what it does originally.
                                        pr.Copies = prioritizedPrintOption.LabelCopies;
                                        pr.LabelCopies = 1;
                                    }

                                    var printerTypeInfo = _partsDatabase.GetPrinterTypeInfoByName(printOptions.SelectedPrinter.PrinterInfo.DriverName);
                                    var printProcessor = PrintProcessorFactory.CreateProcessor(region, installedPrinter);
                                    if (!string.IsNullOrEmpty(printOptions.SelectedPrinter.PrinterInfo.DriverName))
                                    {
                                        if (printOptions.SelectedPrinter.PrinterInfo.DriverName.StartsWith("Wraptor",
                                                StringComparison.InvariantCultureIgnoreCase) ||
                                            printOptions.SelectedPrinter.PrinterInfo.DriverName.StartsWith("A5500",
                                                StringComparison.InvariantCultureIgnoreCase) ||
                                            printOptions.SelectedPrinter.PrinterInfo.DriverName.StartsWith("J2000",
                                                StringComparison.InvariantCultureIgnoreCase) ||
                                            printOptions.SelectedPrinter.PrinterInfo.DriverName.StartsWith("J7300",
                                                StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // For these driver families printing is made
                                            // sequential. PrintAsync is started on the shared
                                            // background STA dispatcher, and this thread waits on
                                            // the event until PrintCompleted fires or the start
                                            // throws, so the regions print one after another.
                                            using (ManualResetEvent _resetEvent = new ManualResetEvent(false))
                                            {
                                                // The handler only sets the event. It is attached
                                                // before PrintAsync starts, so a completion raised
                                                // during the start is not missed.
                                                printProcessor.PrintCompleted += (object sender, bool cancelled) => _resetEvent.Set();
                                                // Creates the shared dispatcher thread on first use;
                                                // it then lives until Shutdown.
                                                SetupDispatcher();
                                                _dispatcher.Invoke(new Action(() =>
                                                {
                                                    try
                                                    {
                                                        printProcessor.PrintAsync(prioritizedPrintOption, region);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        _log.Error("Error in PrintAsync", ex);
                                                        _resetEvent.Set();
                                                    }
                                                }));
                                                // Blocks the calling thread until this region has
                                                // finished or failed to start; only then is the
                                                // event disposed and the next region started.
                                                _resetEvent.WaitOne();
                                                continue;
                                            }
                                        }
                                    }
                                    printProcessor.PrintAsync(printOptions, region);
                                }
                            }

                            // Any analytics failure is logged and never stops the print.
                            try
                            {
                                _analyticsTracker.TrackFilePrinted(labelPartGroup);
                                _analyticsTracker.TrackNumberOfFilesInGroup(labelPartGroup);
                                _analyticsTracker.TrackPartUsedToPrint(labelPartGroup);
                                _analyticsTracker.TrackNumberOfLabelsPrinted(labelPartGroup);
                                _analyticsTracker.TrackDesignFilePartName(labelPartGroup);
                                _analyticsTracker.TrackDesignFileYNumber(labelPartGroup);

                                LabelPartInfo installedPart = _printerServicesWrapper.GetPartFromPrinter(currentPrinterName);

                                _analyticsTracker.TrackInstalledPartName(installedPart?.Name ?? string.Empty);
                                _analyticsTracker.TrackInstalledYNumber(installedPart?.DefaultYNumber ?? string.Empty);

                                string printerName = _printerServicesWrapper.MakePrettyPrinterNameString(currentPrinterName, currentDriverName);
                                _analyticsTracker.TrackPrinterUsedToPrint(printerName);

                                _analyticsTracker.TrackPrintQualityMode(currentDriverName, labelPartGroup.SelectedPrintModeOption?.OriginalPrintModeName);
                                _analyticsTracker.TrackIsPrinterDriver(currentDriverName, labelPartGroup.ParentJobGroup.SelectedPrinter.IsDirectPrinter);

                                //Workaround: allow empty print to still record checkins in analytics
                                if (commonPrintOptions == null)
                                    commonPrintOptions = allPrintContent.First().Value.Clone();

                                // For a direct-print group the queued action has not run yet at
                                // this point. commonPrintOptions is therefore still null, and the
                                // clone of the first file's options made just above is what gets
                                // tracked.
                                _analyticsTracker.TrackPostPrintOptions(commonPrintOptions, currentDriverName);
                            }
                            catch
                            {
                                BWServiceLocator.Current.GetLogger<JobGroup>().Error("Error when tracking analytics after print.");
                            }
                        }
                    }
                }
            }

            // Execute accumulated direct print actions
            if (directPrintProcesses.Count > 0)
            {
                // When the notification helper invokes this, the busy flag is cleared first unless
                // the last processed printer is an M511. Then every queued group action runs in
                // the order it was queued.
                Action postAction = () =>
                {
                    if (!currentPrinterName.IsSyranexM511Printer())
                    {
                        IsDirectPrintingWorking = false;
                    }

                    directPrintProcesses.ForEach(x => x());
                };

                // Raised before Start, so bound views see printing in progress until postAction,
                // the M511 finally block or the M511 completion event clears it.
                this.IsDirectPrintingWorking = true;
                _directPrintNotificationHelper.Start(postAction);
            }
        }

        private bool IsI7500TwoSidedPrintingMismatchedWithPrinterOptions(bool printToFile, string driverName, string printerName, bool isDoubleSided, IBidirectionalInformation bidi)
        {
            // Applies only to double-sided i7500 jobs sent to a printer rather than a file. A
            // missing bidi snapshot is replaced by a live supply query, and a mismatch shows the
            // two-sided warning and returns true so the caller skips the print.
            if (!printToFile && driverName.IsBradyi7500Printer() && isDoubleSided)
            {
                if(bidi == null)
                { 
                    bidi = _printerServicesWrapper.GetSupplyInfoFromPrinter(printerName)?.NativeBiDi;
                }

                if (ExtendedPrintOptionsI7500.IsTwoSidedPrintingMismatchedWithPrinterOptions(bidi))
                    {
                    BWServiceLocator.Current.GetMessageService().ShowWarning(
                        null,
                        CommonResources.TwoSidedPrintModeMismatchWarning);
                    return true;
                }
            }
            return false;
        }
        private bool ValidateAdvancedSettingsValues(IEnumerable<LabelPartGroup> labelPartGroup)
        {
            // The hosting environment's unit of measure, or an empty string when there is no
            // environment, picks the units used in the cut warning text.
            var environmentUnitOfMeasure = (ApplicationBase.EnvironmentForSingleton != null) ? ApplicationBase.EnvironmentForSingleton.UnitOfMeasure : string.Empty;
            PrintEngine.LabelEditor.RulerUnit unitOfMeasure = RulerUnit.Inches;
            Enum.TryParse(environmentUnitOfMeasure, out unitOfMeasure);
            // 0.40 inches and 10.16 millimetres are the same length (0.40 × 25.4), so the warning
            // states one minimum in whichever unit is active.
            var minLength = unitOfMeasure == PrintEngine.LabelEditor.RulerUnit.Inches ? 0.40 : 10.16;
            string unitOfMeasureString = unitOfMeasure == PrintEngine.LabelEditor.RulerUnit.Inches ? CommonResources.UnitsIndicationLabel_InchesShortForm : CommonResources.UnitsIndicationLabel_MillimetersShortForm;

            foreach (LabelPartGroup group in labelPartGroup)
            {
                var currentPrinterName = group.Files.First().LabelDesignFile.GetMappedPrinterName();
                var currentDriverName = group.Files.First().LabelDesignFile.GetMappedPrinterDriverName();

                // The printer is matched once per group, but the mismatch dialog below sits inside
                // the file loop, so a group with three files can ask three times.
                var device = PrintersSource.FindMatchingPrinter(currentPrinterName, currentDriverName, true);
                
                foreach (JobFileItem jobFileItem in group.Files)
                {
                    //If device is null, then the selected device printer name is different from what is stored in print job. 
                    //Or the Printer Mapping expires, show warning.
                    if (device == null || device.PrinterName != currentPrinterName)
                    {
                        // One button continues; the other opens the advanced settings for this
                        // file through its group. A Cancel or No result stops the whole print.
                        MessageBoxResult result = _messageServiceVELMENIX.ShowWith2DynamicButtons(null, CommonResources.PrinterMismatch_PrinterInJobAndSelectedMismatch,
                            CommonResources.PrinterMismatch_PrinterMismatch,
                            CommonResources.AdvancedSettings_Proceed_Anyway_Button,
                            null,
                            CommonResources.AdvancedSettings_Go_To_Advanced_Settings,
                            (s, p) => group.OnChangeFileSettings(jobFileItem),
                            MessageBoxImage.Warning);
                        if (result == MessageBoxResult.Cancel || result == MessageBoxResult.No) return false;
                    }

                    var printPreviewItems = new ObservableCollection<PrintPreviewItem>();
                    // The preview items computed for the file feed
                    // CheckCutOptionSettingWithPrintJobLength, and the condition below reads
                    // IsCutAtEndOfJobSinceLabelTooSmall after that call.
                    printPreviewItems = group.GetPrintPreviewItems(jobFileItem);

                    group.CheckCutOptionSettingWithPrintJobLength(jobFileItem, printPreviewItems);
                    // The label-too-small-for-cut warning is raised only for groups with at most
                    // one file.
                    if (group.ExtendedPrintOptions.ShouldCheckSelectedCutOption(jobFileItem.PrintOptions) && group.IsCutAtEndOfJobSinceLabelTooSmall && group.Files.Count <= 1)
                    {
                        MessageBoxResult result = _messageServiceVELMENIX.ShowWith2DynamicButtons(null,
                            string.Format(CommonResources.PrintCopiesControl_CutAtEndOfLabelErrorMessageForI7500, minLength, unitOfMeasureString),
                            CommonResources.AdvancedSettings_Label_Size_Too_Small_Title,
                            CommonResources.AdvancedSettings_Proceed_Anyway_Button,
                            null,
                            CommonResources.AdvancedSettings_Go_To_Advanced_Settings,
                            (s, p) => group.OnChangeFileSettings(jobFileItem),
                            MessageBoxImage.Warning);
                        if (result == MessageBoxResult.Cancel || result == MessageBoxResult.No) return false;
                    }
                }
            }
            return true;
        }

        private bool ValidateSuppliesBeforePrintingForSingleGroupPrint(LabelPartGroup groupToPrint)
        {
            bool isMismatchedSupplies = false;
            
            // Refreshes the group's warning flags from the printer before they are read below.
            CheckForSupplyMismatch(groupToPrint);

            bool hasIssues = groupToPrint.IsInvalidPartInstalled ||
                             groupToPrint.PrinterNotAvailable ||
                             groupToPrint.IsInvalidRibbonInstalled ||
                             groupToPrint.IsFlashManualPartInstalled ||
                             groupToPrint.IsCutError ||
                             groupToPrint.IsCartridgeBidiNotAvailable ||
                             groupToPrint.IsColorModeMismatch;

            JobWarningStates newJobWarningStates = new JobWarningStates(groupToPrint.IsInvalidPartInstalled,
                                                                        groupToPrint.PrinterNotAvailable,
                                                                        groupToPrint.IsInvalidRibbonInstalled,
                                                                        groupToPrint.IsFlashManualPartInstalled,
                                                                        groupToPrint.IsCutError,
                                                                        groupToPrint.IsCartridgeBidiNotAvailable,
                                                                        groupToPrint.IsColorModeMismatch);
            // When Equals reports the same seven flags as the last single-group check, the warning
            // counts as already seen and is remembered in isMismatchedSupplies; otherwise the new
            // flags replace the stored ones. Example: a ribbon warning answered with Yes, then a
            // second print with the same ribbon, prints without another dialog.
            if (newJobWarningStates.Equals(_previousWarningStates))
            {
                isMismatchedSupplies = true;
            }
            else
            {
                _previousWarningStates = newJobWarningStates;
            }

            // A CMYK group with a color mode mismatch cannot be confirmed away; every other issue
            // gets a Yes/No question.
            var isShowWarningWithOption = !groupToPrint.IsColorModeMismatch || groupToPrint.ColorType != ColorType.CMYK;

            //no issues, so continue the print
            if (!hasIssues || (hasIssues && isMismatchedSupplies && isShowWarningWithOption))
                return false;

            // The message starts with a header naming the printer, then adds one paragraph for
            // each flag that is set.
            StringBuilder sb = new StringBuilder();
            LabelDesignFile labelDesignFile = groupToPrint.Files.First().LabelDesignFile;
            string prettyPrinterNameString = _printerServicesWrapper.MakePrettyPrinterNameString(labelDesignFile.GetMappedPrinterName(), labelDesignFile.GetMappedPrinterDriverName());
            sb.AppendFormattedRun(string.Format(Resources.JobPartUserControl_PartMismatch_PrinterSupplyWarning, prettyPrinterNameString)).AppendFormattedNewLine().AppendFormattedNewLine();
            if (groupToPrint.IsInvalidPartInstalled)
            {
                sb.Append(CommonResources.SupplyMismatch_Part).AppendFormattedNewLine().AppendFormattedNewLine();
            }

            if (groupToPrint.IsFlashManualPartInstalled)
            {
                sb.Append(CommonResources.SupplyMismatch_FlashManualPartInstalled).AppendFormattedNewLine().AppendFormattedNewLine();
            }

            if (groupToPrint.PrinterNotAvailable)
            {
                sb.Append(CommonResources.SupplyMismatch_PrinterNotAvailable).AppendFormattedNewLine().AppendFormattedNewLine();
            }

            if (groupToPrint.IsInvalidRibbonInstalled)
            {
                sb.Append(CommonResources.SupplyMismatch_Ribbon).AppendFormattedNewLine().AppendFormattedNewLine();
            }

            if (groupToPrint.IsCutError)
            {
                sb.Append(CommonResources.SupplyMismatch_CutWarning).AppendFormattedNewLine().AppendFormattedNewLine();
            }

            // The unknown-cartridge paragraph appears only when the printer is available.
            if (groupToPrint.IsCartridgeBidiNotAvailable && !groupToPrint.PrinterNotAvailable)
            {
                sb.Append(CommonResources.InkCartridgeWarningControl_UnknownCartridge).AppendFormattedNewLine().AppendFormattedNewLine();
            }

            if (groupToPrint.IsColorModeMismatch)
            {
                sb.Append(CommonResources.InkCartridgeWarningControlBatch_IncorrectColorMode).AppendFormattedNewLine().AppendFormattedNewLine();
            }

            MessageService messageService = BWServiceLocator.Current.GetInstance<MessageService>();

            if (isShowWarningWithOption)
            {
                sb.AppendFormattedRun(Resources.JobPartUserControl_PartMismatch_DoYouWantToProceed);
                // Returns true, cancelling the print, only when the answer is No.
                return messageService.Show(null, sb.ToString(), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No;
            }

            // Blocking issues get an error dialog and always cancel.
            messageService.Show(null, sb.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);

            return true;
        }

        /// <summary>
        /// Shared by all instances: one background dispatcher thread, created lazily under this
        /// lock, runs the synchronous PrintAsync calls.
        /// </summary>
        private static object _dispatcherLock = new object();
        private static Dispatcher _dispatcher = null;


        private void SetupDispatcher()
        {
            lock(_dispatcherLock)
            {
                // If no dispatcher, start one
                if (_dispatcher == null)
                {
                    // Dispatcher.Run creates the new thread's dispatcher and runs its loop. The
                    // thread is a background STA thread, so it does not keep the process alive.
                    Thread dispatcherThread = new Thread(Dispatcher.Run);

                    //Set up properties for SDK processes instead of app.
                    dispatcherThread.IsBackground = true;
                    dispatcherThread.SetApartmentState(ApartmentState.STA);

                    dispatcherThread.Start();
                    // The dispatcher exists only once the new thread is running, so it is polled
                    // every 100 ms until FromThread returns it.
                    Dispatcher dispatcher = Dispatcher.FromThread(dispatcherThread);
                    while (dispatcher == null)
                    {
                        Thread.Sleep(100);
                        dispatcher = Dispatcher.FromThread(dispatcherThread);
                    }
                    _dispatcher = dispatcher;
                }
            }
        }

        /// <summary>
        /// Stops the shared dispatcher's loop and clears the field, so the next SetupDispatcher
        /// starts a fresh thread.
        /// </summary>
        public static void Shutdown()
        {
            lock(_dispatcherLock)
            {
                if (_dispatcher != null)
                {
                    _dispatcher.InvokeShutdown();
                    _dispatcher = null;
                }
            }
        }

        private bool ValidateSuppliesBeforePrintingForPrintAll(LabelPartGroup[] groupsToPrintArray)
        {
            // Unlike the single-group check, this one keeps no memory and asks every time any
            // group has an issue. Each affected printer is listed in bold, and a CMYK color mode
            // mismatch in any group turns the whole dialog into an error that cancels. Example:
            // one group with a ribbon issue and one with a CMYK mismatch give an error dialog and
            // return true.
            bool hasIssues = false;

            StringBuilder printerMessage = new StringBuilder();
            bool isShowWarningWithOption = true;
            foreach (LabelPartGroup groupToPrint in groupsToPrintArray)
            {
                CheckForSupplyMismatch(groupToPrint);

                bool groupHasIssues = groupToPrint.IsInvalidPartInstalled ||
                                      groupToPrint.PrinterNotAvailable ||
                                      groupToPrint.IsInvalidRibbonInstalled ||
                                      groupToPrint.IsFlashManualPartInstalled ||
                                      groupToPrint.IsCutError ||
                                      groupToPrint.IsCartridgeBidiNotAvailable ||
                                      groupToPrint.IsColorModeMismatch;

                if (groupHasIssues)
                {
                    hasIssues = true;

                    if (groupToPrint.IsColorModeMismatch && groupToPrint.ColorType == ColorType.CMYK)
                    {
                        isShowWarningWithOption = false;
                    }

                    LabelDesignFile labelDesignFile = groupToPrint.Files.First().LabelDesignFile;
                    string prettyPrinterNameString = _printerServicesWrapper.MakePrettyPrinterNameString(labelDesignFile.GetMappedPrinterName(), labelDesignFile.GetMappedPrinterDriverName());
                    printerMessage.AppendFormattedRun(prettyPrinterNameString, run =>
                        run.FontWeight = FontWeights.Bold).AppendFormattedNewLine();
                }
            }

            if (hasIssues)
            {
                StringBuilder result = new StringBuilder();
                result
                    .AppendFormattedRun(Resources.JobPartUserControl_PartMismatch_SeveralPrintersSupplyCartridgeWarning).AppendFormattedNewLine().AppendFormattedNewLine()
                    .Append(printerMessage.ToString())
                    .Append(Resources.JobPartUserControl_PartMismatch_DoYouWantToProceed);

                MessageService messageService = BWServiceLocator.Current.GetInstance<MessageService>();

                if (isShowWarningWithOption)
                {
                    MessageBoxResult messageBoxResult = messageService.Show(null, result.ToString(), MessageBoxButton.YesNo, MessageBoxImage.Warning);

                    if (messageBoxResult == MessageBoxResult.No) return true;
                }
                else
                {
                    messageService.Show(null, result.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                    return true;
                }
            }
            return false;
        }

        private void CheckForSupplyMismatch(LabelPartGroup labelPartGroup)
        {
            string currentPrinterName = labelPartGroup.Files.First().LabelDesignFile.GetMappedPrinterName();
            string currentDriverName = labelPartGroup.Files.First().LabelDesignFile.GetMappedPrinterDriverName();

            // Reads the supplies reported by the group's mapped printer; all flags below are
            // derived from this one snapshot.
            SupplyInfo supplyInfo = _printerServicesWrapper.GetSupplyInfoFromPrinter(currentPrinterName, true, true);

            if (supplyInfo != null && supplyInfo.LabelPartInfo != null)
            {
                labelPartGroup.PrinterNotAvailable = false;
                TapeColor currentTapeColor = _printerServicesWrapper.GetTapeColorFromColor(labelPartGroup.Color);
                labelPartGroup.IsInvalidPartInstalled = GetInstalledPartMismatch(labelPartGroup.LabelPart, currentTapeColor, supplyInfo, labelPartGroup.Files.First().LabelDesignFile, currentDriverName);
                labelPartGroup.IsFlashManualPartInstalled = GetFlashSubstrateManualInstalled(supplyInfo, currentDriverName);

                //as I7500 might not specify the substrate sensor, we are preferring the bad substrate, prioritizing that error message.
                if (labelPartGroup.IsFlashManualPartInstalled)
                {
                    labelPartGroup.IsInvalidPartInstalled = false;
                }

                double mismatchedContentLength = 0;
                double panelLength = 0;
                // The ribbon flag is updated only when a ribbon is reported: a monochrome ribbon
                // never counts, otherwise any file with content longer than one panel sets it. The
                // out values keep the lengths from the first file found too long, for the ribbon
                // alert analytics below.
                if (supplyInfo.RibbonInfo != null)
                {
                    labelPartGroup.IsInvalidRibbonInstalled = !supplyInfo.RibbonInfo.IsMonochrome &&
                                                              labelPartGroup.Files.Any(x => GetInstalledRibbonMismatch(
                                                                  x.LabelDesignFile,
                                                                  supplyInfo,
                                                                  out mismatchedContentLength,
                                                                  out panelLength));
                }

                bool isCuttable = supplyInfo.CutCapability == ECutCapability.Cuttable;
                // A cut error means some region of some file contains cut entities and the printer
                // reports it cannot cut.
                labelPartGroup.IsCutError = labelPartGroup.Files.Any(x => x.LabelDesignFile.UDFDesign.Regions.Any(y => y.ContainsCutEntities())) && !isCuttable;

                // If the current group is supply saver, then check the cut capability of the printer in EZ Supply Saver state info
                if (!labelPartGroup.IsCutError && labelPartGroup.IsSupplySaverGroup)
                {
                    // Reached only when the first test was false. A supply saver group then gets a
                    // cut error when the printer now reports it cannot cut while its saved
                    // snapshot said it could.
                    labelPartGroup.IsCutError = !isCuttable && labelPartGroup.ParentJobGroup.SupplySaverBidiInfo.CutCapability == ECutCapability.Cuttable;
                }

                if (AlternateColorHelper.PrinterSupportsAlternateColorSets(currentDriverName))
                {
                    // An unknown cartridge type sets IsCartridgeBidiNotAvailable. An
                    // alternate-color design with a color cartridge, or a CMYK design with a black
                    // cartridge, sets IsColorModeMismatch.
                    CartridgeType installedCartridgeType = CartridgeColorSetHelper.GetCartridgeTypeFromSupplyInfo(supplyInfo);
                    labelPartGroup.IsColorModeMismatch = false;
                    if (installedCartridgeType == CartridgeType.Uknown)
                    {
                        labelPartGroup.IsCartridgeBidiNotAvailable = true;
                    }
                    else
                    {
                        labelPartGroup.IsCartridgeBidiNotAvailable = false;
                        if (labelPartGroup.ColorType == ColorType.AlternateColor && installedCartridgeType == CartridgeType.ColorCartridge)
                        {
                            labelPartGroup.IsColorModeMismatch = true;
                        }
                        else if (labelPartGroup.ColorType == ColorType.CMYK &&
                                 installedCartridgeType == CartridgeType.BlackCartridge)
                        {
                            labelPartGroup.IsColorModeMismatch = true;
                        }
                    }
                }

                if (labelPartGroup.IsInvalidPartInstalled)
                {
                    _analyticsTracker.TrackPartAlert();
                }

                if (labelPartGroup.IsInvalidRibbonInstalled)
                {
                    _analyticsTracker.TrackRibbonAlert(mismatchedContentLength, panelLength);
                }
            }
            else
            {
                // Without supply info only direct printers are flagged as unavailable; the part,
                // ribbon and cut flags keep the values set by earlier checks.
                if (!labelPartGroup.ParentJobGroup.SelectedPrinter.IsDirectPrinter)
                {
                    labelPartGroup.PrinterNotAvailable = false;
                }
                else
                {
                    labelPartGroup.PrinterNotAvailable = true;
                }

                if (AlternateColorHelper.PrinterSupportsAlternateColorSets(currentDriverName))
                {
                    // On alternate-color printers the cartridge is treated as unknown and no color
                    // mode mismatch is reported.
                    labelPartGroup.IsCartridgeBidiNotAvailable = true;
                    labelPartGroup.IsColorModeMismatch = false;
                }
            }
        }

        private bool GetInstalledPartMismatch(LabelPartInfo labelPart, TapeColor tapeColor, SupplyInfo supplyInfo, LabelDesignFile labelDesignFile, string currentDriverName)
        {
            // The null-conditional reads make a missing installed part compare as null, so a known
            // design part with no reported part counts as mismatched.
            bool isPartMismatched = labelPart?.Id != supplyInfo?.LabelPartInfo?.Id;
            bool isColorMismatched = tapeColor?.BrushColor != supplyInfo?.TapeColor?.BrushColor;
            bool isMismatched;

            // If custom part, then we cannot compare IDs, so we also have to try and compare default y number + dimensions in case of custom part
            if (labelPart != null && labelPart.IsCustom)
            {
                // For custom parts, the part counts as mismatched only when Y number, height and
                // width all differ from the installed part.
                isPartMismatched = labelPart.DefaultYNumber != supplyInfo?.LabelPartInfo?.DefaultYNumber &&
                                   labelPart.Height != supplyInfo?.LabelPartInfo?.Height &&
                                   labelPart.Width != supplyInfo?.LabelPartInfo?.Width;
            }

            // This might be after a printer mapping done in the printer status dialog.
            if (isPartMismatched && !isColorMismatched && supplyInfo?.LabelPartInfo != null)
            {
                // When only the part differs and the installed part is known,
                // IsPartMismatchedWithMappedSupplies decides by comparing Y numbers or related
                // parts.
                isMismatched = IsPartMismatchedWithMappedSupplies(labelPart, tapeColor, supplyInfo.LabelPartInfo,
                    labelDesignFile, currentDriverName);
            }
            else
            {
                isMismatched = isPartMismatched || isColorMismatched;
            }

            // Any result is overridden to false when the installed part is not continuous and
            // lists either GlobalMark printer type among its printer types.
            if (supplyInfo?.LabelPartInfo != null && supplyInfo.LabelPartInfo.IsContinuous == false)
            {
                //Then is not cutting printer.
                PrinterTypeInfo gak = _printerServicesWrapper?.PartsDB.GetPrinterTypeInfoByName("GlobalMark Color & Cut");
                PrinterTypeInfo gkm = _printerServicesWrapper?.PartsDB.GetPrinterTypeInfoByName("GlobalMark Multicolor");
                if (supplyInfo.LabelPartInfo.PrinterTypes.Contains(gkm) || supplyInfo.LabelPartInfo.PrinterTypes.Contains(gak))
                {
                    //We should not do N-cut check on these type of printers.
                    isMismatched = false;
                }
            }
            
            return isMismatched;
        }

        private bool GetFlashSubstrateManualInstalled(SupplyInfo supplyInfo, string currentDriverName)
        {
            // True only when bidi data exists, the driver is an i7500 and the reported substrate
            // mode equals ManualSubstrateMode.
            return supplyInfo?.NativeBiDi != null && currentDriverName.IsBradyi7500Printer() && supplyInfo.NativeBiDi.SubstrateMode == ManualSubstrateMode;
        }

        private bool GetInstalledRibbonMismatch(LabelDesignFile labelDesignFile, SupplyInfo supplyInfo, out double mismatchedContentLength, out double panelLength)
        {
            mismatchedContentLength = 0;
            panelLength = 0;

            // Without ribbon data this reports a mismatch; CheckForSupplyMismatch calls it only
            // after making sure RibbonInfo is set.
            if (supplyInfo.RibbonInfo == null)
            {
                return true;
            }

            foreach (LabelContent labelContent in labelDesignFile.UDFDesign.Regions.SelectMany(x => x.LabelContents).ToList())
            {
                double contentLengh;
                // Each content's length is its override length converted to inches, or the part's
                // page length when there is no override. Example: an override of 5 inches against
                // a 4 inch panel returns true with 5 and 4 in the out values.
                if (labelContent.OverrideLabelLength != null)
                {
                    contentLengh = labelContent.OverrideLabelLength.Value.PartDimensionInInches();
                }
                else
                {
                    contentLengh = labelDesignFile.PartInfo.LabelPageLength;
                }

                if (contentLengh > supplyInfo.RibbonInfo.PanelLength)
                {
                    mismatchedContentLength = contentLengh;
                    panelLength = supplyInfo.RibbonInfo.PanelLength;
                    return true;
                }

            }

            return false;
        }

        private bool IsPartMismatchedWithMappedSupplies(LabelPartInfo originalPartInfo, TapeColor tapeColor, LabelPartInfo installedPartInfo, LabelDesignFile labelDesignFile, string currentDriverName)
        {
            // A Y number is used only when present and valid for the current tape color; otherwise
            // related parts are searched. In both paths a mismatch is recorded as one analytics
            // super event with the old and new part and printer.
            bool isMismatched;
            // If there is a YNumber try to use that
            if (!string.IsNullOrWhiteSpace(originalPartInfo.DefaultYNumber) && originalPartInfo.DefaultYNumber.IsDefaultYNumberCorrectForCurrentTapeColor(tapeColor, originalPartInfo))
            {
                isMismatched = originalPartInfo.DefaultYNumber.IsPartMismatchWithNewYNumber(installedPartInfo.DefaultYNumber);
                if (isMismatched)
                {
                    using (_analyticsService.StartSuperEvent("Renamed Part Matched"))
                    {
                        _analyticsService.TrackEvent("Renamed part match. Old part", originalPartInfo.DefaultYNumber + " - " + originalPartInfo.Name);
                        _analyticsService.TrackEvent("Renamed part match. Old printer", labelDesignFile.PrinterDriverName);
                        _analyticsService.TrackEvent("Renamed part match. New part", installedPartInfo.DefaultYNumber + " - " + installedPartInfo.Name);
                        _analyticsService.TrackEvent("Renamed part match. New printer", currentDriverName);
                    }
                }
                return isMismatched;
            }

            // Find if there is anything that fits.
            isMismatched = !originalPartInfo.DoesInstalledPartMatchWithCurrentRelatedParts(installedPartInfo, tapeColor, false);
            if (isMismatched)
            {
                using (_analyticsService.StartSuperEvent("Renamed Part Matched"))
                {
                    _analyticsService.TrackEvent("Renamed part match. Old part", originalPartInfo.DefaultYNumber + " - " + originalPartInfo.Name);
                    _analyticsService.TrackEvent("Renamed part match. Old printer", labelDesignFile.PrinterDriverName);
                    _analyticsService.TrackEvent("Renamed part match. New part", installedPartInfo.DefaultYNumber + " - " + installedPartInfo.Name);
                    _analyticsService.TrackEvent("Renamed part match. New printer", currentDriverName);
                }
            }
            return isMismatched;
        }

        private void ValidateBarcodes(Region region)
        {
            if (region.LabelEntities.Any(x => x is BarcodeEntity))
            {
                var barcodes = region.LabelEntities.Where(x => x is BarcodeEntity).Select(x => x as BarcodeEntity);
                foreach (BarcodeEntity barcode in barcodes)
                {
                    try
                    {
                        var template = barcode.Template;
                        var digitAlgorithm = barcode.CheckDigitAlgorithm;
                        var barcodeType = barcode.BarcodeType;
                        // Disabled barcodes are never printed.
                        if (barcodeType == BarcodeType.Disabled)
                        {
                            barcode.CanPrint = false;
                            continue;
                        }
                        // Square Data Matrix values longer than 98 characters are marked
                        // unprintable without an encoding attempt.
                        if (barcodeType == BarcodeType.DataMatrix && barcode.DmxShape == DmxShape.Square && barcode.Value != null && barcode.Value.Length > 98)
                        {
                            barcode.CanPrint = false;
                            continue;
                        }

                        // The value is adjusted for the barcode type, which may update the local
                        // check digit algorithm and template, and is then validated; a null value
                        // is passed on as null. Any exception marks the barcode unprintable
                        // instead of stopping the print.
                        string validData = barcode.Value == null ? null : BarcodeProperties.AdjustData(barcodeType, ref digitAlgorithm, barcode.Value, ref template);

                        Exception e = null;
                        barcode.CanPrint = BarcodeEncoder.IsValid(barcode.BarcodeType, validData, ref e);
                    }
                    catch (Exception)
                    {
                        barcode.CanPrint = false;
                    }
                }
            }
        }

        private void SetPrintRange(JobFileItem jobItem)
        {
            // The first region, linked to the second as side 2, and the largest printable label
            // count drive PrintRangeHelper, which generates the ranges from the item's print
            // options and PrintRange.
            int labelsPrintCount = GetLabelsPrintCount(jobItem);
            var region = jobItem.LabelDesignFile.UDFDesign.Regions[0];
            if (jobItem.LabelDesignFile.UDFDesign.Regions.Count > 1)
            {
                region.Side2RegionReference = jobItem.LabelDesignFile.UDFDesign.Regions[1];
            }

            new PrintRangeHelper(jobItem.PrintOptions, jobItem.PrintRange, region, labelsPrintCount, null).GeneratePrintRanges();
        }

        private int GetLabelsPrintCount(JobFileItem jobItem)
        {
            // The largest printable label quantity over all regions. Example: regions with 4 and 6
            // printable labels give 6; a design without regions gives 0.
            int maxLabelsCount = 0;
            int labelsCount = 0;
            foreach (Region region in jobItem.LabelDesignFile.UDFDesign.Regions)
            {
                labelsCount = region.LabelContents.GetPrintableLabelQty();
                if (labelsCount > maxLabelsCount)
                {
                    maxLabelsCount = labelsCount;
                }
            }
            return maxLabelsCount;
        }

        private void ShowPreview(LabelPartGroup labelPartGroup, bool refreshData)
        {
            try
            {
                // The previous preview is always cleared first, so a null or empty group leaves an
                // empty preview and header.
                PrintPreviewItems.Clear();
                PreviewLabelOutlineSize = null;

                if (labelPartGroup == null || labelPartGroup.Files.Count==0)
                {
                    PreviewHeader = string.Empty;
                    return;
                }

                SetPreviewHeader(labelPartGroup);

                // Refresh data runs without prompting, with its messages discarded, and the print
                // ranges are regenerated afterwards because they are built from the design's label
                // count.
                if (refreshData)
                {
                    List<string> refreshDataMessages;

                    foreach (JobFileItem jobItem in labelPartGroup.Files)
                    {
                        jobItem.LabelDesignFile.RunRefreshData(
                                    x => x.RefreshDataBeforePrinted,
                                    x => { }, string.Format(Resources.RefreshDataErrorMessage, jobItem.LabelDesignFile.Name), string.Empty, out refreshDataMessages, false);
                        
                        SetPrintRange(jobItem);
                    }
                }

                // The printer object may be null when its interface cannot be found; it is passed
                // to PreparePrintOptions as it is.
                var printer = GetPrinterObject(labelPartGroup.ParentJobGroup.PrinterName);

                Dictionary<LabelDesignFile, PrintOptions> filesWithOptions = labelPartGroup.Files.ToDictionary(k => k.LabelDesignFile, v => v.PreparePrintOptions(printer));

                // Supply saver groups are previewed from the direct print page layout of all their
                // files together; other groups are previewed from each file's print ranges.
                PrintPreviewItems = labelPartGroup.IsSupplySaverGroup
                   ? GetSupplySaverPreview(filesWithOptions, labelPartGroup.ParentJobGroup.SupplySaverBidiInfo)
                   : GetRegularPreview(filesWithOptions);
            }
            catch (Exception e)
            {
                // Errors are logged and rethrown to the caller.
                _log.Error("FAIL to show preview. " + e.Message);
                throw;
            }
        }

        public IPrinter GetPrinterObject(string printerName)
        {
            //Obtain printer first as we will send around the printer object from Printer.dll
            Printers installedPrinters = BWServiceLocator.Current.GetInstance<PrinterServicesWrapper>().InstalledPrinters;
            // Logs and returns null when the printer has no interface or the lookup throws.
            IPrinter installedPrinter = null;
            try
            {
                installedPrinter = installedPrinters.GetPrinterInterface(printerName);
                if (installedPrinter == null)
                {
                    BWServiceLocator.Current.GetLogger<JobGroup>().Error("FAILED to Get Printer Interface.");
                    return null;
                }
            }
            catch (Exception ex)
            {
                BWServiceLocator.Current.GetLogger<JobGroup>().Error("FAIL to Set CurrentPrinter. " + ex.Message);
                return null;
            }
            return installedPrinter;
        }

        public ObservableCollection<PrintPreviewItem> GetSupplySaverPreview(IReadOnlyDictionary<LabelDesignFile, PrintOptions> filesWithOptions, SupplyInfo bidiInfo)
        {
            var printPreviewItems = new ObservableCollection<PrintPreviewItem>();
            Dictionary<LabelDesignFile, List<PrintPreviewItem>> printPreviewItemsForFiles =
                GeneratePreviewItemsForFiles(filesWithOptions);

            // Only each file's first region takes part, and the first file's cloned options become
            // the shared options, as in the direct print path of Print.
            var regionToOptions = filesWithOptions.ToDictionary(k => k.Key.UDFDesign.Regions[0], v => v.Value);
            var generatedPrintOptions = regionToOptions.First().Value.Clone();

            IPrintProcessor printProcessor = PrintProcessorFactory.CreateProcessor(Constants.Type1DirectPrintProcessorID);
            generatedPrintOptions.SupplySaverPageFillSearchType = SupplySaverPageFillSearchType.Partial;

            // The page layouts are read from the processor after the job is created from the
            // regions, their options and the snapshot's bidi data.
            printProcessor.CreateThePrintJob(
                regionToOptions.Values.ToList(),
                regionToOptions.Keys.ToList(),
                bidiInfo.NativeBiDi,
                generatedPrintOptions);
            var pageLayoutList = printProcessor.GetPrintPageLayoutList();

            // size accumulates the outline. Width adds each page's height in dots plus each
            // stack's largest vertical offset; height is reset to each page's width, so the last
            // page's width is what remains.
            var size = new Size(0, 0);
            foreach (var pageLayout in pageLayoutList)
            {
                int pageIndex = 0;
                size.Width += pageLayout.pageHeight.InchesToDots();
                size.Height = pageLayout.pageWidth.InchesToDots();
                foreach (var pageLayoutPrintPageStackDataList in pageLayout.printPageStackDataList)
                {
                    var stackId = Guid.NewGuid();
                    var labelNumber = 0;
                    double maxLabelOffsetY = 0;
                    foreach (PrintPageLabel pageLabel in pageLayoutPrintPageStackDataList.printPageLabelList)
                    {
                        // Empty slots still advance labelNumber, so the labels after them keep
                        // their slot-based offset.
                        if (pageLabel.labelContent == null)
                        {
                            labelNumber++;
                            continue;
                        }

                        var labelWidthInDots = pageLabel.labelWidth.InchesToDots();
                        var labelHeightInDots = pageLabel.labelHeight.InchesToDots();

                        var unprintableAreaAdjustmentX = pageLabel.fLabelUnprintableLeft.InchesToDots();
                        var unprintableAreaAdjustmentY = pageLabel.fLabelUnprintableTop.InchesToDots();

                        // A label counts as already offset by the unprintable margin when it is
                        // not the first in its stack, or when its X matches the left unprintable
                        // margin within 0.0001 inch.
                        var isAdjustedForUnprintableArea =
                            labelNumber != 0 || Math.Abs(pageLabel.labelLocation.X - pageLabel.fLabelUnprintableLeft) <= .0001;

                        // The offset along the group is X in inches minus 0.03125 inch per
                        // preceding slot, converted to dots, minus the left margin, and never
                        // below zero. Example: slot 2 at X 2.1 inches gives 2.1 − 0.0625 = 2.0375
                        // inches before conversion.
                        var offsetInGroupX = (pageLabel.labelLocation.X - .03125 * labelNumber).InchesToDots() - unprintableAreaAdjustmentX;
                        if (offsetInGroupX < 0)
                        {
                            offsetInGroupX = 0;
                        }

                        Point position = new Point(
                            isAdjustedForUnprintableArea
                                ? unprintableAreaAdjustmentX
                                : 0, unprintableAreaAdjustmentY);
                        // Display width gets twice the left margin when adjusted and once
                        // otherwise, capped at the outline height, then trimmed so width plus
                        // offset fits. Example: outline height 600, label 500, margin 20, adjusted
                        // gives 540; an offset of 100 makes 640, so the width is cut to 500.
                        var displayWidthAdjustment = isAdjustedForUnprintableArea ? unprintableAreaAdjustmentX * 2 : unprintableAreaAdjustmentX;
                        var displayWidth = labelWidthInDots + displayWidthAdjustment > size.Height
                            ? size.Height
                            : labelWidthInDots + displayWidthAdjustment;
                        var displayHeight = labelHeightInDots + (position.Y * 2);

                        if (displayWidth + offsetInGroupX > size.Height)
                        {
                            displayWidth -= displayWidth + offsetInGroupX - size.Height;
                        }

                        maxLabelOffsetY = Math.Max(maxLabelOffsetY, position.Y);

                        // Every laid-out content must be one of the contents generated for the
                        // files; First throws if it is not.
                        PrintPreviewItem originalPreviewItemForLabelContent =
                            printPreviewItemsForFiles.SelectMany(x => x.Value)
                                .First(x => x.LabelContent == pageLabel.labelContent);
                        // Part and back color come from the supply snapshot, not from the design,
                        // and all labels of one stack share stackId.
                        var previewItem = new PrintPreviewItem(
                            pageLabel.labelContent,
                            originalPreviewItemForLabelContent.LabelDesignFile,
                            bidiInfo.LabelPartInfo,
                            bidiInfo.TapeColor.BrushColor,
                            stackId,
                            position)
                        {
                            Size = new Size(displayWidth, displayHeight),
                            OffsetInGroup = new Point(0, offsetInGroupX)
                        };

                        labelNumber++;
                        printPreviewItems.Add(previewItem);
                    }
                    size.Width += maxLabelOffsetY;

                    pageIndex++;
                }
            }

            PreviewLabelOutlineSize = size;

            return printPreviewItems;
        }

        public ObservableCollection<PrintPreviewItem> GetRegularPreview(IReadOnlyDictionary<LabelDesignFile, PrintOptions> filesWithOptions)
        {
            ObservableCollection<PrintPreviewItem> returnItemList = new ObservableCollection<PrintPreviewItem>();
            Dictionary<LabelDesignFile, List<PrintPreviewItem>> printPreviewItemsForFiles =
                GeneratePreviewItemsForFiles(filesWithOptions);

            foreach (LabelDesignFile labelDesignFile in printPreviewItemsForFiles.Keys)
            {
                PrintOptions printOptions = filesWithOptions[labelDesignFile];
                var stackId = Guid.NewGuid();
                // For one-row, one-column parts, collated copies each start a new stack, while
                // uncollated copies of one range share a stack id per range index. Other parts
                // keep one stack id for the whole file. Example: 1×1 part, one range with 2 copies
                // of 3 labels: collated gives two stacks of 3, uncollated one stack of 6.
                Dictionary<int, Guid> copyIds = new Dictionary<int, Guid>();

                List<PrintPreviewItem> fileList = new List<PrintPreviewItem>();

                for (int rangeIndex = 0; rangeIndex < printOptions.PrintRanges.Count; rangeIndex++)
                {
                    PrintRange printRange = printOptions.PrintRanges[rangeIndex];
                    for (int copyIndex = 0; copyIndex < printRange.Copies; copyIndex++)
                    {
                        //Each collated column must have unique Id.
                        if (printOptions.LabelPartInfo.ColumnsPerSheet == 1 && printOptions.LabelPartInfo.RowsPerSheet == 1)
                        {
                            if (printOptions.Collate)
                            {
                                stackId = Guid.NewGuid();
                            }
                            else
                            {
                                if (copyIds.ContainsKey(rangeIndex))
                                {
                                    stackId = copyIds[rangeIndex];
                                }
                                else
                                {
                                    stackId = Guid.NewGuid();
                                    copyIds.Add(rangeIndex, stackId);
                                }
                            }
                        }

                        // StartLabel and EndLabel are 1-based and inclusive while LabelNumber is
                        // compared 0-based, so a range 2–4 looks up label numbers 1, 2 and 3.
                        // Labels with no generated item, such as contents without entities, are
                        // skipped.
                        for (int labelIndex = printRange.StartLabel - 1; labelIndex < printRange.EndLabel; labelIndex++)
                        {
                            PrintPreviewItem originalPreviewItemForLabelContent = printPreviewItemsForFiles[labelDesignFile]
                                .FirstOrDefault(x => x.LabelContent.LabelNumber == labelIndex);

                            if (originalPreviewItemForLabelContent == null)
                                continue;

                            PrintPreviewItem previewItem = new PrintPreviewItem(originalPreviewItemForLabelContent.LabelContent,
                                                                                labelDesignFile,
                                                                                labelDesignFile.PartInfo,
                                                                                originalPreviewItemForLabelContent.BackColor,
                                                                                stackId);

                            fileList.Add(previewItem);
                        }
                    }
                }

                // Reversal happens per file after all ranges and copies are added, so the files
                // themselves keep their order.
                if (printOptions.PrintLabelsInReverse)
                {
                    fileList.Reverse();
                }

                foreach (var item in fileList)
                {
                    returnItemList.Add(item);
                }
            }

            // Items are grouped by GroupID, and size and offset are computed within each group.
            foreach (IGrouping<Guid, PrintPreviewItem> group in returnItemList.GroupBy(x => x.GroupID))
            {
                foreach (PrintPreviewItem item in @group)
                {
                    item.Size = GetItemSize(item);
                    item.OffsetInGroup = GetItemOffsetInGroup(item, group);
                }
            }

            return returnItemList;
        }

        private Dictionary<LabelDesignFile, List<PrintPreviewItem>> GeneratePreviewItemsForFiles(IReadOnlyDictionary<LabelDesignFile, PrintOptions> filesWithOptions)
        {
            var printPreviewItemsForFiles = new Dictionary<LabelDesignFile, List<PrintPreviewItem>>();
            // Files are visited in reverse and the result is reversed back, so the returned
            // entries follow the input order. Each file gets its own group id. Contents without
            // entities get no item, so a file with none has no entry at all.
            foreach (LabelDesignFile labelDesignFile in filesWithOptions.Keys.Reverse())
            {
                var region = labelDesignFile.UDFDesign.Regions[0];
                if (labelDesignFile.UDFDesign.Regions.Count > 1)
                {
                    region.Side2RegionReference = labelDesignFile.UDFDesign.Regions[1];
                }

                Guid fileGroupId = Guid.NewGuid();

                LabelPartInfo jobInfo = labelDesignFile.PartInfo;
                PrinterLengthInfo printerLengthInfo = GetPrinterLengthInfo(jobInfo.ColorType, labelDesignFile);

                foreach (var uDFRegion in labelDesignFile.UDFDesign.Regions)
                {
                    var hasOverrideLabelLength = uDFRegion.LabelContents.Any(x => x.OverrideLabelLength.HasValue);
                    foreach (LabelContent labelContent in uDFRegion.LabelContents)
                    {
                        if (labelContent.LabelEntities.Count == 0)
                            continue;

                        // Continuous parts are autosized only in regions where at least one
                        // content already has an override length; this writes OverrideLabelLength
                        // on the content itself.
                        if (jobInfo.IsContinuous && hasOverrideLabelLength)
                        {
                            UpdateItemAutosize(labelContent, jobInfo, printerLengthInfo.MinLength, printerLengthInfo.MaxLength);
                        }


                        PrintPreviewItem printPreviewItem = new PrintPreviewItem(labelContent,
                                                                                 labelDesignFile,
                                                                                 labelDesignFile.PartInfo,
                                                                                 uDFRegion.BackColor,
                                                                                 fileGroupId);
                        if (!printPreviewItemsForFiles.ContainsKey(labelDesignFile))
                        {
                            printPreviewItemsForFiles.Add(labelDesignFile, new List<PrintPreviewItem>());
                        }
                        printPreviewItemsForFiles[labelDesignFile].Add(printPreviewItem);
                    }
                }
            }
            return printPreviewItemsForFiles.Reverse().ToDictionary(item => item.Key, item => item.Value);
        }
        

        private Size GetItemSize(PrintPreviewItem printPreviewItem)
        {
            var width = 0.0;
            var height = 0.0;
            var labelContent = printPreviewItem.LabelContent;
            var printerInfo = printPreviewItem.OutputPartInfo;
            
            // Contents without entities are zero-sized.
            if (labelContent.LabelEntities.Count == 0)
            {
                return new Size(width, height);
            }

            PrinterLengthInfo lengInfo = GetPrinterLengthInfo(printerInfo.ColorType, printPreviewItem.LabelDesignFile);
            // Width and height come from the first entity's region page properties, in dots. A
            // continuous part with an override length uses that length as height, and both values
            // are raised to the printer's minimum length.
            PageProperties pageProperties = labelContent.LabelEntities.First().ParentRegion.PageProperties;
            width = pageProperties.SubLabelWidth.InchesToDots();
            height = pageProperties.SubLabelHeight.InchesToDots();

            if (printerInfo.IsContinuous)
            {
                if (labelContent.OverrideLabelLength != null)
                {
                    height = labelContent.OverrideLabelLength.Value.PartDimensionInInches().InchesToDots();
                }
            }

            if (width < lengInfo.MinLength)
                width = lengInfo.MinLength;

            if (height < lengInfo.MinLength)
                height = lengInfo.MinLength;

            return new Size(width, height);
        }

        private Point GetItemOffsetInGroup(PrintPreviewItem item, IGrouping<Guid, PrintPreviewItem> group)
        {
            var point = new Point();

            // The item's position is its index in the group, found by reference.
            int itemPosition = 0;

            foreach (var groupItem in group)
            {
                if (groupItem == item)
                {
                    break;
                }

                itemPosition++;
            }

            // Example: with 3 columns per sheet, position 4 is row 1, column 1.
            var row = itemPosition / item.OutputPartInfo.ColumnsPerSheet;
            var column = itemPosition % item.OutputPartInfo.ColumnsPerSheet;
            var columnsPerSheetNumber = (group.Count() < item.OutputPartInfo.ColumnsPerSheet)
                ? group.Count()
                : item.OutputPartInfo.ColumnsPerSheet;

            var numberOfRows = (int)Math.Ceiling((decimal)group.Count() / item.OutputPartInfo.ColumnsPerSheet);

            // With one effective column (one column per sheet, or a one-item group), items are
            // stacked end to end by summing the display sizes of the items before this one: along
            // Y in portrait, along X otherwise. With more columns the row moves along X and the
            // column along Y, using this item's own display size.
            if (columnsPerSheetNumber == 1)
            {
                for (int index = 0; index < group.Count(); index++)
                {
                    var currentItem = group.ElementAt(index);
                    if (itemPosition == index)
                    {
                        break;
                    }

                    if(item.DisplayMode == PreviewControlDisplayMode.Portrait)
                    {
                        point.Y += currentItem.DisplaySize.Height;
                    }
                    else
                    {
                        point.X += currentItem.DisplaySize.Width;
                    }
                }
            }
            else
            {
                point.X += (item.DisplaySize.Width * (row));
                point.Y += (item.DisplaySize.Height * (column));
                
            }

            return point;

        }

        private void UpdateItemAutosize(LabelContent labelContent, LabelPartInfo partInfo, double minLenght, double maxLenght )
        {
            // Finds the smallest start and largest end of the entities along the label length, in
            // inches: X in portrait output, Y otherwise. Entities whose bounds cannot be computed
            // are skipped.
            double bottom = 0;
            double top = double.PositiveInfinity;
            foreach (EntityBase labelEntity in labelContent.LabelEntities)
            {
                IRenderer renderer = RendererFactory.GetRenderer(labelEntity.TypeId);
                try
                {
                    //These boundaries are based on display length and should probably be replaced by something more accurate.
                    Rect bounds = renderer.CalculateBounds(labelEntity, true).DotsToInches();
                    bool isPortrait = (partInfo.OutputOrientation == LabelOutputOrientation.Portrait);
                    
                    double start = isPortrait ? bounds.Left : bounds.Top;
                    double length = isPortrait ? bounds.Width : bounds.Height;

                    if (start < top)
                    {
                        top = start;
                    }

                    if (start + length > bottom)
                    {
                        bottom = start + length;
                    }
                }
                catch (Exception)
                {
                    continue;
                }
            }

            // A negative start is clamped to zero.
            if(top < 0)
            {
                top = 0;
            }

            var height = top + bottom;

            // Limits apply only when positive. With no usable entities top stays infinite; a
            // positive maximum then caps the length, and without one the content keeps its
            // previous override. Example: maximum 0 and no entities leave the height infinite, and
            // nothing is written.
            if (minLenght > 0 && height < minLenght)
            {
                height = minLenght;
            }

            if (maxLenght > 0 && height > maxLenght)
            {
                height = maxLenght;
            }

            if(!double.IsInfinity(height))
            {
                // Stored in ten-thousandths, truncated to an int.
                labelContent.OverrideLabelLength = (int)(height.PartDimensionInTenThousandths());
            }
        }

        private void CrearPreview()
        {
            // Clears the items, the outline size and the header by previewing no group.
            ShowPreview(null, false);
        }

        private void SetPreviewHeader(LabelPartGroup labelPartGroup)
        {
            PreviewHeader = $"{Resources.JobView_PreviewPart} {labelPartGroup.LabelPartName} " +
                            Environment.NewLine +
                            $"{Resources.JobView_PreviewPrinter} {labelPartGroup.ParentJobGroup.DisplayPrinterName}";
        }

        private PrinterLengthInfo GetPrinterLengthInfo(ColorType colorType, LabelDesignFile labelDesignFile)
        {
            string currentDriver = labelDesignFile.GetMappedPrinterDriverName();
            PrinterTypeInfo selectedprinterType = _partsDatabase.GetPrinterTypeInfoByName(currentDriver);
            // An unknown driver, or a color type none of the branches accepts, yields an empty
            // PrinterLengthInfo.
            if (selectedprinterType == null)
                return new PrinterLengthInfo();

            //Get min length first
            if (selectedprinterType.CanPrintFullColor && colorType == ColorType.CMYK)
            {
                // Lookup priority: full color with four color objects on a YMCK ribbon for CMYK
                // designs, then one spot color on a monochrome ribbon for spot or CMYK designs,
                // then plain monochrome for monochrome, spot or CMYK designs. Example: a CMYK
                // design on a printer without full color but with spot color gets the one-color
                // monochrome lengths.
                return _labelLengthsDatabase.GetLengthInfoForPrinter(selectedprinterType.Id,
                                                                    NumberOfColorObjects.Four,
                                                                    RibbonType.YmckColor);
            }
            if (selectedprinterType.CanPrintSpotColor)
            {
                if (colorType == ColorType.SpotColor || colorType == ColorType.CMYK)
                {
                    return _labelLengthsDatabase.GetLengthInfoForPrinter(selectedprinterType.Id,
                                                                        NumberOfColorObjects.One,
                                                                        RibbonType.Monochrome);
                }
            }
            if (selectedprinterType.CanPrintMonochrome)
            {
                if (colorType == ColorType.MonochromeBlack || colorType == ColorType.SpotColor || colorType == ColorType.CMYK)
                {
                    return _labelLengthsDatabase.GetLengthInfoForPrinter(selectedprinterType.Id,
                                                                        NumberOfColorObjects.None,
                                                                        RibbonType.Monochrome);
                }
            }
            return new PrinterLengthInfo();
        }

        private void RemoveFileFromGroup(JobFileItem jobFileItem)
        {
            // The item must belong to a group; both its job group and its label part group are
            // looked up before anything changes.
            var jobGroup = GetGroupForFile(jobFileItem);
            var labelPartGroup = jobGroup.GetLabelPartGroupForFile(jobFileItem);

            // The watch is dropped and the file removed from its group before the preview refresh,
            // so a preview of that group is rebuilt without it. Empty label part and job groups
            // are removed afterwards, and the job is marked dirty through
            // CheckLabelPartForDeleting.
            _fileObserver.Files.Remove(jobFileItem.OriginalFilePath);
            labelPartGroup.Files.Remove(jobFileItem);
            DeleteFileIfTemporary(jobFileItem);
            RefreshPreviewOnFileChanged(jobFileItem);

            CheckLabelPartForDeleting(jobGroup, labelPartGroup);
            RefreshMetadata();
        }

        private JobFileItem GetExistingJobItemForFile(string filePath)
        {
            // Paths are compared with == on strings, so the match is exact and case-sensitive; the
            // first match across groups wins.
            foreach (JobGroup jobGroup in Model.Groups)
            {
                foreach (LabelPartGroup labelPartGroup in jobGroup.LabelPartGroups)
                {
                    foreach (JobFileItem indexJobFileItem in labelPartGroup.Files)
                    {
                        if (indexJobFileItem.LabelDesignFile.FilePath == filePath)
                        {
                            return indexJobFileItem;
                        }
                    }
                }
            }
            return null;
        }

        private void RefreshPreviewOnFileChanged(JobFileItem jobFileItem)
        {
            // A null item only clears the header and leaves the preview items as they are.
            if (jobFileItem == null)
            {
                PreviewHeader = string.Empty;
                return;
            }

            if (GetIsFileInPreview(jobFileItem))
            {
                var ownerGroup = GetLabelPartGroupForFile(jobFileItem);
                ShowPreview(ownerGroup, refreshData: false);
            }
        }

        private bool GetIsFileInPreview(JobFileItem jobFileItem)
        {
            // A file counts as previewed when any preview item points to the same UDFDesign
            // instance.
            return PrintPreviewItems.Any(x => x.LabelDesignFile.UDFDesign == jobFileItem.LabelDesignFile.UDFDesign);
        }

        #region Event Handling

        private void AddJobItemsToJob(IEnumerable<JobFileItem> jobFileItemsToAdd, bool refreshingList)
        {
            List<JobGroup> newGroups = new List<JobGroup>();
            Dictionary<JobGroup, List<JobFileItem>> jobsForEachGroup = new Dictionary<JobGroup, List<JobFileItem>>();
            foreach (JobFileItem jobItem in jobFileItemsToAdd)
            {
                var printerName = jobItem.LabelDesignFile.GetMappedPrinterName();
                JobGroup jobGroup;
                var driveNAme = jobItem.LabelDesignFile.GetMappedPrinterDriverName();
                PrinterComboBoxModel printer = PrintersSource.FindMatchingPrinter(printerName, driveNAme);

                // A snapshot saved under the design's mapped printer name is renamed to the
                // matched printer's name, so later lookups by group printer name find it.
                SupplySaverInfo state = _supplySaverState.FirstOrDefault(x => x.PrinterName == printerName);
                if (state != null)
                {
                    state.PrinterName = printer.PrinterName;
                }

                // Groups are looked up by printer name first among existing groups, then among
                // groups created earlier in this call, so several new files for one printer share
                // one new group.
                if ((jobGroup = Model.Groups.FirstOrDefault(x => x.PrinterName == printer.PrinterName)) == null)
                {
                    JobGroup existingGroup;

                    if ((existingGroup = newGroups.FirstOrDefault(x => x.PrinterName == printer.PrinterName)) != null)
                    {
                        jobGroup = existingGroup;
                    }
                    else
                    {
                        //Select Printer first to avoid unecessary Printer Change Event Leakage
                        jobGroup = new JobGroup(this)
                        {
                            PrinterName = printer.PrinterName,
                            DriverName = printer.DriverName,
                            SelectedPrinter = printer
                        };
                        jobGroup.SelectedPrinterChanged += OnJobGroupSelectedPrinterChanged;

                        // Each new group starts monitoring when its printer can be monitored, and
                        // stops any existing session otherwise.
                        if (IsPrinterSupportPiclMonitoring(printer.PrinterName))
                        {
                            OnSupportsPiclMonitoring(jobGroup);
                        }
                        else
                        {
                            jobGroup.MonitoringEngineServiceSession?.Stop();
                        }

                        
                        newGroups.Add(jobGroup);
                    }
                }

                if (state != null)
                {
                    jobGroup.SupplySaverBidiInfo = state.SupplyInfo;
                }
                if (jobsForEachGroup.ContainsKey(jobGroup))
                {
                    jobsForEachGroup[jobGroup].Add(jobItem);
                }
                else
                {
                    jobsForEachGroup.Add(jobGroup, new List<JobFileItem> { jobItem });
                }
            }
            //add group
            Model.AddGroups(newGroups);

            //add label part group
            foreach (KeyValuePair<JobGroup, List<JobFileItem>> item in jobsForEachGroup)
            {
                // Files are handed to each group in one batch, and then the group's print
                // adjustments for its printer are applied to each file.
                item.Key.AddFilesToLabelPartGroup(item.Value, refreshingList);

                foreach (JobFileItem jobItem in item.Value)
                {
                    item.Key.AddFilePrintAdjustmentsForSelectedPrinter(jobItem);
                }
            }
            RefreshMetadata();

            // Every item's path is watched here whatever refreshingList says; that flag is passed
            // only to AddFilesToLabelPartGroup.
            _fileObserver.Files.AddRange(jobFileItemsToAdd.Select(i => i.OriginalFilePath));
            
            //Save the job Files in the Model.
            MakeJobDirtyAction();
        }

        private void AddJobItemToJob(JobFileItem newJobItem, bool refreshingList, bool refreshData)
        {
            var printerName = newJobItem.LabelDesignFile.GetMappedPrinterName();
            JobGroup jobGroup;
            var driveNAme = newJobItem.LabelDesignFile.GetMappedPrinterDriverName();
            PrinterComboBoxModel printer = PrintersSource.FindMatchingPrinter(printerName, driveNAme);

            SupplySaverInfo state = _supplySaverState.FirstOrDefault(x => x.PrinterName == printerName);
            if (state != null)
            {
                state.PrinterName = printer.PrinterName;
            }

            // Same lookup as the batch version, except that a new group joins Model.Groups
            // immediately. SelectedPrinter is set first, so OnGroupsCollectionChanged sees the
            // printer when it recomputes CanEnableSupplySaver.
            if ((jobGroup = Model.Groups.FirstOrDefault(x => x.PrinterName == printer.PrinterName)) == null)
            {
                //Select Printer first to avoid unecessary Printer Change Event Leakage
                jobGroup = new JobGroup(this) { PrinterName = printer.PrinterName, DriverName = printer.DriverName };
                jobGroup.SelectedPrinter = printer;
                jobGroup.SelectedPrinterChanged += OnJobGroupSelectedPrinterChanged;

                if (IsPrinterSupportPiclMonitoring(printer.PrinterName))
                {
                    OnSupportsPiclMonitoring(jobGroup);
                }
                else
                {
                    jobGroup.MonitoringEngineServiceSession?.Stop();
                }

                Model.AddGroup(jobGroup);
            }

            // The snapshot's supply info is copied to the group whether the group is new or
            // existing.
            if (state != null)
            {
                jobGroup.SupplySaverBidiInfo = state.SupplyInfo;
            }

            jobGroup.AddFileToLabelPartGroup(newJobItem, refreshData);
            jobGroup.AddFilePrintAdjustmentsForSelectedPrinter(newJobItem);

            RefreshMetadata();

            // During a reload the paths are already watched and the job's files are unchanged, so
            // no watch is added and the job is not marked dirty.
            if (!refreshingList)
            {
                _fileObserver.Files.Add(newJobItem.OriginalFilePath);
                MakeJobDirtyAction();
            }
        }

        private bool IsPrinterSupportPiclMonitoring(string printer)
        {
            return _printerServicesWrapper.CanThisPrinterBeMonitored(printer);
        }

        private void OnSupportsPiclMonitoring(JobGroup jobGroup)
        {
            // Groups without a printer name are left unmonitored.
            if (string.IsNullOrWhiteSpace(jobGroup.PrinterName))
            {
                return;
            }

            jobGroup.IsPrinterSupportPiclMonitoring = true;
            jobGroup.PrinterInfoViewModel.Model.PrinterName = jobGroup.PrinterName;          
            jobGroup.PrinterInfoViewModel.Model.PrinterDriverName = jobGroup.DriverName;
            jobGroup.PrinterInfoViewModel.Model.DisplayPrinterName = jobGroup.DisplayPrinterName;
            // The printer status starts as Unknown; the WinUSB driver check runs before the
            // monitoring session is started and stored on the group.
            jobGroup.PrinterInfoViewModel.Model.Status.Type = PrinterInfoStatusType.Unknown;
            jobGroup.PrinterInfoViewModel.PrinterInfoIconNumber = PrinterInfoStatusType.Unknown;
            _printerServicesWrapper.CheckForWinUSBDriverInstallation(jobGroup.PrinterName, _uiService);
            jobGroup.MonitoringEngineServiceSession = _printerServicesWrapper.StartMonitoringThisPrinter(jobGroup.PrinterName);
        }

        private void OnJobGroupSelectedPrinterChanged(object sender, JobPrinterChangedEventArgs e)
        {
            JobGroup jobGroup = sender as JobGroup;
            if (jobGroup.SelectedPrinter == null)
                return; //Group was being created.

            if (IsPrinterSupportPiclMonitoring(jobGroup.PrinterName))
            {
                OnSupportsPiclMonitoring(jobGroup);
            }
            else
            {
                jobGroup.MonitoringEngineServiceSession?.Stop();
            }

            // On an automatic printer change, the snapshot entry follows the printer to its new
            // name so the rebuilt group still finds it.
            if (!e.IsManualChange && IsSupplySaverEnabled)
            {
                SupplySaverInfo state = _supplySaverState.FirstOrDefault(x => x.PrinterName == e.OldPrinter.PrinterName);
                if (state != null)
                {
                    state.PrinterName = e.NewPrinter.PrinterName;
                }
            }

            // Files are regrouped under their current printers.
            ReloadAllFiles();
            if (e.IsManualChange && IsSupplySaverEnabled)
            {
                // A manual change re-reads the supplies by turning the mode off and on again. If
                // turning it on throws, the exception is swallowed and the mode stays off;
                // VerifySupplySaverState then runs either way.
                if (CanEnableSupplySaver)
                {
                    IsSupplySaverEnabled = false;
                    try
                    {
                        IsSupplySaverEnabled = true;
                    }
                    catch
                    {
                        //Guess that did not work.
                        //Ok Continue and do the heavy handed disable next.
                    }

                    //Check to see if the supplies are ok.
                    VerifySupplySaverState();
                }
                else
                {
                    IsSupplySaverEnabled = false;
                }
            }
        }

        /// <summary>
        /// Printers come from the wrapper's list, filtered by supportedprinters.xml, with printers
        /// that have a Windows driver removed; only installed printers with status Ok are returned.
        /// </summary>
        private IEnumerable<PrinterComboBoxModel> GetPrintersList(IEnumerable<PrinterComboBoxModel> printerComboBoxModels)
        {
            //Internal pritners and supported printers.
            List<PrinterComboBoxModel> internalPritners = FilteringPrinters.GetSupportedPrinters(_printerServicesWrapper.PrinterList.ToList(), "supportedprinters.xml");

            //Check Native print manager printers and show RML instead
            FilteringPrinters.RemovePrintersThatHaveWindowsDriver(internalPritners);
            
            //Filter out design only printers in the list of printers.
            return new ObservableCollection<PrinterComboBoxModel>(internalPritners.Where(p => p.Status == PrinterStatus.Ok && p.PrinterGroupId == PrinterComboBoxGroup.InstalledPrinters).ToList());
        }

        #endregion Event Handling

        private JobGroup GetGroupForFile(JobFileItem file)
        {
            // Matches by the design's file path, not by item reference, and returns null when no
            // group holds that path.
            return Model.Groups.FirstOrDefault(x =>
                x.LabelPartGroups.Any(lpg =>
                    lpg.Files.Any(f => f.LabelDesignFile.FilePath == file.LabelDesignFile.FilePath)));
        }

        private bool RemoveFileFromGroupIfNotExists(JobFileItem jobFileItem)
        {
            // When the file is gone from disk, the user is told (with literal \n in the resource
            // text turned into line breaks), the item is removed through RemoveFileFromGroup and
            // true is returned so Print skips it.
            if (!File.Exists(jobFileItem.OriginalFilePath))
            {
                BWServiceLocator.Current.GetMessageService().Show(null, string.Format(Resources.JobView_FileNotFound.Replace(@"\n", Environment.NewLine), Environment.NewLine + jobFileItem.FileName), MessageBoxButton.OK, MessageBoxImage.Warning);
                RemoveFileFromGroup(jobFileItem);
                return true;
            }
            return false;
        }

        private string GetNameFromFileName(LabelDesignFile labelDesignFile)
        {
            // Precondition: the category text must appear in the file name at index 3 or later, or
            // Substring throws. Example: FileName "Tag - Cable" with Category "Cable" gives
            // IndexOf 6, so the name becomes "Tag".
            return labelDesignFile.FileName.Substring(0, labelDesignFile.FileName.IndexOf(labelDesignFile.Category) - 3);
        }

        private void CheckGroupForDeleting(JobGroup group)
        {
            // An empty group is unhooked, disposed and removed. Metadata, supply saver state and
            // the dirty flag are refreshed whether or not the group was removed.
            if (group.IsEmpty)
            {
                group.SelectedPrinterChanged -= OnJobGroupSelectedPrinterChanged;
                group.Dispose();
                Model.Groups.Remove(group);
            }

            RefreshMetadata();
            VerifySupplySaverState();
            MakeJobDirtyAction();
        }

        private void CheckLabelPartForDeleting(JobGroup group, LabelPartGroup labelPartGroup)
        {
            // Empty label part groups are disposed and removed before the job group is checked, so
            // a job group whose last part group went away is removed too.
            if (labelPartGroup.Files.Count == 0)
            {
                labelPartGroup.Dispose();
                group.LabelPartGroups.Remove(labelPartGroup);
            }
            CheckGroupForDeleting(group);
        }

        private bool? Type1DirectPrintProcessor_RibbonNotInstalled(object sender, EventArgs e)
        {
            // Answers the processor's event with true after warning that no ribbon is installed.
            BWServiceLocator.Current.GetMessageService().ShowWarning(null, CommonResources.PrintControl_RibbonNotInstalled);
            return true;
        }

        public void CheckAllFilesExistence()
        {
            // Only the metadata list is checked: missing files are removed from it, but their
            // items stay in the groups. The warning is posted with BeginInvoke, so it shows after
            // the dispatcher's current work rather than during it.
            var filesWithoutPath = new List<JobFileItem>();
            for (int index = Model.JobMetadata.Files.Count-1; index >= 0; index--)
            {
                var jobFile = Model.JobMetadata.Files[index];
                if (!File.Exists(jobFile.OriginalFilePath))
                {
                    filesWithoutPath.Add(jobFile);
                }
            }

            if (filesWithoutPath.Any())
            {
                StringBuilder filesString = new StringBuilder();
                filesString.AppendLine();

                foreach (JobFileItem file in filesWithoutPath)
                {
                    filesString.AppendLine(file.FileName);
                    Model.JobMetadata.Files.Remove(file);
                }

                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                {
                    BWServiceLocator.Current.GetMessageService().Show(null, string.Format(Resources.JobView_FileNotFound.Replace(@"\n", Environment.NewLine), filesString), MessageBoxButton.OK, MessageBoxImage.Warning);
                }));
            }
        }

        private void OnJobViewModelActivated()
        {
            if (IsMappingsFileChanged())
            {
                ReloadAllFiles();
                VerifySupplySaverState();
            }
        }

        private void OnGroupsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Supply saver can be enabled only with exactly one group whose selected printer is a
            // direct printer. Example: adding a file mapped to a second printer disables it.
            CanEnableSupplySaver = Model.Groups.Count == 1 && Model.Groups.FirstOrDefault()?.SelectedPrinter != null && Model.Groups.FirstOrDefault().SelectedPrinter.IsDirectPrinter;
        }
        
        private void ReloadAllFiles()
        {
            //Reload all the files to make sure there is no mis-match between printers.
            var filesToReload = new List<JobFileItem>();
            //First clear all the files
            for (int index = Model.Groups.Count - 1; index >= 0; index--)
            {
                // Every file is detached from the metadata and every group is removed and
                // disposed. The files are then re-added with refreshingList true, so watches stay
                // as they are, nothing is marked dirty, and each file lands in the group of its
                // currently mapped printer.
                JobGroup jobGroup = Model.Groups[index];
                for (int indexLabelPartGroup = jobGroup.LabelPartGroups.Count - 1; indexLabelPartGroup >= 0; indexLabelPartGroup--)
                {
                    LabelPartGroup labelPartGroup = jobGroup.LabelPartGroups[indexLabelPartGroup];
                    for (int jobIndex = labelPartGroup.Files.Count - 1; jobIndex >= 0; jobIndex--)
                    {
                        JobFileItem jobFileItem = labelPartGroup.Files[jobIndex];
                        filesToReload.Add(jobFileItem);
                        Model.JobMetadata.Files.Remove(jobFileItem);
                    }
                    Model.Groups[index].LabelPartGroups.Remove(labelPartGroup);
                }
                Model.Groups.Remove(jobGroup);
                jobGroup.Dispose();
            }

            //Then add the file, to have them allocated to the new printer.
            foreach (JobFileItem jobFileItem in filesToReload)
            {
                AddJobItemToJob(jobFileItem, true, refreshData:false);
            }

            // Records the mapping version this rebuild used, which IsMappingsFileChanged compares
            // against.
            _printerNameMappingGuidVersion = PrinterNameMappingUtility.GetGuidVersion();
        }

        private bool IsMappingsFileChanged()
        {
            return _printerNameMappingGuidVersion != PrinterNameMappingUtility.GetGuidVersion();
        }

        private void DeleteFileIfTemporary(JobFileItem jobFileItem)
        {
            // Only files stored in the Windows temp folder that still exist are deleted, and their
            // printer mapping is removed first.
            if (jobFileItem.IsFileStoredInWindowsTempFolder && File.Exists(jobFileItem.OriginalFilePath))
            {
                jobFileItem.LabelDesignFile.RemovePrinterMapping();
                File.Delete(jobFileItem.OriginalFilePath);
            }
        }

        private void SetSupplySaverState()
        {
            // Builds one snapshot per job group from a live supply query shown behind a splash
            // screen. It throws InvalidOperationException when a printer returns no supply info or
            // no installed part, or when the installed part is not continuous. Entries from groups
            // checked before the failing one stay in the list.
            _supplySaverState.Clear();
            foreach (JobGroup jobGroup in Model.Groups)
            {
                var printerName = jobGroup.PrinterName;
                SupplyInfo supplyInfo = null;

                //Display splash screen during supply check in split second group has shown up. 
                using (var _ = new SplashScreenHelper(ApplicationBase.MainWindowHandleForSingleton))
                {
                    _.Show(() =>
                        ProgressBar_Control.CenteredCircularProgressBar.Create(
                            CommonResources.PrintControl_CheckingSuppliesSplashScreen), 1000, false);
                    // Lets the dispatcher work through queued items above ContextIdle priority,
                    // rendering included, so the splash can appear before the blocking supply
                    // query.
                    ForceUIUpdate();

                    supplyInfo = _printerServicesWrapper.GetSupplyInfoFromPrinter(printerName, true, true);

                }

                if (supplyInfo == null || supplyInfo.LabelPartInfo == null)
                {
                    // A reply without an installed part is treated the same as no reply.
                    throw new InvalidOperationException(CommonResources.PrintControl_CheckSupplySaver_NoPrinterError);
                }
                if (supplyInfo.LabelPartInfo.IsContinuous == false)
                {
                    throw new InvalidOperationException(CommonResources.PrintControl_CheckSupplySaver_DieCutError);
                }

                _supplySaverState.Add(new SupplySaverInfo(jobGroup.PrinterName, jobGroup.DriverName, supplyInfo));
            }
        }

        private bool LabelDesignFileHasProblemGraphics(LabelDesignFile labelDesignFile)
        {
            // Only alternate-color parts on printers with alternate color sets are checked, and an
            // AlternateColorId that does not parse as a GUID reports no problem. Any region
            // containing colors unsupported for that id returns true.
            if (labelDesignFile.PartInfo.ColorType == ColorType.AlternateColor &&
                AlternateColorHelper.PrinterSupportsAlternateColorSets(labelDesignFile.GetMappedPrinterDriverName()))
            {
                Design design = labelDesignFile.UDFDesign;
                Guid rerenderId = Guid.Empty;
                //This will always be true until the design is re-rendered after loading/resizing, so any graphics moved from a second dataset may
                //cause this to not trigger for designs that haven't been resized 

                if (Guid.TryParse(labelDesignFile.AlternateColorId, out rerenderId))
                {
                    foreach (Region region in design.Regions)
                    {
                        if (region.RegionContainsUnsupportedColors(rerenderId, true))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private void ForceUIUpdate()
        {
            // Invoke is synchronous, so this returns only after all work queued on the current
            // dispatcher above ContextIdle priority has run.
            Dispatcher.CurrentDispatcher.Invoke(() => { }, DispatcherPriority.ContextIdle);
        }

        #endregion
    }
}
