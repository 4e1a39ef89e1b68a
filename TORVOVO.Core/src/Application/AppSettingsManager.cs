using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace TORVOVO.Core.Application
{
    /// <summary>
    /// Machine-wide settings of an application (the shell: "Shell"), kept in
    /// "&lt;common data&gt;\&lt;application id&gt;.AppSettings.xml". The defaults come from the
    /// program's configuration file (appSettings keys of the same names); stored values override
    /// them once LoadFromStorage runs. The folder overrides are read from the configuration file
    /// only.
    /// </summary>
    public class AppSettingsManager : SettingsBase
    {
        /// <summary>
        /// These are read from the configuration file on every access, and stored settings never
        /// override them.
        /// </summary>
        public static string AppDataFolder => ConfigurationManager.AppSettings["AppDataFolder"];

        public static string SharedComponentsFolder => ConfigurationManager.AppSettings["SharedComponentsFolder"];

        public static string DocumentsFolderOverride => ConfigurationManager.AppSettings["DocumentsFolder"];

        public AppSettingsManager(string applicationId, string commonDataPath)
            : base(applicationId)
        {
            // For an application id of "Shell", the file is "Shell.AppSettings.xml" inside
            // commonDataPath.
            StoragePath = Path.Combine(commonDataPath, applicationId + ".AppSettings.xml");

            AppStoreServerUrl = Config(nameof(AppStoreServerUrl), string.Empty);
            // A missing or unparsable value counts as false here and below, and as 0 for
            // AutoLogoutInSeconds.
            IsAppStoreDisabled = bool.TryParse(Config(nameof(IsAppStoreDisabled), null), out var disabled) && disabled;
            ShowAllPrinters = bool.TryParse(Config(nameof(ShowAllPrinters), null), out var showAll) && showAll;
            AutoLogoutInSeconds = int.TryParse(Config(nameof(AutoLogoutInSeconds), null), out var seconds) ? seconds : 0;
            SyranexIdCheckoutUrlBase = Config(nameof(SyranexIdCheckoutUrlBase), string.Empty);
            GoogleAnalyticsTrackingID = Config(nameof(GoogleAnalyticsTrackingID), string.Empty);
            // Unlike the other strings, this one is null when the key is absent.
            GoogleAnalyticsMeasurementID = Config(nameof(GoogleAnalyticsMeasurementID), null);
            AvailableCulturesForHelp = Config(nameof(AvailableCulturesForHelp), "en-US");
            // This one is not taken from the configuration file. It starts empty, which means the
            // default folder.
            DocumentsFolder = string.Empty;
            ManuallyRemovedProducts = new List<string>();
        }

        public string AppStoreServerUrl
        {
            get { return (string)GetByKey(nameof(AppStoreServerUrl)); }
            set { SetByKey(nameof(AppStoreServerUrl), value); }
        }

        public bool IsAppStoreDisabled
        {
            get { return GetByKeyBool(nameof(IsAppStoreDisabled)); }
            set { SetByKey(nameof(IsAppStoreDisabled), value); }
        }

        public bool ShowAllPrinters
        {
            get { return GetByKeyBool(nameof(ShowAllPrinters)); }
            set { SetByKey(nameof(ShowAllPrinters), value); }
        }

        public int AutoLogoutInSeconds
        {
            // A stored value that is not an int reads as 0.
            get { return GetByKey(nameof(AutoLogoutInSeconds)) as int? ?? 0; }
            set { SetByKey(nameof(AutoLogoutInSeconds), value); }
        }

        public string SyranexIdCheckoutUrlBase
        {
            get { return (string)GetByKey(nameof(SyranexIdCheckoutUrlBase)); }
            set { SetByKey(nameof(SyranexIdCheckoutUrlBase), value); }
        }

        public string GoogleAnalyticsTrackingID
        {
            get { return (string)GetByKey(nameof(GoogleAnalyticsTrackingID)); }
            set { SetByKey(nameof(GoogleAnalyticsTrackingID), value); }
        }

        public string GoogleAnalyticsMeasurementID
        {
            get { return (string)GetByKey(nameof(GoogleAnalyticsMeasurementID)); }
            set { SetByKey(nameof(GoogleAnalyticsMeasurementID), value); }
        }

        /// <summary>Comma-separated culture names, e.g. "en-US,de-DE".</summary>
        public string AvailableCulturesForHelp
        {
            get { return (string)GetByKey(nameof(AvailableCulturesForHelp)); }
            set { SetByKey(nameof(AvailableCulturesForHelp), value); }
        }

        /// <summary>The user's chosen documents folder; empty means the default one.</summary>
        public string DocumentsFolder
        {
            get { return (string)GetByKey(nameof(DocumentsFolder)); }
            set { SetByKey(nameof(DocumentsFolder), value); }
        }

        /// <summary>Products the user uninstalled, which updates must not bring back.</summary>
        public IEnumerable<string> ManuallyRemovedProducts
        {
            // A missing value, or one that is not a string array, reads as empty.
            get { return (GetByKey(nameof(ManuallyRemovedProducts)) as string[]) ?? new string[0]; }
            // The value is stored as a new array, so later changes to the caller's collection do
            // not reach the setting. Null stores an empty array.
            set { SetByKey(nameof(ManuallyRemovedProducts), value?.ToArray() ?? new string[0]); }
        }

        private static string Config(string key, string defaultValue)
        {
            // A missing key yields the default, but a key that is present with an empty value
            // yields an empty string.
            return ConfigurationManager.AppSettings[key] ?? defaultValue;
        }
    }
}
