/*
 * Talks to the app store web service over HTTP and keeps in-memory lists of products, layout
 * packs, components, bundles and printer firmware upgrades. Those lists are split into items that
 * can be downloaded and items whose store version is newer than the installed one. The
 * Get...Information and SetAll... methods fetch from the service and store results in the fields.
 * For products, they may instead read a local cache whose version GUID is checked against the
 * server's. The Get... accessors then hand out ObservableCollection copies, mostly taken under
 * _threadLock. Package downloads go through a DownloadWindow, and store responses may pass a
 * client IP header to the analytics service once.
 */
using AppStoreServiceDtos;
using AppStoreServiceDtos.DTO;
using Link360.Common;
using TORVOVO.Common.Analytics;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Layouts;
using TORVOVO.Enterprise.Contracts;
using TORVOVO.InstallAction;
using TORVOVO.Shell.Packs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using Newtonsoft.Json.Linq;
using UIExtensions;

using TORVOVO.Licensing.Presentation;
using Application = System.Windows.Application;
namespace TORVOVO.Shell.AppStore
{
    /// <summary>
    /// Holds store listings as instance state, so callers must run the matching refresh
    /// (GetAppInformation, GetLayoutInformation, GetBundleInformationFromAppStore,
    /// GetComponentInformationFromAppStore) before the getters return store data.
    /// </summary>
    public class AppStoreManager
    {
        /// <summary>
        /// Base address that CreateHttpWebRequest prefixes to each relative path by plain string
        /// concatenation, read from settings on every access.
        /// </summary>
        public string AppStoreUrl => AppSettings.AppStoreServerUrl;
        /// <summary>
        /// Sent verbatim as the Authorization header of every request built by
        /// CreateHttpWebRequest.
        /// </summary>
        public const string AuthorizationKey = "APP_STORE_AUTHORIZATION_KEY";

        /// <summary>
        /// Resolved lazily by ProvideIpAddressInfoToAnalyticsService and reused afterwards.
        /// </summary>
        private IAnalyticsService _analyticsService;
        /// <summary>
        /// Becomes true once the analytics service accepts an IP address; after that
        /// ProvideIpAddressInfoToAnalyticsService returns at once. Read and written under
        /// _analyticsLock.
        /// </summary>
        private bool _isIPAddressSetInAnalytics = false;
        /// <summary>
        /// Response header name read for the client IP that is passed to analytics.
        /// </summary>
        private const string IPAddressHeaderKey = "ClientIPAddress";

        /// <summary>
        /// Products that are not installed and have IsHidden false; filled by GetAppInformation.
        /// </summary>
        List<ProductDto> _appsAvailableToDownload = new List<ProductDto>();
        /// <summary>
        /// Products that are not installed, hidden ones included; filled by GetAppInformation.
        /// </summary>
        List<ProductDto> _appsAvailableToDownloadIncludingHidden = new List<ProductDto>();
        /// <summary>
        /// Installed products whose store version is higher, after the exclusion and enterprise
        /// filters in GetAppInformation.
        /// </summary>
        List<ProductDto> _appsThatNeedUpdating = new List<ProductDto>();
        /// <summary>
        /// Full product list. GetAppInformation narrows it to non-hidden items at its end, while
        /// SetAllAppInfos replaces it with the unfiltered list.
        /// </summary>
        List<ProductDto> _appsAll = new List<ProductDto>();
        /// <summary>
        /// Has no initializer and the constructor does not set it, so it stays null until
        /// GetAppInformation runs; GetAllAppsFromAppStoreIncludingHiddenItems needs that call
        /// first.
        /// </summary>
        List<ProductDto> _appsAllIncludingHidden;
        /// <summary>
        /// Filled only when GetAllPrinterFirmwareUpgradesFromAppStore is called with isUseCache
        /// false.
        /// </summary>
        List<PrinterUpgradeInfoDto> _printersUpgradesAll = new List<PrinterUpgradeInfoDto>();
        List<ComponentDto> _componentsAvailableToDownload = new List<ComponentDto>();
        List<ComponentDto> _componentsThatNeedUpdating = new List<ComponentDto>();
        /// <summary>
        /// Bundles from the IsHidden=false query, replaced by GetBundleInformationFromAppStore and
        /// by GetInstalledBundleDtos.
        /// </summary>
        List<BundleDto> _bundles = new List<BundleDto>();
        /// <summary>
        /// Bundles from the unfiltered query, used to find installed bundles that are no longer in
        /// the visible list.
        /// </summary>
        List<BundleDto> _allBundles = new List<BundleDto>();
        List<BundleDto> _bundlesAvailableToDownload = new List<BundleDto>();
        List<BundleDto> _bundlesThatNeedUpdating = new List<BundleDto>();
        /// <summary>
        /// All layout packs from the store, replaced by SetAllLayoutInfos; empty when the store is
        /// disabled.
        /// </summary>
        List<LayoutPackDto> _layouts = new List<LayoutPackDto>();
        List<LayoutPackDto> _layoutPacksThatNeedUpdating = new List<LayoutPackDto>();
        List<LayoutPackDto> _layoutsAvailableToDownload = new List<LayoutPackDto>();

        /// <summary>
        /// Starts every cache list empty; _appsAllIncludingHidden is left null.
        /// </summary>
        public AppStoreManager()
        {
            _isIPAddressSetInAnalytics = false;
            _appsAvailableToDownload = new List<ProductDto>();
            _appsThatNeedUpdating = new List<ProductDto>();
            _appsAll = new List<ProductDto>();
            _appsAvailableToDownloadIncludingHidden = new List<ProductDto>();
            _printersUpgradesAll = new List<PrinterUpgradeInfoDto>();
            _componentsAvailableToDownload = new List<ComponentDto>();
            _componentsThatNeedUpdating = new List<ComponentDto>();
            _bundles = new List<BundleDto>();
            _allBundles = new List<BundleDto>();
            _bundlesAvailableToDownload = new List<BundleDto>();
            _bundlesThatNeedUpdating = new List<BundleDto>();
            _layouts = new List<LayoutPackDto>();
            _layoutsAvailableToDownload = new List<LayoutPackDto>();
            _layoutPacksThatNeedUpdating = new List<LayoutPackDto>();
        }

        private AppSettingsManager _appSettings;

        /// <summary>
        /// Resolves the settings manager from the service locator on first use and keeps it for
        /// later calls.
        /// </summary>
        private AppSettingsManager AppSettings
        {
            get
            {
                if (_appSettings == null)
                {
                    _appSettings = BWServiceLocator.Current.GetInstance<AppSettingsManager>();
                }

                return _appSettings;
            }
        }

        /// <summary>
        /// Static, so its entries are shared by every AppStoreManager instance. Product IDs listed
        /// here are removed by GetAllAppsFromAppStore and skipped for updates in GetAppInformation,
        /// with the exception described there.
        /// </summary>
        public static List<string> ExcludedApps = new List<string>();

        /// <summary>
        /// Guards the cache lists. A C# lock is reentrant on the same thread, which lets
        /// GetAppInformation call GetAllAppInfo and GetLayoutInformation call SetAllLayoutInfos
        /// while already holding it.
        /// </summary>
        private object _threadLock = new object();

        /// <summary>
        /// Wraps the single package in an array and returns its stream. It returns null when
        /// DownloadPackages gives an empty list, as it does when the store is disabled.
        /// </summary>
        public Stream DownloadZipAppsPack(IPackageDto productToDownload)
        {
            return DownloadZipAppsPacks(new IPackageDto[] { productToDownload }).FirstOrDefault();
        }

        /// <summary>
        /// Goes through DownloadPackages, which creates a WPF window owned by the main window, so
        /// this must run on the UI thread.
        /// </summary>
        public List<Stream> DownloadZipAppsPacks(IEnumerable<IPackageDto> productsToDownload)
        {
            return DownloadPackages(productsToDownload);
        }

        /// <summary>
        /// Download multiple layout packs
        /// </summary>
        /// <param name="layoutPacksToDownload"></param>
        /// <returns></returns>
        public List<Stream> DownloadZipLayoutPacks(IEnumerable<IPackageDto> layoutPacksToDownload)
        {
            // Same download path as DownloadZipAppsPacks; the kind of package does not change how
            // the download runs.
            return DownloadPackages(layoutPacksToDownload);
        }

        /// <summary>
        /// Download multiple components
        /// </summary>
        /// <param name="componentsToDownload"></param>
        /// <returns></returns>
        public List<Stream> DownloadZipComponentsPacks(IEnumerable<IPackageDto> componentsToDownload)
        {
            return DownloadPackages(componentsToDownload);
        }

        /// <summary>
        /// Guards only _isIPAddressSetInAnalytics and _analyticsService, independently of
        /// _threadLock.
        /// </summary>
        private object _analyticsLock = new object();

        /// <summary>
        /// Gets a list of products that can be downloaded (not yet installed).
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<ProductDto> GetAppsAvailableForDownload(bool includeHiddenItems = false)
        {
            ObservableCollection<ProductDto> productApps = null;
            // The flag picks which list to copy. Because a copy is returned, a later
            // GetAppInformation, which clears and refills these lists, does not change the
            // collection the caller holds.
            if (includeHiddenItems && _appsAvailableToDownloadIncludingHidden != null)
            {
                productApps = new ObservableCollection<ProductDto>(_appsAvailableToDownloadIncludingHidden);
            }
            else if (!includeHiddenItems && _appsAvailableToDownload != null)
            {
                productApps = new ObservableCollection<ProductDto>(_appsAvailableToDownload);
            }
            else
            {
                // Reached only if the chosen list is null.
                productApps = new ObservableCollection<ProductDto>();
            }

            return productApps;
        }

        /// <summary>
        /// Gets a list of layouts that can be downloaded (not yet installed).
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<LayoutPackDto> GetLayoutsAvailableForDownload(bool includeHiddenItems = false)
        {
            ObservableCollection<LayoutPackDto> layouts = null;
            lock (_threadLock)
            {
                // Copied under the lock so a concurrent GetLayoutInformation cannot clear the list
                // during the copy.
                layouts = new ObservableCollection<LayoutPackDto>(_layoutsAvailableToDownload);
            }
            return layouts;
        }


        public ObservableCollection<ProductDto> GetAppsThatNeedUpdating()
        {
            ObservableCollection<ProductDto> productApps = null;
            lock (_threadLock)
            {
                // Holds only the entries added by the last GetAppInformation call; empty before
                // that.
                productApps = new ObservableCollection<ProductDto>(_appsThatNeedUpdating);
            }
            return productApps;
        }

        public ObservableCollection<LayoutPackDto> GetLayoutPacksThatNeedUpdating()
        {
            ObservableCollection<LayoutPackDto> layouts = null;
            lock (_threadLock)
            {
                // Entries come from the last GetLayoutInformation call.
                layouts = new ObservableCollection<LayoutPackDto>(_layoutPacksThatNeedUpdating);
            }
            return layouts;
        }

        /// <summary>
        /// Gets a list of all of the applications from the app store.
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<ProductDto> GetAllAppsFromAppStore()
        {
            ObservableCollection<ProductDto> productApps = null;
            lock (_threadLock)
            {
                // Removes excluded IDs from _appsAll itself, not only from the copy, so they stay
                // gone until the next refresh replaces _appsAll. Example: with ExcludedApps ["A"],
                // an _appsAll of A, B, C becomes B, C.
                ExcludedApps.ForEach(item => _appsAll.RemoveAll(x => x.ProductId == item));
                productApps = new ObservableCollection<ProductDto>(_appsAll);
            }

            return productApps;
        }

        /// <summary>
        /// Gets a list of all of the applications from the app store, including hidden items.
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<ProductDto> GetAllAppsFromAppStoreIncludingHiddenItems()
        {
            ObservableCollection<ProductDto> productApps = null;
            lock (_threadLock)
            {
                // While _appsAllIncludingHidden is still null, before the first GetAppInformation,
                // the ObservableCollection constructor throws ArgumentNullException.
                productApps = new ObservableCollection<ProductDto>(_appsAllIncludingHidden);
            }
            return productApps;
        }

        public ObservableCollection<PrinterUpgradeInfoDto> GetAllPrinterFirmwareUpgradesFromAppStore(bool isUseCache)
        {
            ObservableCollection<PrinterUpgradeInfoDto> printerUpgrades = null;
            lock (_threadLock)
            {
                // With isUseCache false the store is queried while _threadLock is held, so other
                // cache readers wait for the request. Web or parsing errors propagate, and the old
                // list is kept. With true the last fetched list is returned, which is empty if
                // nothing was fetched yet.
                if (!isUseCache)
                {
                    _printersUpgradesAll = GetPrinterFirmwareInfoFromAppStore().ToList();
                }
                printerUpgrades = new ObservableCollection<PrinterUpgradeInfoDto>(_printersUpgradesAll);
            }
            return printerUpgrades;

        }

        public ObservableCollection<BundleDto> GetAllBundlesFromAppStore()
        {
            ObservableCollection<BundleDto> bundleApps = null;
            lock (_threadLock)
            {
                // Bundles from the last GetBundleInformationFromAppStore or GetInstalledBundleDtos
                // call.
                bundleApps = new ObservableCollection<BundleDto>(_bundles);
            }
            return bundleApps;
        }

        /// <summary>
        /// Gets a list of all of the layout packs from the app store.
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<LayoutPackDto> GetAllLayoutsFromAppStore()
        {
            ObservableCollection<LayoutPackDto> layouts = null;
            lock (_threadLock)
            {
                layouts = new ObservableCollection<LayoutPackDto>(_layouts);
            }
            return layouts;
        }

        public ObservableCollection<BundleDto> GetBundlesAvailableForDownload()
        {
            ObservableCollection<BundleDto> bundleApps = null;
            lock (_threadLock)
            {
                // Filled only by GetBundleInformationFromAppStore.
                bundleApps = new ObservableCollection<BundleDto>(_bundlesAvailableToDownload);
            }
            return bundleApps;
        }


        public ObservableCollection<BundleDto> GetBundlesThatNeedUpdating()
        {
            ObservableCollection<BundleDto> bundleApps = null;
            lock (_threadLock)
            {
                // Includes installed bundles that are no longer listed as visible, as added in
                // GetBundleInformationFromAppStore.
                bundleApps = new ObservableCollection<BundleDto>(_bundlesThatNeedUpdating);
            }
            return bundleApps;
        }

        /// <summary>
        /// Gets a list of components that can be downloaded (not yet installed).
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<ComponentDto> GetComponentsAvailableForDownload()
        {
            // Copies the list filled by GetComponentInformationFromAppStore.
            return new ObservableCollection<ComponentDto>(_componentsAvailableToDownload);
        }


        public ObservableCollection<ComponentDto> GetComponentsThatNeedUpdating()
        {
            return new ObservableCollection<ComponentDto>(_componentsThatNeedUpdating);
        }

        public void GetAppInformation(List<PackItem> applicationsInstalled, bool isUseCache = true)
        {
            lock (_threadLock)
            {
                // Get all of the apps from the local cache
                Guid? appStoreCacheGuid = GetAppStoreProductsCacheVersion();
                // The server version is fetched before the local one. A null server version, from
                // a failed request, makes GetAllAppInfo read the local cache when isUseCache is
                // true.
                Guid localCacheGuid = AppCacheManager.Instance.GetCacheVersion();
                _appsAll = GetAllAppInfo(appStoreCacheGuid, localCacheGuid, isUseCache);

                // Cleared only after GetAllAppInfo returns, so a fetch that throws leaves the
                // previous classification and _appsAll unchanged.
                _appsThatNeedUpdating.Clear();
                _appsAvailableToDownload.Clear();
                _appsAvailableToDownloadIncludingHidden.Clear();

                // Stays empty outside the enterprise edition, where it is not consulted.
                IEnumerable<string> allowedApps = new List<string>();

                if (App.Instance.IsEnterpriseEdition)
                {
                    // Get the permitted products for the installed user account
                    allowedApps = App.Instance.UserAccountManager.AccessRights.GetApps();
                }

                foreach (var product in _appsAll)
                {
                    // SingleOrDefault throws InvalidOperationException if two installed packs
                    // share this Entry, so a duplicate install aborts the whole refresh.
                    PackItem app = applicationsInstalled.SingleOrDefault(pack => pack.Entry == product.ProductId);

                    // Installed: the product is added to the update list only if its version is
                    // higher. An installed product with the same or an older store version goes to
                    // no list. Example: installed 2.9 against store 2.10 counts as newer, because
                    // versions compare part by part as numbers.
                    if (app != null)
                    {
                        // It is installed, check if there is a more recent version in app store
                        if (IsOnlineVersionNewer(app.Version.ToString(), product.Version))
                        {
                            // Excluded products are skipped for updates, except the custom lite
                            // app. That app is skipped only when the custom pro app is installed;
                            // with pro absent, the lite update is still offered.
                            if (ExcludedApps.Contains(product.ProductId))
                            {
                                // Check for Custom L and P
                                if (product.ProductId.Equals(ApplicationConstants.CUSTOM_LITE_APP_NAME))
                                {
                                    if (applicationsInstalled.Any(pack => pack.Entry == ApplicationConstants.CUSTOM_PRO_APP_NAME))
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            // In the enterprise edition only products in the account's allowed
                            // list are offered as updates; the two download lists are not filtered
                            // this way.
                            if (!App.Instance.IsEnterpriseEdition || allowedApps.Contains(product.ProductId))
                                _appsThatNeedUpdating.Add(product);
                        }
                    }
                    else
                    {
                        // Hidden products appear only in the including-hidden download list.
                        if (product.IsHidden == false)
                        {
                            _appsAvailableToDownload.Add(product);
                        }

                        _appsAvailableToDownloadIncludingHidden.Add(product);
                    }
                }

                // Keeps the unfiltered list for the hidden-items getter, then narrows _appsAll to
                // visible products as a new list. Example: store products A (visible) and H
                // (hidden) give _appsAllIncludingHidden [A, H] and _appsAll [A].
                _appsAllIncludingHidden = _appsAll;
                _appsAll = _appsAll.Where(a => !a.IsHidden).ToList();
            }
        }

        public void GetLayoutInformation(List<InstalledLayoutPack> layoutsInstalled)
        {
            lock (_threadLock)
            {
                // Fills _layouts from the store first, as GetAppInformation and
                // GetBundleInformationFromAppStore fetch their lists.
                SetAllLayoutInfos();
                // Cleared after SetAllLayoutInfos succeeds; if its request throws, the previous
                // results stay.
                _layoutsAvailableToDownload.Clear();
                _layoutPacksThatNeedUpdating.Clear();

                foreach (var layout in _layouts)
                {
                    // Matched by LayoutPackId against PackageId; two installed packs with the same
                    // ID make SingleOrDefault throw.
                    InstalledLayoutPack installedLayout = layoutsInstalled.SingleOrDefault(pack => pack.LayoutPackId == layout.PackageId);
                    if (installedLayout != null)
                    {
                        // It is installed, check if there is a more recent version in app store
                        if (IsOnlineVersionNewer(installedLayout.Version.ToString(), layout.Version))
                        {
                            _layoutPacksThatNeedUpdating.Add(layout);
                        }
                    }
                    else
                    {
                        // It is not installed
                        {
                            // Every store layout that is not installed is offered; layout packs
                            // are not filtered for hidden items here.
                            _layoutsAvailableToDownload.Add(layout);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads component information.
        /// </summary>
        public void GetComponentInformationFromAppStore(List<PackItem> componentsInstalled)
        {
            // Get the components from the App Store.
            var componentList = GetComponentsFromAppStore();
            // Cleared only after the fetch succeeds, so a failed request leaves the previous
            // results. With the store disabled the fetch returns an empty sequence and both lists
            // end up empty.
            _componentsAvailableToDownload.Clear();
            _componentsThatNeedUpdating.Clear();

            // Runs without _threadLock and refetches components on every call.
            foreach (var component in componentList)
            {
                // Duplicate installed entries with this ComponentId make SingleOrDefault throw.
                PackItem packInstalled = componentsInstalled.SingleOrDefault(pack => pack.Entry == component.ComponentId);
                if (packInstalled != null)
                {
                    // It is installed, check if there is a more recent version in app store
                    if (IsOnlineVersionNewer(packInstalled.Version.ToString(), component.Version))
                    {
                        _componentsThatNeedUpdating.Add(component);
                    }
                }

                else
                {
                    // It is not installed
                    _componentsAvailableToDownload.Add(component);
                }
            }
        }


        /// <summary>
        /// Returns the visible store bundles whose PackageId matches an installed pack Entry, and
        /// replaces _bundles with the fresh fetch as a side effect. Installed packs flagged
        /// IsGeneratedBundle still count here, unlike in GetBundleInformationFromAppStore.
        /// </summary>
        public List<BundleDto> GetInstalledBundleDtos(List<PackItem> bundlesInstalled)
        {
            var result = new List<BundleDto>();
            lock (_threadLock)
            {
                _bundles = GetBundlesFromAppStore().ToList();

                foreach (var bundle in _bundles)
                {
                    var installedBundle = bundlesInstalled.SingleOrDefault(pack => pack.Entry == bundle.PackageId);
                    if (installedBundle != null)
                    {
                        result.Add(bundle);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Makes two store requests, one for visible bundles and one for all bundles, then
        /// classifies both against the installed packs.
        /// </summary>
        public void GetBundleInformationFromAppStore(List<PackItem> bundlesInstalled)
        {
            lock (_threadLock)
            {
                // Both fetches finish before the lists are cleared, so a failed request leaves the
                // previous results.
                _bundles = GetBundlesFromAppStore().ToList();
                _allBundles = GetBundlesFromAppStore(true).ToList();
                _bundlesAvailableToDownload.Clear();
                _bundlesThatNeedUpdating.Clear();

                // In case an admin takes a bundle offline we should still show the update if the state changes
                foreach (var bundle in _allBundles.Where(bundleA => !_bundles.Any(bundleB => bundleB.PackageId == bundleA.PackageId)).ToList())
                {
                    // First pass: bundles present in the full list but missing from the visible
                    // one. They can be offered as updates if installed, but are never offered for
                    // download. Example: visible [B1], all [B1, B2], B2 installed at 1.0 and
                    // listed at 1.1 → B2 goes to the update list only.
                    var installedBundle = bundlesInstalled.SingleOrDefault(pack => pack.Entry == bundle.PackageId && !pack.IsGeneratedBundle);
                    if (installedBundle != null)
                    {
                        if (IsOnlineVersionNewer(installedBundle.Version.ToString(), bundle.Version))
                        {
                            _bundlesThatNeedUpdating.Add(bundle);
                        }
                    }
                }

                foreach (var bundle in _bundles)
                {
                    // Installed packs flagged IsGeneratedBundle are ignored, so a bundle present
                    // only as a generated pack counts as not installed.
                    var installedBundle = bundlesInstalled.SingleOrDefault(pack => pack.Entry == bundle.PackageId && !pack.IsGeneratedBundle);
                    // Not installed, or installed only as a generated pack, so it is offered for
                    // download.
                    if (installedBundle == null)
                    {
                        _bundlesAvailableToDownload.Add(bundle);
                    }
                    else if (IsOnlineVersionNewer(installedBundle.Version.ToString(), bundle.Version))
                    {
                        _bundlesThatNeedUpdating.Add(bundle);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the blocking HTTP and cache work of SetAllAppInfos onto a thread-pool thread so
        /// the caller's thread is not held during the requests.
        /// </summary>
        public async Task SetAllAppInfoAsync(bool isUseCache)
        {
            await Task.Run(() =>
            {
                SetAllAppInfos(isUseCache);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Makes the same cache-or-store decision as GetAllAppInfo. It stores the unfiltered result
        /// in _appsAll without classifying it against installed apps, so the update and download
        /// lists are left as they were.
        /// </summary>
        public void SetAllAppInfos(bool isUseCache)
        {
            lock (_threadLock)
            {
                List<ProductDto> products = new List<ProductDto>();
                Guid? appStoreCacheGuid = GetAppStoreProductsCacheVersion();
                Guid localCacheGuid = AppCacheManager.Instance.GetCacheVersion();

                // Goes to the store when it is enabled and either the server cache version is
                // known and differs from the local one, or the caller bypasses the cache. Example:
                // server version equal to the local one with isUseCache true → cache branch;
                // isUseCache false → store request even when they are equal.
                if (AppSettings.IsAppStoreDisabled == false && ((appStoreCacheGuid.HasValue && appStoreCacheGuid.Value != localCacheGuid) || !isUseCache))
                {
                    products = GetProductsFromAppStore().ToList();
                    // If the server version is null, .Value throws inside this try, so the fetched
                    // products are kept but not written to the cache. Other cache-write failures
                    // are ignored the same way.
                    try
                    {
                        AppCacheManager.Instance.SetCache(products, appStoreCacheGuid.Value);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    try
                    {
                        products = AppCacheManager.Instance.GetCache();
                    }
                    catch (Exception)
                    {
                        // The retry passes isUseCache false, so it goes to the store when the
                        // store is enabled. When the store is disabled it reads the cache once
                        // more and returns an empty list if that fails again.
                        products = GetAllAppInfo(appStoreCacheGuid, localCacheGuid, false);
                    }
                }
                _appsAll = products;
            }
        }

        public async Task SetAllLayoutInfoAsync()
        {
            await Task.Run(() =>
            {
                SetAllLayoutInfos();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// With the store disabled _layouts becomes an empty list; otherwise request errors
        /// propagate and _layouts keeps its old value.
        /// </summary>
        public void SetAllLayoutInfos()
        {
            lock (_threadLock)
            {
                List<LayoutPackDto> layouts = new List<LayoutPackDto>();

                if (AppSettings.IsAppStoreDisabled == false)
                {
                    layouts = GetLayoutsFromAppStore().ToList();
                }
                _layouts = layouts;
            }
        }

        /// <summary>
        /// Used by GetAppInformation and by the fallback in SetAllAppInfos. Recursion goes at most
        /// one level, because the retry passes isUseCache false and that path does not recurse.
        /// </summary>
        private List<ProductDto> GetAllAppInfo(Guid? appStoreCacheGuid, Guid localCacheGuid, bool isUseCache)
        {
            List<ProductDto> products = new List<ProductDto>();
            lock (_threadLock)
            {
                // Check if the cache needs to be updated
                if (AppSettings.IsAppStoreDisabled == false && ((appStoreCacheGuid.HasValue && appStoreCacheGuid.Value != localCacheGuid) || !isUseCache))
                {
                    products = GetProductsFromAppStore().ToList();
                    try
                    {
                        AppCacheManager.Instance.SetCache(products, appStoreCacheGuid.Value);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // Get the apps from the local cache
                    try
                    {
                        products = AppCacheManager.Instance.GetCache();
                    }
                    catch (Exception)
                    {
                        // Only the first attempt retries; a cache failure during the retry returns
                        // the empty list.
                        if (isUseCache)
                        {
                            products = GetAllAppInfo(appStoreCacheGuid, localCacheGuid, false);
                        }
                    }
                }
            }
            return products;
        }

        /// <summary>
        /// Connects to the app store and downloads packages.
        /// </summary>
        /// <param name="packages"></param>
        /// <returns>A list of data streams.  Each data stream represents a un-compressed zip package.</returns>
        private List<Stream> DownloadPackages(IEnumerable<IPackageDto> packages)
        {
            // A disabled store yields an empty list without showing any window.
            if (AppSettings.IsAppStoreDisabled)
            {
                return new List<Stream>();
            }
            // The window is centered on and owned by the main window, so this needs the WPF UI
            // thread. The streams are read from the window after its DownloadPackages call
            // returns.
            DownloadWindow win = new DownloadWindow();
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.Owner = Application.Current.MainWindow;
            win.Topmost = false;
            win.DownloadPackages(packages);
            return win.DownloadedDataStreams;
        }

        /// <summary>
        /// Creates a new HTTP request.
        /// </summary>
        /// <param name="relativeUri">The URI.</param>
        /// <param name="method">The HTTP method.</param>
        /// <returns></returns>
        private HttpWebRequest CreateHttpWebRequest(string relativeUri, string method)
        {
            // The relative path is appended to AppStoreUrl as text, so the base must end with a
            // separator for paths such as products/productsVersion to land under it.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(AppStoreUrl + relativeUri);
            httpWebRequest.Method = method;
            // XML is requested because every response here is read with DataContractSerializer.
            httpWebRequest.Accept = "application/xml";
            httpWebRequest.Headers[HttpRequestHeader.Authorization] = AuthorizationKey;
            // Sends the current culture name, e.g. en-US, with every request.
            httpWebRequest.Headers["Language"] = App.Instance.CurrentCulture.Name;
            return httpWebRequest;
        }

        /// <summary>
        /// Connects to the app store and gets the available products.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<ProductDto> GetProductsFromAppStore()
        {
            // Two requests: visible products here and hidden products below. Only this first
            // response is passed on for the analytics IP.
            string listaUri = "products?includeImageBinary=true&IsHidden=false";
            IEnumerable<ProductDto> productsArr;

            using (HttpWebResponse httpWebResponse = (HttpWebResponse)CreateHttpWebRequest(listaUri, "GET").GetResponse())
            {
                using (var stream = httpWebResponse.GetResponseStream())
                {
                    DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(IEnumerable<ProductDto>));
                    productsArr = (IEnumerable<ProductDto>)dataContractSerializer.ReadObject(stream);
                    productsArr.All(ph => ph.IsHidden = false);
                }
                ProvideIpAddressInfoToAnalyticsService(httpWebResponse);
            }

            string listaUriHidden = "products?includeImageBinary=true&IsHidden=true";
            IEnumerable<ProductDto> productsHiddenArr;

            using (HttpWebResponse httpWebResponse = (HttpWebResponse)CreateHttpWebRequest(listaUriHidden, "GET").GetResponse())
            {
                using (var stream = httpWebResponse.GetResponseStream())
                {
                    DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(IEnumerable<ProductDto>));
                    productsHiddenArr = (IEnumerable<ProductDto>)dataContractSerializer.ReadObject(stream);
                    productsHiddenArr.All(ph => ph.IsHidden = true);
                }
            }

            // Union is evaluated lazily and drops items that ProductDto's equality treats as
            // equal; callers turn it into a list with ToList.
            return productsArr.Union(productsHiddenArr);
        }

        /// <summary>
        /// Connects to the app store and gets the available product layout packs.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<LayoutPackDto> GetLayoutsFromAppStore()
        {
            // Asks for icon and thumbnail binaries inline, so the layout DTOs carry their images.
            string listUri = "layoutpacks?includeiconbinary=true&includethumbnailimagecontent=true";
            IEnumerable<LayoutPackDto> layoutsArr;

            using (HttpWebResponse httpWebResponse = (HttpWebResponse)CreateHttpWebRequest(listUri, "GET").GetResponse())
            {

                using (var stream = httpWebResponse.GetResponseStream())
                {
                    DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(IEnumerable<LayoutPackDto>));
                    layoutsArr = (IEnumerable<LayoutPackDto>)dataContractSerializer.ReadObject(stream);
                }
                ProvideIpAddressInfoToAnalyticsService(httpWebResponse);
            }

            return layoutsArr;
        }

        private IEnumerable<PrinterUpgradeInfoDto> GetPrinterFirmwareInfoFromAppStore()
        {
            IEnumerable<PrinterUpgradeInfoDto> printerFirmwareInfoDto = new List<PrinterUpgradeInfoDto>();

            string listUri = "printerinfo/latestfirmware";

                // There is no try here: network and parsing errors reach the caller of
                // GetAllPrinterFirmwareUpgradesFromAppStore, which is holding _threadLock at that
                // point.
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)CreateHttpWebRequest(listUri, "GET").GetResponse())
                {
                    using (var stream = httpWebResponse.GetResponseStream())
                    {
                        DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(IEnumerable<PrinterUpgradeInfoDto>));
                        printerFirmwareInfoDto = (IEnumerable<PrinterUpgradeInfoDto>)dataContractSerializer.ReadObject(stream);
                    }
                    ProvideIpAddressInfoToAnalyticsService(httpWebResponse);
                }

            return printerFirmwareInfoDto;
        }

        /// <summary>
        /// Connects to the app store and gets the product images.
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        internal IEnumerable<ImageDto> GetImagesForApplication(int productId)
        {
            // The ID is formatted into the path, e.g. 42 gives products/42/images; errors
            // propagate to the caller.
            string listaUri = string.Format("products/{0}/images", productId);
            IEnumerable<ImageDto> products;

            using (HttpWebResponse httpWebResponse = (HttpWebResponse)CreateHttpWebRequest(listaUri, "GET").GetResponse())
            {

                using (var stream = httpWebResponse.GetResponseStream())
                {
                    DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(IEnumerable<ImageDto>));
                    products = (IEnumerable<ImageDto>)dataContractSerializer.ReadObject(stream);
                }
                ProvideIpAddressInfoToAnalyticsService(httpWebResponse);
            }

            return products;
        }

        public IEnumerable<ImageDto> GetImagesForBundle(int bundleId)
        {
            // Same request pattern as the product images, for a bundle ID; errors propagate to the
            // caller.
            string listUri = string.Format("bundles/{0}/images", bundleId);
            IEnumerable<ImageDto> products;
            using (HttpWebResponse httpWebResponse = (HttpWebResponse)CreateHttpWebRequest(listUri, "GET").GetResponse())
            {
                using (var stream = httpWebResponse.GetResponseStream())
                {
                    DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(IEnumerable<ImageDto>));
                    products = (IEnumerable<ImageDto>)dataContractSerializer.ReadObject(stream);
                }
                ProvideIpAddressInfoToAnalyticsService(httpWebResponse);
            }
            return products;
        }

        /// <summary>
        /// Connects to the app store and gets the release notes of an application.
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        internal ReleaseNotesDto GetReleaseNotesForApplication(int productId)
        {
            // Deserializes a single ReleaseNotesDto rather than a list; errors propagate.
            string listaUri = string.Format("products/{0}/releasenotes", productId);
            ReleaseNotesDto product;
            using (HttpWebResponse httpWebResponse = (HttpWebResponse)CreateHttpWebRequest(listaUri, "GET").GetResponse())
            {

                using (var stream = httpWebResponse.GetResponseStream())
                {
                    DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(ReleaseNotesDto));
                    product = (ReleaseNotesDto)dataContractSerializer.ReadObject(stream);
                }
                ProvideIpAddressInfoToAnalyticsService(httpWebResponse);
            }

            return product;
        }

        /// <summary>
        /// Connects to the app store and gets the help files of an application.
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        [Obsolete]
        internal HelpFileDto GetHelpFileForApplication(int productId)
        {
            string listaUri = string.Format("products/{0}/helpfile", productId);
            HelpFileDto helpFileDto;
            using (HttpWebResponse httpWebResponse = (HttpWebResponse)CreateHttpWebRequest(listaUri, "GET").GetResponse())
            {

                using (var stream = httpWebResponse.GetResponseStream())
                {
                    DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(HelpFileDto));
                    helpFileDto = (HelpFileDto)dataContractSerializer.ReadObject(stream);
                }
                ProvideIpAddressInfoToAnalyticsService(httpWebResponse);
            }

            return helpFileDto;
        }

        /// <summary>
        /// A WebException yields null here instead of propagating; other exceptions still reach the
        /// caller.
        /// </summary>
        internal string GetAppStoreVersion()
        {
            string listaUri = string.Format("version/getversion");
            var version = default(string);
            HttpWebRequest request = CreateHttpWebRequest(listaUri, "GET");

            try
            {
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse())
                {

                    using (var stream = httpWebResponse.GetResponseStream())
                    {
                        DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(string));
                        version = (string)dataContractSerializer.ReadObject(stream);
                    }
                    ProvideIpAddressInfoToAnalyticsService(httpWebResponse);
                }
            }
            catch (WebException)
            {
                //AppStore connection did not work properly : Not related to this version
                return null;
            }
            return version;
        }

        /// <summary>
        /// Any failure, not only a web error, returns null, which the cache logic treats as an
        /// unknown server version.
        /// </summary>
        private Guid? GetAppStoreProductsCacheVersion()
        {
            string listaUri = string.Format("products/productsVersion");
            var productsVersion = default(Guid);
            HttpWebRequest request = CreateHttpWebRequest(listaUri, "GET");

            try
            {
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse())
                {

                    using (var stream = httpWebResponse.GetResponseStream())
                    {
                        DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(Guid));
                        // The body is a serialized Guid. Comparing it with AppCacheManager's local
                        // version decides whether products are fetched again.
                        productsVersion = (Guid)dataContractSerializer.ReadObject(stream);
                    }
                    ProvideIpAddressInfoToAnalyticsService(httpWebResponse);
                }
            }
            catch (Exception)
            {
                return null;
            }

            return productsVersion;
        }

        /// <summary>
        /// Connects to the app store and gets the release notes of a component.
        /// </summary>
        /// <param name="componentId"></param>
        /// <returns></returns>
        internal ReleaseNotesDto GetReleaseNotesForComponent(int componentId)
        {
            // Same as the product release-notes request, under the components path.
            string listaUri = string.Format("components/{0}/releasenotes", componentId);
            ReleaseNotesDto product;
            using (HttpWebResponse httpWebResponse = (HttpWebResponse)CreateHttpWebRequest(listaUri, "GET").GetResponse())
            {

                using (var stream = httpWebResponse.GetResponseStream())
                {
                    DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(ReleaseNotesDto));
                    product = (ReleaseNotesDto)dataContractSerializer.ReadObject(stream);
                }
                ProvideIpAddressInfoToAnalyticsService(httpWebResponse);
            }

            return product;
        }

        /// <summary>
        /// Connects to the app store and gets the available components.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<ComponentDto> GetComponentsFromAppStore()
        {
            // Stays empty when the store is disabled, so no request is made.
            IEnumerable<ComponentDto> components = Enumerable.Empty<ComponentDto>();

            if (AppSettings.IsAppStoreDisabled == false)
            {
                string listUri = "components?includeImageBinary=false";

                using (HttpWebResponse httpWebResponse = (HttpWebResponse)CreateHttpWebRequest(listUri, "GET").GetResponse())
                {
                    using (var stream = httpWebResponse.GetResponseStream())
                    {
                        DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(IEnumerable<ComponentDto>));
                        components = (IEnumerable<ComponentDto>)dataContractSerializer.ReadObject(stream);
                    }
                    ProvideIpAddressInfoToAnalyticsService(httpWebResponse);
                }
            }
            return components;
        }

        /// <summary>
        /// Connects to the app store and gets the available bundles.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<BundleDto> GetBundlesFromAppStore(bool withObsoleteBundle = false)
        {
            IEnumerable<BundleDto> bundles = Enumerable.Empty<BundleDto>();

            if (AppSettings.IsAppStoreDisabled == false)
            {
                string listUri = "";
                // By default only non-hidden bundles are requested. withObsoleteBundle true drops
                // the IsHidden filter and returns all of them, which
                // GetBundleInformationFromAppStore needs to find installed bundles taken out of
                // the visible list.
                if (!withObsoleteBundle)
                {
                    listUri = "bundles?includeImageBinary=true&IsHidden=false";
                }
                else
                {
                    listUri = "bundles?includeImageBinary=true";
                }

                using (HttpWebResponse httpWebResponse = (HttpWebResponse)CreateHttpWebRequest(listUri, "GET").GetResponse())
                {
                    using (var stream = httpWebResponse.GetResponseStream())
                    {
                        DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(IEnumerable<BundleDto>));
                        bundles = (IEnumerable<BundleDto>)dataContractSerializer.ReadObject(stream);
                    }
                    ProvideIpAddressInfoToAnalyticsService(httpWebResponse);
                }
            }
            return bundles;
        }

        /// <summary>
        /// Determines whether online version is newer.
        /// </summary>
        /// <param name="installedVersion">The installed version.</param>
        /// <param name="onlineVersion">The online version.</param>
        /// <returns>
        /// 	<c>true</c> if [is online version newer] [the specified installed version]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsOnlineVersionNewer(string installedVersion, string onlineVersion)
        {
            // Version.Parse needs two to four numeric parts; a value such as "1" or "1.a" throws
            // FormatException and aborts the calling refresh. Example: installed "1.2.0" and
            // online "1.10.0" compare equal in the major part, then 10 > 2 in the minor part, so
            // the result is true; equal versions give false.
            Version installedVersionInfo = Version.Parse(installedVersion);
            Version onlineVersionInfo = Version.Parse(onlineVersion);
            return (onlineVersionInfo.CompareTo(installedVersionInfo) > 0);
        }

        /// <summary>
        /// Passes the client IP reported by the store to the analytics service, at most once per
        /// manager instance after a success.
        /// </summary>
        private void ProvideIpAddressInfoToAnalyticsService(HttpWebResponse response)
        {
            // Everything runs inside this try, and the catch swallows all exceptions, so analytics
            // problems never fail the store call that supplied the response.
            try
            {
                lock (_analyticsLock)
                {
                    // The once-only check and the lazy service lookup share _analyticsLock with
                    // the later flag update.
                    if (_isIPAddressSetInAnalytics == true)
                    {
                        return;
                    }

                    if (_analyticsService == null)
                    {
                        _analyticsService = ServiceLocatorExtension.GetAnalyticsService(BWServiceLocator.Current);
                    }
                }

                // Only the Google analytics implementation takes an IP. For any other service type
                // nothing happens and the flag stays false, so the check repeats on later
                // responses.
                if (_analyticsService is WorkstationGoogleAnalyticsService googleAnalyticsService)
                {
                    string ipAddress = response.GetResponseHeader(IPAddressHeaderKey);
                    // The flag is set only when SetIPAddressInfo reports success, so a missing
                    // header or a rejected address leads to another attempt on the next response.
                    if (ipAddress != null && googleAnalyticsService.SetIPAddressInfo(ipAddress.Trim()))
                    {
                        lock (_analyticsLock)
                        {
                            _isIPAddressSetInAnalytics = true;
                        }
                    }
                }
            }
            catch
            {
                // Skip Exception
            }
        }
    }
}
