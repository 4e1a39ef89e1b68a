/*
 * Discovers installed add-in applications in the add-in folder, keeps them in shared lists, and
 * loads, switches and closes them through the System.AddIn pipeline. Discovery turns each
 * subfolder into an ApplicationContainer in _allApps, links bundles from the bundles folder,
 * builds ApplicationGroups keyed by extensibility ids, and passes license data to the
 * LicenseManager. The filter methods then prune _allApps. GetApplicationProxy activates an add-in
 * from the store caches that RebuildStoreCaches builds, initializes it with the shared Host and
 * stores the proxy on its container, which is what LoadedApps reports. Activation and closing
 * maintain each group's ActiveAppId and each extension's ParentAppId, and these decide which app
 * receives a group's service and close requests.
 */
using System;
using System.AddIn.Hosting;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Windows;
using Link360.Common;
using log4net;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Bundle;
using TORVOVO.Enterprise.Contracts;
using TORVOVO.Licensing;
using TORVOVO.MEF.Contracts;
using TORVOVO.Presentation.Helpers;
using TORVOVO.Shell.AppStore;
using TORVOVO.Shell.Dialogs;
using TORVOVO.Shell.Host;
using TORVOVO.Shell.Licensing;
using TORVOVO.ShellAppCommunication;
using TORVOVO.ShellAppCommunication.HostView;

namespace TORVOVO.Shell.Addins
{
    /// <summary>
    /// Owns the add-in state for the shell. Nothing is discovered until DiscoverAddins or
    /// DiscoverAddinsAfterInstallation runs, so lookups made before that see empty lists.
    /// </summary>
    public class AddInManager
    {
        private static readonly ILog Log = ServiceLocatorExtension.GetLogger<AddInManager>(BWServiceLocator.Current);
        private const string DefaultAddinsFolderName = "Addins";
        /// <summary>
        /// File name of the host contract assembly, loaded from the folder of the running
        /// executable. Its file major version is compared with an app's declared ContractVersion in
        /// IsShellUpdateNeeded.
        /// </summary>
        private const string ContractDllName = "TORVOVO.ShellAppCommunication.HostView.V4.dll";
        private readonly TORVOVO.Shell.Host.Host _host;
        /// <summary>
        /// Master list of discovered apps. DiscoverAddinsAfterInstallation replaces the list
        /// object, the filter methods remove entries from it, and LoadedApps, AllAppInfos,
        /// GetAddinInfo and the group logic all read it.
        /// </summary>
        private List<ApplicationContainer> _allApps;
        /// <summary>
        /// Bundles found by the last discovery. Bundle membership and licensing are copied onto the
        /// app containers by UpdateBundleInfoForApps.
        /// </summary>
        private List<BundleInfo> _allBundles;
        /// <summary>
        /// The reference is readonly but the contents are cleared and refilled. AllAppGroups hands
        /// out this same list instance, so callers see later changes.
        /// </summary>
        private readonly List<ApplicationGroup> _allAppGroups;
        private readonly ProductEnvironment _productEnvironment;
        /// <summary>
        /// Optional gate checked before GetApplicationService loads another app for its services.
        /// While it is null, every request passes. GateServicesByLicense installs it.
        /// </summary>
        public Func<string, bool> CanGetProxyFromOtherAppFunc;
        /// <summary>
        /// Filled lazily by UserProfile. The constructor's userProfile argument goes to the Host,
        /// not to this field.
        /// </summary>
        private IUser _userProfile;

        /// <summary>
        /// Built afresh on each access from containers whose IsLoaded is true, keyed by app id.
        /// ToDictionary throws if two loaded containers share an Id. DiscoverAddins skips duplicate
        /// ids, which prevents that case.
        /// </summary>
        internal Dictionary<string, ApplicationProxy> LoadedApps => _allApps
            .Where(a => a.IsLoaded)
            .ToDictionary(a => a.Id, a => a.ApplicationProxy);

        /// <summary>
        /// Returns a new list on each call, sorted by Title, so changes to the returned list do not
        /// affect _allApps.
        /// </summary>
        public List<ApplicationInfo> AllAppInfos => _allApps.Select(a => a.ApplicationInfo).OrderBy(a => a.Title)
            .ToList();

        public List<ApplicationGroup> AllAppGroups => _allAppGroups;

        public string PipelineRootFolder { get; private set; }

        public string AddinsRootFolder { get; private set; }

        public TORVOVO.Shell.Host.Host Host => _host;

        /// <summary>
        /// Set to true only inside ForceCloseAllAppsInGroup. It covers the span from after the
        /// extensions are shut down until the group's ActiveAppId is cleared, which includes the
        /// main application's Close call.
        /// </summary>
        internal bool ForceCloseApplications { get; private set; }

        /// <summary>
        /// Resolves App.Instance.UserAccountManager on first read and caches it. If that value is
        /// null, the lookup is retried on the next read.
        /// </summary>
        private IUser UserProfile
        {
            get
            {
                if (_userProfile == null)
                {
                    _userProfile = App.Instance.UserAccountManager;
                }
                return _userProfile;
            }
        }

        /// <summary>
        /// Normalizes both folders to absolute paths, so that RebuildStoreCaches compares full
        /// paths and AddInStore receives full paths. It also wires the service objects given to the
        /// Host. The ApplicationManagementService holds a back-reference to this manager.
        /// </summary>
        public AddInManager(string pipelineRootFolder, string addinsRootFolder, AppStoreManager appStoreManager,
            LicenseManager licenseManager, string currentCultureName, IUser userProfile = null)
        {
            // GetFullPath resolves a relative folder against the current directory. It throws for
            // a null or empty argument.
            PipelineRootFolder = Path.GetFullPath(pipelineRootFolder);
            AddinsRootFolder = Path.GetFullPath(addinsRootFolder);
            Log.InfoFormat("PipelineFolder: {0}", PipelineRootFolder);
            Log.InfoFormat("AddinsFolder: {0}", AddinsRootFolder);

            var productEnvironmentService = new ProductEnvironmentService();
            var hostFileService = new HostFileService();
            var applicationManagementService = new ApplicationManagementService
            {
                AppStoreManager = appStoreManager,
                AddInManager = this,
                CurrentCultureName = currentCultureName,
                LicenseManager = licenseManager
            };
            // This Host is the one passed to each add-in's Initialize in GetApplicationProxy, so
            // every activated add-in shares it.
            _host = new TORVOVO.Shell.Host.Host(this, productEnvironmentService, hostFileService,
                applicationManagementService, userProfile);

            // All three lists start empty here. _allApps and _allBundles may later be replaced by
            // discovery, but _allAppGroups keeps this instance.
            _allApps = new List<ApplicationContainer>();
            _allBundles = new List<BundleInfo>();
            _allAppGroups = new List<ApplicationGroup>();
            _productEnvironment = BWServiceLocator.Current.GetInstance<ProductEnvironment>();
        }

        /// <summary>
        /// The pipeline cache is rebuilt on every call. The add-in cache is rebuilt separately only
        /// when the add-in folder is not the "Addins" folder under the pipeline root, because
        /// AddInStore.Rebuild on the pipeline root already covers that default folder. Example:
        /// pipeline C:\P with add-ins in C:\P\addins matches ignoring case, so the second rebuild
        /// is skipped; add-ins in D:\Apps trigger it.
        /// </summary>
        public void RebuildStoreCaches()
        {
            RebuildPipelineSegmentsCache();
            if (!string.Equals(Path.Combine(PipelineRootFolder, DefaultAddinsFolderName), AddinsRootFolder,
                StringComparison.InvariantCultureIgnoreCase))
            {
                RebuildAddinsStoreCache();
            }
        }

        public void RebuildPipelineSegmentsCache()
        {
            try
            {
                // Rebuild returns its problems as warning strings rather than throwing. They are
                // only logged, so a segment that fails to register shows up later as a missing
                // add-in token.
                var warnings = AddInStore.Rebuild(PipelineRootFolder);
                foreach (var warning in warnings)
                {
                    Log.WarnFormat("Pipeline Rebuild Warning: {0}", warning);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and sent to analytics, then rethrown so the caller still
                // sees the rebuild fail.
                Log.Error(ex.Message, ex);
                BWServiceLocator.Current.GetAnalyticsService().TrackExceptionWithInfo(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Creates the add-in folder if needed, so the store call always has a folder to scan.
        /// </summary>
        public void RebuildAddinsStoreCache()
        {
            try
            {
                if (!Directory.Exists(AddinsRootFolder))
                {
                    Directory.CreateDirectory(AddinsRootFolder);
                }

                // AddInStore keeps its add-in cache in this file inside the add-in root. Without
                // the file a full RebuildAddIns is done; with it the cheaper UpdateAddIns only
                // refreshes the cache.
                var storeFilePath = Path.Combine(AddinsRootFolder, "AddIns.store");
                string[] warnings = null;
                if (!File.Exists(storeFilePath))
                {
                    warnings = AddInStore.RebuildAddIns(AddinsRootFolder);
                }
                else
                {
                    warnings = AddInStore.UpdateAddIns(AddinsRootFolder);
                }

                if (warnings != null)
                {
                    foreach (var warning in warnings)
                    {
                        Log.WarnFormat("AddIns Rebuild Warning: {0}", warning);
                    }
                }                
            }
            catch (Exception ex)
            {
                // Same policy as the pipeline rebuild: log, track, then rethrow.
                Log.Error(ex.Message, ex);
                BWServiceLocator.Current.GetAnalyticsService().TrackExceptionWithInfo(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Merges the folders on disk into the existing list instead of clearing it, so containers
        /// of apps that are already loaded keep their proxies. The merge runs on the copy
        /// currentApps, which lets the inner loop enumerate _allApps while entries are added and
        /// removed.
        /// </summary>
        public void DiscoverAddinsAfterInstallation()
        {
            if (!Directory.Exists(AddinsRootFolder))
            {
                Directory.CreateDirectory(AddinsRootFolder);
            }

            // Shallow copy. The container objects are shared with _allApps; only list membership
            // differs.
            var currentApps = new List<ApplicationContainer>(_allApps);

            var addinFolders = Directory.GetDirectories(AddinsRootFolder);
            foreach (var addinFolder in addinFolders)
            {
                var exists = false;
                try
                {
                    // A folder without readable app info yields null and is skipped. A folder that
                    // throws is logged by the catch below, and the scan continues with the next
                    // folder.
                    var appInfo = ApplicationInfo.Load(addinFolder, CultureInfo.CurrentUICulture.Name);

                    if (appInfo == null)
                    {
                        continue;
                    }

                    // The same Id with a different Version replaces the container: the old one
                    // leaves currentApps and every group's Extensions, and the new one is
                    // regrouped. The same Id and Version keeps the existing container. Example:
                    // loaded X v1 with folder now holding X v2 gives a fresh X v2 container
                    // without a proxy.
                    foreach (var app in _allApps)
                    {                        
                        if (app.Id == appInfo.Id && app.Version != appInfo.Version)
                        {
                            var applicationContainer = new ApplicationContainer(appInfo);
                            currentApps.RemoveAll(x => x.Id == app.Id);
                            // Only Extensions lists are purged. A group whose MainApplication was
                            // the old version gets the new container through
                            // AddApplicationToGroup, which overwrites MainApplication for
                            // non-extensions.
                            _allAppGroups.ForEach(g => g.Extensions.RemoveAll(e => e.Id == app.Id));
                            currentApps.Add(applicationContainer);
                            AddApplicationToGroup(applicationContainer);
                            exists = true;
                            break;
                        }
                        if(app.Id == appInfo.Id && app.Version == appInfo.Version)
                        {
                            exists = true;
                            break;
                        }
                    }

                    if (!exists)
                    {
                        var applicationContainer = new ApplicationContainer(appInfo);                  
                        currentApps.Add(applicationContainer);
                        AddApplicationToGroup(applicationContainer);
                    }
                    
                }
                catch (Exception ex)
                {
                    var msg = string.Format("Unable to load application info from folder '{0}'", addinFolder);
                    Log.Error(msg, ex);
                    BWServiceLocator.Current.GetAnalyticsService().TrackExceptionWithInfo(msg, ex);
                }
            }

            // In the enterprise edition, with a valid token, only apps granted by the access
            // rights or marked AlwaysLoadApplication are kept. Otherwise every merged app is kept.
            if (App.Instance.IsEnterpriseEdition && UserProfile != null && UserProfile.IsValidToken())
            {
                var accessRights = App.Instance.UserAccountManager.AccessRights;
                var accessList = accessRights.GetApps();
                // Contains runs against the access list once per app.
                var apps = currentApps.Where(x => accessList.Contains(x.Id) || x.ApplicationInfo.AlwaysLoadApplication);
                _allApps = apps.ToList();
            }
            else
            {
                _allApps = currentApps;
            }

            // Clear empties the old list object before the field is pointed at a freshly
            // discovered list.
            _allBundles.Clear();
            _allBundles = DiscoverBundles().ToList();

            // Bundle links are recomputed for the merged list, so replaced containers get their
            // bundle data too.
            UpdateBundleInfoForApps(_allApps, _allBundles);

            // Unlike DiscoverAddins, license info is refreshed here in every edition.
            UpdateLicensesInfo();
        }
        
        /// <summary>
        /// Full rediscovery: _allApps is emptied and rebuilt from disk. Any proxy held only by the
        /// old containers is no longer reachable through LoadedApps.
        /// </summary>
        public void DiscoverAddins()
        {
            if (!Directory.Exists(AddinsRootFolder))
            {
                Directory.CreateDirectory(AddinsRootFolder);
            }

            _allApps.Clear();
            var addinFolders = Directory.GetDirectories(AddinsRootFolder);
            // Directory.GetDirectories does not guarantee an order. When two folders declare the
            // same Id, whichever comes first is kept and the other is logged and tracked as a
            // duplicate.
            foreach (var addinFolder in addinFolders)
            {
                try
                {
                    var appInfo = ApplicationInfo.Load(addinFolder, CultureInfo.CurrentUICulture.Name);

                    if (appInfo != null)
                    {
                        var app = new ApplicationContainer(appInfo);
                        if (!_allApps.Any(container => container.Id == appInfo.Id))
                        {
                            _allApps.Add(app);
                        }
                        else
                        {
                            var telMessage = $"DiscoverAddins() failed to add: '{appInfo.Id}', it already exists in _allApps.";
                            Log.InfoFormat(telMessage);
                            BWServiceLocator.Current.GetAnalyticsService().TrackEvent("Duplicate addin attempted to add", telMessage);
                        }                        
                    }
                }
                catch (Exception ex)
                {
                    var msg = string.Format("Unable to load application info from folder '{0}'", addinFolder);
                    Log.Error(msg, ex);
                    BWServiceLocator.Current.GetAnalyticsService().TrackExceptionWithInfo(msg, ex);
                }
            }

            // Bundles are rediscovered on each call and attached to the new containers before
            // grouping.
            _allBundles.Clear();
            _allBundles = DiscoverBundles().ToList();

            UpdateBundleInfoForApps(_allApps, _allBundles);
            // Groups are rebuilt from scratch from the new list. An empty list leaves the previous
            // groups unchanged.
            GroupRelatedApplications(_allApps);
            // License data is initialized here only outside the enterprise edition.
            if (!App.Instance.IsEnterpriseEdition)
            {
                UpdateLicensesInfo();
            }
        }

        /// <summary>
        /// Handles pairs of apps joined by RelatedApp and drops one member of each pair from
        /// _allApps. When the app has its own license id (non-zero), it is removed if
        /// ShouldFilterApp says so, otherwise its related app is removed. With license id 0 the
        /// test runs on the related app instead. Returns the ids dropped so far, without
        /// duplicates. Example: A (license 5) related to B, ShouldFilterApp(A) false, so B is
        /// removed and ["B"] is returned.
        /// </summary>
        public List<string> FilterAllAddins(LicenseManager LicenseManager)
        {
            var filteredApps = new List<string>();
                                    
            // This scan has no try/catch, so an exception from ApplicationInfo.Load reaches the
            // caller.
            var addinFolders = Directory.GetDirectories(AddinsRootFolder);

            foreach (var addinFolder in addinFolders)
            {
                var appInfo = ApplicationInfo.Load(addinFolder, CultureInfo.CurrentUICulture.Name);

                if (appInfo != null && appInfo.RelatedApp != string.Empty && appInfo.RelatedApp != null) 
                {
                    // The related app is looked up in a folder named after its id under the add-in
                    // root.
                    var relatedAppInfo = ApplicationInfo.Load(Path.Combine(AddinsRootFolder, appInfo.RelatedApp), CultureInfo.CurrentUICulture.Name);

                    if (relatedAppInfo == null)
                    {
                        // A missing related folder ends the scan at once and returns only the ids
                        // gathered from earlier folders.
                        return filteredApps;
                    }

                    var applicationLicenseId = LicenseManager.GetApplicationLicenseId(appInfo.Id);
                    if (applicationLicenseId != 0)
                    {
                        //Addin
                        if (LicenseManager.ShouldFilterApp(appInfo.Id))
                        {
                            _allApps.RemoveAll(x => x.Id == appInfo.Id);
                            if (!filteredApps.Contains(appInfo.Id))
                            {
                                filteredApps.Add(appInfo.Id);
                            }
                        }
                        else
                        {
                            _allApps.RemoveAll(x => x.Id == appInfo.RelatedApp);
                            if (!filteredApps.Contains(appInfo.RelatedApp))
                            {
                                filteredApps.Add(appInfo.RelatedApp);
                            }
                        }
                    }
                    else
                    {
                        //MainApp
                        if (LicenseManager.ShouldFilterApp(appInfo.RelatedApp))
                        {
                            _allApps.RemoveAll(x => x.Id == appInfo.RelatedApp);
                            if (!filteredApps.Contains(appInfo.RelatedApp))
                            {
                                filteredApps.Add(appInfo.RelatedApp);
                            }
                        }
                        else
                        {
                            _allApps.RemoveAll(x => x.Id == appInfo.Id);
                            if (!filteredApps.Contains(appInfo.Id))
                            {
                                filteredApps.Add(appInfo.Id);
                            }
                        }
                    }
                }
            }

            return filteredApps;
        }

        /// <summary>
        /// Runs two passes over the add-in folders for ApplicationID. The first pass puts back into
        /// _allApps every app whose Id or RelatedApp equals it, skipping ids already present. The
        /// second pass applies the same pair rule as FilterAllAddins, with ShouldFilterApp's second
        /// argument set to true, and returns the dropped id from the first matching folder that has
        /// a RelatedApp. The result is empty when no such folder exists or its related folder is
        /// missing.
        /// </summary>
        public string FilterAddin(LicenseManager LicenseManager, string ApplicationID)
        {
            var addinFolders = Directory.GetDirectories(AddinsRootFolder);

            foreach (var addinFolder in addinFolders)
            {
                var appInfo = ApplicationInfo.Load(addinFolder, CultureInfo.CurrentUICulture.Name);

                if (appInfo != null)
                {
                    if (appInfo.Id == ApplicationID || appInfo.RelatedApp == ApplicationID)
                    {
                        var appToAdd = new ApplicationContainer(appInfo);

                        if (_allApps.All(x => x.Id != appToAdd.Id))
                        {
                            // A new container is added, so the app has no proxy and no bundle data
                            // until the next discovery.
                            _allApps.Add(new ApplicationContainer(appInfo));
                        }
                        else
                        {
                            var telMessage = $"FilterAddin() failed to add: '{appInfo.Id}', it already exists in _allApps.";
                            Log.InfoFormat(telMessage);
                            BWServiceLocator.Current.GetAnalyticsService().TrackEvent("Duplicate addin attempted to add", telMessage);
                        }
                    }
                }
            }

            foreach (var addinFolder in addinFolders)
            {
                var appInfo = ApplicationInfo.Load(addinFolder, CultureInfo.CurrentUICulture.Name);

                if (appInfo != null)
                {
                    if (appInfo.Id == ApplicationID || appInfo.RelatedApp == ApplicationID)
                    {                        
                        // Every matching app is taken off the AppStoreManager.ExcludedApps list,
                        // including ones without a RelatedApp that produce no return value.
                        AppStoreManager.ExcludedApps.Remove(appInfo.Id);

                        if (!string.IsNullOrEmpty(appInfo.RelatedApp))
                        {  
                            var relatedAppInfo = ApplicationInfo.Load(Path.Combine(AddinsRootFolder, appInfo.RelatedApp), CultureInfo.CurrentUICulture.Name);

                            if (relatedAppInfo == null)
                            {
                                // The related app's folder could not be read, so nothing is
                                // dropped and the caller gets an empty id.
                                return string.Empty;
                            }

                            var applicationLicenseId = LicenseManager.GetApplicationLicenseId(appInfo.Id);
                            if (applicationLicenseId != 0)
                            {
                                //Addin
                                if (LicenseManager.ShouldFilterApp(appInfo.Id, true))
                                {
                                    _allApps.RemoveAll(x => x.Id == appInfo.Id);
                                    return appInfo.Id;
                                }
                                else
                                {
                                    _allApps.RemoveAll(x => x.Id == appInfo.RelatedApp);
                                    return appInfo.RelatedApp;
                                }
                            }
                            else
                            {
                                //MainApp
                                if (LicenseManager.ShouldFilterApp(appInfo.RelatedApp, true))
                                {
                                    _allApps.RemoveAll(x => x.Id == appInfo.RelatedApp);
                                    return appInfo.RelatedApp;
                                }
                                else
                                {
                                    _allApps.RemoveAll(x => x.Id == appInfo.Id);
                                    return appInfo.Id;
                                }
                            }
                        }

                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Keeps only the listed ids plus apps marked AlwaysLoadApplication. A null or empty list
        /// clears everything, including the always-load apps. Example: list ["A"] over A, B
        /// (always-load) and C leaves A and B.
        /// </summary>
        public void FilterAddins(IEnumerable<string> addinsList)
        {
            if (addinsList != null && addinsList.Any())
            {
                _allApps.RemoveAll(x => !addinsList.Contains(x.Id) && !x.ApplicationInfo.AlwaysLoadApplication);
            }
            else
            {
                _allApps.Clear();
            }
        }

        /// <summary>
        /// Builds an id-to-bundles map from _allApps on each call, which throws if two containers
        /// share an Id. An unknown app gets an empty list.
        /// </summary>
        public IEnumerable<BundleInfo> GetBundleInfo(string app)
        {
            var appBundlesMap = _allApps.ToDictionary(findapp => findapp.Id, findapp => findapp.ContainedInBundles.AsEnumerable());

            if (appBundlesMap.ContainsKey(app))
            {
                return appBundlesMap[app];              
            }
            return new List<BundleInfo>();
        }

        /// <summary>
        /// Reads one BundleInfo per subfolder of the bundles path on each call. A missing bundles
        /// folder yields an empty list. There is no exception handling, so a failing
        /// BundleInfo.Load propagates to the caller.
        /// </summary>
        private IReadOnlyList<BundleInfo> DiscoverBundles()
        {
            var bundles = new List<BundleInfo>();
            
            var bundlesRootFolder = BWServiceLocator.Current.GetInstance<ProductEnvironment>().BundlesPath;
            if (!Directory.Exists(bundlesRootFolder))
            {
                return bundles;
            }
            var bundleFolders = Directory.GetDirectories(bundlesRootFolder);
            foreach (var pipelineSegmentFolder in bundleFolders)
            {
                bundles.Add(BundleInfo.Load(pipelineSegmentFolder, CultureInfo.CurrentUICulture.Name));
            }
            return bundles;
        }

        /// <summary>
        /// Sets two separate relations. ContainedInBundles lists the bundles that name the app and
        /// is reset first. LicensedByBundles is filled from what the LicenseManager reports each
        /// bundle licenses, and is appended to here.
        /// </summary>
        private void UpdateBundleInfoForApps(List<ApplicationContainer> appsToUpdate, IReadOnlyList<BundleInfo> bundles)
        {
            appsToUpdate.ForEach(x => x.ContainedInBundles.Clear());
            foreach (var bundle in bundles)
            {
                appsToUpdate.Where(x => bundle.ApplicationsIds.Contains<string>(x.Id)).ForEach(x => x.ContainedInBundles.Add(bundle));

                // Asks the LicenseManager once per bundle, so the licensed set depends on the
                // current license state and not only on the bundle manifest.
                string[] licensedApps = BWServiceLocator.Current.GetInstance<LicenseManager>().GetLicensedAppsFromBundle(bundle);

                appsToUpdate.Where(x => licensedApps.Contains(x.Id)).ForEach(x => x.LicensedByBundles.Add(bundle));
            }
        }

        /// <summary>
        /// Gives the LicenseManager every discovered app with the bundles licensing it, keyed by
        /// ApplicationInfo. Two containers sharing one info object would make ToDictionary throw.
        /// </summary>
        private void UpdateLicensesInfo()
        {
            var appsInfoLicenseMap = _allApps.ToDictionary(app => app.ApplicationInfo, app => app.LicensedByBundles.AsEnumerable());            
            var licenseManager = BWServiceLocator.Current.GetInstance<LicenseManager>();
            licenseManager.InitLicenses(appsInfoLicenseMap);
        }

        /// <summary>
        /// Places each app in one group per Extensibility id, or in a group named after its own id
        /// when it declares none. A non-extension becomes the group's MainApplication, and a later
        /// one overwrites it. An extension is added once per group. Example: E, an Extension with
        /// ["M","K"], joins groups M and K; K has no MainApplication until some non-extension
        /// declares K.
        /// </summary>
        private void GroupRelatedApplications(List<ApplicationContainer> apps)
        {
            if (!apps.Any())
            {
                return;
            }

            _allAppGroups.Clear();

            foreach (var application in apps)
            {
                var appIds = application.Extensibility.Length == 0
                    ? new[] {application.Id}
                    : application.Extensibility;

                for (var i = 0; i < appIds.Length; i++)
                {
                    var groupId = appIds[i];
                    // New groups are created only when no group with that id exists, so GroupIds
                    // stay unique.
                    var matchedGroup = _allAppGroups.FirstOrDefault(g => g.GroupId == groupId);
                    if (matchedGroup == null)
                    {
                        matchedGroup = new ApplicationGroup(groupId);
                        _allAppGroups.Add(matchedGroup);
                    }
                    if (application.ApplicationType != "Extension")
                    {
                        matchedGroup.MainApplication = application;
                    }
                    else if (!matchedGroup.Extensions.Exists(e => e.Id == application.Id))
                    {
                        matchedGroup.Extensions.Add(application);
                    }
                }
            }
        }

        /// <summary>
        /// Incremental version of the grouping logic, used when one app is merged in. It does not
        /// clear existing groups, so it depends on the caller having removed stale extension
        /// entries first.
        /// </summary>
        private void AddApplicationToGroup(ApplicationContainer application)
        {
            string[] appIds = application.Extensibility.Length == 0 ? new[] { application.Id } : application.Extensibility;

            for (var i = 0; i < appIds.Length; i++)
            {
                var groupId = appIds[i];
                // SingleOrDefault would throw on two groups with the same id, which the
                // create-only-when-missing rule prevents.
                var matchedGroup = _allAppGroups.SingleOrDefault(g => g.GroupId == groupId);
                if (matchedGroup == null)
                {
                    matchedGroup = new ApplicationGroup(groupId);
                    _allAppGroups.Add(matchedGroup);
                }
                if (application.ApplicationType != "Extension")
                {
                    matchedGroup.MainApplication = application;
                }
                else if (!matchedGroup.Extensions.Exists(e => e.Id == application.Id))
                {
                    matchedGroup.Extensions.Add(application);
                }
            }
        }

        /// <summary>
        /// Returns the file major version of the contract assembly found next to the running
        /// executable, for example 4 for a file version 4.x.y.z. It returns null when the
        /// executable's folder cannot be determined.
        /// </summary>
        private int? GetHostContractVersion()
        {
            string dllFolder = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            if (string.IsNullOrEmpty(dllFolder))
            {
                return null;
            }

            var contractDllAssembly = Assembly.LoadFrom(Path.Combine(dllFolder, ContractDllName));
            if (contractDllAssembly == null)
            {
                return null;
            }
            return FileVersionInfo.GetVersionInfo(contractDllAssembly.Location).FileMajorPart;
        }

        /// <summary>
        /// Returns null for an unknown app, a missing ContractVersion, or a leading segment that is
        /// not an integer. Examples: "12" with no dot gives 12, and "v2.0" gives null.
        /// </summary>
        private int? GetAppContractVersion(string appName)
        {
            var appInfo = GetAddinInfo(appName);
            if (appInfo == null)
            {
                return null;
            }
            var version = appInfo.ContractVersion;
            if (version == null)
            {
                return null;
            }
            // get version prior to '.'. i.e. 2 in '2.0.7313.18178'
            if (!int.TryParse(new string(version.TakeWhile(c => c != '.').ToArray()), out var appContractVersion))
            {
                return null;
            }

            return appContractVersion;
        }

        /// <summary>
        /// Returns the cached proxy when the app is loaded. Otherwise it finds the add-in token in
        /// the store caches, activates it, initializes it with the shared Host and records the
        /// proxy on its container. Activation failures are logged and give null. The splash window
        /// is disposed with the helper when the method returns.
        /// </summary>
        private ApplicationProxy GetApplicationProxy(string addinName, bool isShowSplashScreen = true)
        {
            if (LoadedApps.ContainsKey(addinName))
            {
                return LoadedApps[addinName];
            }

            // FindAddIns reads the store caches, so an add-in installed after the last cache
            // rebuild has no token and ends at "not found".
            var addinTokens = AddInStore.FindAddIns(typeof(TORVOVO.ShellAppCommunication.IApplication), PipelineRootFolder, AddinsRootFolder);
            var appInfo = AllAppInfos.FirstOrDefault(x => x.Id == addinName && x.ApplicationType != "Extension");
            // The factory is built even when no splash will be shown. appInfo may be null here,
            // for example for an extension.
            Func<Window> function = GetSplashScreen(appInfo);
            using (var splashScreenHelper = new SplashScreenHelper(Host.MainWindowHandle))
            {
                // The splash appears only when requested, and only for an app whose non-extension
                // info is known.
                if (isShowSplashScreen && appInfo != null &&
                    LoadedApps.All(x => x.Key != addinName)) // This condition is to check if this is the app extension being opened from the invoking parent app
                {
                    splashScreenHelper.Show(function);
                }
                // Token names are matched to the requested id ignoring case.
                var tokenAddIn = addinTokens.SingleOrDefault(t => t.Name.Equals(addinName, StringComparison.InvariantCultureIgnoreCase));
                if (tokenAddIn == null)
                {
                    Log.ErrorFormat("AddIn '{0}' not found", addinName);
                    return null;
                }
                try
                {
                    // Activation with FullTrust creates the add-in in its own application domain.
                    // Calls on `application` cross that boundary.
                    var application = tokenAddIn.Activate<IApplication>(AddInSecurityLevel.FullTrust);

                    // Only Initialize is timed. GetApplicationUI is not included in the logged
                    // figure.
                    var sw = Stopwatch.StartNew();
                    application.Initialize(Host);
                    Log.Info(
                        $"AddIn {addinName} used {sw.ElapsedMilliseconds}(ms) to initialize");
                    

                    var ui = application.GetApplicationUI();
                    var proxy = new ApplicationProxy(addinName, application, ui);
                    var applicationContainer = _allApps.FirstOrDefault(a => a.Id == addinName);

                    // An app activated from the store but not yet in _allApps, for example one
                    // installed just before, triggers a merge discovery and a second lookup.
                    if (applicationContainer == null)
                    {
                        DiscoverAddinsAfterInstallation();
                        applicationContainer = _allApps.FirstOrDefault(a => a.Id == addinName); // try now that we have the very latest                        
                    }
                        
                    // Storing the proxy on the container is what puts the app into LoadedApps and
                    // makes later calls return it without activation.
                    applicationContainer.ApplicationProxy = proxy;

                    return proxy;
                }
                catch (Exception ex)
                {
                    var msg = string.Format("Error occurred while loading addin '{0}'", tokenAddIn.Name);
                    Log.Error(msg, ex);
                    if (App.Instance != null)
                    {
                        BWServiceLocator.Current.GetAnalyticsService().TrackExceptionWithInfo(msg, ex);
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Returns a factory rather than a window, so the SplashScreenHelper decides when the
        /// window is created.
        /// </summary>
        private Func<Window> GetSplashScreen(ApplicationInfo appInfo)
        {
            var viewModel = new AddInViewModel(appInfo);
            return () => new ApplicationsLoadSplashScreen(viewModel) { ShowActivated = true };
        }

        /// <summary>
        /// Precondition: the app must be loaded, otherwise an error is logged and nothing happens.
        /// Because the app is loaded, GetApplicationProxy returns the cached proxy without
        /// activating anything. A shutdown failure is only logged, and the proxy and group state
        /// are still cleared, so the shell treats the app as closed either way.
        /// </summary>
        private void DeactivateAddin(string addinName)
        {
            if (!LoadedApps.ContainsKey(addinName))
            {
                Log.Error(string.Format("Trying to deactivate not loaded addin '{0}'", addinName));
                return;
            }
            var proxy = GetApplicationProxy(addinName);
            try
            {
                // AddInController.Shutdown shuts the add-in down and unloads its isolated domain.
                var controller = AddInController.GetAddInController(proxy.Application);
                controller.Shutdown();
            }
            catch (Exception ex)
            {                
                var msg = string.Format("Error occurred while shutting down addin '{0}'", addinName);
                Log.Error(msg, ex);
                BWServiceLocator.Current.GetAnalyticsService().TrackExceptionWithInfo(msg, ex);
            }

            var appContainer = _allApps.SingleOrDefault(a => a.Id == addinName);
            if (appContainer != null)
            {
                appContainer.ApplicationProxy = null;
            }

            // Without previousAppInfo, the group found is the one whose main app is this id, or
            // whose extension with this id has that main app as its parent.
            var appGroup = GetApplicationGroupByName(addinName);
            if (appGroup != null)
            {
                appGroup.ActiveAppId = null;
            }
        }

        /// <summary>
        /// Returns null for an id that is not in _allApps, including apps removed by the filter
        /// methods.
        /// </summary>
        public ApplicationInfo GetAddinInfo(string addinName)
        {
            var appContainer = _allApps.FirstOrDefault(a => a.Id == addinName);
            if (appContainer != null)
            {
                return appContainer.ApplicationInfo;
            }
            return null;
        }
        /// <summary>
        /// A loaded app never needs a shell update. Otherwise it returns true only when both
        /// versions are known and the host's major version is lower. Example: host 4 and app 5
        /// gives true; an unknown app version gives false.
        /// </summary>
        public bool IsShellUpdateNeeded(string addinName)
        {
            if (LoadedApps.ContainsKey(addinName))
            {
                return false;
            }
            // Reading the host version loads the contract assembly from disk on every call for an
            // app that is not loaded.
            int? hostVersion = GetHostContractVersion();
            int? appVersion = GetAppContractVersion(addinName);
            if(appVersion != null && hostVersion != null)
            {
                if (hostVersion < appVersion)
                {
                    return true;
                }
            }
            return false;
        }
       
        /// <summary>
        /// Loads the app if needed, which can show the splash screen. It returns null when
        /// activation fails.
        /// </summary>
        public FrameworkElement GetAddinUiControl(string addinName)
        {
            ApplicationProxy proxy = GetApplicationProxy(addinName);
            if (proxy != null)
            {
                return proxy.ApplicationControl;
            }
            return null;
        }

        /// <summary>
        /// Activation is attempted first. The parent links and ActiveAppId are updated even when no
        /// proxy could be obtained. UpdateParentApplicationInformation runs before the group lookup
        /// so that the lookup sees the new ParentAppId values.
        /// </summary>
        public void ActivateAddin(string addinName, ApplicationInfo previousAppInfo = null)
        {
            ApplicationProxy proxy = GetApplicationProxy(addinName);
            if (proxy != null)
            {
                proxy.ActivateApplication();                
            }
            UpdateParentApplicationInformation(addinName, previousAppInfo);            
            ApplicationGroup applicationGroup = GetApplicationGroupByName(addinName, previousAppInfo);
            if (applicationGroup != null)
            {
                applicationGroup.ActiveAppId = addinName;
            }
        }

        /// <summary>
        /// Rescans the bundles folder on each call and matches the id ignoring case. The answer
        /// comes from the license file inside that bundle's package folder.
        /// </summary>
        internal bool IsBundleActivated(string bundleId)
        {
            var bundle = DiscoverBundles().FirstOrDefault(b =>
                string.Equals(b.Id, bundleId, StringComparison.OrdinalIgnoreCase));
            if (bundle == null)
            {
                return false;
            }

            var bundleLicense = new BundleLicense(bundle.Id, Path.Combine(bundle.PackageFolder, "license.lf"));
            return bundleLicense.IsActivated();
        }
        /// <summary>
        /// With previousAppInfo, the parent group comes from GetParentApplicationGroup, and the
        /// matching extension gets that group's main app as its parent if it had none. Otherwise
        /// the method falls back to the search below.
        /// </summary>
        public ApplicationGroup GetApplicationGroupByName(string addinName, ApplicationInfo previousAppInfo = null)
        {
            if (previousAppInfo != null)
            {
                ApplicationGroup group = GetParentApplicationGroup(addinName, previousAppInfo);
                if (group != null)
                {
                    foreach (var ext in group.Extensions)
                    {
                        if(ext.Id == addinName && String.IsNullOrEmpty(ext.ParentAppId))
                        {
                            ext.ParentAppId = group.MainApplication.Id;
                        }
                    }
                    return group;
                }
            }
            return _allAppGroups.FirstOrDefault(x => x.MainApplication != null && (x.MainApplication.Id == addinName || x.Extensions.Exists(e => e.Id == addinName && e.ParentAppId == x.MainApplication.Id)));
        }

        /// <summary>
        /// Only acts when previousAppInfo is given. Precondition: addinName must be in _allApps,
        /// otherwise the first lookup throws. When switching away from an extension, the other
        /// extensions of the group lose their parent, so only the newly opened one stays tied to
        /// the main app. Example: group M with E1 (parent M) and E2; opening E2 from E1 gives E2
        /// parent M and E1 none.
        /// </summary>
        public void UpdateParentApplicationInformation(string addinName, ApplicationInfo previousAppInfo)
        {
            if (previousAppInfo!=null)
            {                
                var originalParentAppId = _allApps.FirstOrDefault(x => x.Id == addinName).ParentAppId;
                ApplicationGroup group = GetParentApplicationGroup(addinName, previousAppInfo);
                
                if (group != null)
                {
                    foreach (var ext in group.Extensions)
                    {
                        if (ext.Id == addinName && String.IsNullOrEmpty(ext.ParentAppId))
                        {
                            ext.ParentAppId = group.MainApplication.Id;
                        }
                    }
                }
                if (previousAppInfo.ApplicationType == "Extension" && group != null)
                {
                    foreach (var ext in group.Extensions)
                    {
                        if (ext.ParentAppId == group.MainApplication.Id && ext.Id != addinName)
                        {
                            ext.ParentAppId = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks at the first extension entry with this id that has a parent. It returns true when
        /// that group's active app differs from the parent, false when they match, and false when
        /// no entry has a parent. Example: E with parent M in a group whose active app is M gives
        /// false.
        /// </summary>
        public bool CheckIfExtensionOpenedFromAnotherApp(string addinName)
        {
            var appGroups = _allAppGroups.FindAll(applicationGroup => applicationGroup.Extensions.Exists(e => e.Id == addinName));
            foreach(var appGroup in appGroups)
            {
                foreach(var ext in appGroup.Extensions)
                {
                    if (ext.Id == addinName && !String.IsNullOrEmpty(ext.ParentAppId))
                    {
                        if (appGroup.ActiveAppId == ext.ParentAppId)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Chooses the group in one of three ways. An explicit ParentAppId selects the group whose
        /// main app has that id. An Application or Tool selects its own group. Any other type
        /// selects the group whose active app is the previous app. Precondition: addinName must be
        /// in _allApps, otherwise the container lookup throws.
        /// </summary>
        private ApplicationGroup GetParentApplicationGroup(string addinName, ApplicationInfo previousAppInfo)
        {
            var addinApplicationContainer = _allApps.FirstOrDefault(x => x.Id == addinName);
            var parentAppId = addinApplicationContainer.ParentAppId;
            ApplicationGroup group = null;
            if (addinApplicationContainer.ParentAppId != null)
            {
                group = _allAppGroups.FirstOrDefault(applicationGroup => applicationGroup.MainApplication != null && applicationGroup.MainApplication.Id == addinApplicationContainer.ParentAppId);
            }
            else if (addinApplicationContainer.ApplicationType == "Application" || addinApplicationContainer.ApplicationType == "Tool")
            {
                group = _allAppGroups.FirstOrDefault(applicationGroup => applicationGroup.MainApplication != null && applicationGroup.MainApplication.Id == addinApplicationContainer.Id);
            }
            else
            {
                group = _allAppGroups.FirstOrDefault(applicationGroup => applicationGroup.ActiveAppId == previousAppInfo.Id);
            }
            return group;
        }

        /// <summary>
        /// Exact, case-sensitive GroupId match. It returns null for an id that is not a group.
        /// </summary>
        public ApplicationGroup GetApplicationGroupByExtensibility(string extensibility)
        {
            return _allAppGroups.SingleOrDefault(x => x.GroupId == extensibility);
        }

        /// <summary>
        /// Asks each loaded app, through its file service, whether the file is open, and returns
        /// the first that says yes. Apps without the service are skipped. Errors are logged and the
        /// search moves on. It returns null when no loaded app has the file open.
        /// </summary>
        public string GetAddinWithOpenFile(string filePath)
        {
            foreach (var app in LoadedApps.Values)
            {
                try
                {
                    var appService = app.Application.GetService(nameof(IApplicationFileService)) as IApplicationFileService;
                    if (appService == null)
                    {
                        continue;
                    }
                    if(!appService.IsFileOpened(filePath))
                    {
                        continue;
                    }
                    return app.ApplicationName;
                }
                catch (Exception ex)
                {
                    var msg = string.Format("Error occurred while trying to check if addin has file open. AddIn: '{0}', File: {1}", app.ApplicationName, filePath);
                    Log.Error(msg, ex);
                    BWServiceLocator.Current.GetAnalyticsService().TrackExceptionWithInfo(msg, ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Loads the add-in if needed, possibly with a splash. It returns false when no proxy or no
        /// file service is available; otherwise it returns the add-in's own OpenFile result.
        /// </summary>
        public bool OpenFileInAddIn(string addinName, string filename)
        {
            var proxy = GetApplicationProxy(addinName);
            if (proxy == null)
            {
                return false;
            }

            var appService = proxy.Application.GetService(nameof(IApplicationFileService)) as IApplicationFileService;
            if (appService == null)
            {
                return false;
            }

            return appService.OpenFile(filename);
        }

        /// <summary>
        /// Launching goes through the main shell window and does not use this manager's proxy logic
        /// directly.
        /// </summary>
        internal void DisplayAddIn(string addInName)
        {
            App.Instance.MainShellWindow.LaunchApp(addInName, true);
        }

        /// <summary>
        /// A null list closes every active group. An empty list closes nothing and returns true.
        /// Otherwise the groups of each affected app are closed, and only if all of that succeeded,
        /// each group whose extensions include an affected id is closed through its main app.
        /// Because of &amp;=, one refusal makes the result false while the remaining closes are
        /// still attempted. Example: affected ["E"], where E is an extension of M, closes E's
        /// groups and then group M.
        /// </summary>
        public bool CloseAppsBeforeInstallation(IEnumerable<string> affectedApps)
        {
            var closedAll = true;

            if (affectedApps == null)
            {                                                                    
                closedAll = CloseAllGroups();
            }
            else
            {
                foreach (var appContainer in _allApps)
                {                    
                    if (affectedApps.Contains(appContainer.Id))
                    {
                        closedAll &= CloseGroupForApp(appContainer.ApplicationInfo);                        
                    }
                }
                if (closedAll)
                {
                    foreach (var group in _allAppGroups)
                    {
                        if (group.MainApplication != null)
                        {                            
                            foreach (var extension in group.Extensions)
                            {                                
                                if (affectedApps.Contains(extension.Id))
                                {
                                    closedAll &= CloseGroupForApp(group.MainApplication.ApplicationInfo);
                                }
                            }
                        }
                    }
                }               
            }
            return closedAll;
        }


        /// <summary>
        /// Only groups with an active app are considered. All stops at the first group that
        /// refuses, so later groups stay open.
        /// </summary>
        public bool CloseAllGroups()
        {
            return AllAppGroups
                .Where(group => group.ActiveAppId != null)
                .All(CloseAllAppsInGroup);
        }

        /// <summary>
        /// Only groups with an active app are considered, and closing is forced, with no chance for
        /// an app to refuse.
        /// </summary>
        public bool ForceCloseAllGroups()
        {
            return AllAppGroups
                .Where(group => group.ActiveAppId != null)
                .All(ForceCloseAllAppsInGroup);
        }


        /// <summary>
        /// Visits the same groups the app was placed in: its Extensibility ids, or its own id when
        /// there are none. Groups without an active app are skipped. After the first refusal, the
        /// remaining groups are still closed, but their results no longer change the false return.
        /// </summary>
        public bool CloseGroupForApp(ApplicationInfo appInfo)
        {
            var appIds = appInfo.Extensibility.Length == 0 ? new[] { appInfo.Id } : appInfo.Extensibility;
            bool closedAll = true;

            foreach (var id in appIds)
            {
                var group = GetApplicationGroupByExtensibility(id);
                if (group != null && group.ActiveAppId != null)
                {
                    if(closedAll)
                    {
                        closedAll = CloseAllAppsInGroup(group);
                    }
                    else
                    {
                        CloseAllAppsInGroup(group);
                    }
                }
            }
            return closedAll;
        }

        /// <summary>
        /// Closes the extensions first, then the main app. An app that reports it can close is
        /// deactivated at once. Otherwise it is brought to the front and asked to Close, and a
        /// false answer stops the method and leaves the rest open. A RemotingException from an
        /// extension is logged and the loop continues. Precondition: MainApplication must be set.
        /// </summary>
        private bool CloseAllAppsInGroup(ApplicationGroup group)
        {            
            foreach (var proxy in group.Extensions.Where(x => x.IsLoaded).Select(x => x.ApplicationProxy))
            {
                try
                {
                    if (proxy.Application.CanClose())
                    {
                        DeactivateAddin(proxy.ApplicationName);
                    }
                    else
                    {
                        // Launching before Close puts the app on screen while it handles the close
                        // request.
                        App.Instance.MainShellWindow.LaunchApp(proxy.ApplicationName);
                        if (!proxy.Application.Close())
                        {
                            return false;
                        }
                        DeactivateAddin(proxy.ApplicationName);
                    }
                }
                catch (RemotingException remotingException)
                {
                    Log.Error(remotingException);
                }
            }

            // A main app that is not loaded counts as closed.
            if (!group.MainApplication.IsLoaded)
            {
                return true;
            }
            if (group.MainApplication.ApplicationProxy.Application.CanClose())
            {
                DeactivateAddin(group.MainApplication.Id);
                return true;
            }
            App.Instance.MainShellWindow.LaunchApp(group.MainApplication.ApplicationProxy.ApplicationName);
            if (!group.MainApplication.ApplicationProxy.Application.Close())
            {
                return false;
            }
            DeactivateAddin(group.MainApplication.Id);

            
            return true;
        }

        /// <summary>
        /// Shuts every loaded extension down without asking it, then closes and shuts down the main
        /// app. Each proxy's container must appear exactly once in _allApps, because Single throws
        /// otherwise. The method returns true in every case where it completes.
        /// </summary>
        private bool ForceCloseAllAppsInGroup(ApplicationGroup group)
        {
            foreach (var proxy in group.Extensions.Where(x => x.IsLoaded).Select(x => x.ApplicationProxy))
            {                
                var controller = AddInController.GetAddInController(proxy.Application);
                controller.Shutdown();

                var appContainer = _allApps.Single(a => a.Id == proxy.ApplicationName);
                appContainer.ApplicationProxy = null;

                var appGroup = GetApplicationGroupByName(proxy.ApplicationName);
                if (appGroup != null)
                {
                    appGroup.ActiveAppId = null;
                }
            }

            // The flag stays true while the main app's Close runs, and is reset after the group's
            // active app is cleared.
            ForceCloseApplications = true;

            if (group.MainApplication != null && group.MainApplication.IsLoaded)
            {
                group.MainApplication.ApplicationProxy.Application.Close();
                var mainController = AddInController.GetAddInController(@group.MainApplication.ApplicationProxy.Application);

                mainController.Shutdown();

                var mainAppContainer = _allApps.Single(a => a.Id == @group.MainApplication.ApplicationProxy.ApplicationName);
                mainAppContainer.ApplicationProxy = null;
            }

            group.ActiveAppId = null;

            ForceCloseApplications = false;
            
            return true;
        }

        /// <summary>
        /// Gates GetApplicationService with the licence check a launch makes: an app in launchedApps (launched in
        /// this session) is checked as a known app.
        /// </summary>
        public void GateServicesByLicense(LicenseManager licenseManager, IDictionary<string, bool> launchedApps)
        {
            // The lambda captures the launchedApps dictionary, so entries added to it later change
            // the result. The first tuple item from CheckLicense is the allow flag.
            CanGetProxyFromOtherAppFunc = appId => licenseManager.CheckLicense(appId, launchedApps.ContainsKey(appId)).Item1;
        }

        /// <summary>
        /// applicationName may be a group id. In that case the group's active app is tried, or the
        /// name itself when none is active. If that yields no proxy and the group has a main app,
        /// the main app is tried. Each candidate passes the license gate first. Example: group G
        /// with active app E tries E, then main app M.
        /// </summary>
        internal object GetApplicationService(string applicationName, string serviceName)
        {
            ApplicationProxy a;
            if (this.GetApplicationGroupByExtensibility(applicationName) != null)
            {
                var appGroupActiveAppId = this.GetApplicationGroupByExtensibility(applicationName).ActiveAppId ?? applicationName;

                if (CanGetProxyFromOtherAppFunc != null && !CanGetProxyFromOtherAppFunc.Invoke(appGroupActiveAppId))
                {
                    return null;
                }
                
                // Loading here may activate the add-in, without a splash screen.
                a = this.GetApplicationProxy(appGroupActiveAppId, false);
                if (a == null && this.GetApplicationGroupByExtensibility(applicationName).MainApplication != null)
                {
                    appGroupActiveAppId = this.GetApplicationGroupByExtensibility(applicationName).MainApplication.Id;
                    if (CanGetProxyFromOtherAppFunc != null && !CanGetProxyFromOtherAppFunc.Invoke(appGroupActiveAppId))
                    {
                        return null;
                    }
                    a = this.GetApplicationProxy(appGroupActiveAppId, false);
                    
                }
            }
            else
            {
                if (CanGetProxyFromOtherAppFunc != null && !CanGetProxyFromOtherAppFunc.Invoke(applicationName))
                {
                    return null;
                }
                a = this.GetApplicationProxy(applicationName, false);
            }
            if (a != null)
            {
                // The service object comes from the add-in and may live in its domain. A null
                // proxy means null.
                return a.Application.GetService(serviceName);
            }

            return null;
        }

        /// <summary>
        /// Removal only takes the entry out of _allApps. Groups and any loaded proxy are left
        /// unchanged.
        /// </summary>
        public void Remove(AddInViewModel app)
        {
            this.RemoveAddin(app.Id);
        }

        public void RemoveAddin(string id)
        {
            _allApps.RemoveAll(item => item.Id == id);
        }

        /// <summary>
        /// Strips a leading separator from a rooted second path so that Path.Combine appends it
        /// instead of returning it alone. Example: ("C:\a", "\b") gives "C:\a\b". A drive-rooted
        /// "C:\b" starts with no separator, so it stays unchanged and Path.Combine returns it
        /// alone.
        /// </summary>
        private string PathCombine(string path1, string path2)
        {
            if (Path.IsPathRooted(path2))
            {
                path2 = path2.TrimStart(Path.DirectorySeparatorChar);
                path2 = path2.TrimStart(Path.AltDirectorySeparatorChar);
            }
            return Path.Combine(path1, path2);
        }        
    }
}
