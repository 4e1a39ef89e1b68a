/*
 * Builds a per-application property map for shell clients by merging installed add-ins with apps
 * the store offers for download. The filters for id, service and application type are retrieved
 * out of band rather than passed as parameters. Installed add-ins are gathered first, so a store
 * product with the same id is skipped and the installed entry wins. A selector decides how much
 * costly detail is filled in: icons at the default level, and release dates plus license data at
 * the full level. Navigation requests are forwarded to the add-in manager or the main window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using TORVOVO.Licensing;
using TORVOVO.Shell.AppStore;
using TORVOVO.Shell.Licensing;
using TORVOVO.ShellAppCommunication.HostView;

namespace TORVOVO.Shell.Host
{
    /// <summary>
    /// Collaborators arrive through public setters and must be assigned before
    /// GetApplicationsProperties runs. AddInManager and AppStoreManager are dereferenced on every
    /// call; LicenseManager is used only at the all-details level.
    /// </summary>
    public class ApplicationManagementService : IApplicationManagementService
    {
        public Addins.AddInManager AddInManager { get; set; }

        public AppStoreManager AppStoreManager { get; set; }

        public LicenseManager LicenseManager { get; set; }

        public string CurrentCultureName { get; set; }

        /// <summary>
        /// A null ids array means no id filter. An app whose own Id is null also passes, unlike the
        /// service and type filters, which exclude an app that lacks the field.
        /// </summary>
        private static bool AppInfoIdIsDesired(ApplicationInfo info, string[] ids)
        {
            if (ids == null)
                return true;

            if (info.Id == null)
                return true;

            if (ids.Contains(info.Id))
                return true;
            return false;
        }

        /// <summary>
        /// Passes when the app offers at least one requested service. For example, a request of
        /// {"Print"} against app services {"Scan","Print"} matches on the second element. A null
        /// filter passes everything, while an app with no service list is excluded whenever a
        /// filter is given.
        /// </summary>
        private static bool AppInfoServiceIsDesired(ApplicationInfo info, string[] services)
        {
            if (services == null)
                return true;

            if (info.Services == null)
                return false;

            foreach (var appService in info.Services)
            {
                if (services.Contains(appService))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Uses an exact string match through Contains. A null filter passes every app, and a null
        /// type on the app fails any filter.
        /// </summary>
        private static bool AppInfoApplicationTypeIsDesired(ApplicationInfo info, string[] applicationTypes)
        {
            if (applicationTypes == null)
                return true;

            if (info.ApplicationType == null)
                return false;

            return applicationTypes.Contains(info.ApplicationType);
        }

        /// <summary>
        /// Applies the same rules as AppInfoIdIsDesired to store product DTOs: a null filter or a
        /// null ProductId passes.
        /// </summary>
        private static bool AvailableAppIdIsDesired(AppStoreServiceDtos.ProductDto info, string[] ids)
        {
            if (ids == null)
                return true;

            if (info.ProductId == null)
                return true;

            if (ids.Contains(info.ProductId))
                return true;

            return false;
        }

        /// <summary>
        /// Mirrors AppInfoServiceIsDesired for store products: any overlap between requested and
        /// offered services passes.
        /// </summary>
        private static bool AvailableAppServiceIsDesired(AppStoreServiceDtos.ProductDto info, string[] services)
        {
            if (services == null)
                return true;

            if (info.Services == null)
                return false;

            foreach (var appService in info.Services)
            {
                if (services.Contains(appService))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Mirrors AppInfoApplicationTypeIsDesired for store products.
        /// </summary>
        private static bool AvailableAppApplicationTypeIsDesired(AppStoreServiceDtos.ProductDto info, string[] applicationTypes)
        {
            if (applicationTypes == null)
                return true;

            if (info.ApplicationType == null)
                return false;

            return applicationTypes.Contains(info.ApplicationType);
        }

        /// <summary>
        /// GetApplicationsProperties returns a dictionary where the key is the application ID and the value is a dictionary of application properties.
        /// </summary>
        public Dictionary<string, Dictionary<string, object>> GetApplicationsProperties()
        {
            string[] desiredIds, desiredApplicationTypes, desiredServices;
            string selector;
            // The three filter arrays and the detail selector are read here; a null array disables
            // that filter.
            GetApplicationPropertiesOutOfBandArguments.Retrieve(out desiredIds, out desiredApplicationTypes, out desiredServices, out selector);

            var resultDictionary = new Dictionary<string, Dictionary<string, object>>();

            // Resolved once per call and reused to build the paths of every installed app.
            var productEnvironment = BWServiceLocator.Current.GetInstance<ProductEnvironment>();
            foreach (var info in AddInManager.AllAppInfos)
            {
                if (AppInfoIdIsDesired(info, desiredIds) && AppInfoServiceIsDesired(info, desiredServices) && AppInfoApplicationTypeIsDesired(info, desiredApplicationTypes))
                {
                    // Installed entries start with cheap fields only. Icon, ReleaseDate, LicenseId
                    // and the grandfathered flag hold placeholders that the selector checks below
                    // may overwrite. DataPath joins the app data root, the add-ins data folder and
                    // the app id; for example, C:\Data + Addins + Foo gives C:\Data\Addins\Foo.
                    var resultValue = new Dictionary<string, object>
                    {
                        { "Icon", null },
                        { "Type", info.ApplicationType },
                        { "DataPath", Path.Combine(productEnvironment.AppDataPath, productEnvironment.AddinsDataPath, info.Id) },
                        { "Description", info.Description },
                        { "Services", info.Services },
                        { "Tooltip", info.Tooltip },
                        { "Installed", true },
                        { "Name", info.Title },
                        { "Version", info.Version },
                        { "ReleaseDate", null },
                        { "LicenseId", string.Empty },
                        { ApplicationConstants.ISGRANDFATHERED_KEY, 0 },
                        { ApplicationConstants.ForceCloseApplication, AddInManager.ForceCloseApplications }
                    };

                    if (GetApplicationPropertiesOutOfBandArguments.IsDefaultDetailsOrBetter(selector))
                    {
                        resultValue["Icon"] = info.GetIcon();
                    }

                    // Full detail adds a file-system lookup and two license queries for each app.
                    if (GetApplicationPropertiesOutOfBandArguments.IsAllDetailsOrBetter(selector))
                    {
                        // Using First, because if we are using a UserAppData folder with other versions then we would end up with
                        // more than one file, so we want the first one.
                        var releaseDate =
                            new FileInfo(
                                    Directory.EnumerateFiles(Path.Combine(productEnvironment.AppDataPath, productEnvironment.AddinsBinariesPath, info.Id), "TORVOVO.*.App.dll").First())
                                .LastWriteTime;

                        resultValue["ReleaseDate"] = releaseDate;
                        resultValue["LicenseId"] = LicenseManager.GetApplicationLicenseId(info.Id);
                        resultValue[ApplicationConstants.ISGRANDFATHERED_KEY] = LicenseManager.GetApplicationLicenseIsGrandfathered(info.Id);                        
                    }

                    // Add throws ArgumentException if AllAppInfos yields the same Id twice.
                    resultDictionary.Add(info.Id, resultValue);
                }
            }

            // The second pass adds store products not already present. ContainsKey is tested
            // first, so an installed app always hides its store listing.
            foreach (var info in AppStoreManager.GetAppsAvailableForDownload(false))
            {
                if ((!resultDictionary.ContainsKey(info.ProductId)) && AvailableAppIdIsDesired(info, desiredIds) &&
                    AvailableAppServiceIsDesired(info, desiredServices) && AvailableAppApplicationTypeIsDesired(info, desiredApplicationTypes))
                {
                    // Store entries have an empty DataPath and omit LicenseId, the grandfathered
                    // key and ForceCloseApplication, so lookups of those keys on an uninstalled
                    // entry find nothing.
                    var resultValue = new Dictionary<string, object>
                    {
                        { "Icon", null },
                        { "Type", info.ApplicationType },
                        { "DataPath", string.Empty },
                        { "Description", info.DescriptionString },
                        { "Services", info.Services },
                        { "Tooltip", info.ToolTipString },
                        { "Installed", false },
                        { "Name", info.TitleString },
                        { "Version", info.Version },
                        { "ReleaseDate", null },
                    };

                    if (GetApplicationPropertiesOutOfBandArguments.IsDefaultDetailsOrBetter(selector))
                    {
                        // The icon comes from the DTO's image data rather than from the add-in.
                        resultValue["Icon"] = info.ImageData;
                    }

                    if (GetApplicationPropertiesOutOfBandArguments.IsAllDetailsOrBetter(selector))
                    {
                        // The release date is taken from the DTO, not from the file system.
                        resultValue["ReleaseDate"] = info.ReleaseDate;
                    }

                    resultDictionary.Add(info.ProductId, resultValue);
                }
            }

            return resultDictionary;
        }

        public void NavigateToApplication(string applicationName)
        {
            // Delegates straight to the add-in manager without marshalling to the UI thread,
            // unlike NavigateHome.
            this.AddInManager.DisplayAddIn(applicationName);
        }

        public void NavigateHome()
        {
            // Dispatcher.Invoke runs the delegate synchronously on the UI thread, so this call
            // blocks until the main window has been shown.
            App.Instance.Dispatcher.Invoke(() =>
            {
                App.Instance.MainShellWindow.ShowMainWindow();
            });
        }
    }
}
