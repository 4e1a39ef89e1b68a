/*
 * Answers license questions for discovered applications and, when an extension is not yet
 * activated, either starts its trial silently or shows an activation wizard. InitLicenses must run
 * first: it stores the application-to-bundles map that CheckLicense, ShouldFilterApp,
 * SetPaidLicenseToHidden and the status queries search through GetApplicationLicenseFacade, and
 * until then every lookup finds nothing. The two CheckLicenseInBaseApp overloads don't use that
 * map; on each call they rebuild one from disk by scanning the add-in binaries folder for
 * applications and the bundles folder for bundles, then linking each application to the bundles
 * that list its id. License facades are created per call from license.lf files in each package
 * folder. Subscribers to LicensesChanged get a fresh license snapshot after InitLicenses and after
 * a CheckLicense that reaches its final step.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Link360.Common;
using log4net;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Bundle;
using TORVOVO.Core.Services;
using TORVOVO.Core.UI;
using TORVOVO.Licensing.Presentation.Helpers;
using TORVOVO.Licensing.Presentation.Properties;

namespace TORVOVO.Licensing.Presentation
{
    public class LicenseManager
    {
        /// <summary>
        /// Replaced as a whole by InitLicenses and only read elsewhere; it starts empty, so lookups
        /// made before InitLicenses return null.
        /// </summary>
        private Dictionary<ApplicationInfo, List<BundleInfo>> _discoveredApps = new Dictionary<ApplicationInfo, List<BundleInfo>>();
        private static readonly ILog _logger = BWServiceLocator.Current.GetLogger<LicenseManager>();

        /// <summary>
        /// Maps an extension id to purchase and family URLs plus installed bundles; it is called
        /// only by the interactive CheckLicenseInBaseApp, and only when the store host answers a
        /// ping.
        /// </summary>
        public readonly Func<string, SoftwareUrls> _getSoftwareUrls;

        /// <summary>
        /// NotifyLicensesChanged builds the snapshot only when at least one handler is attached.
        /// </summary>
        public event EventHandler<LicenseChangedEventArgs> LicensesChanged;

        public LicenseManager(Func<string, SoftwareUrls> getSoftwareUrls)
        {
            _getSoftwareUrls = getSoftwareUrls;
        }

        public void InitLicenses(IDictionary<ApplicationInfo, IEnumerable<BundleInfo>> discoveredApps)
        {
            // Each sequence is copied into a list so later lookups don't re-run a lazy source;
            // ToDictionary throws if two keys compare equal.
            _discoveredApps = discoveredApps.ToDictionary(pair => pair.Key, pair => pair.Value.ToList());
            NotifyLicensesChanged();
        }

        public bool SetPaidLicenseToHidden(string applicationID)
        {
            // The out values aren't used here; a null facade means the id isn't mapped or loading
            // failed, and the caller gets false.
            var appFacade = GetApplicationLicenseFacade(applicationID, out var appInfo, out var bundleInfo);
            if (appFacade == null)
                return false;

            appFacade.SetPaidAppAsHidden();

            return true;
        }

        /// <summary>
        /// Returns true at once when the app needs no activation, otherwise whatever
        /// ApplicationCanBeLaunched decides. Unknown ids return false, and neither that path nor
        /// the early true path raises LicensesChanged.
        /// </summary>
        public bool CheckLicense(string applicationId)
        {
            _logger.Debug($"Check license for {applicationId} begin.");

      
            var appFacade = GetApplicationLicenseFacade(applicationId, out var appInfo, out var bundleInfo);
            if (appFacade == null)
                return false;

            _logger.Debug("License exists.");
		
            // The file is read again just before ApplicationCanBeLaunched, so the launch decision
            // sees the file as it is after the expiry tracking step.
            appFacade.ReloadLicenseFile();
            if (appFacade.ApplicationDoesNotRequireActivation())
            {
                _logger.Debug("License is activated.");
                return true;
            }
            _logger.Debug("License is not activated.");

            // Expiry is only reported to analytics here; it doesn't deny launch by itself, which
            // is left to ApplicationCanBeLaunched.
            if (appFacade.IsTrialExpired())
            {
                BWServiceLocator.Current.GetAnalyticsService().TrackEvent("License trial period expired",
                    $"App id: {applicationId}", null);
            }

            appFacade.ReloadLicenseFile();
            var isAllowed = appFacade.ApplicationCanBeLaunched();

            

            // Raised after every check that gets this far, whether launch is allowed or not.
            NotifyLicensesChanged();

            return isAllowed;
        }
       


        /// <summary>
        /// Returns true when no activation is needed, when a trial is started silently under the
        /// user's hide option, or when the wizard closes with true. Returns false when the
        /// extension's info can't be loaded, when the wizard gives false or null, or when building
        /// or showing it throws.
        /// </summary>
        public bool CheckLicenseInBaseApp(
            string extensionId,
            IUserInteractionService userInteractionSerrvice,
            ProductEnvironment productEnvironment,
            PackManager packManager,
            AppStoreManager appStoreManager)
        {
            var pathToAssemblies = Path.Combine(productEnvironment.AddinsBinariesPath, extensionId);
            var pathToLicenseFile = Path.Combine(pathToAssemblies, "license.lf");

            var appsList = new List<ApplicationContainer>();
            IEnumerable<BundleInfo> bundleInfos = new List<BundleInfo>();
            ApplicationInfo appInfo;
            ApplicationLicenseFacade appFacade;

            appInfo = ApplicationInfo.Load(pathToAssemblies,
                CultureInfo.CurrentUICulture.Name, false);

            var discoveredbundles = DiscoverBundles();

            // Every add-in subfolder is probed; folders that yield null are skipped, and for each
            // id the first folder found wins, while later ones are logged and tracked as
            // duplicates.
            var directories = Directory.GetDirectories(productEnvironment.AddinsBinariesPath);
            foreach (var directory in directories)
            {
                var info = ApplicationInfo.Load(directory, CultureInfo.CurrentUICulture.Name, false);
                if (info == null) continue;

                var container = new ApplicationContainer(info);
                bool alreadyExists = appsList.Any(container1 => container1.Id == container.Id);

                if (alreadyExists == false)
                {
                    appsList.Add(container);
                }
                else
                {
                    var logMessage = $"CheckLicenseInBaseApp() failed to add: '{info.Id}', it already exists in appsList.";
                    _logger.InfoFormat(logMessage);
                    BWServiceLocator.Current.GetAnalyticsService().TrackEvent("Duplicate addin attempted to add", logMessage);
                }
            }


            // Must run before the id map below is built, because that map reads
            // ContainedInBundles.
            UpdateBundeInfoForApps(appsList, discoveredbundles);

            // Ids are unique here because duplicates were filtered above, so ToDictionary can't
            // hit a key collision. When the extension isn't listed, bundleInfos stays an empty
            // list.
            var findedApps = appsList.ToDictionary(findapp => findapp.Id, findapp => findapp.ContainedInBundles.AsEnumerable());
            if (findedApps.ContainsKey(extensionId))
            {
                bundleInfos = findedApps[extensionId];
            }


            if (appInfo != null)
            {
                appFacade = appInfo.LoadApplicationLicenseFacade(bundleInfos);
                // Exempt apps skip both the silent trial and the wizard and fall through to return
                // true.
                if (appFacade.ApplicationDoesNotRequireActivation())
                {
                    // Skip activation wizard.
                }
                else
                {
                    appFacade.ReloadLicenseFile();

                    ActivationHideOption activationHideOption;
                    // A null or unparsable setting makes TryParse return false, which leads
                    // straight to the wizard.
                    var isActivationHideOutionSet = Enum.TryParse(productEnvironment.UserSettings.SelectedActivationHideOption, out activationHideOption);

                    // Always and None also lead to the wizard; only NeverStart and the two
                    // day-threshold options can bypass it.
                    if (isActivationHideOutionSet && activationHideOption != ActivationHideOption.Always && activationHideOption != ActivationHideOption.None)
                    {
                        // The trial must still be running or not yet started. Example: with
                        // IfMoreThen7daysLeft and 8 days left the trial starts and true is
                        // returned without a wizard; with exactly 7 days left the wizard is shown.
                        // NeverStart bypasses the wizard whenever the first condition holds.
                        if ((!appFacade.IsTrialExpired() || appFacade.PersonalLicense.IsNonStarted()) &&
                            (activationHideOption == ActivationHideOption.NeverStart
                            || (activationHideOption == ActivationHideOption.IfMoreThen7daysLeft && appFacade.GetTrialPeriodDaysLeft() > 7) 
                            || (activationHideOption == ActivationHideOption.IfMoreThen1dayLeft &&  appFacade.GetTrialPeriodDaysLeft() > 1)))
                        {
                            appFacade.StartTrialPeriod();
                            return true;
                        }
                    }

                    // Try to show ActivationWizard.
                    ActivationWizard activationWizard = null;
                    try
                    {
                        activationWizard = new ActivationWizard();
                        activationWizard.ApplicationInfo = appInfo;
                        // The as cast gives null for any sequence that isn't an IReadOnlyList; the
                        // initial empty List<BundleInfo> does qualify.
                        activationWizard.BundleInfos = bundleInfos as IReadOnlyList<BundleInfo>;
                        activationWizard.AllApplications =
                            appsList.ToDictionary(pair => pair.ApplicationInfo, pair => pair.ContainedInBundles.AsEnumerable());

                        // The online fields are filled only when the host answers; otherwise
                        // IsOnInternet keeps its default and _getSoftwareUrls isn't called.
                        if (PingHelper.PingHost("appstoreapi.vendor.example"))
                        {
                            var softwareUrls = _getSoftwareUrls(extensionId);
                            activationWizard.PurchaseSoftwareUrl = softwareUrls.PurchaseSoftwareUrl;
                            activationWizard.SoftwareFamilyUrl = softwareUrls.SoftwareFamilyUrl;
                            activationWizard.InstalledBundles = softwareUrls.InstalledBundles;

                            activationWizard.IsOnInternet = true;
                        }

                        activationWizard.License = appFacade;

                       
                        // Called after every property above is set, so all of them are in place
                        // when it runs.
                        activationWizard.Initialize();

                        bool? result = userInteractionSerrvice.Show(activationWizard, Resources.Licensing_ActivationWizard_DialogTitle);
                        activationWizard.Dispose();
                        // A null result counts as a refusal, the same as false.
                        if (!result.HasValue || result.Value == false)
                        {
                            return false;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Any exception while building or showing the wizard is logged and treated
                        // as a failed check.
                        _logger.Error("License activation wizard error", ex);
                        return false;
                    }
                }
            }
            else
            {
                _logger.Error("Can't get extension app info!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the same app-to-bundle map without any UI. With checkIfLicenseIsActiveOnly it
        /// returns only the activation state; otherwise it fails only when trial days left are
        /// negative and the app isn't activated. Example: 0 days left passes, while -1 without
        /// activation fails. There is no exempt-app shortcut and no trial start here.
        /// </summary>
        public bool CheckLicenseInBaseApp(
            string extensionId,
            ProductEnvironment productEnvironment,
            bool checkIfLicenseIsActiveOnly = false)
        {
            var pathToAssemblies = Path.Combine(productEnvironment.AddinsBinariesPath, extensionId);
            var pathToLicenseFile = Path.Combine(pathToAssemblies, "license.lf");

            var appsList = new List<ApplicationContainer>();
            IEnumerable<BundleInfo> bundleInfos = new List<BundleInfo>();
            ApplicationInfo appInfo;
            ApplicationLicenseFacade appFacade;

            appInfo = ApplicationInfo.Load(pathToAssemblies,
                CultureInfo.CurrentUICulture.Name, true);

            var discoveredbundles = DiscoverBundles();

            // Same discovery and duplicate handling as the interactive overload, but
            // ApplicationInfo.Load gets true instead of false.
            var directories = Directory.GetDirectories(productEnvironment.AddinsBinariesPath);
            foreach (var directory in directories)
            {
                var info = ApplicationInfo.Load(directory, CultureInfo.CurrentUICulture.Name, true);
                if (info == null) continue;

                var container = new ApplicationContainer(info);
                bool alreadyExists = appsList.Any(container1 => container1.Id == container.Id);

                if (alreadyExists == false)
                {
                    appsList.Add(container);
                }
                else
                {
                    var logMessage = $"CheckLicenseInBaseApp() failed to add: '{info.Id}', it already exists in appsList.";
                    _logger.InfoFormat(logMessage);
                    BWServiceLocator.Current.GetAnalyticsService().TrackEvent("Duplicate addin attempted to add", logMessage);
                }
            }


            UpdateBundeInfoForApps(appsList, discoveredbundles);

            var findedApps = appsList.ToDictionary(findapp => findapp.Id, findapp => findapp.ContainedInBundles.AsEnumerable());
            if (findedApps.ContainsKey(extensionId))
            {
                bundleInfos = findedApps[extensionId];
            }


            if (appInfo != null)
            {
                appFacade = appInfo.LoadApplicationLicenseFacade(bundleInfos);

                if (checkIfLicenseIsActiveOnly)
                    return appFacade.IsApplicationActivated();

                if (appFacade.GetTrialPeriodDaysLeft() < 0 && !appFacade.IsApplicationActivated())
                {
                    return false;
                }
            }
            else
            {
                _logger.Error("Can't get extension app info!: " + extensionId);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The bundles path comes from the ProductEnvironment held by the service locator, not from
        /// a caller's environment. A missing folder gives an empty list, and each subfolder adds
        /// one BundleInfo.
        /// </summary>
        private IReadOnlyList<BundleInfo> DiscoverBundles()
        {
            var bundles = new List<BundleInfo>();

            var pathToBundles = BWServiceLocator.Current.GetInstance<ProductEnvironment>().BundlesPath;
            if (!Directory.Exists(pathToBundles))
            {
                return bundles;
            }

            var bundlesDirectories = Directory.GetDirectories(pathToBundles);
            foreach (var bundlesDirectory in bundlesDirectories)
            {
                bundles.Add(BundleInfo.Load(bundlesDirectory, CultureInfo.CurrentUICulture.Name));
            }

            return bundles;
        }

        /// <summary>
        /// Clears every app's bundle list first so repeated calls don't accumulate entries, then
        /// adds each bundle to every app whose id it lists; an app listed by several bundles gets
        /// all of them, in discovery order.
        /// </summary>
        private void UpdateBundeInfoForApps(List<ApplicationContainer> appsToUpdate, IReadOnlyList<BundleInfo> bundles)
        {
            appsToUpdate.ForEach(x => x.ContainedInBundles.Clear());

            foreach (var bundle in bundles)
            {
                appsToUpdate.Where(x => bundle.ApplicationsIds.Contains(x.Id))
                    .ForEach(x => x.ContainedInBundles.Add(bundle));
            }
        }

        /// <summary>
        /// True only for an app that requires activation, has negative trial days left and isn't
        /// activated; unknown ids and exempt apps give false.
        /// </summary>
        public bool ShouldFilterApp(string applicationId)
        {
            var appFacade = GetApplicationLicenseFacade(applicationId, out var appInfo, out var bundleInfo);
            if(appFacade ==null)
                return false;

            appFacade.ReloadLicenseFile();
            if (appFacade.ApplicationDoesNotRequireActivation())
            {
                return false;
            }

            if (appFacade.GetTrialPeriodDaysLeft() < 0 && !appFacade.IsApplicationActivated())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns application license status:
        /// 1 - paid app is activated
        /// -1 - paid app is not activated
        /// 0 - free app
        /// null - app isn't registered in lic service
        /// </summary>
        public int? GetApplicationLicenseId(string applicationId)
        {
            var appLicenseFacade = GetApplicationLicenseFacade(applicationId);
            // Null also results when loading the facade throws, because the lookup catches the
            // exception and returns null.
            if (appLicenseFacade == null)
                return null;

            if (!appLicenseFacade.IsFreeApplication())
                return appLicenseFacade.IsApplicationActivated() ? 1 : -1;

            return 0;
        }

        /// <summary>
        /// Try to get 'Is Grandfathered' value from app license. Returns false if value wasn't read.
        /// </summary>
        public bool GetApplicationLicenseIsGrandfathered(string applicationId)
        {
            var appLicenseFacade = GetApplicationLicenseFacade(applicationId);
            // A missing app or a load failure both give false, which can't be told apart from a
            // real false.
            if (appLicenseFacade == null)
                return false;

            return appLicenseFacade.IsApplicationGrandfathered();
        }

        /// <summary>
        /// A missing id returns null with an empty bundle list. If SingleOrDefault finds two keys
        /// with the same id it throws, and that throw, like any facade-load error, is logged,
        /// tracked and turned into null with both out values set to null.
        /// </summary>
        private ApplicationLicenseFacade GetApplicationLicenseFacade(string applicationId, out ApplicationInfo applicationInfo,
            out List<BundleInfo> bundleInfos)
        {
            try
            {
                bundleInfos = new List<BundleInfo>();
                applicationInfo = null;
                var pair = _discoveredApps.SingleOrDefault(item => item.Key.Id == applicationId);
                // A default pair, with a null key, is what SingleOrDefault returns when nothing
                // matches.
                if (pair.Equals(new KeyValuePair<ApplicationInfo, List<BundleInfo>>()))
                {
                    return null;
                }

                applicationInfo = pair.Key;
                bundleInfos = pair.Value;

                return applicationInfo.LoadApplicationLicenseFacade(bundleInfos);
            }
            catch (Exception ex)
            {
                var message = "Error occurred while loading application license file";
                _logger.Error(message, ex);
                // Track exception for debug purposes(log. analytics).
                BWServiceLocator.Current.GetAnalyticsService().TrackExceptionWithInfo(message, ex);
                applicationInfo = null;
                bundleInfos = null;
                return null;
            }
        }

        private ApplicationLicenseFacade GetApplicationLicenseFacade(string applicationId)
        {
            return GetApplicationLicenseFacade(applicationId, out _, out _);
        }

        /// <summary>
        /// Any exception from loading the app's own license.lf is logged, tracked and returned as
        /// null.
        /// </summary>
        private AppLicense GetApplicationPersonalLicense(ApplicationInfo applicationInfo)
        {
            try
            {
                return applicationInfo.LoadApplicationLicense();
            }
            catch (Exception ex)
            {
                var message = "Error occurred while loading application license file";
                _logger.Error(message, ex);
                // Track exception for debug purposes(log. analytics).
                BWServiceLocator.Current.GetAnalyticsService().TrackExceptionWithInfo(message, ex);
                return null;
            }
        }

        private AppLicense GetApplicationPersonalLicense(string applicationId, out ApplicationInfo applicationInfo)
        {
            try
            {
                // Single throws when nothing matches as well as on duplicates, so an unknown id is
                // logged and tracked as an error here, unlike the facade lookup, which returns
                // null quietly.
                applicationInfo = _discoveredApps.Keys.Single(item => item.Id == applicationId);
                return GetApplicationPersonalLicense(applicationInfo);
            }
            catch (Exception ex)
            {
                var message = "Error occurred while loading application license file";
                _logger.Error(message, ex);
                // Track exception for debug purposes(log. analytics).
                BWServiceLocator.Current.GetAnalyticsService().TrackExceptionWithInfo(message, ex);
                applicationInfo = null;
                return null;
            }
        }

        private void NotifyLicensesChanged()
        {
            if (LicensesChanged == null) return;
            var licensesInfo = GetLicensesInformation();
            // Handlers run synchronously on the caller's thread before the triggering method
            // returns.
            LicensesChanged(this, new LicenseChangedEventArgs(licensesInfo));
        }

        private IEnumerable<LicenseInfo> GetLicensesInformation()
        {
            // The culture is read once on the calling thread and shared, because parallel workers
            // may run with a different CurrentUICulture.
            var culture = CultureInfo.CurrentUICulture;
            var factory = new LicenseFactory();

            var licenses = new ConcurrentBag<LicenseInfo>();

            // One factory instance is used by all workers at once; null results are dropped.
            Parallel.ForEach(_discoveredApps.Keys, k =>
            {
                var license = factory.Create(k, culture);
                if (license != null)
                {
                    licenses.Add(license);
                }
            });

            // ConcurrentBag keeps no order, so the order of the returned licenses can differ
            // between calls.
            return licenses;
        }
    }
}
