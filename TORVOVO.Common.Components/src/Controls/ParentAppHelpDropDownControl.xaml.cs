namespace TORVOVO.Common.Components.Controls
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Input;
    using TORVOVO.Core;
    using TORVOVO.Common.Components.Commands;
    using TORVOVO.Core.Application;
    using PrintEngine.Utils;
    using System.Globalization;

    /// <summary>
    /// Help drop down control.
    /// </summary>
    public partial class ParentAppHelpDropDownControl
    {
        #region Variables

        /// <summary>
        /// The addins folder location.
        /// </summary>
        private readonly string _addinsFolderLocation;

        /// <summary>
        /// The _app base.
        /// </summary>
        private readonly ApplicationBase _appBase;

        /// <summary>
        /// The _help clicked command.
        /// </summary>
        private ICommand _helpClickedCommand;

        /// <summary>
        /// The Disable Tips Command.
        /// </summary>
        private ICommand _disableTipsCommand;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the current help culture.
        /// Acts as UnitTest injector
        /// </summary>
        /// <value>
        /// The current help culture.
        /// </value>
        public static CultureInfo CurrentHelpCulture { get; set; }

        /// <summary>
        /// Gets or sets the available help files.
        /// </summary>
        /// <value>The available help files.</value>
        public ObservableCollection<HelpFileItem> AvailableHelpFiles { get; set; }

        /// <summary>
        /// Gets or sets the help clicked command.
        /// </summary>
        /// <value>The help clicked command.</value>
        public ICommand HelpClickedCommand
        {
            get
            {
                return this._helpClickedCommand;
            }

            set
            {
                this._helpClickedCommand = value;
            }
        }

        /// <summary>
        /// Gets or sets The Disable Tips Command.
        /// </summary>
        public ICommand DisableTipsCommand
        {
            get
            {
                return this._disableTipsCommand;
            }

            set
            {
                this._disableTipsCommand = value;
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentAppHelpDropDownControl"/> class.
        /// </summary>
        /// <param name="addinsFolderLocation">Application addins folder location.</param>
        public ParentAppHelpDropDownControl(string addinsFolderLocation)
        {
            this._addinsFolderLocation = addinsFolderLocation;
            this._appBase = TORVOVO.Core.BWServiceLocator.Current.GetInstance<ApplicationBase>();

            this.HelpClickedCommand = new RelayCommand(this.HelpClicked);

            this.InitializeComponent();
            this.DataContext = this;

            this.AvailableHelpFiles = new ObservableCollection<HelpFileItem>();
        }

        /// <summary>
        /// Auto help will call this to get help for the currently open app sub-components.
        /// </summary>
        /// <param name="installedExtensions">installedExtensions are the mounted sub-components of the app.</param>
        /// <param name="parentAppId">parentAppId is the parent App id (like Shape Properties or Launchpad)</param>
        /// <param name="parentAppName">parentAppName is the parent app name.</param>
        public void AddHelpItems(IEnumerable<AppModelExtended> installedExtensions, string parentAppId, string parentAppName)
        {
            // AdvancedSequence is never listed on its own.
            var appModelExtendeds = new ObservableCollection<AppModelExtended>(installedExtensions.Where(x => x.Id != "AdvancedSequence"));

            // The parent app goes in first and only once, even when this is called again for the
            // same parent.
            if (this.AvailableHelpFiles.All(h => h.AppId != parentAppId))
            {
                this.AvailableHelpFiles.Add(new HelpFileItem
                {
                    ApplicationName = parentAppName,
                    AppId = parentAppId
                });
            }

            foreach (var app in appModelExtendeds)
            {
                if (app.Id == ApplicationConstants.TEMPLATE_EDITOR)
                {
                    continue;
                }

                if (this.AvailableHelpFiles.All(h => h.AppId != app.Id))
                {
                    this.AvailableHelpFiles.Add(new HelpFileItem
                    {
                        ApplicationName = app.Name,
                        AppId = app.Id
                    });
                }

                // A Sequence add-in also offers a Counter entry, whose help file is stored in the
                // Sequence folder (see HelpClicked).
                if (app.Id == "Sequence")
                {
                    if (this.AvailableHelpFiles.All(h => h.AppId != "Counter"))
                    {
                        // These parent apps get Sequence help but no Counter entry.
                        if (parentAppId != ApplicationConstants.ASSET_APP
                        && parentAppId != ApplicationConstants.CUSTOM_LITE_APP_NAME
                        && parentAppId != ApplicationConstants.PRINTSTATION
                        && parentAppId != ApplicationConstants.TEXTLABELS)
                        {
                            this.AvailableHelpFiles.Add(new HelpFileItem
                            {
                                ApplicationName = Properties.Resources.Counter_Sequence_SubType,
                                AppId = "Counter"
                            });
                        }
                    }
                }
            }

            // The list is bound to this property by name, so the existing collection is sorted in place.
            this.SortAvailableHelpFiles();
        }

        /// <summary>
        /// This method is called to get help for all open windows.
        /// </summary>
        /// <param name="installedExtensions">installedExtensions are the mounted sub-components of the app.</param>
        public void AddHelpItems(IEnumerable<AppModelExtended> installedExtensions)
        {
            // Unlike the overload that takes a parent, this one always adds Counter alongside
            // Sequence.
            var appModelExtendeds = new ObservableCollection<AppModelExtended>(installedExtensions.Where(x => x.Id != "AdvancedSequence"));

            foreach (var app in appModelExtendeds)
            {
                if (app.Id == ApplicationConstants.TEMPLATE_EDITOR)
                {
                    continue;
                }

                if (this.AvailableHelpFiles.All(h => h.AppId != app.Id))
                {
                    this.AvailableHelpFiles.Add(new HelpFileItem
                    {
                        ApplicationName = app.Name,
                        AppId = app.Id
                    });
                }

                if (app.Id == "Sequence")
                {
                    if (this.AvailableHelpFiles.All(h => h.AppId != "Counter"))
                    {
                        this.AvailableHelpFiles.Add(new HelpFileItem
                        {
                            ApplicationName = Properties.Resources.Counter_Sequence_SubType,
                            AppId = "Counter"
                        });
                    }
                }
            }

            this.SortAvailableHelpFiles();
        }

        /// <summary>
        /// Sorts the available help files by application name in place.
        /// </summary>
        private void SortAvailableHelpFiles()
        {
            var sorted = this.AvailableHelpFiles.OrderBy(x => x.ApplicationName).ToList();
            for (var i = 0; i < sorted.Count; i++)
            {
                this.AvailableHelpFiles.Move(this.AvailableHelpFiles.IndexOf(sorted[i]), i);
            }
        }

        /// <summary>
        /// The on create automation peer.
        /// </summary>
        /// <returns>The automation peer.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ParentAppHelpDropDownAutomationPeer(this);
        }

        /// <summary>
        /// The help clicked.
        /// </summary>
        /// <param name="obj">The application id of the help file.</param>
        private void HelpClicked(object obj)
        {
            var helpFile = obj as string;
            if (string.IsNullOrWhiteSpace(helpFile))
            {
                return;
            }

            try
            {
                // Counter has no add-in folder of its own; it uses Sequence's.
                var appFolder = helpFile == "Counter"
                    ? Path.Combine(this._addinsFolderLocation, "Sequence")
                    : Path.Combine(this._addinsFolderLocation, helpFile);

                // For example "Sequence" gives "Help/SequenceHelp_", and the en-US fallback
                // becomes "Help/SequenceHelp_en-US.chm".
                var nameFormat = string.Format("Help/{0}Help_", helpFile);
                var nameParam = nameFormat + "en-US.chm";
                var actualUsedCultureDummy = string.Empty;       //We can not read it, because we need it in by-ref, to satisfy the interface contract, but we will not use it ... "dummy" for that reason
                // The helper chooses the culture-specific file for CurrentHelpCulture, with
                // nameParam as the fallback.
                var path = ChmRunHelper.GetHelpFilePath(
                    nameFormat,
                    nameParam,
                    appFolder,
                    CurrentHelpCulture,
                    out actualUsedCultureDummy);

                var process = new Process();
                process.StartInfo.FileName = path;
                // Starting the .chm path lets the shell open it with the associated viewer; any
                // failure is swallowed so a missing help file never crashes the UI.
                process.Start();
            }
            catch
            {
                // ignored
            }
        }
    }
}
