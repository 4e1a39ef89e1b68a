/*
 * Bindable state for one channel slot. Assigning the Model copies the channel config into display
 * properties and passes it on to the owned ChannelSetupViewModel. State is computed from the
 * configured, partially configured, ever-started and running flags plus model errors. Commands
 * save the config to a markup file or reset the slot to defaults while keeping its id. Each save
 * or clear sets IsStateChanging for its duration, and that property re-raises command
 * availability.
 */
using TORVOVO.DataPipeline.App.ChannelSetup;
using TORVOVO.DataPipeline.App.CommonInput;
using TORVOVO.DataPipeline.App.Configuration;
using TORVOVO.DataPipeline.App.ErrorManagement;
using TORVOVO.DataPipeline.App.Mvvm;
using TORVOVO.DataPipeline.App.Mvvm.Prism5;
using TORVOVO.DataPipeline.App.Properties;
using Resources = TORVOVO.DataPipeline.App.Properties.Resources;
using TORVOVO.DataPipeline.App.Services;
using TORVOVO.DataPipeline.App.ShareSetup;
using PrintEngine.LabelPartsDB;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace TORVOVO.DataPipeline.App.Channels
{
    public class ChannelViewModel : ViewModel
    {
        /// <summary>
        /// Built in the constructor with this view model and the first model; every later Model
        /// assignment also pushes the config into it.
        /// </summary>
        private readonly ChannelSetupViewModel _channelSetup;
        private readonly ChannelService _channelSvc;
        public WatchFolderSettingsViewModel _watchFolderSettingsViewModel;
        /// <summary>
        /// Writing this field directly skips the fan-out done by the Model setter.
        /// </summary>
        public ChannelConfigExDto _model;
        private ChannelViewModel _next;
        private bool _isPartiallyConfigured;
        private bool _hasEverStarted;
        private bool _isConfigured;
        private bool _isRunning;
        private bool _isStateChanging;
        private bool _isEditable;
        private bool _useMultipleTemplates;
        private string _name;
        private string _printerName;
        private string _templateFilePath;
        private string _templateFileName;
        private string _sampleFilePath;
        private string _sampleFileName;
        private string _watchFolderPath;
        private string _watchFolderName;
        private string _ipAddress;
        private string _portNumber;
        private string _channelStatusTitle;
        private string _channelStatusDescription;
        private SolriVia.EPlanSampleCategory _ePlanSampleCategory;
        private SolriVia.DefinitionOption _selectedDefinitionOption;
        /// <summary>
        /// ChannelNumber is derived from this value and is only set through the ChannelID setter.
        /// </summary>
        private uint _channelID;
        private uint _channelNumber;
        private readonly ObservableCollection<string> _modelErrors;
        /// <summary>
        /// Truncation limits used by the display overload of GetNetworkConfigurationDescription; an
        /// ellipsis is appended after cutting.
        /// </summary>
        private const int PrinterBaseNameMaxLength = 18;
        private const int PrinterBracketMaxLength = 14;

        /// <summary>
        /// The model is assigned before _channelSetup exists, so that first assignment skips
        /// pushing the config; the setup receives the model through its own constructor instead.
        /// </summary>
        public ChannelViewModel(ChannelService channelSvc, ChannelConfigExDto model)
        {
            _modelErrors = new ObservableCollection<string>();
            ClearChannelCommand = DelegateCommand.FromAsyncHandler(ClearChannelAsync, CanClearChannel);
            ClearChannelFromTrashCommand = DelegateCommand.FromAsyncHandler(ClearChannelFromTrashCommandAsync, CanClearChannel);
            // These two commands are static, so each new instance replaces them with commands
            // bound to itself.
            OpenWindowsServicesCommand = DelegateCommand.FromAsyncHandler(OpenWindowsServicesCommandExecute);
            OpenHelpTopicCommand = DelegateCommand.FromAsyncHandler(OpenHelpTopicCommandExecute);
            UpdateChannelCommand = DelegateCommand.FromAsyncHandler(UpdateCurrentChannelAsync, CanUpdateChannel);

            _channelSvc = channelSvc;
            // Throws ArgumentNullException for a null model, before any other state is set.
            Model = model;

            // Sets the field directly, bypassing the IsEditable setter that forces true for
            // configured channels.
            _isEditable = false;

            ChannelID = model.ChannelConfig.ChannelId;

            this._channelSetup = new ChannelSetupViewModel(this, model);
            // Runs only once the setup exists and holds a reference back to this view model.
            this._channelSetup.OnStartUpChecker();
        }

        #region Commands

        public DelegateCommand UpdateChannelCommand { get; private set; }

        public DelegateCommand StartChannelCommand { get; private set; }

        public DelegateCommand StopChannelCommand { get; private set; }

        public DelegateCommand ClearChannelCommand { get; private set; }

        public DelegateCommand ClearChannelFromTrashCommand { get; private set; }

        public static DelegateCommand OpenWindowsServicesCommand { get; private set; }

        public static DelegateCommand OpenHelpTopicCommand { get; private set; }

        #endregion Commands

        /// <summary>
        /// Setting the Model fans its values out to the bound properties, in order, and then hands
        /// the config to the setup when one exists.
        /// </summary>
        private ChannelConfigExDto Model
        {
            get => _model;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                _model = value;
                // An empty or null channel name shows the default channel name.
                Name = string.IsNullOrEmpty(value.ChannelConfig.ChannelName) ? Resources.DefaultChannelName : value.ChannelConfig.ChannelName;

                WatchFolderPath = value.ChannelConfig.WatchFolderPath;
                // The folder name comes from the last path segment with any extension removed, so
                // a folder ending in "in.box" shows as "in".
                WatchFolderName = System.IO.Path.GetFileNameWithoutExtension(WatchFolderPath);

                // A non-empty template column name means templates are chosen per row; the
                // TemplateFileName getter then returns the multiple-templates text.
                UseMultipleTemplates = !string.IsNullOrEmpty(value.ChannelConfig.TemplateColumnName);
                TemplateFileName = value.ChannelConfig.TemplateFile;
                // Path.Combine throws ArgumentNullException if either part is null.
                TemplateFilePath = System.IO.Path.Combine(
                    value.ChannelConfig.TemplatePath,
                    value.ChannelConfig.TemplateFile);

                SampleFilePath = System.IO.Path.Combine(
                    value.ChannelConfig.InputSamplePath,
                    value.ChannelConfig.InputSampleFile);

                PrinterName = value.ChannelConfig.PrinterName;

                IPAddress = value.ChannelConfig.IPAddress;
                PortNumber = value.ChannelConfig.PortNumber;

                IsConfigured = value.IsConfigured;
                IsPartiallyConfigured = value.ChannelConfig.IsPartiallyConfigured;
                HasEverStarted = value.ChannelConfig.HasEverStarted;
                // SelectedDefinitionOption is not set by this setter, so the title uses its
                // current value, which is the enum's default on the first assignment.
                ChannelStatusTitle = SelectedDefinitionOption == SolriVia.DefinitionOption.IPAddress ? Resources.SetupTile_Definition_IPAddress : Resources.SetupTile_Definition_WatchFolder;
                ChannelStatusDescription = SelectedDefinitionOption == SolriVia.DefinitionOption.IPAddress ? GetNetworkConfigurationDescription(IPAddress, PortNumber) : WatchFolderName; // for WatchFolder, any type will show folder name.

                // Null only during the constructor's first assignment.
                if (_channelSetup != null)
                {
                    _channelSetup.Config = value;
                }
            }
        }

        /// <summary>
        /// Joins address and port with " : "; an address A and port 9100 give "A : 9100".
        /// </summary>
        internal string GetNetworkConfigurationDescription(string IPAddress, string PortNumber)
        {
            return IPAddress + " : " + PortNumber;
        }

        /// <summary>
        /// Builds a multi-line description with a printer line and an extension line, plus a port
        /// line when a port is given. Blank inputs show the not-set text.
        /// </summary>
        internal string GetNetworkConfigurationDescription(string printerNameWithIndex, string portNumber, string fileExtension, bool truncate = false)
        {
            // Strips the wildcard prefix, so "*.csv" becomes "csv"; a null extension becomes empty
            // and then shows as not set.
            string watchExt = fileExtension?.Replace("*.", "") ?? string.Empty;
            string watchExtDisplay = !string.IsNullOrWhiteSpace(watchExt) ? watchExt : Resources.WatchSetup_NotSet;

            string printerDisplay;
            if (string.IsNullOrWhiteSpace(printerNameWithIndex))
            {
                printerDisplay = Resources.WatchSetup_NotSet;
            }
            else
            {
                // A " [" marks a bracketed suffix; the base name and the suffix are shortened
                // separately and shown on two lines.
                int bracketIndex = printerNameWithIndex.IndexOf(" [");
                if (bracketIndex < 0)
                {
                    // Printer name without a bracket suffix (not on a shared printer)
                    printerDisplay = truncate && printerNameWithIndex.Length > PrinterBaseNameMaxLength
                        ? printerNameWithIndex.Substring(0, PrinterBaseNameMaxLength) + "…"
                        : printerNameWithIndex;
                }
                else
                {
                    // Printer name (on a shared printer)
                    string basePart = printerNameWithIndex.Substring(0, bracketIndex);
                    // Starts one past the index, so the leading space is dropped and the part
                    // begins with "[".
                    string bracketPart = printerNameWithIndex.Substring(bracketIndex + 1);
                    if (truncate)
                    {
                        if (basePart.Length > PrinterBaseNameMaxLength)
                        {
                            basePart = basePart.Substring(0, PrinterBaseNameMaxLength) + "…";
                        }
                        if (bracketPart.Length > PrinterBracketMaxLength)
                        {                            
                            // The cut removes the closing bracket, so it is added back after the
                            // ellipsis. "[Share on Server01]" has 19 characters and becomes
                            // "[Share on Serv…]".
                            bracketPart = bracketPart.Substring(0, PrinterBracketMaxLength) + "…]";
                        }
                    }
                    // The suffix goes on its own line, indented by two spaces; "Office Laser
                    // [Share on Server01]" with truncate gives "Office Laser\n  [Share on Serv…]".
                    printerDisplay = basePart + "\n  " + bracketPart;
                }
            }

            var lobyDescription = Resources.WatchSetup_Description_Printer + ": " + printerDisplay + "\n" +
                     Resources.WatchSetup_Description_Extension + ": " + watchExtDisplay;

            // A blank port adds no port line, so the description then has two lines.
            if (!string.IsNullOrWhiteSpace(portNumber))
            {
                lobyDescription = lobyDescription + "\n" + Resources.WatchSetup_Description_Port + ": " + portNumber;
            }

            return lobyDescription;
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
        public string WatchFolderPath
        {
            get => _watchFolderPath;
            set => SetProperty(ref _watchFolderPath, value);
        }
        public string WatchFolderName
        {
            get => _watchFolderName;
            set => SetProperty(ref _watchFolderName, value);
        }
        public string IPAddress
        {
            get => _ipAddress;
            set => SetProperty(ref _ipAddress, value);
        }
        public string PortNumber
        {
            get => _portNumber;
            set => SetProperty(ref _portNumber, value);
        }
        public string ChannelStatusTitle
        {
            get => _channelStatusTitle;
            set => SetProperty(ref _channelStatusTitle, value);
        }
        public string ChannelStatusDescription
        {
            get => _channelStatusDescription;
            set => SetProperty(ref _channelStatusDescription, value);
        }

        public SolriVia.EPlanSampleCategory EPlanSampleCategory
        {
            get => _ePlanSampleCategory;
            set => SetProperty(ref _ePlanSampleCategory, value);
        }

        public SolriVia.DefinitionOption SelectedDefinitionOption
        {
            get => _selectedDefinitionOption;
            set => SetProperty(ref _selectedDefinitionOption, value);
        }

        public string TemplateFilePath
        {
            get => _templateFilePath;
            set => SetProperty(ref _templateFilePath, value);
        }

        public WatchFolderSettingsViewModel WatchFolderSettingsViewModel
        {
            get => _watchFolderSettingsViewModel;
            set => SetProperty(ref _watchFolderSettingsViewModel, value);
        }

        public string TemplateFileName
        {
            // The stored name is kept while multiple templates are on, and shows again once they
            // are turned off.
            get => UseMultipleTemplates ? Resources.SetupTile_MultipleTemplatesMapped : _templateFileName;
            set => SetProperty(ref _templateFileName, value);
        }

        public bool UseMultipleTemplates
        {
            get => _useMultipleTemplates;
            set => SetProperty(ref _useMultipleTemplates, value);
        }

        /// <summary>
        /// Read from the channel service on every access; no change notification is raised for it
        /// here.
        /// </summary>
        public bool EnableTemplateOverrideByRow => _channelSvc.EnableTemplateOverrideByRow;

        public string SampleFilePath
        {
            get => _sampleFilePath;
            set => SetProperty(ref _sampleFilePath, value);
        }

        public string SampleFileName
        {
            get => _sampleFileName;
            set => SetProperty(ref _sampleFileName, value);
        }

        public string PrinterName
        {
            get => _printerName;
            set => SetProperty(ref _printerName, value);
        }

        public uint ChannelNumber => _channelNumber;

        public uint ChannelID
        {
            get => _channelID;
            set
            {
                SetProperty(ref _channelID, value);

                // Ids below 1000 give 0; otherwise the number is the id minus 999, so 1000 gives 1
                // and 1005 gives 6. The guard keeps the unsigned subtraction from wrapping.
                var partialChannelNumber = _channelID < 1000 ? 0 : _channelID - 1000 + 1;
                SetProperty(ref _channelNumber, partialChannelNumber, nameof(ChannelNumber));
            }
        }

        public bool IsStateChanging
        {
            get => _isStateChanging;
            set
            {
                // Re-raises availability for the trash-clear command and both static commands,
                // since their handlers or guards depend on this flag.
                SetProperty(ref _isStateChanging, value);
                ClearChannelFromTrashCommand.RaiseCanExecuteChanged();
                OpenHelpTopicCommand.RaiseCanExecuteChanged();
                OpenWindowsServicesCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Checks run in priority order: not configured, partially configured, error, configured
        /// but never started, then stopped or running. For example, configured, started before, not
        /// running and with no errors gives Stopped.
        /// </summary>
        public ChannelState State
        {
            get
            {
                if (!IsConfigured && !IsPartiallyConfigured)
                {
                    return ChannelState.NotConfigured;
                }
                // Partial configuration wins over errors and the running flag.
                if (IsPartiallyConfigured)
                {
                    return ChannelState.PartiallyConfigured;
                }
                // HasModelErrors counts only for configured channels, so errors on an unconfigured
                // channel never produce Error.
                if (HasModelErrors)
                {
                    return ChannelState.Error;
                }
                if (IsConfigured && !HasEverStarted)
                {
                    return ChannelState.Configured;
                }
                return !IsRunning ? ChannelState.Stopped : ChannelState.Running;
            }
        }

        public bool IsPartiallyConfigured
        {
            get => _isPartiallyConfigured;
            set
            {
                // State is computed and has no backing field, so each flag it reads raises its
                // change explicitly.
                SetProperty(ref _isPartiallyConfigured, value);
                OnPropertyChanged(() => State);
            }
        }

        public bool HasEverStarted
        {
            get => _hasEverStarted;
            set
            {
                SetProperty(ref _hasEverStarted, value);
                OnPropertyChanged(() => State);
            }
        }

        public bool IsConfigured
        {
            get => _isConfigured;
            set
            {
                SetProperty(ref _isConfigured, value);
                OnPropertyChanged(() => State);
            }
        }

        public ChannelViewModel Next
        {
            get => _next;
            set => _next = value;
        }

        public bool IsEditable
        {
            get => _isEditable;
            set
            {
                // Reads the field, so a configured channel always ends up editable whatever value
                // is passed.
                if (_isConfigured)
                {
                    value = true;
                }
                SetProperty(ref _isEditable, value);
                OnPropertyChanged(() => IsEditable);
            }
        }

        public ChannelSetupViewModel ChannelSetup => _channelSetup;

        public bool IsRunning
        {
            get => _isRunning;
            set
            {
                SetProperty(ref _isRunning, value);
                OnPropertyChanged(() => State);

                // While a save or clear is running, command availability is not re-raised here;
                // the IsStateChanging setter re-raises part of it when the flag clears.
                if (IsStateChanging)
                {
                    return;
                }

                StopChannelCommand.RaiseCanExecuteChanged();
                StartChannelCommand.RaiseCanExecuteChanged();
                ClearChannelCommand.RaiseCanExecuteChanged();
                ClearChannelFromTrashCommand.RaiseCanExecuteChanged();
                OpenHelpTopicCommand.RaiseCanExecuteChanged();
                OpenWindowsServicesCommand.RaiseCanExecuteChanged();
            }
        }

        public bool HasModelErrors => this.IsConfigured && _modelErrors.Any();

        public ObservableCollection<string> ModelErrors => _modelErrors;

        /// <summary>
        /// Replaces the whole error list; null just clears it. HasModelErrors and State are
        /// re-raised because both read the list.
        /// </summary>
        private void SetModelErrors(IEnumerable<string> errors)
        {
            _modelErrors.Clear();
            if (errors != null)
            {
                _modelErrors.AddRange(errors);
            }

            OnPropertyChanged(() => HasModelErrors);
            OnPropertyChanged(() => State);
        }

        /// <summary>
        /// Copies the setup's name into the config and makes sure a short id exists. It then writes
        /// the config, as a one-item list, to a file whose path comes from the name and that id.
        /// There is no await, so it runs to completion on the caller's thread.
        /// </summary>
        private async Task UpdateCurrentChannelAsync()
        {
            IsStateChanging = true;
            try
            {
                Model.ChannelConfig.ChannelName = _channelSetup.ConfigName;
                // The id is part of the file path, so it must be set before the path is built.
                if (string.IsNullOrEmpty(_channelSetup.ConfigShortId))
                {
                    // Assign an id before the first save
                    _channelSetup.ConfigShortId = DataPipelinePathHelper.GenerateShortId();
                }

                var list = new List<SolriVia.ChannelConfig> { Model.ChannelConfig };
                var configFilePath = DataPipelinePathHelper.GetConfigFilePath(_channelSetup.ConfigName, _channelSetup.ConfigShortId);
                var configDir = Path.GetDirectoryName(configFilePath);
                // Creates any missing folder, so the first save to a new path succeeds.
                if (!Directory.Exists(configDir))
                {
                    Directory.CreateDirectory(configDir);
                }
                var reg = SolriVia.Registrar.GetInstance();
                // FileMode.Create overwrites an existing file of the same path, and FileShare.None
                // blocks other access while writing.
                using (var fs = new FileStream(configFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    reg.WriteConfigListAsMarkup(fs, list);
                }

                // Refresh saved configs list so the manage tile reflects the new save
                DataPipelineApp.Current?._appViewModel?.RefreshConfigurationsList();
            }
            finally
            {
                // In a finally block, so the flag is cleared even when the write throws.
                IsStateChanging = false;
            }
        }

        public bool CanUpdateChannel()
        {
            // Blocked while a state change runs, while running, or when both configured flags are
            // set at once.
            return !(IsConfigured && IsPartiallyConfigured) && !IsStateChanging && !IsRunning;
        }

        public bool CanStartChannel()
        {
            // Requires a configured channel that is idle and not running.
            return IsConfigured && !IsStateChanging && !IsRunning;
        }

        /// <summary>
        /// Asks for confirmation first, and leaves everything unchanged when the user declines. It
        /// then swaps in a fresh config with a new GUID, the same channel id and all flags off. The
        /// Model setter pushes that config to the setup, then the name is chosen and the setup's
        /// tiles are reset.
        /// </summary>
        private async Task ClearChannelInternalAsync(string confirmationMessage, bool useRetainedName)
        {
            if (!DataPipelineApp.Current.MessageService.ShowYesNoQuestion(null, confirmationMessage))
            {
                return;
            }

            IsStateChanging = true;
            try
            {
                // Captures the id before Model is replaced, so the reset slot keeps its id.
                uint id = ChannelID;

                // Clear command: capture the current name before resetting so it can be preserved in the field.
                string retainedName = Name;

                var candidateConfig = new SolriVia.ChannelConfig("PrintChannel")
                {
                    ChannelName = Resources.DefaultChannelName,
                    ChannelGuid = Guid.NewGuid(),
                    ChannelId = id,
                    IsPartiallyConfigured = false,
                    HasEverStarted = false,
                    IsActive = false,
                    IsEnabled = false
                };

                // Reset the channel to its default values, keeping its id
                Model = new ChannelConfigExDto(candidateConfig, false);

                // Set the channelSetup's config name after Model is assigned so it isn't overwritten by the Model setter.
                // The Model setter falls back to the generic channel name; restore the retained name instead.
                _channelSetup.ConfigName = useRetainedName ? retainedName : Name;

                // Runs after the name is set, inside the try, so IsStateChanging still covers it.
                _channelSetup.ResetTiles();
            }
            finally
            {
                IsStateChanging = false;
            }
        }

        /// <summary>
        /// Plain clear keeps the channel's name in the setup.
        /// </summary>
        private async Task ClearChannelAsync()
        {
            await ClearChannelInternalAsync(
                Resources.ClearSubsequentTilesMessageText,
                useRetainedName: true);
        }

        /// <summary>
        /// Trash clear takes the Model setter's default name instead.
        /// </summary>
        private async Task ClearChannelFromTrashCommandAsync()
        {
            await ClearChannelInternalAsync(
                Resources.ClearChannelMessageText,
                useRetainedName: false);
        }

        private bool CanClearChannel()
        {
            // Clearing is allowed only when idle and not running.
            return !IsStateChanging && !IsRunning;
        }

        private async Task OpenWindowsServicesCommandExecute()
        {
            try
            {
                // Opens the services console through the shell; any exception is logged and not
                // rethrown.
                Process.Start("services.msc");
            }
            catch (System.Exception ex)
            {
                DaEventViewerRuntime.Logging.DaLogger.Instance.Error(@"Open Windows Services: ", ex);
            }
        }

        private async Task OpenHelpTopicCommandExecute()
        {
            // Returns silently when there is no app view model to show help in.
            if (DataPipelineApp.Current._appViewModel == null)
            {
                return;
            }
            DataPipelineApp.Current._appViewModel.ShowHelp(@"/Topics/Troubleshooting/Driver%20settings%20are%20not%20applied%20to%20print%20jobs.htm");
        }

        /// <summary>
        /// Builds a new default DTO on each access; unlike the clear path, it sets no id or GUID.
        /// </summary>
        private static ChannelConfigExDto DefaultChannelConfigDto => new ChannelConfigExDto(
            new SolriVia.ChannelConfig("PrintChannel")
            {
                ChannelName = Resources.DefaultChannelName,
                IsActive = false,
                IsEnabled = false
            },
            false);

        /// <summary>
        /// Loads a configuration into this channel slot, replacing the existing config.
        /// </summary>
        public void LoadConfiguration(SolriVia.ChannelConfig channelConfig, SavedConfigEntry entry)
        {
            // The DTO's second argument takes the config's own IsEnabled value.
            var dto = new ChannelConfigExDto(channelConfig, channelConfig.IsEnabled);
            Model = dto;
            // Runs after the Model assignment has already pushed the DTO to the setup, so the
            // entry's display name and short id are applied last.
            _channelSetup.LoadFromConfig(dto, entry.DisplayName, entry.ShortId);
        }
    }
}
