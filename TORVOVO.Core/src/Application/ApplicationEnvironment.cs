using System.Collections.Generic;
using System.Globalization;
using System.IO;
using TORVOVO.Core.Constants;

namespace TORVOVO.Core.Application
{
    /// <summary>
    /// The folders and options an application gets from the shell's product environment, with the
    /// application's own data folder and the shared component folders derived from them.
    /// </summary>
    public class ApplicationEnvironment
    {
        /// <summary>
        /// Folder under the shared components path that holds the parts database.
        /// </summary>
        private const string PartsDatabaseFolderName = "PartsDatabase";

        public ApplicationEnvironment(Dictionary<string, string> properties, string applicationId, string addinsDataPath,
            string documentsPath, string logsPath, string sharedComponentsPath, string addinsCommonDataPath,
            string unitOfMeasure, bool showAllPrinters)
        {
            // A null dictionary becomes an empty one, so the property lookups below need no null
            // check.
            Properties = properties ?? new Dictionary<string, string>();
            ApplicationId = applicationId;
            AddinsDataPath = addinsDataPath;
            // Path.Combine throws ArgumentNullException when either part is null. For example,
            // "C:\Data" and "App1" give "C:\Data\App1".
            DataPath = Path.Combine(addinsDataPath, applicationId);
            DocumentsPath = documentsPath;
            LogsPath = logsPath;
            SharedComponentsPath = sharedComponentsPath;
            // Like DataPath, this and the image library folder need a non-null
            // sharedComponentsPath.
            SharedPartsComponentPath = Path.Combine(sharedComponentsPath, PartsDatabaseFolderName);
            SharedImageLibraryComponentPath = Path.Combine(sharedComponentsPath, ComponentConstants.ImageLibrary);
            AddinsCommonDataPath = addinsCommonDataPath;
            UnitOfMeasure = unitOfMeasure;
            ShowAllPrinters = showAllPrinters;

            string value;
            GoogleAnalyticsTrackingID = Properties.TryGetValue("GoogleAnalyticsTrackingID", out value) ? value : null;
            // On only when the value parses as a bool and is true; bool.TryParse ignores case. A
            // missing, empty or unparsable value leaves analytics off.
            IsAnalyticsEnabled = Properties.TryGetValue("IsAnalyticsEnabled", out value) && bool.TryParse(value, out var enabled) && enabled;
            // A missing or empty culture falls back to en-US. GetCultureInfo throws
            // CultureNotFoundException for an unknown name.
            CurrentCultureForHelp = CultureInfo.GetCultureInfo(
                Properties.TryGetValue("CurrentCultureForHelp", out value) && !string.IsNullOrEmpty(value) ? value : "en-US");
        }

        /// <summary>All properties as the shell sent them.</summary>
        public Dictionary<string, string> Properties { get; }

        public string ApplicationId { get; }

        public string AddinsDataPath { get; }

        /// <summary>The application's own data folder: AddinsDataPath\ApplicationId.</summary>
        public string DataPath { get; }

        public string DocumentsPath { get; }

        public string LogsPath { get; }

        public string SharedComponentsPath { get; }

        public string SharedPartsComponentPath { get; }

        public string SharedImageLibraryComponentPath { get; }

        public string AddinsCommonDataPath { get; }

        /// <summary>"Inch" or "Millimeter".</summary>
        public string UnitOfMeasure { get; }

        public bool ShowAllPrinters { get; }

        public string GoogleAnalyticsTrackingID { get; }

        public bool IsAnalyticsEnabled { get; }

        public CultureInfo CurrentCultureForHelp { get; }
    }
}
