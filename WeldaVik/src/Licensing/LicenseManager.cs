/*
 * Keeps license state for discovered applications and their bundles, and answers launch,
 * activation, trial and display questions about them. InitLicenses must run first: it fills the
 * app-to-bundles map that every lookup reads, and before it every lookup finds nothing. Lookups go
 * through GetApplicationLicenseFacade, which finds the app by id and reuses a cached facade only
 * while its paid-bundle set still matches; otherwise it loads a new one. Store URLs are fetched
 * once per app id through the injected delegate and kept under a lock. Results leave through
 * return values, the two events, the shared MainWindow trial table and the activation and transfer
 * dialogs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using TORVOVO.Common;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Bundle;
using TORVOVO.Core.Packages;
using TORVOVO.Licensing;
using TORVOVO.Licensing.Presentation;
using TORVOVO.Shell.Helpers;
using TORVOVO.Shell.Properties;
using log4net;

namespace TORVOVO.Shell.Licensing
{
    public class LicenseManager
    {
        /// <summary>
        /// Raised with license info for every discovered app plus the distinct bundles, after
        /// InitLicenses and after the transfer dialog closes.
        /// </summary>
        public event EventHandler<LicenseChangedEventArgs> LicensesChanged;
        /// <summary>
        /// Raised by CheckLicense: on every check for an app not flagged as present in the caller's
        /// dictionary, and otherwise only when the check fails.
        /// </summary>
        public event EventHandler<LicenseCheckCompletedEventArgs> LicenseCheckCompleted;

        private static readonly ILog _logger = BWServiceLocator.Current.GetLogger<LicenseManager>();
        /// <summary>
        /// Facade cache matched on PersonalLicense.LicensedEntryId; an entry is replaced when its
        /// bundle set changes and dropped when its file fails to reload.
        /// </summary>
        private List<ApplicationLicenseFacade> _loadedFacades = new List<ApplicationLicenseFacade>();
        /// <summary>
        /// Called at most once per app id that it answers for, because its result is stored in
        /// _softwareUrls; if it throws, nothing is stored and the next request calls it again.
        /// </summary>
        private readonly Func<string, SoftwareUrls> _getSoftwareUrls;
        /// <summary>
        /// Guards only _softwareUrls; the facade cache and the discovered-app map are not locked.
        /// </summary>
        private object _lockObject = new object();
        private Dictionary<string, SoftwareUrls> _softwareUrls = new Dictionary<string, SoftwareUrls>();
        private readonly ProductEnvironment _productEnvironment = BWServiceLocator.Current.GetInstance<ProductEnvironment>();
        /// <summary>
        /// Empty until InitLicenses replaces it, so lookups made before then return null.
        /// </summary>
        private Dictionary<ApplicationInfo, List<BundleInfo>> _discoveredApps = new Dictionary<ApplicationInfo, List<BundleInfo>>();

        public LicenseManager(Func<string, SoftwareUrls> getSoftwareUrls)
        {
            _getSoftwareUrls = getSoftwareUrls;
        }

        /// <summary>
        /// Unknown or unloadable apps give false; otherwise the license file is re-read and the
        /// facade's ApplicationDoesNotRequireActivation answer is returned.
        /// </summary>
        internal bool IsApplicationActivated(string applicationId)
        {
            bool response = false;
            var license = GetApplicationLicenseFacade(applicationId, out _, out _);
            if (license != null)
            {
                license.ReloadLicenseFile();
                if (license.ApplicationDoesNotRequireActivation())
                {
                    response = true;
                }
            }

            return response;
        }

        public void InitLicenses(IDictionary<ApplicationInfo, IEnumerable<BundleInfo>> discoveredApps)
        {
            // Each value is copied into a list so later reads don't re-run the caller's sequences;
            // cached facades are kept and checked against the new bundle sets on their next
            // lookup.
            _discoveredApps = discoveredApps.ToDictionary(pair => pair.Key, pair => pair.Value.ToList());
            NotifyLicensesChangedNoFilter();
        }

        /// <summary>
        /// Returns false only when no facade can be found or loaded; otherwise the facade is marked
        /// hidden and the result is true.
        /// </summary>
        public bool SetPaidLicenseToHidden(string applicationID)
        {
            bool result = false;
            var license = GetApplicationLicenseFacade(applicationID, out var _, out var _);
            if (license == null)
            {
                return false;
            }

            license.SetPaidAppAsHidden();
            result = true;

            return result;
        }

        /// <summary>
        /// Free apps and unknown apps give false; for paid apps only the personal license's
        /// activation counts, not any bundle license.
        /// </summary>
        public bool IsApplicationIndividuallyLicensed(string applicationId)
        {
            bool response = false;
            var license = GetApplicationLicenseFacade(applicationId, out _, out _);
            if (license != null)
            {
                license.ReloadLicenseFile();
                if (!license.IsFreeApplication())
                {
                    response = license.PersonalLicense.IsActivated();
                }
            }

            return response;
        }

        /// <summary>
        /// Returns whether the app may launch, together with its facade, which is null for an
        /// unknown app.
        /// </summary>
        public Tuple<bool, ApplicationLicenseFacade> CheckLicense(string applicationId, bool doesAppExistInDictionary)
        {
            bool canBeLaunched = false;
            var license = GetApplicationLicenseFacade(applicationId, out var appInfo, out var bundleInfos);
            canBeLaunched = CanApplicationBeLaunched(license, applicationId, doesAppExistInDictionary);
            _logger.Info($"Check license Can be Launched for {applicationId} ends - canBeLaunched = {canBeLaunched}.");
            if (!canBeLaunched)
            {
                // The returned URLs are discarded; the call only fills the per-app URL cache after
                // a failed check.
                GetSoftwareUrlsFromDictionary(applicationId);
            }

            if (doesAppExistInDictionary)
            {
                if (!canBeLaunched)
                {
                    NotifyLicenseCheckCompleted(applicationId, canBeLaunched, license, appInfo, bundleInfos);
                }
            }
            else
            {
                NotifyLicenseCheckCompleted(applicationId, canBeLaunched, license, appInfo, bundleInfos);
            }

            return new Tuple<bool, ApplicationLicenseFacade>(canBeLaunched, license);
        }

        /// <summary>
        /// Unknown apps are never filtered. Pass false for reloadLicenseInfo to skip re-reading a
        /// license file the caller has just loaded.
        /// </summary>
        public bool ShouldFilterApp(string applicationId, bool reloadLicenseInfo = true)
        {
            ApplicationLicenseFacade license = GetApplicationLicenseFacade(applicationId, out _, out _);
            if (license == null)
            {
                return false;
            }

            if (reloadLicenseInfo)
            {
                license.ReloadLicenseFile();
            }

            if (license.ApplicationDoesNotRequireActivation())
            {
                return false;
            }

            // Example: a non-activated app with -1 trial days left is filtered, while one with 0
            // days left is not.
            if (license.GetTrialPeriodDaysLeft() < 0 && !license.IsApplicationActivated())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Collects the licenses the transfer dialog can move. Paid bundles are listed with their
        /// licenses. Apps outside every paid bundle are listed with their personal licenses. Apps
        /// inside a paid bundle are listed only if their personal license is activated.
        /// </summary>
        public void TransferLicense(List<LicenseInfo> licenseInfos, List<BundleInfo> bundleInfos, Dictionary<string, string> allAppsAndTitles,
            CultureInfo currentCulture)
        {
            // The method leaves early only when both lists are null.
            if (licenseInfos == null && bundleInfos == null)
            {
                return;
            }
            var bundleLicenses = new List<BundleLicense>();
            var appLicenses = new List<AppLicense>();
            var affiliatedBundleInfos = new List<BundleInfo>();
            var filteredApps = new List<LicenseInfo>();
            // Starts from every app id; each paid bundle then removes the apps it licenses.
            var unaffiliatedApps = licenseInfos.Select(a => a.ApplicationId).ToList();

            foreach (var info in bundleInfos)
            {
                var bundleLicense = info.LoadBundleLicense();
                // Free bundles are skipped, so the apps inside them stay unaffiliated.
                if (bundleLicense.IsFreeEntry())
                {
                    continue;
                }
                bundleLicenses.Add(bundleLicense);
                affiliatedBundleInfos.Add(info);
                var licensedApps = GetLicensedAppsFromBundle(info);
                // Example: with apps A, B and C and one paid bundle licensing B, A and C stay
                // unaffiliated.
                unaffiliatedApps = unaffiliatedApps.Except(licensedApps.ToList()).ToList();
            }

            // Unaffiliated apps are listed whether or not their personal license is activated.
            filteredApps.AddRange(licenseInfos.Where(a => unaffiliatedApps.Contains(a.ApplicationId) && !filteredApps.Contains(a)));
            foreach (var unaffiliatedApp in filteredApps)
            {
                appLicenses.Add(GetApplicationPersonalLicense(unaffiliatedApp.ApplicationId, out _));
            }

            // Second pass over the apps covered by a paid bundle: each is listed only when its own
            // personal license is activated.
            foreach (var licenseInfo in licenseInfos)
            {
                if (filteredApps.Contains(licenseInfo))
                {
                    continue;
                }

                var appLicense = GetApplicationPersonalLicense(licenseInfo.ApplicationId, out _);
                if (appLicense.IsActivated())
                {
                    appLicenses.Add(appLicense);
                    filteredApps.Add(licenseInfo);
                }
            }

            TransferLicenseDialog dialog = new TransferLicenseDialog(filteredApps, affiliatedBundleInfos, appLicenses, bundleLicenses, allAppsAndTitles)
            {
                Owner = Application.Current.MainWindow,
                Title = Properties.Resources.ResourceManager.GetString("LicenseDialog_Title_Generic", currentCulture)
            };
            // The dialog is modal, so listeners are refreshed and add-ins re-filtered only after
            // it closes.
            dialog.ShowDialog();
            NotifyLicensesChanged();
        }

        /// <summary>
        /// Get the license id for invocation purposes<br />
        /// 0 = No License, 1 = activated license, -1 = license not activated
        /// </summary>
        public int? GetApplicationLicenseId(string applicationId)
        {
            // Returns null when the app is unknown or its facade fails to load.
            var app = GetApplicationLicenseFacade(applicationId);
            if (app == null)
            {
                return null;
            }

            if (!app.IsFreeApplication())
            {
                return app.IsApplicationActivated() ? 1 : -1;
            }
            return 0;
        }

        /// <summary>
        /// Returns false for an unknown app or one whose facade fails to load.
        /// </summary>
        public bool GetApplicationLicenseIsGrandfathered(string applicationId)
        {
            bool isGrandfather = false;
            var app = GetApplicationLicenseFacade(applicationId);
            if (app == null)
            {
                return false;
            }

            if (app.IsApplicationGrandfathered())
            {
                isGrandfather = true;
            }

            return isGrandfather;
        }

        /// <summary>
        /// Reads the license.lf in the bundle's package folder on every call; the result is not
        /// cached.
        /// </summary>
        public string[] GetLicensedAppsFromBundle(BundleInfo bundle)
        {
            var license = new BundleLicense(bundle.Id, Path.Combine(bundle.PackageFolder, "license.lf"));
            return license.GetApplicationsLicensedByBundle();
        }

        /// <summary>
        /// Unlike NotifyLicensesChanged, this raises the event without checking the results for
        /// null and without calling FilterAddin for each app.
        /// </summary>
        public void NotifyLicensesChangedNoFilter()
        {
            if (LicensesChanged == null)
            {
                return;
            }
            var licenses = GetLicensesInformation(out var bundleInfos);
            LicensesChanged(this, new LicenseChangedEventArgs(licenses, bundleInfos));
        }

        public void NotifyLicenseCheckCompleted(string appName, bool isActivated, ApplicationLicenseFacade licenseFacade,
            ApplicationInfo appInfo, List<BundleInfo> bundleInfos)
        {
            if (LicenseCheckCompleted == null)
            {
                return;
            }

            LicenseCheckCompleted(this, new LicenseCheckCompletedEventArgs(appName, isActivated)
            {
                AppInfo = appInfo,
                LicenseFacade = licenseFacade,
                BundleInfos = bundleInfos
            });
        }

        /// <summary>
        /// Builds the About-dialog model in stages. Each stage returns early, so the first of these
        /// states that applies decides the model: free, grandfathered, activated, trial expired,
        /// trial running. An unknown app gets the defaults set below, with IsLicenseInfoGet left
        /// false.
        /// </summary>
        public LicenseInfoAboutDialogModel GetAppLicenseInfo(string applicationId, string bundleId, string bundleTitle, string appTitle)
        {
            var result = new LicenseInfoAboutDialogModel();
            result.IsLicenseInfoGet = false;
            result.IsFreeApp = false;
            result.IsTrialExpired = false;
            result.IsTrialInProgress = false;
            result.DaysTrialRemaining = null;
            result.LicenseId = string.Empty;
            result.IsAppGrandFathered = false;
            result.ReplaceLicenseInfoWithIcon = false;
            result.GrandfatherCutoffDate = null;
            result.LicenseSubtitle = appTitle;

            var license = GetApplicationLicenseFacade(applicationId);
            if (license == null)
            {
                return result;
            }

            license.ReloadLicenseFile();
            result.IsLicenseInfoGet = true;

            // check if FreeApp
            result.IsFreeApp = license.IsFreeApplication();
            if (result.IsFreeApp)
            {
                // For a free app shown through a bundle, the bundle's license id decides the
                // model; without a bundleId, the model is returned as a plain free app.
                if (!string.IsNullOrEmpty(bundleId))
                {
                    var bundleLicenseId = license.GetBundleLicenseId(bundleId);
                    if (bundleLicenseId == "0")
                    {
                        result.ReplaceLicenseInfoWithIcon = true;
                    }

                    result.LicenseId = bundleLicenseId;
                    // Example: bundle id "0" turns on the icon and sets IsFreeApp false, and the
                    // subtitle stays appTitle. An empty id leaves the app free. Any other id makes
                    // the app not free and shows the bundle title.
                    result.IsFreeApp = string.IsNullOrEmpty(result.LicenseId);
                    if (!result.ReplaceLicenseInfoWithIcon && !result.IsFreeApp)
                    {
                        result.LicenseSubtitle = bundleTitle;
                    }

                    return result;
                }
                return result;
            }

            // Grandfathered apps return with their cutoff date only; no activation or trial state
            // is filled in.
            result.IsAppGrandFathered = license.IsApplicationGrandfathered();
            if (result.IsAppGrandFathered)
            {
                DateTime grandfatherCutoffDate = license.GetGrandfatherCutoffDate();
                result.GrandfatherCutoffDate = grandfatherCutoffDate;
                return result;
            }

            if (license.IsApplicationActivated())
            {
                // The bundle id is captured before the fallback, so bundleTitle is shown only when
                // the id came from the bundle. Example: an empty bundle id with a non-empty
                // personal id keeps appTitle as the subtitle.
                var bundleLicenseId = result.LicenseId = license.GetBundleLicenseId(bundleId);
                if (string.IsNullOrEmpty(result.LicenseId))
                {
                    result.LicenseId = license.GetLicenseId();
                }

                // An activated app whose id is empty or "0" shows the icon instead of a license
                // id.
                if (string.IsNullOrEmpty(result.LicenseId) || result.LicenseId == "0")
                {
                    result.IsFreeApp = false;
                    result.ReplaceLicenseInfoWithIcon = true;
                    return result;
                }
                else
                {
                    result.IsFreeApp = false;
                    if (!string.IsNullOrEmpty(bundleLicenseId))
                    {
                        result.LicenseSubtitle = bundleTitle;
                    }

                    return result;
                }
            }

            // An expired trial returns with DaysTrialRemaining still null.
            result.IsTrialExpired = license.IsTrialExpired();
            if (result.IsTrialExpired)
            {
                return result;
            }

            result.IsTrialInProgress = true;
            var numberOfTrialDaysLeft = license.GetTrialPeriodDaysLeft();
            result.DaysTrialRemaining = numberOfTrialDaysLeft;
            // Extension ids opened from a bundle show the icon even while their trial runs.
            if (IsExtension(applicationId) && !string.IsNullOrEmpty(bundleId))
            {
                result.ReplaceLicenseInfoWithIcon = true;
            }

            return result;
        }

        /// <summary>
        /// Bundle licenses are loaded in the order of the app's bundle list, so both out lists line
        /// up by index.
        /// </summary>
        public ApplicationLicenseFacade GetBundleInfoAndLicenseInfoForApp(string appID, out List<BundleInfo> bundleInfos, out List<BundleLicense> bundleLicenses)
        {
            bundleInfos = new List<BundleInfo>();
            bundleLicenses = new List<BundleLicense>();
            // Replaces the empty list created above with the app's own bundle list.
            var license = GetApplicationLicenseFacade(appID, out var _, out bundleInfos);
            foreach (var bundleInfo in bundleInfos)
            {
                bundleLicenses.Add(bundleInfo.LoadBundleLicense());
            }

            return license;
        }

        /// <summary>
        /// Shows the wizard under the wait state and returns its result, then updates
        /// MainWindow.AppsInTrialPeriodInfo. A paid, non-activated, started and unexpired app is
        /// added with its trial days left; any other app is removed.
        /// </summary>
        public bool DisplayActivationWizard(string applicationId, Action action = null)
        {
            var license = GetApplicationLicenseFacade(applicationId, out var appInfo, out var bundleInfos);
            // An unknown app, or one whose licence no longer loads, gets no wizard.
            if (license == null)
            {
                return false;
            }
            var shouldShowMessage = DisplayActivationWizard(license, appInfo, bundleInfos, true, action);
            // The license state is read after the wizard closes, so an activation made in the
            // wizard removes the app from the trial table.
            if (!license.IsFreeApplication() && !license.IsApplicationActivated() && !license.PersonalLicense.IsNonStarted() && !license.IsTrialExpired())
            {
                var timeSpan = license.GetTrialPeriodDaysLeft();
                // An existing entry keeps its earlier day count; it is not refreshed.
                if (!MainWindow.AppsInTrialPeriodInfo.ContainsKey(applicationId))
                {
                    MainWindow.AppsInTrialPeriodInfo.Add(applicationId, timeSpan);
                }
            }
            else
            {
                if (MainWindow.AppsInTrialPeriodInfo.ContainsKey(applicationId))
                {
                    MainWindow.AppsInTrialPeriodInfo.Remove(applicationId);
                }
            }

            return shouldShowMessage;
        }

        /// <summary>
        /// The steps run in order: start the wait state, set up the wizard, fetch store URLs when
        /// the app store answers, reset the cursor, stop the wait state, run the callback, then
        /// show the wizard modally. On any exception the error is logged, a visible wizard is
        /// closed, the wait state is stopped and false is returned.
        /// </summary>
        public bool DisplayActivationWizard(ApplicationLicenseFacade license, ApplicationInfo applicationInfo, List<BundleInfo> bundleInfos,
            bool useWaitStateManager = false, Action executeBeforeDialogLaunch = null)
        {
            ActivationWizard activationWizard = null;
            try
            {
                if (useWaitStateManager)
                {
                    WaitStateManager.StartWaitState();
                }

                activationWizard = new ActivationWizard();
                // The wizard gets a copy of the discovered-app map with its values as plain
                // sequences.
                activationWizard.SetupApplicationBundleConnection(applicationInfo, bundleInfos, _discoveredApps.ToDictionary(pair => pair.Key, pair => pair.Value.AsEnumerable()));
                // The store URLs are fetched only when the configured app store answers within 3000 ms.
                // Otherwise IsOnInternet keeps its default and the wizard works without them.
                if (PingHelper.PingHost(_productEnvironment.AppSettings.AppStoreServerUrl, 3000))
                {
                    // Uses the cached URLs when present; otherwise the injected delegate is called
                    // once and its result stored.
                    var softwareUrls = GetSoftwareUrlsFromDictionary(applicationInfo.Id);
                    activationWizard.InstalledBundles = softwareUrls.InstalledBundles;
                    activationWizard.SyranexIdSKU = softwareUrls.SyranexIdSKU;
                    activationWizard.AppOrBundleId = softwareUrls.AppId;
                    activationWizard.SyranexIdPurchaseUrls = softwareUrls.PurchaseApplicationUrls;
                    activationWizard.IsOnInternet = true;
                }

                activationWizard.Owner = Application.Current.MainWindow;
                activationWizard.License = license;

                // Invoke runs synchronously on the UI thread, so the cursor is cleared before the
                // dialog opens.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = null; // Override the Busy cursor since ActivationWizard is shown
                });

                if (useWaitStateManager)
                {
                    WaitStateManager.StopWaitState();
                }

                if (executeBeforeDialogLaunch != null)
                {
                    executeBeforeDialogLaunch();
                }

                var result = activationWizard.ShowDialog();
                // The analytics event fires only when the wizard was confirmed and the license no
                // longer requires activation.
                if (result == true && activationWizard.License.ApplicationDoesNotRequireActivation())
                {
                    BWServiceLocator.Current.GetAnalyticsService().TrackEvent("License is activated",
                        $"App id: {applicationInfo.Id}");
                }

                // A null or false dialog result counts as not activated.
                return result == true;
            }
            catch (Exception exception)
            {
                _logger.Error("License activation wizard error", exception);
                if (activationWizard != null && activationWizard.IsVisible)
                {
                    activationWizard.Close();
                }

                // Also stops the wait state when the failure came before its normal stop.
                if (useWaitStateManager)
                {
                    WaitStateManager.StopWaitState();
                }

                return false;
            }
        }

        /// <summary>
        /// Without a filter, license info is built for every discovered app. The method stops at
        /// the first app found in a running trial, and an empty set gives false.
        /// </summary>
        public bool IsAnyAppInTrialPeriod(IEnumerable<LicenseInfo> filteredAppLicenses = null)
        {
            IEnumerable<BundleInfo> bundleInfos;
            IEnumerable<LicenseInfo> licensesInfo;
            if (filteredAppLicenses == null)
            {
                licensesInfo = GetLicensesInformation(out bundleInfos);
            }
            else
            {
                licensesInfo = filteredAppLicenses;
            }

            foreach (var licenseInfo in licensesInfo)
            {
                if (IsAppInTrialPeriod(licenseInfo))
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerable<LicenseInfo> GetLicensesInformationForApps()
        {
            // The culture is read once on the calling thread so that every parallel worker formats
            // with the caller's UI culture.
            var culture = CultureInfo.CurrentUICulture;
            var licenses = new ConcurrentBag<LicenseInfo>();

            // The apps are processed in parallel, so the returned bag has no set order; apps whose
            // factory result is null are left out.
            Parallel.ForEach(_discoveredApps.Keys, k =>
            {
                var license = new LicenseFactory().Create(k, culture);
                if (license != null)
                {
                    licenses.Add(license);
                }
            });

            return licenses;
        }

        private SoftwareUrls GetSoftwareUrlsFromDictionary(string appId)
        {
            // The lock also serialises the delegate call, so one slow fetch holds back requests
            // for other apps.
            lock (_lockObject)
            {
                if (_softwareUrls.ContainsKey(appId))
                {
                    return _softwareUrls[appId];
                }
                else
                {
                    var softwareUrl = _getSoftwareUrls(appId);
                    _softwareUrls.Add(appId, softwareUrl);

                    return softwareUrl;
                }
            }
        }

        private bool IsExtension(string applicationId)
        {
            // A fixed set of ids; GetAppLicenseInfo uses it to show the icon for these apps while
            // they are in a trial opened from a bundle.
            return applicationId == "AdvancedImport" || applicationId == "AdvancedSequence" || applicationId == ApplicationConstants.FLIP_FLOP ||
                   applicationId == "ExcelImport" || applicationId == "Sequence";
        }

        /// <summary>
        /// The central lookup. An unknown id yields null, a null app info and an empty bundle list.
        /// A failure yields null for the facade and for both out values. A cached facade is reused
        /// only while its bundles still match.
        /// </summary>
        private ApplicationLicenseFacade GetApplicationLicenseFacade(string applicationId, out ApplicationInfo applicationInfo, out List<BundleInfo> bundleInfos)
        {
            try
            {
                bundleInfos = new List<BundleInfo>();
                applicationInfo = null;
                // A missing id gives a default pair whose Key is null. A duplicate id makes
                // SingleOrDefault throw, and the catch below turns that into null.
                KeyValuePair<ApplicationInfo, List<BundleInfo>>? application = _discoveredApps.SingleOrDefault(item => item.Key.Id == applicationId);
                if (application == null || application.Value.Key == null)
                {
                    return null;
                }

                applicationInfo = application.Value.Key;
                bundleInfos = application.Value.Value;
                var cacheHit = _loadedFacades.FirstOrDefault(x => x.PersonalLicense.LicensedEntryId == applicationId);
                if (cacheHit != null)
                {
                    // Example: a facade cached when the app had bundle X is dropped and reloaded
                    // if the app is now discovered with X and Y and ArePaidBundlesEqual reports a
                    // difference.
                    if (IsCachedFacadeTheSame(cacheHit, application.Value))
                    {
                        return cacheHit;
                    }
                    else
                    {
                        _loadedFacades.Remove(cacheHit);
                    }
                }

                var applicationLicenseFacade = applicationInfo.LoadApplicationLicenseFacade(bundleInfos);
                _loadedFacades.Add(applicationLicenseFacade);
                return applicationLicenseFacade;
            }
            catch (Exception exception)
            {
                const string ErrorMessage = "Error occurred while loading application license file";
                // Note that bundleInfos becomes null here, not the empty list used for an unknown
                // id.
                _logger?.Error(ErrorMessage, exception);
                BWServiceLocator.Current.GetAnalyticsService()?.TrackExceptionWithInfo(ErrorMessage, exception);
                applicationInfo = null;
                bundleInfos = null;
                return null;
            }
        }

        private bool IsCachedFacadeTheSame(ApplicationLicenseFacade cacheHit, KeyValuePair<ApplicationInfo, List<BundleInfo>> discoveredApp)
        {
            // The ids are sorted, so the same bundles give the same array whatever order they were
            // discovered in.
            return cacheHit.ArePaidBundlesEqual(
                discoveredApp.Key.Id,
                discoveredApp.Value.Select(i => i.Id).OrderBy(a => a).ToArray());
        }

        /// <summary>
        /// Refuses a missing facade or one whose file no longer reloads, and accepts one that needs
        /// no activation. An expired trial is only logged and tracked at this point. The final
        /// answer uses ApplicationCanBeLaunched for apps flagged as present in the caller's
        /// dictionary, and ApplicationDoesNotRequireActivation for the others.
        /// </summary>
        private bool CanApplicationBeLaunched(ApplicationLicenseFacade applicationLicense, string applicationId, bool doesAppExistInDictionary)
        {
            if (applicationLicense == null)
            {
                _logger.Warn($"Check license for {applicationId} ends - License does not exist.");
                return false;
            }

            try
            {
                applicationLicense.ReloadLicenseFile();
            }
            catch (Exception exception)
            {
                // A licence file that no longer loads (damaged, or changed since it was written) is
                // refused as at its first load, and its facade leaves the cache.
                _logger.Error("Error occurred while loading application license file", exception);
                _loadedFacades.Remove(applicationLicense);
                return false;
            }

            if (applicationLicense.ApplicationDoesNotRequireActivation())
            {
                _logger.Info($"Check license for {applicationId} ends - License is activated.");
                return true;
            }

            if (applicationLicense.IsTrialExpired())
            {
                _logger.Warn($"Check license for {applicationId} expiration - License is expired.");
                BWServiceLocator.Current.GetAnalyticsService().TrackEvent("License trial period expired",
                    $"App id: {applicationId}");
            }

            applicationLicense.ReloadLicenseFile();
            return doesAppExistInDictionary ? applicationLicense.ApplicationCanBeLaunched() : applicationLicense.ApplicationDoesNotRequireActivation();
        }

        /// <summary>
        /// Shorthand for the lookup when the app info and bundle list are not needed.
        /// </summary>
        private ApplicationLicenseFacade GetApplicationLicenseFacade(string applicationId)
        {
            return GetApplicationLicenseFacade(applicationId, out _, out _);
        }

        /// <summary>
        /// Returns null after logging and tracking when the license fails to load.
        /// </summary>
        private AppLicense GetApplicationPersonalLicense(ApplicationInfo applicationInfo)
        {
            try
            {
                return applicationInfo.LoadApplicationLicense();
            }
            catch (Exception exception)
            {
                const string ErrorMessage = "Error occurred while loading application license file";
                _logger.Error(ErrorMessage, exception);
                BWServiceLocator.Current.GetAnalyticsService().TrackExceptionWithInfo(ErrorMessage, exception);
                return null;
            }
        }

        private AppLicense GetApplicationPersonalLicense(string applicationId, out ApplicationInfo applicationInfo)
        {
            try
            {
                // Single throws for an unknown or duplicate id; that is handled like a load
                // failure, giving null and a null app info.
                applicationInfo = _discoveredApps.Keys.Single(item => item.Id == applicationId);
                return GetApplicationPersonalLicense(applicationInfo);
            }
            catch (Exception exception)
            {
                const string ErrorMessage = "Error occurred while loading application license file";
                _logger.Error(ErrorMessage, exception);
                BWServiceLocator.Current.GetAnalyticsService().TrackExceptionWithInfo(ErrorMessage, exception);
                applicationInfo = null;
                return null;
            }
        }

        /// <summary>
        /// Does nothing without subscribers or when either result is null. Otherwise it raises the
        /// event and then asks the main shell window to FilterAddin each app id.
        /// </summary>
        private void NotifyLicensesChanged()
        {
            if (LicensesChanged == null)
            {
                return;
            }
            var licenses = GetLicensesInformation(out var bundleInfos);
            if (licenses == null || bundleInfos == null)
            {
                return;
            }
            LicensesChanged(this, new LicenseChangedEventArgs(licenses, bundleInfos));
            foreach (var info in licenses)
            {
                App.Instance.MainShellWindow.FilterAddin(info?.ApplicationId);
            }
        }

        /// <summary>
        /// Builds license info in parallel like GetLicensesInformationForApps, then gathers every
        /// app's bundles in parallel. Distinct merges bundles shared by several apps using
        /// BundleInfo's own equality. The resulting sequence is evaluated lazily each time it is
        /// read.
        /// </summary>
        private IEnumerable<LicenseInfo> GetLicensesInformation(out IEnumerable<BundleInfo> bundleInfos)
        {
            var culture = CultureInfo.CurrentUICulture;
            var licenses = new ConcurrentBag<LicenseInfo>();
            Parallel.ForEach(_discoveredApps.Keys, k =>
            {
                var license = new LicenseFactory().Create(k, culture);
                if (license != null)
                {
                    licenses.Add(license);
                }
            });

            var tempBundles = new ConcurrentBag<BundleInfo>();
            Parallel.ForEach(_discoveredApps.Values, v =>
            {
                foreach (var bundle in v)
                {
                    tempBundles.Add(bundle);
                }
            });

            bundleInfos = tempBundles.Distinct();

            return licenses;
        }

        private bool IsAppInTrialPeriod(LicenseInfo appLicenseInfo)
        {
            var applicationLicense = GetApplicationLicenseFacade(appLicenseInfo.ApplicationId);
            // The same four checks DisplayActivationWizard uses for the trial table: a trial
            // counts only for a paid, non-activated, started and unexpired app.
            if (applicationLicense.IsFreeApplication() || applicationLicense.IsApplicationActivated() ||
                applicationLicense.PersonalLicense.IsNonStarted() || applicationLicense.IsTrialExpired())
            {
                return false;
            }

            return true;
        }
    }
}
