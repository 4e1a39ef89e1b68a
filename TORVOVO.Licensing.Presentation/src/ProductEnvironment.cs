/*
 * Resolves the application's folder layout and startup settings in one pass, which the constructor
 * runs. Most folders sit under AppDataPath, which comes from a static override or from the common
 * application data folder. The settings managers are built on AddinsCommonDataPath and loaded from
 * storage. Their values then decide the documents folder, help culture, unit of measure, analytics
 * flags and printer option.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using TORVOVO.Core.Application;
using System.Security.Principal;

namespace TORVOVO.Licensing.Presentation
{
    public class ProductEnvironment
    {
        private const string AppDataFolderAppSettingsKey = "AppDataFolder";
        private const string SharedComponentsFolderAppSettingsKey = "SharedComponentsFolder";
        private const string DocumentsFolderAppSettingsKey = "DocumentsFolder";

        private const string ManufacturerFolderName = "Syranex Corp";
        private const string ProductFolderName = "Syranex Workstation";
        private const string AddinsBinariesFolderName = "Addins";
        private const string AddinsDataFolderName = "AddinsData";
        private const string BundlesFolderName = "Bundles";
        private const string SharedComponentsFolderName = "Components";
        private const string LogsFolderName = "Logs";
        private const string AddinsCommonDataFolderName = "CommonData";

        /// <summary>
        /// Gets the user settings
        /// </summary>
        public UserSettingsManager UserSettings { get; private set; }

        /// <summary>
        /// Gets the app settings
        /// </summary>
        public AppSettingsManager AppSettings { get; private set; }

        /// <summary>
        /// Gets the set of folder paths used by the application.
        /// </summary>
        public string AppDataPath { get; private set; }
        public string AddinsBinariesPath { get; private set; }
        public string AddinsDataPath { get; private set; }
        public string BundlesPath { get; private set; }
        public string SharedComponentsPath { get; private set; }
        public string AddinsCommonDataPath { get; private set; }
        /// <summary>
        /// Callers may set this, UnitOfMeasure, DefaultAppToOpenTemplates, IsAnalyticsEnabled and
        /// CurrentCultureForHelp, but a later call to InitializeEnvironment overwrites them from
        /// storage.
        /// </summary>
        public string DocumentsPath { get; set; }
        public string InstallPath { get; private set; }
        public string LogsPath { get; private set; }
        public string SettingsPath { get; private set; }

        public string UnitOfMeasure { get; set; }

        public string DefaultAppToOpenTemplates { get; set; }

        public string GoogleAnalyticsTrackingID { get; private set; }

        public bool ShowAllPrinters { get; private set; }

        public bool? IsAnalyticsEnabled { get; set; }

        public CultureInfo CurrentCultureForHelp { get; set; }

        public ProductEnvironment()
        {
            this.InitializeEnvironment();
        }

        /// <summary>
        /// Initializes the paths used by the application.
        /// </summary>
        public void InitializeEnvironment()
        {
            // Uses the folder of the assembly that holds this code, which can differ from the
            // folder of the process's executable.
            this.InstallPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // This static override is read before any settings instance is loaded, and GetFullPath
            // makes a relative value absolute against the current working directory.
            if (!String.IsNullOrWhiteSpace(AppSettingsManager.AppDataFolder))
            {
                this.AppDataPath = Path.GetFullPath(AppSettingsManager.AppDataFolder);
            }
            else
            {
                // For example, a common data folder of C:\ProgramData gives
                // C:\ProgramData\ManufacturerFolderName\ProductFolderName, and the Addins,
                // AddinsData and other folders go beneath that.
                this.AppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ManufacturerFolderName, ProductFolderName);
            }

            this.AddinsBinariesPath = Path.Combine(this.AppDataPath, AddinsBinariesFolderName);
            this.AddinsDataPath = Path.Combine(this.AppDataPath, AddinsDataFolderName);
            this.BundlesPath = Path.Combine(this.AppDataPath, BundlesFolderName);

            this.AddinsCommonDataPath = Path.Combine(this.AppDataPath, AddinsCommonDataFolderName);

            // Both managers are built on AddinsCommonDataPath, so it must be set first, and a
            // repeated call replaces both with new instances.
            this.AppSettings = new AppSettingsManager("Shell", this.AddinsCommonDataPath);
            this.UserSettings = new UserSettingsManager("Shell", this.AddinsCommonDataPath);
            // Loading must come before the reads of AppSettings.DocumentsFolder and the user
            // values below, or those reads would not reflect stored values.
            this.AppSettings.LoadFromStorage();
            this.UserSettings.LoadFromStorage();

            // Unlike the add-in folders, this one may sit outside AppDataPath when the static
            // override is set.
            if (!String.IsNullOrWhiteSpace(AppSettingsManager.SharedComponentsFolder))
            {
                this.SharedComponentsPath = Path.GetFullPath(AppSettingsManager.SharedComponentsFolder);
            }
            else
            {
                this.SharedComponentsPath = Path.Combine(this.AppDataPath, SharedComponentsFolderName);
            }

            this.LogsPath = Path.Combine(this.AppDataPath, LogsFolderName);
            // Settings use the AppData root itself, not a subfolder of it.
            this.SettingsPath = this.AppDataPath;

            // The loaded instance setting wins, then the static override, and the common documents
            // folder is the fallback when both are blank.
            var docPath = !String.IsNullOrWhiteSpace(AppSettings.DocumentsFolder) ? AppSettings.DocumentsFolder :
                          AppSettingsManager.DocumentsFolderOverride;

            if (!String.IsNullOrWhiteSpace(docPath))
            {
                this.DocumentsPath = Path.GetFullPath(docPath);
            }
            else
            {
                this.DocumentsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), ManufacturerFolderName, ProductFolderName);
            }

            // CultureInfo.GetCultureInfo throws if the stored name is null or not a known culture,
            // which makes the whole environment fail to build.
            this.CurrentCultureForHelp = CultureInfo.GetCultureInfo(this.UserSettings.CultureNameForHelp);
            this.UnitOfMeasure = this.UserSettings.UnitOfMeasure;
            this.DefaultAppToOpenTemplates = this.UserSettings.DefaultAppToOpenTemplates;
            // The stored bool always gives a non-null value here, so this nullable property is
            // null only if a caller later sets it so.
            this.IsAnalyticsEnabled = this.UserSettings.IsAnalyticsEnabled;
            this.GoogleAnalyticsTrackingID = this.AppSettings.GoogleAnalyticsTrackingID;
            this.ShowAllPrinters = this.AppSettings.ShowAllPrinters;
        }
    }
}
