/*
 * Runs a three-step channel setup wizard made of tiles for watch setup, field mapping and deploy.
 * Each tile opens a modal dialog, and an accepted result is copied into the shared
 * ChannelConfigExDto and a DataPipelineConfig. Most bindable properties read and write straight
 * through to the parent ChannelViewModel, while this class keeps the tile states, the pipeline
 * config and the naming state (short ID and last valid name). After each dialog the code sets
 * CurrentTileTag, runs TileCompleteChecker to complete that tile and activate the next, then calls
 * UpdateChannelAsync, which derives the configured flags from the tile states and executes the
 * parent's update command. LoadFromConfig rebuilds all of this from a saved config, and a
 * successful deploy resets everything to a fresh, uniquely named configuration.
 */
using SolriVia;
using SolriVia.DataMapping;
using TORVOVO.CommonData;
using TORVOVO.DataPipeline.App.Channels;
using TORVOVO.DataPipeline.App.Configuration;
using TORVOVO.DataPipeline.App.Mvvm;
using TORVOVO.DataPipeline.App.Mvvm.Prism5;
using TORVOVO.Common;
using TORVOVO.Common.Components.Commands;
using TORVOVO.DataPipeline.App.DataMapping;
using TORVOVO.DataPipeline.App.Helpers;
using TORVOVO.Presentation;
using PrintEngine.Common;
using PrintEngine.Logging;
using SimpleChannels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TORVOVO.Core;
using TORVOVO.Core.Application;

namespace TORVOVO.DataPipeline.App.ChannelSetup
{
    public class ChannelSetupViewModel : ViewModel
    {
        /// <summary>
        /// Tile tags are the keys GetTileViewModel uses to find tiles. CreateTiles yields tiles
        /// tagged with the watch, data-fields and deploy tags, in that order.
        /// </summary>
        private const string WatchTileTag = "WATCH_FOLDER";
        private const string DataFieldsTileTag = "DATA_FIELDS";
        private const string PrinterTileTag = "PRINTER";
        private const string DeployTileTag = "DEPLOY";

        /// <summary>
        /// Built once in the constructor and never added to or removed from afterwards, so only
        /// tile properties change. List order is wizard order, and TileCompleteChecker relies on it
        /// when it activates the tile at index + 1.
        /// </summary>
        private readonly List<TileViewModel> _basicSetupTiles;

        /// <summary>
        /// Channel settings edited by the tiles. ResetToNewConfiguration clears it field by field
        /// instead of replacing it, and the Config setter rejects null.
        /// </summary>
        private ChannelConfigExDto _config;

        /// <summary>
        /// Owning channel view model. The pass-through properties store their values here, and its
        /// IsStateChanging flag decides whether any tile command may run.
        /// </summary>
        private readonly ChannelViewModel _parent;

        /// <summary>
        /// Pipeline-level settings: watch setup, template paths, config file path and GUID.
        /// OpenWatchSetup and LoadFromConfig fill WatchSetup, and ResetToNewConfiguration swaps in
        /// a new instance.
        /// </summary>
        private DataPipelineConfig _dpConfig = new DataPipelineConfig();

        /// <summary>
        /// Set only when clearing the channel in OpenLocalWatchFolderSettings changed its GUID, and
        /// reset to false later in that same call.
        /// </summary>
        private bool _hasMappingsFileExtensionBeenChanged;

        /// <summary>
        /// Selects the single tile that TileCompleteChecker evaluates. Callers assign it
        /// immediately before each call.
        /// </summary>
        private string _currentTileTag;

        /// <summary>
        /// Identifies this config among SavedConfigurations by ShortId and locates its file through
        /// the '*_' + shortId + '.xml' pattern. The property setter turns null into empty, but
        /// LoadFromConfig and ResetToNewConfiguration write this field directly.
        /// </summary>
        private string _configShortId = string.Empty;  // Short ID appended to deployed filenames
        private string _lastValidConfigName = string.Empty;  // For revert on duplicate/invalid name

        /// <summary>
        /// Bound to the name box losing focus. It hands the parameter to UpdateChannelNameAsync,
        /// which ignores it.
        /// </summary>
        public ICommand TextBoxLostFocusCommand { get; }

        public ChannelSetupViewModel(ChannelViewModel parent, ChannelConfigExDto config)
        {
            TextBoxLostFocusCommand = new RelayCommand(parameter => UpdateChannelNameAsync(parameter));

            _hasMappingsFileExtensionBeenChanged = false;

            _parent = parent;
            // Tile commands ask CanExecuteTileCommand, which reads the parent's IsStateChanging.
            // Re-raising CanExecuteChanged for every tile when that property changes keeps their
            // enabled state current, and all other property changes are ignored. The handler reads
            // _basicSetupTiles only when the event fires, after the assignment below.
            _parent.PropertyChanged += (o, args) =>
            {
                if (args.PropertyName != nameof(ChannelViewModel.IsStateChanging))
                {
                    return;
                }

                _basicSetupTiles.ForEach(tile => tile.Command.RaiseCanExecuteChanged());
            };

            _config = config;

            // _config must be assigned first because CreateTiles reads _config.ChannelConfig.
            // ToList runs the iterator once, now, so each tile object exists exactly once.
            _basicSetupTiles = CreateTiles().ToList();

            // The last tile is the deploy tile, and it starts Pending when the channel config has
            // no printer name. In that case the parent's errors are cleared and it is marked
            // unconfigured.
            if (_basicSetupTiles.Last().State == TileState.Pending)
            {
                _parent.ModelErrors.Clear();
                _parent.IsConfigured = false;
            }
        }

        public IEnumerable<TileViewModel> BasicSetupTiles
        {
            get { return _basicSetupTiles.AsEnumerable(); }
        }

        /// <summary>
        /// ConfigName and ChannelName both read and write _parent.Name, but each setter raises
        /// change notification only under its own property name.
        /// </summary>
        public string ConfigName
        {
            // Backing store is _parent.Name.
            get => _parent.Name;
            set
            {
                _parent.Name = value;
                OnPropertyChanged(() => ConfigName);
            }
        }

        /// <summary>
        /// Set name + revert-target.
        /// </summary>
        public void InitializeConfigName(string name)
        {
            // Going through the setter updates the parent and raises notification. The stored copy
            // becomes the value UpdateChannelNameAsync reverts to when a later edit is empty,
            // invalid or a duplicate. A null name is kept as an empty string, which that method
            // treats as having no revert target.
            ConfigName = name;
            _lastValidConfigName = name ?? string.Empty;
        }

        public string ConfigShortId
        {
            get => _configShortId;
            set => _configShortId = value ?? string.Empty;
        }

        public string ChannelName
        {
            get => _parent.Name;
            set
            {
                _parent.Name = value;

                OnPropertyChanged(() => ChannelName);
            }
        }

        /// <summary>
        /// Like the name properties, each of the following setters writes the parent's matching
        /// property and then raises notification for this view model's property name, so the parent
        /// holds the actual value.
        /// </summary>
        public string IPAddress
        {
            get => _parent.IPAddress;
            set
            {
                _parent.IPAddress = value;

                OnPropertyChanged(() => IPAddress);
            }
        }

        public string PortNumber
        {
            get => _parent.PortNumber;
            set
            {
                _parent.PortNumber = value;
                OnPropertyChanged(() => PortNumber);
            }
        }

        public EPlanSampleCategory EPlanSampleCategory
        {
            get => _parent.EPlanSampleCategory;
            set
            {
                _parent.EPlanSampleCategory = value;

                OnPropertyChanged(() => EPlanSampleCategory);
            }
        }

        public DefinitionOption SelectedDefinitionOption
        {
            get => _parent.SelectedDefinitionOption;
            set
            {
                _parent.SelectedDefinitionOption = value;

                OnPropertyChanged(() => SelectedDefinitionOption);
            }
        }

        public string PrinterName
        {
            get => _parent.PrinterName;
            set
            {
                _parent.PrinterName = value;

                OnPropertyChanged(() => PrinterName);
            }
        }

        public string TemplateFilePath
        {
            get => _parent.TemplateFilePath;
            set
            {
                _parent.TemplateFilePath = value;

                OnPropertyChanged(() => TemplateFilePath);
            }
        }

        public string TemplateFileName
        {
            get => _parent.TemplateFileName;
            set
            {
                _parent.TemplateFileName = value;

                OnPropertyChanged(() => TemplateFileName);
            }
        }

        public string SampleFileName
        {
            get => _parent.SampleFileName;
            set
            {
                _parent.SampleFileName = value;
                OnPropertyChanged(() => SampleFileName);
            }
        }

        public string SampleFilePath
        {
            get => _parent.SampleFilePath;
            set
            {
                _parent.SampleFilePath = value;
                OnPropertyChanged(() => SampleFilePath);
            }
        }

        public string WatchFolderPath
        {
            get => _parent.WatchFolderPath;
            set
            {
                _parent.WatchFolderPath = value;

                OnPropertyChanged(() => WatchFolderPath);
            }
        }

        /// <summary>
        /// A plain field with no change notification. It only chooses which branch
        /// TileCompleteChecker runs.
        /// </summary>
        public string CurrentTileTag
        {
            get => _currentTileTag;
            set { _currentTileTag = value; }
        }

        private static string HeaderKeyPrinterName = "PrinterName";

        /// <summary>
        /// Because the setter throws ArgumentNullException on null, LoadFromConfig fails on its
        /// first line, before any tile or name changes, when given no config.
        /// </summary>
        public ChannelConfigExDto Config
        {
            get => _config;
            set => _config = value ?? throw new ArgumentNullException(nameof(value));
        }

        private static List<string> _designOnlyPrinters = new List<string>() { "M211" };

        /// <summary>
        /// Yields the tiles lazily in wizard order and derives each starting state from the current
        /// config. The watch tile is Completed when _dpConfig.WatchSetup has both a printer and an
        /// extension, otherwise Active. The mapping tile is Completed when either field map is
        /// non-empty, otherwise Pending. The deploy tile is Completed when the channel config names
        /// a printer, otherwise Pending.
        /// </summary>
        private IEnumerable<TileViewModel> CreateTiles()
        {
            var watchSettings = GetWatchSettingsTitleAndDescription();
            bool hasWatchSetup = !string.IsNullOrEmpty(_dpConfig.WatchSetup.PrinterName) &&
                                 !string.IsNullOrEmpty(_dpConfig.WatchSetup.FileExtension);

            yield return new TooltipTileViewModel(WatchTileTag, OpenWatchSetup, CanExecuteTileCommand)
            {
                Title = Properties.Resources.SetupTile_WatchSetup_Title,
                Description = Properties.Resources.SetupTile_WatchSetup_DefaultDescription,
                TileIcons = new TileIcons
                {
                    IconUriPending = "../Images/browse_pending.png",
                    IconUriActive = "../Images/browse_active.png",
                    IconUriComplete = "../Images/browse_completed.png",
                    StepNumberUriPending = "../Images/step1_pending.png",
                    StepNumberUriActive = "../Images/step1_active.png",
                    StepNumberUriComplete = "../Images/step_completed.png"
                },
                LeftBarVisibility = false,
                RightBarVisibility = true,
                State = hasWatchSetup ? TileState.Completed : TileState.Active,
                ToolTipText = WatchFolderPath,
            };

            // True when TemplateColumnName is null or empty, the same test later code uses to set
            // EnableMappingsHyperlink. It is passed into the mappings tile's constructor.
            bool hasTemplateColumn = string.IsNullOrEmpty(_config.ChannelConfig.TemplateColumnName);

            // Description priority: a template column shows the multiple-templates text. Otherwise
            // a non-empty FieldMap shows its count, so 4 entries give "4 " followed by the
            // resource text, and an empty map falls back to the default text. ShowDataMappings is
            // handed to this tile as an extra action.
            yield return new MappingsTileViewModel(DataFieldsTileTag, ConfigureDataFields, CanExecuteTileCommand, ShowDataMappings,
                hasTemplateColumn)
            {
                Title = Properties.Resources.SetupTile_MapFields_Title,
                Description = !string.IsNullOrEmpty(_config.ChannelConfig.TemplateColumnName)
                    ? Properties.Resources.SetupTile_MultipleTemplatesMapped
                    : _config.ChannelConfig.FieldMap.Count != 0
                        ? string.Format("{0} " + Properties.Resources.NumberOfFieldsMappedText, _config.ChannelConfig.FieldMap.Count)
                        : Properties.Resources.SetupTile_DataFields_DefaultDescription,
                TileIcons = new TileIcons
                {
                    IconUriPending = "../Images/datafield_pending.png",
                    IconUriActive = "../Images/datafield_active.png",
                    IconUriComplete = "../Images/datafield_completed.png",
                    StepNumberUriPending = "../Images/step2_pending.png",
                    StepNumberUriActive = "../Images/step2_active.png",
                    StepNumberUriComplete = "../Images/step_completed.png"
                },
                LeftBarVisibility = true,
                RightBarVisibility = true,
                State = (_config.ChannelConfig.FieldMap.Count != 0 ||
                         _config.ChannelConfig.TemplateOverrideFieldMaps.Count != 0)
                    ? TileState.Completed
                    : TileState.Pending,
            };

            // The deploy tile carries the select-printer title and shows the configured printer
            // name as its description when one exists.
            yield return new TileViewModel(DeployTileTag, OpenDeploy, CanExecuteTileCommand)
            {
                Title = Properties.Resources.SetupTile_SelectPrinter_Title,
                Description = !string.IsNullOrEmpty(_config?.ChannelConfig?.PrinterName)
                    ? _config.ChannelConfig.PrinterName
                    : Properties.Resources.SetupTile_SelectPrinter_DefaultDescription,
                TileIcons = new TileIcons
                {
                    IconUriPending = "../Images/printer_pending.png",
                    IconUriActive = "../Images/printer_active.png",
                    IconUriComplete = "../Images/printer_completed.png",
                    StepNumberUriPending = "../Images/step3_pending.png",
                    StepNumberUriActive = "../Images/step3_active.png",
                    StepNumberUriComplete = "../Images/step_completed.png"
                },
                LeftBarVisibility = true,
                RightBarVisibility = false,
                State = !string.IsNullOrEmpty(_config?.ChannelConfig?.PrinterName)
                    ? TileState.Completed
                    : TileState.Pending,
            };
        }

        /// <summary>
        /// Runs the completion check for each tile in list order, so a completed tile can activate
        /// its successor before that successor is checked. CurrentTileTag is left on the last tile
        /// afterwards.
        /// </summary>
        public void OnStartUpChecker()
        {
            foreach (var tile in _basicSetupTiles)
            {
                CurrentTileTag = tile.Tag;
                TileCompleteChecker();
            }
        }

        /// <summary>
        /// Acts only on the tile named by CurrentTileTag. When that tile's condition holds, it
        /// becomes Completed and the tile after it in the list becomes Active unless it is already
        /// Completed. The watch branch needs both a printer and an extension in
        /// _dpConfig.WatchSetup, and the printer branch compares the tile description with its
        /// default text.
        /// </summary>
        private void TileCompleteChecker()
        {
            int nextIndex;
            if (CurrentTileTag == WatchTileTag)
            {
                bool configHasPrinter = !string.IsNullOrEmpty(_dpConfig.WatchSetup.PrinterName);
                bool configHasFileExtenstion = !string.IsNullOrEmpty(_dpConfig.WatchSetup.FileExtension);

                if (configHasPrinter && configHasFileExtenstion)
                {
                    GetTileViewModel(WatchTileTag).State = TileState.Completed;
                    // ElementAt(index + 1) requires a following tile. The watch tile is first, so
                    // this reaches the mapping tile.
                    nextIndex = _basicSetupTiles.IndexOf(GetTileViewModel(WatchTileTag)) + 1;
                    if (_basicSetupTiles.ElementAt(nextIndex).State != TileState.Completed)
                    {
                        _basicSetupTiles.ElementAt(nextIndex).State = TileState.Active;
                    }
                }
            }

            if (CurrentTileTag == DataFieldsTileTag)
            {
                // Because && binds tighter than ||, this reads as (non-default description and
                // non-empty FieldMap) or (selected-template list with at least one override map).
                // A tile showing "3 …" with 3 entries passes through the first clause, and a
                // config using only template overrides passes through the second even with an
                // empty FieldMap.
                if (GetTileViewModel(DataFieldsTileTag).Description !=
                        Properties.Resources.SetupTile_DataFields_DefaultDescription && _config.ChannelConfig.FieldMap.Count != 0 ||
                    (_config.ChannelConfig.UseSelectedTemplateList && _config.ChannelConfig.TemplateOverrideFieldMaps.Count > 0))
                {
                    GetTileViewModel(DataFieldsTileTag).State = TileState.Completed;
                    // The tile after the mapping tile is the deploy tile.
                    nextIndex = _basicSetupTiles.IndexOf(GetTileViewModel(DataFieldsTileTag)) + 1;
                    if (_basicSetupTiles.ElementAt(nextIndex).State != TileState.Completed)
                    {
                        _basicSetupTiles.ElementAt(nextIndex).State = TileState.Active;
                    }
                }
            }

            if (CurrentTileTag == PrinterTileTag)
            {
                if (GetTileViewModel(PrinterTileTag).Description !=
                    Properties.Resources.SetupTile_SelectPrinter_DefaultDescription)
                {
                    GetTileViewModel(PrinterTileTag).State = TileState.Completed;
                    nextIndex = _basicSetupTiles.IndexOf(GetTileViewModel(PrinterTileTag)) + 1;
                    if (_basicSetupTiles.ElementAt(nextIndex).State != TileState.Completed)
                    {
                        _basicSetupTiles.ElementAt(nextIndex).State = TileState.Active;
                    }
                }
            }
        }

        /// <summary>
        /// Restores tile text and states to a fresh wizard: watch Active, the other two Pending.
        /// Config data is not touched here, since ResetToNewConfiguration clears it before calling
        /// this. The watch title is restored because OpenLocalWatchFolderSettings can change it.
        /// </summary>
        public void ResetTiles()
        {
            foreach (var tile in _basicSetupTiles)
            {
                if (tile.Tag == WatchTileTag)
                {
                    tile.State = TileState.Active;
                    tile.Title = Properties.Resources.SetupTile_WatchSetup_Title;
                    tile.Description =
                        Properties.Resources.SetupTile_WatchSetup_DefaultDescription;
                }

                if (tile.Tag == DataFieldsTileTag)
                {
                    tile.State = TileState.Pending;
                    tile.Description =
                        Properties.Resources.SetupTile_DataFields_DefaultDescription;
                }

                if (tile.Tag == DeployTileTag)
                {
                    tile.State = TileState.Pending;
                    tile.Description =
                        Properties.Resources.SetupTile_SelectPrinter_DefaultDescription;
                }
            }
        }

        /// <summary>
        /// Shows the mappings of the current Config in a modal dialog. The dialog result is not
        /// examined and nothing is written back. Awaiting Task.Delay(0) completes immediately.
        /// </summary>
        private async Task ShowDataMappings()
        {
            var result = new MappingsViewModel
            {
                Config = Config
            };

            var mappingsView = new MappingsView { ViewModel = result };

            var modalDialog = ModalDialogHelper.CreateDialog(mappingsView);
            modalDialog.Title = Properties.Resources.EditMappingsCurrentMappingsTitleText;
            modalDialog.ShowDialog();

            await Task.Delay(0);
        }

        /// <summary>
        /// Every tile command is disabled while the parent is changing state. The constructor's
        /// handler re-evaluates this when IsStateChanging changes.
        /// </summary>
        private bool CanExecuteTileCommand()
        {
            return !_parent.IsStateChanging;
        }

        /// <summary>
        /// First throws InvalidOperationException when no tile has the tag, so callers must pass a
        /// tag that CreateTiles produced.
        /// </summary>
        private TileViewModel GetTileViewModel(string tag)
        {
            return _basicSetupTiles.First(t => t.Tag == tag);
        }
        /// <summary>
        /// Maps the three listed DefinitionOption values to their resource texts and any other
        /// value to an empty string.
        /// </summary>
        private string GetDefinitionDescriptionText(DefinitionOption selectedDefinitionOption)
        {
            switch (selectedDefinitionOption)
            {
                case DefinitionOption.None:
                    return Properties.Resources.SetupTile_Definition_DefaultDescription;
                case DefinitionOption.IPAddress:
                    return Properties.Resources.SetupTile_Definition_IPAddress;
                case DefinitionOption.LocalWatchFolder:
                    return Properties.Resources.SetupTile_Definition_WatchFolder;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Get Watch settings title and description
        /// </summary>
        /// <returns></returns>
        private (string title, string description) GetWatchSettingsTitleAndDescription()
        {
            return (Title: Properties.Resources.SetupTile_WatchSettings_Title, Description: Properties.Resources.SetupTile_WatchSettings_DefaultDescription);
        }

        private async Task ConfigureWatchSettings()
        {
        }

        /// <summary>
        /// Shows the local watch-folder dialog. Because the method is async void, callers cannot
        /// await it or catch its exceptions. On OK it copies folder, filter, success folder and
        /// reprint flag into ChannelConfig, caches the dialog view model on the parent, updates the
        /// watch tile, and then runs the completion check and the channel update.
        /// </summary>
        private async void OpenLocalWatchFolderSettings()
        {
            var vm = new WatchFolderSettingsViewModel()
            {
                Config = _config,
            };

            var view = new WatchFolderSettingsView { ViewModel = vm };

            var modalDialog = ModalDialogHelper.CreateDialog(view);
            modalDialog.Title = Properties.Resources.WatchFolderSettingsDialogTitle;
            var result = modalDialog.ShowDialog();
            // ShowDialog returns a nullable bool. Null and false both count as cancel and leave
            // every setting unchanged.
            if ((result == null) || (result.Value == false))
            {
                return;
            }

            _parent.WatchFolderPath = vm.WatchFolderPath;

            //Track analytics

            var analyticsService = BWServiceLocator.Current.GetAnalyticsService();
            // Analytics are optional. A null service only skips the tracking, and the settings
            // below are still applied.
            if (analyticsService != null)
            {
                analyticsService.TrackEvent("Data. Extension used", vm.FileExtension);

                if (vm.UseSuccessFolder)
                {
                    analyticsService.TrackEvent("Data. Post processing action", "Move file");
                }
                else
                {
                    analyticsService.TrackEvent("Data. Post processing action", "Delete file");
                }

                analyticsService.TrackEvent("Data. Reprint allowed", vm.ShouldGenerateReprints.ToString());
            }
            _config.ChannelConfig.WatchFolderPath = vm.WatchFolderPath;
            // The filter is built from the bare extension, so "csv" becomes "*.csv".
            _config.ChannelConfig.WatchFileFilter = "*." + vm.FileExtension;

            string existingInputSample = _config.ChannelConfig.InputSampleFile;

            //The extension has changed - mapping is no longer valid
            if (!string.IsNullOrEmpty(_config.ChannelConfig.InputSampleFile))
            {
                // Path.ChangeExtension("*", ".txt") gives "*.txt", so this compares the sample
                // file's extension with the new filter. A sample named orders.txt against the
                // filter "*.csv" differs and triggers the clear below.
                if (Path.ChangeExtension("*", Path.GetExtension(_config.ChannelConfig.InputSampleFile)) != _config.ChannelConfig.WatchFileFilter)
                {
                    // The GUID is read before ClearChannelCommand runs and compared afterwards. A
                    // changed GUID reapplies the new dialog values, which the clear may have
                    // wiped, and retitles the watch tile. An unchanged GUID takes the other branch
                    // and restores the settings cached on the parent by an earlier run.
                    var currentChannelGuid = _config.ChannelConfig.ChannelGuid;
                    await ClearChannelCommand.Execute();
                    if (_config.ChannelConfig.ChannelGuid != currentChannelGuid)
                    {
                        _hasMappingsFileExtensionBeenChanged = true;
                        _parent.WatchFolderSettingsViewModel = vm; // cache the Watch folder settings
                        _config.ChannelConfig.WatchFileFilter = "*." + vm.FileExtension;
                        _config.ChannelConfig.WatchFolderPath = vm.WatchFolderPath;
                        _parent.WatchFolderPath = vm.WatchFolderPath;
                        GetTileViewModel(WatchTileTag).Title = Properties.Resources.SetupTile_WatchFolder_Title;
                    }
                    else
                    {
                        //Restore the cached Watch folder settings after the clear
                        vm = _parent.WatchFolderSettingsViewModel;
                        _config.ChannelConfig.WatchFileFilter = "*." + vm.FileExtension;
                        _config.ChannelConfig.WatchFolderPath = vm.WatchFolderPath;
                    }
                }
            }

            // SuccessFolderPath is written only when the success folder is used; otherwise its
            // previous value stays.
            if (vm.UseSuccessFolder)
            {
                _config.ChannelConfig.SuccessFolderPath = vm.SuccessFolderPath;
            }

            _config.ChannelConfig.ShouldGenerateReprints = vm.ShouldGenerateReprints;
            _parent.WatchFolderSettingsViewModel = vm; // cache the Watch folder settings

            // After a clear that changed the GUID, vm is re-read from the parent cache that was
            // just assigned, and the flag is reset so the next call starts clean.
            if (_hasMappingsFileExtensionBeenChanged)
            {
                vm = _parent.WatchFolderSettingsViewModel;
                _hasMappingsFileExtensionBeenChanged = false;
            }

            TooltipTileViewModel tileViewModel = (TooltipTileViewModel)GetTileViewModel(WatchTileTag);
            // The description shows only the last path segment, so C:\in\orders gives "orders".
            // The full path goes into the tooltip.
            tileViewModel.Description = Path.GetFileNameWithoutExtension(vm.WatchFolderPath);
            tileViewModel.ToolTipText = vm.WatchFolderPath;

            CurrentTileTag = tileViewModel.Tag;
            // Tile states must be updated before UpdateChannelAsync, because it derives
            // IsConfigured and IsPartiallyConfigured from them.
            TileCompleteChecker();


            await UpdateChannelAsync();

            await Task.Delay(0);
        }

        /// <summary>
        /// Runs the printer and file-type setup dialog against _dpConfig, calling Initialize before
        /// Config is assigned. The finally block calls Cleanup on the dialog view model both on
        /// cancel, where the early return passes through it, and on OK, including when building
        /// WatchSetupConfig throws.
        /// </summary>
        private async Task OpenWatchSetup()
        {
            var vm = new WatchSetupViewModel();
            vm.Initialize();
            vm.Config = _dpConfig;

            var watchSetupView = new WatchSetupView { ViewModel = vm };

            var modalDialog = ModalDialogHelper.CreateDialog(watchSetupView);
            modalDialog.Title = Properties.Resources.WatchSetup_Title;

            try
            {
                var result = modalDialog.ShowDialog();
                if (result != true)
                {
                    return;
                }

                // A new WatchSetupConfig replaces the old one instead of being edited. PortNumber
                // stays empty unless a dedicated port was chosen, and SelectedPrinter is
                // dereferenced here once the dialog has returned true.
                _dpConfig.WatchSetup = new WatchSetupConfig
                {
                    PrinterName = vm.SelectedPrinter.PrinterName,
                    PrinterFriendlyName = vm.SelectedPrinter.PrinterNameWithIndex,
                    PortNumber = vm.UseDedicatedPort ? vm.PortNumber : String.Empty,
                    FileExtension = vm.SelectedFileExtension
                };
            }
            finally
            {
                vm.Cleanup();
            }

            TooltipTileViewModel tileViewModel = (TooltipTileViewModel)GetTileViewModel(WatchTileTag);
            // The same printer, port and extension produce the short description (true) and the
            // longer tooltip text (false) through the parent.
            tileViewModel.Description = _parent.GetNetworkConfigurationDescription(_dpConfig.WatchSetup.PrinterFriendlyName, _dpConfig.WatchSetup.PortNumber, _dpConfig.WatchSetup.FileExtension, true);
            tileViewModel.ToolTipText = _parent.GetNetworkConfigurationDescription(_dpConfig.WatchSetup.PrinterFriendlyName, _dpConfig.WatchSetup.PortNumber, _dpConfig.WatchSetup.FileExtension, false);

            _config.ChannelConfig.WatchFileFilter = "*." + _dpConfig.WatchSetup.FileExtension;
            _config.ChannelConfig.PortNumber = _dpConfig.WatchSetup.PortNumber;
            _config.ChannelConfig.PrinterName = _dpConfig.WatchSetup.PrinterName;
            _config.ChannelConfig.PrinterFriendlyName = _dpConfig.WatchSetup.PrinterFriendlyName;
            // Choosing a printer watch setup empties any local watch folder path in the channel
            // config.
            _config.ChannelConfig.WatchFolderPath = "";

            // A GUID is created only when the channel has none, and _dpConfig.ConfigGuid is set to
            // the same value. An existing GUID is left unchanged, and so is _dpConfig.ConfigGuid.
            if ((_config.ChannelConfig as SimpleChannels.ChannelConfigBase).ChannelGuid == Guid.Empty)
            {
                Guid newguid = Guid.NewGuid();

                (_config.ChannelConfig as SimpleChannels.ChannelConfigBase).ChannelGuid = newguid;
                _dpConfig.ConfigGuid = newguid;
            }

            CurrentTileTag = tileViewModel.Tag;
            TileCompleteChecker();

            // The channel update runs before any telemetry, so a missing analytics service or a
            // telemetry exception cannot stop it.
            await UpdateChannelAsync();

            try
            {
                var analyticsService = BWServiceLocator.Current.GetAnalyticsService();
                if (analyticsService == null)
                {
                    return;
                }

                // The four events are grouped under one super event, which ends when the using
                // block disposes it.
                using (analyticsService.StartSuperEvent("Pipeline Printer Super Event"))
                {
                    analyticsService.TrackEvent("Printer. Printer selected", _dpConfig.WatchSetup.PrinterFriendlyName);
                    analyticsService.TrackEvent("Printer. File type selected", _dpConfig.WatchSetup.FileExtension);
                    analyticsService.TrackEvent("Printer. Port selected", _dpConfig.WatchSetup.PortNumber);
                    analyticsService.TrackEvent("Config GUID", _config.ChannelConfig.ChannelGuid.ToString());
                }
            }
            catch (Exception)
            {
                //We swallow any exception coming from Telemetry 
            }
        }
        /// <summary>
        /// Shows the deploy dialog with the pipeline config and current name. On OK, a changed name
        /// goes through UpdateChannelNameAsync, which may revert it, then the deploy tile check and
        /// the channel update run. Finally the whole view model is reset to a new configuration, so
        /// anything that must survive deploy has to be saved before ResetAfterDeploy.
        /// </summary>
        private async Task OpenDeploy()
        {
            var vm = new DeployViewModel();

            vm.PipelineConfig = _dpConfig;
            vm.PipelineName = ConfigName;

            // Pass the names of the other saved configurations for collision checks.
            var existingNames = DataPipelineApp.Current?._appViewModel?.SavedConfigurations;
            // Display names of the other saved configs, excluding this one by ShortId, go into a
            // case-insensitive set, so "Labels" and "labels" count as the same name. Without an
            // app view model the property is left unassigned.
            if (existingNames != null)
            {
                vm.ExistingConfigNames = new HashSet<string>(
                    existingNames
                        .Where(e => !string.Equals(e.ShortId, _configShortId,
                                                   StringComparison.OrdinalIgnoreCase))
                        .Select(e => e.DisplayName),
                    StringComparer.OrdinalIgnoreCase);
            }

            var deployView = new DeployView { ViewModel = vm };

            var modalDialog = ModalDialogHelper.CreateDialog(deployView);
            modalDialog.Title = Properties.Resources.Deploy_Title;

            // GetValueOrDefault turns a null result into false, so only an explicit OK continues.
            if (!modalDialog.ShowDialog().GetValueOrDefault()) return;


            // ConfigName is assigned first so that UpdateChannelNameAsync validates the dialog's
            // name. On a duplicate or invalid name it writes the last valid name back.
            if (vm.PipelineName != ConfigName)
            {
                ConfigName = vm.PipelineName;
                await UpdateChannelNameAsync(null);
            }


            var tileViewModel = GetTileViewModel(DeployTileTag);

            CurrentTileTag = tileViewModel.Tag;
            TileCompleteChecker();

            await UpdateChannelAsync();

            // Runs only after the update command has been executed, so the deployed settings are
            // pushed before they are cleared.
            ResetAfterDeploy();
        }

        private void ResetAfterDeploy()
        {
            ResetToNewConfiguration();
        }

        /// <summary>
        /// Clears the entire view model back to default state for a new configuration.
        /// Assigns a new unique name and clears all config data (printer, field maps, files).
        /// </summary>
        internal void ResetToNewConfiguration()
        {
            // The pipeline config is replaced, but _config keeps its identity and is emptied in
            // place, so other references to the same object see the cleared values.
            _dpConfig = new DataPipelineConfig();

            var appVm = DataPipelineApp.Current?._appViewModel;
            // Falls back to "Configuration 1" when no app view model is reachable, and that
            // fallback is not checked against existing names.
            string newName = appVm?.GenerateUniqueConfigName() ?? "Configuration 1";

            // Generate fresh shortId + initial revert-target.
            _configShortId = DataPipelinePathHelper.GenerateShortId();
            _lastValidConfigName = newName;

            _config.ChannelConfig.FieldMap.Clear();
            _config.ChannelConfig.TemplateOverrideFieldMaps.Clear();
            _config.ChannelConfig.InputSampleFile = string.Empty;
            _config.ChannelConfig.InputSamplePath = string.Empty;
            _config.ChannelConfig.TemplateFile = string.Empty;
            _config.ChannelConfig.TemplatePath = string.Empty;
            _config.ChannelConfig.TemplateColumnName = string.Empty;
            _config.ChannelConfig.PrinterColumnName = string.Empty;
            _config.ChannelConfig.LabelCountColumnName = string.Empty;
            _config.ChannelConfig.PrinterName = string.Empty;
            _config.ChannelConfig.PrinterFriendlyName = string.Empty;
            _config.ChannelConfig.PortNumber = string.Empty;
            _config.ChannelConfig.IPAddress = string.Empty;
            _config.ChannelConfig.WatchFolderPath = string.Empty;
            _config.ChannelConfig.WatchFileFilter = string.Empty;
            _config.ChannelConfig.IsEnabled = false;
            _config.ChannelConfig.IsPartiallyConfigured = false;
            (_config.ChannelConfig as SimpleChannels.ChannelConfigBase).ChannelGuid = Guid.Empty;

            // Parent display state is cleared to match the config, and both configured flags
            // become false. ConfigName is assigned after this, so its notification follows the
            // cleared data.
            _parent.PrinterName = string.Empty;
            _parent.TemplateFileName = string.Empty;
            _parent.TemplateFilePath = string.Empty;
            _parent.SampleFilePath = string.Empty;
            _parent.SampleFileName = string.Empty;
            _parent.WatchFolderPath = string.Empty;
            _parent.WatchFolderName = string.Empty;
            _parent.IPAddress = string.Empty;
            _parent.PortNumber = string.Empty;
            _parent.IsConfigured = false;
            _parent.IsPartiallyConfigured = false;

            ConfigName = newName;

            ResetTiles();
        }


        /// <summary>
        /// Validates and applies a rename, checking in this order. An empty name reverts. A name
        /// that is empty after DataPipelinePathHelper.SanitizeDisplayName reverts. A
        /// case-insensitive match with another ShortId's display name reverts and shows a message.
        /// Otherwise the name is accepted, an existing config file is renamed, and the channel
        /// update runs.
        /// </summary>
        private async Task UpdateChannelNameAsync(object parameter)
        {
            // The name is trimmed before the checks, so " Labels " is validated and stored as the
            // revert target "Labels". ConfigName itself keeps the untrimmed text unless a revert
            // rewrites it.
            string newDisplayName = ConfigName?.Trim() ?? string.Empty;

            // Find this config's current entry among the saved configurations.
            var savedConfigs = DataPipelineApp.Current?._appViewModel?.SavedConfigurations;
            // The revert target prefers _lastValidConfigName and falls back to the saved entry
            // with this ShortId only when that is blank. When both are missing, the reverting
            // branches leave the current text as it is.
            string lastSaved = !string.IsNullOrWhiteSpace(_lastValidConfigName)
                ? _lastValidConfigName
                : savedConfigs?.FirstOrDefault(e =>
                    string.Equals(e.ShortId, _configShortId, StringComparison.OrdinalIgnoreCase))?.DisplayName;

            // Empty → revert.
            if (string.IsNullOrWhiteSpace(newDisplayName))
            {
                if (!string.IsNullOrWhiteSpace(lastSaved))
                    ConfigName = lastSaved;
                return;
            }

            // Sanity-check post-sanitization.
            if (string.IsNullOrWhiteSpace(DataPipelinePathHelper.SanitizeDisplayName(newDisplayName)))
            {
                if (!string.IsNullOrWhiteSpace(lastSaved))
                    ConfigName = lastSaved;

                return;
            }

            // Duplicate check (case-insensitive, excluding ourselves).
            bool dup = savedConfigs?.Any(e =>
                !string.Equals(e.ShortId, _configShortId, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(e.DisplayName, newDisplayName, StringComparison.OrdinalIgnoreCase))
                    ?? false;

            if (dup)
            {
                if (!string.IsNullOrWhiteSpace(lastSaved))
                    ConfigName = lastSaved;

                DataPipelineApp.Current?.MessageService?.ShowMessage(null,
                    string.Format(Properties.Resources.SavedConfig_DuplicateName_Message,
                                  newDisplayName));
                return;
            }

            // Accept the rename.
            _lastValidConfigName = newDisplayName;

            // File rename — only if this config already has a config file on disk.
            string currentFilePath = null;
            string configDir = DataPipelinePathHelper.GetConfigDirectory();
            if (Directory.Exists(configDir))
            {
                // The file is located by the shortId suffix alone, so it is found even though its
                // name still carries the old display name. If several files match, the first one
                // returned is used.
                currentFilePath = Directory.GetFiles(configDir, "*_" + _configShortId + ".xml").FirstOrDefault();
                if (currentFilePath != null)
                {
                    string newPath = DataPipelinePathHelper.GetConfigFilePath(newDisplayName, _configShortId);
                    // The move is skipped when the paths differ only in case, so renaming "labels"
                    // to "Labels" leaves the file name's casing unchanged.
                    if (!string.Equals(currentFilePath, newPath, StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            File.Move(currentFilePath, newPath);
                            currentFilePath = newPath;
                            _dpConfig.MapFields.ChannelConfigFilePath = newPath;
                        }
                        catch (Exception ex)
                        {
                            // A failed move undoes the rename in memory: the last saved name, or
                            // the new name when none exists, is restored and no channel update
                            // runs.
                            ProxyLogger.Instance.Error(
                                "UpdateChannelNameAsync: failed to rename config file.", ex);

                            // Revert on FS failure.
                            _lastValidConfigName = lastSaved ?? newDisplayName;
                            ConfigName = _lastValidConfigName;
                            return;
                        }
                    }
                }
            }

            // Only persist if the channel is (partially) configured or its file already exists.
            if (!_parent.IsConfigured && !_parent.IsPartiallyConfigured && currentFilePath == null)
                return;

            // Ensure WatchFileFilter is valid before update.
            EnsureChannelConfigDefaults();
            await UpdateChannelAsync();
        }

        /// <summary>
        /// Ensures ChannelConfig has valid defaults for all fields that must not be null/empty
        /// before calling UpdateChannelCommand.
        /// </summary>
        private void EnsureChannelConfigDefaults()
        {
            // An empty filter becomes "*.", which LoadFromConfig's Replace("*.", "") turns back
            // into an empty extension, so the watch tile still reads as incomplete after a reload.
            if (string.IsNullOrEmpty(_config.ChannelConfig.WatchFileFilter))
                _config.ChannelConfig.WatchFileFilter = "*.";

            if (_config.ChannelConfig.WatchFolderPath == null)
                _config.ChannelConfig.WatchFolderPath = string.Empty;

            // IPAddress may be null — ensure it's at least empty string
            if (string.IsNullOrEmpty(_config?.ChannelConfig?.IPAddress))
                _config.ChannelConfig.IPAddress = string.Empty;

            // PortNumber may be null — ensure it's at least empty string
            if (string.IsNullOrEmpty(_config.ChannelConfig.PortNumber))
                _config.ChannelConfig.PortNumber = string.Empty;
        }

        /// <summary>
        /// Holds the mapping dialog's view model while ConfigureDataFields runs. It is disposed and
        /// set to null both on cancel and after a completed save.
        /// </summary>
        public EditMappingsViewModel EditMappingsVm { get; set; }

        /// <summary>
        /// Opens the mapping editor on the shared config with multi-template options. On OK it
        /// records analytics, copies maps, sample and template locations, column names and adapter
        /// settings into ChannelConfig, refreshes template paths and the mapping tile, runs the
        /// check and update, and records the config file path when that file exists.
        /// </summary>
        private async Task ConfigureDataFields()
        {
            EditMappingsVm = new EditMappingsViewModel(_config, _parent.EnableTemplateOverrideByRow, null, false, TemplateOverrideMode.ExplicitListOnly, DefaultTemplateSelectionMode.HighestMappedFieldsCount);
            var vm = EditMappingsVm; // alias for short code. Existing code references `vm`

            var editMappings = new EditMappingsView(vm);

            var modalDialog = ModalDialogHelper.CreateDialog(editMappings);
            modalDialog.Title = Properties.Resources.EditMappingsDialogTitle;
            var result = modalDialog.ShowDialog();
            // On cancel the config is left unchanged. The view model is disposed, references are
            // dropped, the dialog content is cleared and a full garbage collection is forced, all
            // inside a wait state.
            if ((result == null) || (result.Value == false))
            {
                using (WaitStateManager.StartWaitState())
                {
                    EditMappingsVm.Dispose();
                    EditMappingsVm = null;

                    vm = null;
                    editMappings = null;

                    modalDialog.ClearContent();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
                return;
            }

            modalDialog.ClearContent();

            // EditMappingsVm is refreshed from the view, while vm still refers to the instance
            // passed to the view's constructor. The code below reads both.
            EditMappingsVm = editMappings.ViewModel;

            var analyticsService = BWServiceLocator.Current.GetAnalyticsService();
            if (analyticsService != null)
            {
                if (EditMappingsVm.SelectedDelimiter == DataMapping.DelimiterOption.UserDefined)
                {
                    analyticsService.TrackEvent("Mapping. Delimiter used", EditMappingsVm.UserDefinedDelimiter);
                }
                else
                {
                    analyticsService.TrackEvent("Mapping. Delimiter used", EditMappingsVm.SelectedDelimiter.ToString());
                }

                if (EditMappingsVm.SelectedEncapsulator == EncapsulatorOption.Auto)
                {
                    analyticsService.TrackEvent("Mapping. Encapsulation used", "Auto");
                }
                else if (EditMappingsVm.CalculatedEncapsulator.HasValue)
                {
                    analyticsService.TrackEvent("Mapping. Encapsulation used", EditMappingsVm.CalculatedEncapsulator.Value.ToString());
                }
                else
                {
                    analyticsService.TrackEvent("Mapping. Encapsulation used", "unknown encapsulator");
                }

                // Only control mappings with a data column count, matched by their resource field
                // names. The following branches report both, neither, or exactly one of the two
                // controls.
                var printerNameControlFieldSet = EditMappingsVm.ControlVariableMappings.Where(x => x.DataColumn != null).FirstOrDefault(y => y.TemplateFieldName == Properties.Resources.EditMappingsControlVariablePrinterName);
                var labelCopiesControlFieldSet = EditMappingsVm.ControlVariableMappings.Where(x => x.DataColumn != null).FirstOrDefault(y => y.TemplateFieldName == Properties.Resources.EditMappingsControlVariableLabelCopies);
                if (printerNameControlFieldSet != null && labelCopiesControlFieldSet != null)
                {
                    analyticsService.TrackEvent("Mapping. Optional control fields", "Both controls");
                }
                else if (printerNameControlFieldSet == null && labelCopiesControlFieldSet == null)
                {
                    analyticsService.TrackEvent("Mapping. Optional control fields", "Neither control");
                }
                else if (printerNameControlFieldSet != null)
                {
                    analyticsService.TrackEvent("Mapping. Optional control fields", "Printer Name");
                }
                else if (labelCopiesControlFieldSet != null)
                {
                    analyticsService.TrackEvent("Mapping. Optional control fields", "Label Copies");
                }

                var mappedFieldsCount = EditMappingsVm.Mappings.Where(x => x.DataColumn != null).Count();
                // Mapped fields are grouped by data column index, and any column used by two or
                // more fields sets the flag. If fields A and B both map column 2, the flag is
                // true. Unmapped fields have a null key and are excluded.
                var manyToOneDataModelsFlag = EditMappingsVm.Mappings.GroupBy(x => x.DataColumn?.Index).Where(g => g.Key != null && g.Count() > 1).Count() >= 1;

                if (manyToOneDataModelsFlag)
                {
                    analyticsService.TrackEvent("Mapping. Object mapping", $"Number of Objects mapped {mappedFieldsCount}, Multiple objects {manyToOneDataModelsFlag}");
                }
                else
                {
                    analyticsService.TrackEvent("Mapping. Object mapping", $"Number of Objects mapped {mappedFieldsCount}, Multiple objects {manyToOneDataModelsFlag}");
                }
            }

            // The dialog's results replace both field maps wholesale.
            _config.ChannelConfig.FieldMap = editMappings.Results.Map;
            _config.ChannelConfig.TemplateOverrideFieldMaps = editMappings.Results.TemplateOverrideFieldMaps;

            // The sample path is split into file name and folder, so C:\data\orders.csv gives
            // "orders.csv" and "C:\data".
            _config.ChannelConfig.InputSampleFile = Path.GetFileName(vm.SampleFileFullPath);
            _config.ChannelConfig.InputSamplePath = Path.GetDirectoryName(vm.SampleFileFullPath);

            _parent.UseMultipleTemplates = vm.UseMultipleTemplates;

            // Template values change only when the dialog has a template path. Otherwise the
            // earlier template values remain.
            if (!string.IsNullOrEmpty(vm.TemplateFilePath))
            {
                _parent.TemplateFileName = vm.TemplateFileName;
                _parent.TemplateFilePath = Path.GetDirectoryName(vm.TemplateFilePath);

                _config.ChannelConfig.TemplateFile = Path.GetFileName(vm.TemplateFileName);
                _config.ChannelConfig.TemplatePath = Path.GetDirectoryName(vm.TemplateFilePath);

                var templTrackingAnalyticsService = BWServiceLocator.Current.GetAnalyticsService();
                templTrackingAnalyticsService?.TrackEvent("Template. Type used", Path.GetExtension(vm.TemplateFileName));

            }

            _config.ChannelConfig.LabelCountColumnName = vm.LabelCountColumnName;
            _config.ChannelConfig.PrinterColumnName = vm.PrinterColumnName;
            _config.ChannelConfig.TemplateColumnName = vm.TemplateColumnName;
            _config.ChannelConfig.UseSelectedTemplateList = vm.UseSelectedTemplatesOverrideList;

            //Set adapter settings
            if (vm.IsExcelFile(vm.SampleFileFullPath))
            {
                _config.ChannelConfig.ExcelAdapterSettings = new TORVOVO.CommonData.AdvancedExcelDataReaderAdapter { DatabaseFile = vm.SampleFileFullPath, IsFirstRowHeader = vm.IsFirstRowHeader };
                _config.ChannelConfig.ExcelAdapterSettings.DatabaseFile = vm.SampleFileFullPath;
                _config.ChannelConfig.ExcelAdapterSettings.IsFirstRowHeader = vm.IsFirstRowHeader;
            }
            else if (vm.IsTextFile(vm.SampleFileFullPath))
            {
                _config.ChannelConfig.AdapterSettings = new TextDelimitedAdapterSettings
                {
                    Delimiter = vm.CalculatedDelimiter,
                    HasHeaderRow = vm.IsFirstRowHeader,
                    Encapsulator = vm.CalculatedEncapsulator
                };
            }

            // Populate the data pipeline config with the template paths
            _dpConfig.MapFields.TemplateFilePaths = this.GetConfiguredTemplatePaths(vm);

            var tileViewModel = GetTileViewModel(DataFieldsTileTag);
            // Taken after the map was replaced. It is shown only when no template column is set,
            // so 5 entries give "5 " plus the resource text.
            var fieldMappingCount = _config.ChannelConfig.FieldMap.Count; // save original database field map count

            tileViewModel.Description = !string.IsNullOrEmpty(_config.ChannelConfig.TemplateColumnName)
                    ? Properties.Resources.SetupTile_MultipleTemplatesMapped
                : string.Format("{0} " + Properties.Resources.NumberOfFieldsMappedText, fieldMappingCount);

            // Only offer "Edit mappings" when the current mappings are non-template ones
            if (tileViewModel is MappingsTileViewModel mappingsTileVm)
                mappingsTileVm.EnableMappingsHyperlink = string.IsNullOrEmpty(_config.ChannelConfig.TemplateColumnName);

            // Completion check before the update, in the same order as the other tiles.
            CurrentTileTag = tileViewModel.Tag;
            TileCompleteChecker();

            await UpdateChannelAsync();

            // Resolve the actual on-disk config filename and update ChannelConfigFilePath
            // (files are named {name}_{NNNNNNNN}.xml — append shortId when looking up)
            string configName = DataPipelinePathHelper.GetConfigFilePath(ConfigName, _configShortId);
            // ChannelConfigFilePath is set only when a file built from the current name and
            // shortId exists after the update. Otherwise the earlier value stays.
            if (File.Exists(configName))
            {
                _dpConfig.MapFields.ChannelConfigFilePath = configName;
            }

            await Task.Delay(0);

            // Releases the mapping view model and forces a full collection inside a wait state,
            // the same cleanup the cancel path performs.
            using (WaitStateManager.StartWaitState())
            {
                EditMappingsVm.Dispose();
                EditMappingsVm = null;

                vm = null;
                editMappings = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }


        /// <summary>
        /// Gets the configured template paths for the each of the following select template strategies:
        /// 1. Default Template only
        /// 2. Select Template only
        /// 3. Default Template + Select Template 
        /// </summary>
        /// <param name="vm">The edit mappings view model</param>
        /// <returns></returns>
        private List<string> GetConfiguredTemplatePaths(EditMappingsViewModel vm)
        {
            // Three strategies, chosen by the dialog's flags. A single template gives its path if
            // set. Multiple templates with the override list give every non-empty override path.
            // Multiple templates without the list give the default template plus every file
            // matching '*.BWT' in its folder.
            List<string> filePaths = new List<string>();
            if (!vm.UseMultipleTemplates)
            {
                if (!string.IsNullOrEmpty(vm.TemplateFilePath))
                {
                    filePaths.Add(vm.TemplateFilePath);
                }
            }
            // Select Template strategy - use override list
            else if (vm.UseMultipleTemplates && vm.UseSelectedTemplatesOverrideList)
            {
                if (vm.TemplateOverrideModels != null)
                {
                    var uniquePaths = vm.TemplateOverrideModels
                        .Select(model => model.TemplateOverrideFilePath)
                        .Where(path => !string.IsNullOrEmpty(path));
                    filePaths.AddRange(uniquePaths);
                }
            }

            // Default strategy - add all files from the template directory
            else if (vm.UseMultipleTemplates && !vm.UseSelectedTemplatesOverrideList)
            {
                if (!string.IsNullOrEmpty(vm.TemplateFilePath))
                {
                    // Always include the default template file
                    filePaths.Add(vm.TemplateFilePath);

                    // Add all other files from the directory
                    string templateDirectory = Path.GetDirectoryName(vm.TemplateFilePath);
                    // A missing or empty folder yields the default template alone.
                    if (!string.IsNullOrEmpty(templateDirectory) && Directory.Exists(templateDirectory))
                    {
                        var allFiles = Directory.GetFiles(templateDirectory, "*.BWT");
                        filePaths.AddRange(allFiles);
                    }
                }
            }

            // Distinct uses the default case-sensitive string comparison, so it drops the default
            // template from the folder scan only when both paths match exactly.
            return filePaths.Distinct().ToList();
        }

        /// <summary>
        /// Judges configuration from every tile except the deploy tile. All Completed means
        /// configured and enabled, some Completed means partially configured, and none means
        /// neither. With watch Completed and mappings Pending, the result is partial.
        /// HasEverStarted is cleared on both the parent and the config on every call.
        /// </summary>
        private void IsChannelConfigured(IEnumerable<TileViewModel> tiles)
        {
            IEnumerable<TileViewModel> filteredTiles = tiles.Where(t => t.Tag != DeployTileTag);

            bool isChannelConfigured = filteredTiles.All(t => t.State == TileState.Completed);
            bool isChannelPartiallyConfigured = filteredTiles.Any(t => t.State == TileState.Completed);

            _parent.IsConfigured = isChannelConfigured;
            _config.ChannelConfig.IsEnabled = isChannelConfigured;

            // Non-short-circuit & on two bools gives the same result as &&: partial only when not
            // fully configured.
            _parent.IsPartiallyConfigured = !isChannelConfigured & isChannelPartiallyConfigured;
            _config.ChannelConfig.IsPartiallyConfigured = !isChannelConfigured & isChannelPartiallyConfigured;
            _parent.HasEverStarted = false;
            _config.ChannelConfig.HasEverStarted = false;
        }

        private async Task UpdateChannelAsync()
        {
            // The name and flags are written before CanExecute is checked, so they stay updated in
            // ChannelConfig even when the command cannot run.
            _config.ChannelConfig.ChannelName = ChannelName;
            IsChannelConfigured(_basicSetupTiles);

            //NOTE The ChannelConfig is pulled from the ChannelViewModel.Config 
            if (!_parent.UpdateChannelCommand.CanExecute())
            {
                return;
            }

            await _parent.UpdateChannelCommand.Execute();
        }

        /// <summary>
        /// These four properties forward commands: the first two come from the parent instance, the
        /// last two from static members of ChannelViewModel. Each returns null when its source is
        /// null.
        /// </summary>
        public DelegateCommand ClearChannelCommand
        {
            get
            {
                DelegateCommand result = null;
                if (_parent.ClearChannelCommand != null)
                {
                    result = _parent.ClearChannelCommand;
                }
                return result;
            }
        }

        public DelegateCommand ClearChannelFromTrashCommand
        {
            get
            {
                DelegateCommand result = null;
                if (_parent.ClearChannelFromTrashCommand != null)
                {
                    result = _parent.ClearChannelFromTrashCommand;
                }
                return result;
            }
        }

        public DelegateCommand OpenHelpTopicCommandExecute
        {
            get
            {
                DelegateCommand result = null;
                if (ChannelViewModel.OpenHelpTopicCommand != null)
                {
                    result = ChannelViewModel.OpenHelpTopicCommand;
                }
                return result;
            }
        }

        public DelegateCommand OpenWindowsServicesCommandExecute
        {
            get
            {
                DelegateCommand result = null;
                if (ChannelViewModel.OpenWindowsServicesCommand != null)
                {
                    result = ChannelViewModel.OpenWindowsServicesCommand;
                }
                return result;
            }
        }

        /// <summary>
        /// Rebuilds all view state from a saved config: Config and naming state are replaced, every
        /// tile's description and state is recomputed, and values are mirrored into parent
        /// properties and _dpConfig. The config file is looked up by name and shortId, and template
        /// paths are rebuilt from files that exist. It reads tiles by tag, so it needs a
        /// constructed instance.
        /// </summary>
        public void LoadFromConfig(ChannelConfigExDto config, string configName, string shortId)
        {
            Config = config;
            ConfigName = configName;
            _configShortId = shortId ?? string.Empty;
            _lastValidConfigName = configName ?? string.Empty;

            // Update WatchFolder tile
            TooltipTileViewModel watchTile = GetTileViewModel(WatchTileTag) as TooltipTileViewModel;
            // "*.csv".Replace("*.", "") gives "csv", while "*." or null gives nothing, so those
            // count as no extension. anyWatchConfig needs a printer or an extension, and
            // watchComplete needs both.
            bool anyWatchConfig = !string.IsNullOrEmpty(_config.ChannelConfig.PrinterName) ||
                                  !string.IsNullOrWhiteSpace(_config.ChannelConfig.WatchFileFilter?.Replace("*.", ""));
            bool watchComplete = !string.IsNullOrEmpty(_config.ChannelConfig.PrinterName) &&
                                 !string.IsNullOrWhiteSpace(_config.ChannelConfig.WatchFileFilter?.Replace("*.", ""));

            if (anyWatchConfig)
            {
                watchTile.Description = _parent.GetNetworkConfigurationDescription(
                    _config.ChannelConfig.PrinterFriendlyName,
                    _config.ChannelConfig.PortNumber,
                    _config.ChannelConfig.WatchFileFilter,
                    true);
                watchTile.ToolTipText = _parent.GetNetworkConfigurationDescription(
                    _config.ChannelConfig.PrinterFriendlyName,
                    _config.ChannelConfig.PortNumber,
                    _config.ChannelConfig.WatchFileFilter,
                    false);
            }
            else
            {
                watchTile.Description = Properties.Resources.SetupTile_WatchSetup_DefaultDescription;
            }
            watchTile.State = watchComplete ? TileState.Completed : TileState.Active;

            // Update DataFields (Map Fields) tile
            TileViewModel dataFieldsTile = GetTileViewModel(DataFieldsTileTag);
            bool hasFieldMappings = _config.ChannelConfig.FieldMap.Count != 0 ||
                                    _config.ChannelConfig.TemplateOverrideFieldMaps.Count != 0;

            if (hasFieldMappings)
            {
                dataFieldsTile.Description = !string.IsNullOrEmpty(_config.ChannelConfig.TemplateColumnName)
                    ? Properties.Resources.SetupTile_MultipleTemplatesMapped
                    : string.Format("{0} " + Properties.Resources.NumberOfFieldsMappedText, _config.ChannelConfig.FieldMap.Count);

                dataFieldsTile.State = TileState.Completed;
            }
            else
            {
                dataFieldsTile.Description = Properties.Resources.SetupTile_DataFields_DefaultDescription;
                // Without mappings, the mapping tile is Active only when watch setup is complete,
                // otherwise Pending.
                dataFieldsTile.State = watchComplete ? TileState.Active : TileState.Pending;
            }

            // Only offer "Edit mappings" when the current mappings are non-template ones
            if (dataFieldsTile is MappingsTileViewModel mappingsTileVm)
                mappingsTileVm.EnableMappingsHyperlink = string.IsNullOrEmpty(_config.ChannelConfig.TemplateColumnName);

            // Update Select Printer tile (last tile)
            TileViewModel selectPrinterTile = GetTileViewModel(DeployTileTag);
            // On load the deploy tile always shows its default text and is set Active when
            // mappings exist, otherwise Pending.
            selectPrinterTile.Description = Properties.Resources.SetupTile_SelectPrinter_DefaultDescription;
            selectPrinterTile.State = hasFieldMappings ? TileState.Active : TileState.Pending;

            // Update data Model bindings
            PrinterName = _config.ChannelConfig.PrinterName;
            TemplateFileName = _config.ChannelConfig.TemplateFile;
            // Null parts become empty strings because Path.Combine throws on null arguments. With
            // no template the result is an empty string.
            TemplateFilePath = Path.Combine(_config.ChannelConfig.TemplatePath ?? "", _config.ChannelConfig.TemplateFile ?? "");
            IPAddress = _config.ChannelConfig.IPAddress;
            PortNumber = _config.ChannelConfig.PortNumber;
            // WatchSetup is refilled from ChannelConfig so that TileCompleteChecker and the watch
            // setup dialog see the loaded values, with "*.csv" becoming "csv".
            _dpConfig.WatchSetup.FileExtension = _config.ChannelConfig.WatchFileFilter?.Replace("*.", "") ?? string.Empty;
            _dpConfig.WatchSetup.PortNumber = _config.ChannelConfig.PortNumber;
            _dpConfig.WatchSetup.PrinterName = _config.ChannelConfig.PrinterName;
            _dpConfig.WatchSetup.PrinterFriendlyName = _config.ChannelConfig.PrinterFriendlyName;
            _dpConfig.ConfigGuid = _config.ChannelConfig.ChannelGuid;

            // Set ConfigFilePath if Config file actually exists (files are named {name}_{NNNNNNNN}.xml)
            string configFilePath = DataPipelinePathHelper.FindConfigFilePath(configName, shortId);
            // The path is stored only when the file exists. Otherwise any earlier value in
            // MapFields stays.
            if (File.Exists(configFilePath))
            {
                _dpConfig.MapFields.ChannelConfigFilePath = configFilePath;
            }

            // Repopulate the data pipeline config with the template paths
            var templatePaths = new List<string>();

            // Add the default template file path
            if (!string.IsNullOrEmpty(_config.ChannelConfig.TemplatePath) && !string.IsNullOrEmpty(_config.ChannelConfig.TemplateFile))
            {
                // The default template is added first, and only if the file exists.
                string defaultTemplatePath = Path.Combine(_config.ChannelConfig.TemplatePath, _config.ChannelConfig.TemplateFile);
                // Ensure the default template file exists
                if (File.Exists(defaultTemplatePath))
                {
                    templatePaths.Add(defaultTemplatePath);
                }
            }

            // Override list strategy - add override template paths
            if (_config.ChannelConfig.UseSelectedTemplateList)
            {
                var overrideMap = _config.ChannelConfig.TemplateOverrideFieldMaps?.TemplateOverrideMappings;
                if (overrideMap != null)
                {
                    foreach (var templatePath in overrideMap.Keys)
                    {
                        // Only existing files are added, and duplicates are skipped
                        // case-insensitively, so C:\T\Label and c:\t\LABEL appear once.
                        if (File.Exists(templatePath) && !templatePaths.Contains(templatePath, StringComparer.OrdinalIgnoreCase))
                            templatePaths.Add(templatePath);
                    }
                }
            }


            _dpConfig.MapFields.TemplateFilePaths = templatePaths;

            // TileCompleteChecker acts on whatever CurrentTileTag was last set to. The flags are
            // then recomputed from the loaded tile states, and no channel update is executed here.
            TileCompleteChecker();
            IsChannelConfigured(_basicSetupTiles);
        }

    }
}
