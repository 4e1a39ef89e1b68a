using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using TORVOVO.Core.Application;

namespace TORVOVO.Shell
{
    /// <summary>
    /// Start-up paths, settings and options for the shell, all resolved once in
    /// InitializeEnvironment.
    /// </summary>
    public class ProductEnvironment
    {
        #region Constants

        private const string AppDataFolderAppSettingsKey = "AppDataFolder";
        private const string SharedComponentsFolderAppSettingsKey = "SharedComponentsFolder";
        private const string DocumentsFolderAppSettingsKey = "DocumentsFolder";
        private const string ManufacturerFolderName = "Syranex Corp";
        private const string ProductFolderName = "WeldaVik";
        private const string AddinsBinariesFolderName = "Addins";
        private const string AddinsDataFolderName = "AddinsData";
        private const string BundlesFolderName = "Bundles";
        private const string SharedComponentsFolderName = "Components";
        private const string LogsFolderName = "Logs";

        /// <summary>
        /// Folder name for the shared addins common data folder.
        /// </summary>
        private const string AddinsCommonDataFolderName = "CommonData";

        #endregion

        #region Properties

        /// <summary>
        /// the user settings manager. Holds all the settings set by the users
        /// </summary>
        public UserSettingsManager UserSettings { get; private set; }

        /// <summary>
        /// Get the application settings.
        /// </summary>
        public AppSettingsManager AppSettings { get; private set; }

        /// <summary>
        /// Gets the path to by the hard drive location where application data should be stored.
        /// </summary>
        public string AppDataPath { get; private set; }

        /// <summary>
        /// Gets the path to where the addins are physically
        /// located on the hard drive.
        /// </summary>
        public string AddinsBinariesPath { get; private set; }

        /// <summary>
        /// Gets the path to where all the addins are physically
        /// located on the hard drive.
        /// </summary>
        public string AddinsDataPath { get; private set; }

        /// <summary>
        /// A path to the folder that contain the physical bundle files and associated history.
        /// </summary>
        public string BundlesPath { get; private set; }

        /// <summary>
        /// Gets the path to the shared components folder that is accessible by
        /// all the products.
        /// </summary>
        public string SharedComponentsPath { get; private set; }

        /// <summary>
        /// Gets the path to the shared addins common data folder that is accessible by
        /// all the products.
        /// </summary>
        public string AddinsCommonDataPath { get; private set; }

        /// <summary>
        /// Gets the documents directory path in the app data path.
        /// </summary>
        public string DocumentsPath { get; set; }

        /// <summary>
        /// A path to the WeldaVik installation path.
        /// </summary>
        public string InstallPath { get; private set; }

        /// <summary>
        /// A path to the SyranexID URL base.
        /// </summary>
        public string SyranexIdUrlBase { get; private set; }

        /// <summary>
        /// A path to the WeldaVik logs path.
        /// </summary>
        public string LogsPath { get; private set; }

        /// <summary>
        /// A path to the WeldaVik settings files
        /// </summary>
        public string SettingsPath { get; private set; }

        /// <summary>
        /// Gets or sets the Unit of Measure, taken from the user settings.
        /// </summary>
        public string UnitOfMeasure { get; set; }

        /// <summary>
        /// A key that uniquely identifies the workstation web app client.
        /// </summary>
        public string GoogleAnalyticsTrackingID { get; private set; }

        /// <summary>
        /// A key that uniquely identifies the workstation web app client.
        /// </summary>
        public string GoogleAnalyticsMeasurementID { get; private set; }

        /// <summary>
        /// Gets the config setting for whether to show all printers.
        /// </summary>
        public bool ShowAllPrinters { get; private set; }

        /// <summary>
        /// True by Default for this Application.
        /// </summary>
        public bool? IsAnalyticsEnabled { get; set; }

        /// <summary>
        ///  Allow the logging of Personally Identifying infomation.
        /// </summary>
        public bool? IsPersonallyIdentifyingInfoEnabled { get; set; }

        /// <summary>
        /// The value, in seconds, after the user's last activity when the application should log out the user. 
        /// </summary>
        public int AutoLogoutInSeconds { get; private set; }

        /// <summary>
        /// Currently configured culture for the application.
        /// </summary>
        public CultureInfo CurrentCultureForHelp { get; set; }

        /// <summary>
        /// Construction reads configuration and storage, so config or parse errors surface here.
        /// </summary>
        public ProductEnvironment()
        {
            this.InitializeEnvironment();
        }

        #endregion

        /// <summary>
        /// Computes every path and loads both settings stores. It is public and can be called
        /// again, which rebuilds the managers and reloads them from storage.
        /// </summary>
        public void InitializeEnvironment()
        {
            // This is the folder of the assembly holding this class, not necessarily the folder of
            // the process executable.
            this.InstallPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // A configured AppDataFolder is made absolute against the current directory. Otherwise
            // it falls back to CommonApplicationData\Syranex Corp\WeldaVik.
            if (!string.IsNullOrWhiteSpace(AppSettingsManager.AppDataFolder))
            {
                this.AppDataPath = Path.GetFullPath(AppSettingsManager.AppDataFolder);
            }
            else
            {
                this.AppDataPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    ManufacturerFolderName,
                    ProductFolderName);
            }

            this.AddinsBinariesPath = Path.Combine(this.AppDataPath, AddinsBinariesFolderName);
            this.AddinsDataPath = Path.Combine(this.AppDataPath, AddinsDataFolderName);
            this.BundlesPath = Path.Combine(this.AppDataPath, BundlesFolderName);
            this.AddinsCommonDataPath = Path.Combine(this.AppDataPath, AddinsCommonDataFolderName);

            // Both managers get the same id and the CommonData folder. That folder must already be
            // computed, so AppDataPath has to be set before this point.
            this.AppSettings = new AppSettingsManager("Shell", this.AddinsCommonDataPath);
            this.UserSettings = new UserSettingsManager("Shell", this.AddinsCommonDataPath);

            // Loading replaces the constructor defaults. Everything below that reads AppSettings
            // or UserSettings must come after these two calls.
            this.AppSettings.LoadFromStorage();
            this.UserSettings.LoadFromStorage();

            this.SyranexIdUrlBase = AppSettings.SyranexIdCheckoutUrlBase;

            this.AutoLogoutInSeconds = this.AppSettings.AutoLogoutInSeconds;

            // SharedComponentsFolder is read statically from the manager type, not from the loaded
            // instance. When it is blank, the Components folder under AppDataPath is used instead.
            if (!string.IsNullOrWhiteSpace(AppSettingsManager.SharedComponentsFolder))
            {
                this.SharedComponentsPath = Path.GetFullPath(AppSettingsManager.SharedComponentsFolder);
            }
            else
            {
                this.SharedComponentsPath = Path.Combine(this.AppDataPath, SharedComponentsFolderName);
            }

            
            // Logs always live under AppDataPath. Settings files use AppDataPath itself.
            this.LogsPath = Path.Combine(this.AppDataPath, LogsFolderName);
            this.SettingsPath = this.AppDataPath;

            // The loaded DocumentsFolder value comes first. DocumentsFolderOverride is consulted
            // only when that value is blank, and CommonDocuments\Syranex Corp\WeldaVik only when
            // both are.
            var documentsFolder = !string.IsNullOrWhiteSpace(this.AppSettings.DocumentsFolder) ? 
                this.AppSettings.DocumentsFolder : AppSettingsManager.DocumentsFolderOverride;

            if (!string.IsNullOrWhiteSpace(documentsFolder))
            {
                // Relative paths resolve against the process's current directory, not InstallPath.
                this.DocumentsPath = Path.GetFullPath(documentsFolder);
            }
            else
            {
                this.DocumentsPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                    ManufacturerFolderName,
                    ProductFolderName);
            }

            // We will use this for the active Help Culture
            this.CurrentCultureForHelp = CultureInfo.GetCultureInfo(this.UserSettings.CultureNameForHelp);

            // TORVOVO
            this.UnitOfMeasure = this.UserSettings.UnitOfMeasure;

            this.IsAnalyticsEnabled = true;
            this.IsPersonallyIdentifyingInfoEnabled = this.UserSettings.IsPersonallyIdentifyingInfoEnabled;
            this.GoogleAnalyticsTrackingID = this.AppSettings.GoogleAnalyticsTrackingID;
            this.GoogleAnalyticsMeasurementID = this.AppSettings.GoogleAnalyticsMeasurementID;

            // TORVOVO Printers
            this.ShowAllPrinters = AppSettings.ShowAllPrinters;

        }
    }
}
