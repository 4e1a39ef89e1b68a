/*
 * Talks to the app-store HTTP service and sorts what it offers against what is installed. Each
 * request is built by CreateHttpWebRequest, and its XML body is read with DataContractSerializer;
 * errors reach the caller unless a method catches them. GetAppInformation,
 * GetComponentInformationFromAppStore and GetBundleInformationFromAppStore fill the private lists,
 * and the Get accessors return copies of them, so the accessors give empty results until the
 * matching fill method has run. Products are cached through AppCacheManager and downloaded again
 * only when the server's products version Guid differs from the cached one or the cache is
 * bypassed.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using AppStoreServiceDtos;
using TORVOVO.Core;
using AppStoreServiceDtos.DTO;
using System.Globalization;
using System.Runtime.Serialization;

namespace TORVOVO.Licensing.Presentation
{
    public class AppStoreManager
    {
        public const string AuthorizationKey = "YOUR-APP-STORE-AUTHORIZATION-KEY";

        /// <summary>
        /// Each fill method clears or replaces its own lists, so results from its previous call are
        /// dropped.
        /// </summary>
        private List<ProductDto> _appsAvailableToDownload;
        private List<ProductDto> _appsThatNeedUpdating;
        private List<ProductDto> _appsAll;
        private List<ComponentDto> _componentsAvailableToDownload;
        private List<ComponentDto> _componentsThatNeedUpdating;
        private List<BundleDto> _bundles;
        private List<BundleDto> _bundlesAvailableToDownload;
        private AppSettingsManager _appSettings;

        /// <summary>
        /// Resolved from the service locator on first use rather than in the constructor.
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
        /// Static, so every instance shares it. GetAllAppsFromAppStore drops these ids from the
        /// full list, and GetAppInformation keeps them out of the update list but not out of the
        /// download list.
        /// </summary>
        public static List<string> ExcludedApps = new List<string>();

        public AppStoreManager()
        {
            _appsAvailableToDownload = new List<ProductDto>();
            _appsThatNeedUpdating = new List<ProductDto>();
            _appsAll = new List<ProductDto>();
            _componentsAvailableToDownload = new List<ComponentDto>();
            _componentsThatNeedUpdating = new List<ComponentDto>();
            _bundles = new List<BundleDto>();
            _bundlesAvailableToDownload = new List<BundleDto>();
        }

        public string AppStoreUrl
        {
            get => AppSettings.AppStoreServerUrl;
            set
            {
                //  This functionality is not implemented! (The app store URL is pulled from the AppSettings)
            }
        }

        /// <summary>
        /// Returns a new collection holding the same items, so adding to or removing from it leaves
        /// the stored list unchanged.
        /// </summary>
        public ObservableCollection<ProductDto> GetAppsAvailableForDownload()
        {
            return new ObservableCollection<ProductDto>(_appsAvailableToDownload);
        }

        public ObservableCollection<ProductDto> GetAppsThatNeedUpdating()
        {
            return new ObservableCollection<ProductDto>(_appsThatNeedUpdating);
        }

        public ObservableCollection<ProductDto> GetAllAppsFromAppStore()
        {
            // Removes excluded ids from the stored full list itself, not only from the returned
            // copy, so they stay out until GetAppInformation refills it.
            foreach (var item in ExcludedApps)
            {
                _appsAll.RemoveAll(x => x.ProductId == item);
            }
            return new ObservableCollection<ProductDto>(_appsAll);
        }

        public ObservableCollection<BundleDto> GetAllBundlesFromAppStore()
        {
            return new ObservableCollection<BundleDto>(_bundles);
        }

        public ObservableCollection<BundleDto> GetBundlesAvailableForDownload()
        {
            return new ObservableCollection<BundleDto>(_bundlesAvailableToDownload);
        }

        public ObservableCollection<ComponentDto> GetComponentsAvailableForDownload()
        {
            return new ObservableCollection<ComponentDto>(_componentsAvailableToDownload);
        }

        public ObservableCollection<ComponentDto> GetComponentsThatNeedUpdating()
        {
            return new ObservableCollection<ComponentDto>(_componentsThatNeedUpdating);
        }

        public void GetAppInformation(List<PackItem> applicationsInstalled, bool isUseCache = true)
        {
            // A null server version means the request failed, and a random local version means
            // there is no cache file; GetAllAppInfo uses both to choose between downloading and
            // reading the cache.
            var appStoreProductsCacheVersion = GetAppStoreProductsCacheVersion();
            var localCacheVersion = AppCacheManager.Instance.GetCacheVersion();

            _appsAll = GetAllAppInfo(appStoreProductsCacheVersion, localCacheVersion, isUseCache);

            _appsThatNeedUpdating.Clear();
            _appsAvailableToDownload.Clear();

            //find which apps need to be updated
            foreach (var product in _appsAll)
            {
                // SingleOrDefault throws if two installed packs share one product id; with no
                // match the product counts as not installed.
                var applicationInstalled = applicationsInstalled.SingleOrDefault(pack => pack.Entry == product.ProductId);
                if (applicationInstalled != null) //app already installed
                {
                    // An installed app at the same or a higher version than the store's goes into
                    // neither list.
                    if (IsOnlineVersionNewer(applicationInstalled.Version.ToString(), product.Version) && !ExcludedApps.Contains(product.ProductId))
                    {
                        _appsThatNeedUpdating.Add(product);
                    }
                }
                else //app not installed
                {
                    _appsAvailableToDownload.Add(product);
                }
            }
        }

        public void GetComponentInformationFromAppStore(List<PackItem> componentsInstalled)
        {
            // Empty when the app store is disabled, so both component lists end up empty.
            var componentsFromAppStore = GetComponentsFromAppStore();
            _componentsAvailableToDownload.Clear();
            _componentsThatNeedUpdating.Clear();

            foreach (var component in componentsFromAppStore)
            {
                var componentAlreadyInstalled = componentsInstalled.SingleOrDefault(pack => pack.Entry == component.ComponentId);
                if (componentAlreadyInstalled != null) //component already installed
                {
                    if (IsOnlineVersionNewer(componentAlreadyInstalled.Version.ToString(), component.Version))
                    {
                        _componentsThatNeedUpdating.Add(component);
                    }
                }
                else //component not installed
                {
                    _componentsAvailableToDownload.Add(component);
                }
            }
        }

        public void GetBundleInformationFromAppStore(List<PackItem> bundlesInstalled)
        {
            // Bundles only get an availability check; no installed version is compared, so there
            // is no bundle update list.
            _bundles = GetBundlesFromAppStore().ToList();
            _bundlesAvailableToDownload.Clear();

            //find which bundles are not already installed
            foreach (var bundle in _bundles)
            {
                // Duplicate installed entries for one PackageId make SingleOrDefault throw.
                var bundleAlreadyInstalled = bundlesInstalled.SingleOrDefault(pack => pack.Entry == bundle.PackageId);
                if (bundleAlreadyInstalled == null) //bundle not installed
                {
                    _bundlesAvailableToDownload.Add(bundle);
                }
            }
        }

        public IEnumerable<PrinterUpgradeInfoDto> GetPrinterUpgradeInfosFromAppStore(Guid? printerTypeId = null)
        {
            IEnumerable<PrinterUpgradeInfoDto> productDtos = null;
            // Example: with no id the query is printerinfo?useDev=true; with an id it is
            // printerinfo?id= followed by the Guid's default string form.
            string printerTypeIdKeyValue = (printerTypeId == null) ? "useDev=true" : string.Format("id={0}", printerTypeId.Value);
            string relativeUri = "printerinfo?" + printerTypeIdKeyValue;
            var webRequest = this.CreateHttpWebRequest(relativeUri, "GET");
            // Unlike the list fetches, this ignores IsAppStoreDisabled and lets network and
            // deserialization errors reach the caller.
            using (var response = (HttpWebResponse)webRequest.GetResponse())
            using (Stream responseStream = response.GetResponseStream())
            {
                var serializer = new DataContractSerializer(typeof(IEnumerable<PrinterUpgradeInfoDto>));
                productDtos = (IEnumerable<PrinterUpgradeInfoDto>)serializer.ReadObject(responseStream);
            }
            return productDtos;
        }

        // GET ALL APP INFO HELPER FUNCTIONS
        private List<ProductDto> GetAllAppInfo(Guid? appStoreCacheGuid, Guid localCacheGuid, bool isUseCache)
        {
            // The download-and-rewrite branch runs when the store is enabled and either the server
            // Guid is known and differs from the local one or isUseCache is false; otherwise the
            // local cache is read. Example: the server returns G1, the local file holds G1 and
            // isUseCache is true, so the cache is read. With no local file the local Guid is
            // random, so the list is downloaded.
            var appsAll = new List<ProductDto>();

            // true if the cache versions are different
            if (!AppSettings.IsAppStoreDisabled && ((appStoreCacheGuid != null && appStoreCacheGuid.Value != localCacheGuid) || !isUseCache))
            {
                // Repeats a check that the outer condition already guarantees.
                if (!AppSettings.IsAppStoreDisabled)
                {
                    //get the version from the app store
                    appsAll = GetProductsFromAppStore().ToList();
                    
                        try
                        {
                            // The downloaded list is returned whether or not writing the cache
                            // succeeds.
                            AppCacheManager.Instance.SetCache(appsAll, appStoreCacheGuid.Value);
                        }
                        catch (Exception e)
                        {
                            //there was an error writing to the cache file - will need to use cached version on the next pass ->
                            // just leave it and eat the error
                        }
                }
            }
            else
            {
                // if the cache file doesn't exist or fails to load
                try
                {
                    // GetCache returns an empty list without throwing when no cache file exists,
                    // so only read or parse errors reach the catch.
                    appsAll = AppCacheManager.Instance.GetCache();
                }
                catch (Exception e)
                {
                    //if the local cache fails to load, then grab it from the server and try it again
                    if (!AppSettings.IsAppStoreDisabled)
                        appsAll = GetAllAppInfo(appStoreCacheGuid, localCacheGuid, false);
                }
            }


            return appsAll;
        }

        private HttpWebRequest CreateHttpWebRequest(string relativeUri, string method)
        {
            // The base URL and relative path are joined by plain concatenation, so
            // AppStoreServerUrl must already end with the separator the relative paths need.
            var _httpWebRequest = (HttpWebRequest)WebRequest.Create(AppStoreUrl + relativeUri);
            _httpWebRequest.Method = method;
            _httpWebRequest.Accept = "application/xml";
            _httpWebRequest.Headers["Authorization"] = AuthorizationKey;
            // Sends the current culture name, the same name AppCacheManager uses to pick the cache
            // file.
            _httpWebRequest.Headers["Language"] = CultureInfo.CurrentCulture.Name;

            return _httpWebRequest;
        }

        private IEnumerable<ProductDto> GetProductsFromAppStore()
        {
            var method = "GET";
            // Products and bundles are fetched with image binaries; components are fetched without
            // them.
            var relativeUri = "products?includeImageBinary=true";
            var webRequest = this.CreateHttpWebRequest(relativeUri, method);
            IEnumerable<ProductDto> productDtos = null;
            using (var response = (HttpWebResponse)webRequest.GetResponse())
            using (Stream responseStream = response.GetResponseStream())
            {
                var serializer = new DataContractSerializer(typeof(IEnumerable<ProductDto>));
                productDtos = (IEnumerable<ProductDto>)serializer.ReadObject(responseStream);
            }
            return productDtos;
        }

        /// <summary>
        /// Each single-item fetch follows the same steps: build a GET request with
        /// CreateHttpWebRequest, deserialize the whole response, and let any failure reach the
        /// caller.
        /// </summary>
        internal IEnumerable<ImageDto> GetImagesForApplication(int productId)
        {
            var method = "GET";
            var relativeUri = String.Format("products/{0}/images", productId);
            var webRequest = CreateHttpWebRequest(relativeUri, method);
            IEnumerable<ImageDto> imageDtos = null;
            using (var response = (HttpWebResponse)webRequest.GetResponse())
            using (var responseStream = response.GetResponseStream())
            {
                var serializer = new DataContractSerializer(typeof(IEnumerable<ImageDto>));
                imageDtos = (IEnumerable<ImageDto>)serializer.ReadObject(responseStream);
            }
            return imageDtos;
        }

        public IEnumerable<ImageDto> GetImagesForBundle(int bundleId)
        {
            var method = "GET";
            var relativeUri = String.Format("bundles/{0}/images", bundleId);
            var webRequest = CreateHttpWebRequest(relativeUri, method);
            IEnumerable<ImageDto> imageDtos = null;
            using (var response = (HttpWebResponse)webRequest.GetResponse())
            using (var responseStream = response.GetResponseStream())
            {
                var serializer = new DataContractSerializer(typeof(IEnumerable<ImageDto>));
                imageDtos = (IEnumerable<ImageDto>)serializer.ReadObject(responseStream);
            }
            return imageDtos;
        }

        internal ReleaseNotesDto GetReleaseNotesForApplication(int productId)
        {
            var method = "GET";
            var relativeUri = String.Format("products/{0}/releasenotes", productId);
            var webRequest = CreateHttpWebRequest(relativeUri, method);
            ReleaseNotesDto releaseNotes = null;
            using (var response = (HttpWebResponse)webRequest.GetResponse())
            using (var responseStream = response.GetResponseStream())
            {
                var serializer = new DataContractSerializer(typeof(ReleaseNotesDto));
                releaseNotes = (ReleaseNotesDto)serializer.ReadObject(responseStream);
            }
            return releaseNotes;
        }

        [Obsolete]
        internal HelpFileDto GetHelpFileForApplication(int productId)
        {
            var method = "GET";
            var relativeUri = String.Format("products/{0}/helpfile", productId);
            var webRequest = CreateHttpWebRequest(relativeUri, method);
            HelpFileDto helpFile = null;
            using (var response = (HttpWebResponse)webRequest.GetResponse())
            using (var responseStream = response.GetResponseStream())
            {
                var serializer = new DataContractSerializer(typeof(HelpFileDto));
                helpFile = (HelpFileDto)serializer.ReadObject(responseStream);
            }
            return helpFile;
        }

        internal string GetAppStoreVersion()
        {
            var relativeUri = String.Format("version/getversion");
            var webRequest = CreateHttpWebRequest(relativeUri, "GET");

            // Only a WebException is turned into null; a body that fails to deserialize still
            // throws.
            try
            {
                string version;
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                using (var responseStream = response.GetResponseStream())
                {
                    var serializer = new DataContractSerializer(typeof(string));
                    version = (string)serializer.ReadObject(responseStream);
                }

                return version;
            }
            catch (WebException)
            {
                return null;
            }
        }

        private Guid? GetAppStoreProductsCacheVersion()
        {
            var relativeUri = "products/productsVersion";
            var webRequest = CreateHttpWebRequest(relativeUri, "GET");
            // Any failure gives null, which makes GetAllAppInfo read the local cache unless the
            // cache is bypassed.
            try
            {
                Guid productsVersion;
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                {
                    var serializer = new DataContractSerializer(typeof(Guid));
                    productsVersion = (Guid)serializer.ReadObject(responseStream);
                }

                return productsVersion;
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal ReleaseNotesDto GetReleaseNotesForComponent(int componentId)
        {
            var method = "GET";
            var relativeUri = String.Format("components/{0}/releasenotes", componentId);
            var webRequest = CreateHttpWebRequest(relativeUri, method);
            ReleaseNotesDto resultFileData = null;
            using (var response = (HttpWebResponse)webRequest.GetResponse())
            using (var responseStream = response.GetResponseStream())
            {
                var serializer = new DataContractSerializer(typeof(ReleaseNotesDto));
                resultFileData = (ReleaseNotesDto)serializer.ReadObject(responseStream);
            }
            return resultFileData;
        }

        // GETTING COMPONENTS FROM APP STORE HELPER FUNCTIONS
        private IEnumerable<ComponentDto> GetComponentsFromAppStore()
        {
            // Starts empty, so a disabled app store yields no components without sending a
            // request.
            IEnumerable<ComponentDto> componentDtos = Enumerable.Empty<ComponentDto>();
            if (!AppSettings.IsAppStoreDisabled)
            {
                var method = "GET";
                var relativeUri = "components?includeImageBinary=false";
                var webRequest = CreateHttpWebRequest(relativeUri, method);

                using (var response = (HttpWebResponse)webRequest.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                {
                    var serializer = new DataContractSerializer(typeof(IEnumerable<ComponentDto>));
                    componentDtos = (IEnumerable<ComponentDto>)serializer.ReadObject(responseStream);
                }
            }
            return componentDtos;
        }

        // GETTING BUNDLES FROM APP STORE HELPER FUNCTIONS
        private IEnumerable<BundleDto> GetBundlesFromAppStore()
        {
            IEnumerable<BundleDto> bundleDtos = Enumerable.Empty<BundleDto>();
            if (!AppSettings.IsAppStoreDisabled)
            {
                var method = "GET";
                var relativeUri = "bundles?includeImageBinary=true";
                var webRequest = CreateHttpWebRequest(relativeUri, method);
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                {
                    var serializer = new DataContractSerializer(typeof(IEnumerable<BundleDto>));
                    bundleDtos = (IEnumerable<BundleDto>)serializer.ReadObject(responseStream);
                }
            }
            return bundleDtos;
        }

        // GET INFO APP HELPER FUNCTIONS
        private bool IsOnlineVersionNewer(string installedVersion, string onlineVersion)
        {
            // Version.Parse throws on text that is not a dotted version such as 1.2 or 1.2.3.4.
            // Parts compare as numbers from left to right: online 1.10.0 against installed 1.9.0
            // compares 10 with 9, so the online version is newer, and equal versions return false.
            var localVersion = System.Version.Parse(installedVersion);
            var onlineVersionStripped = System.Version.Parse(onlineVersion);

            return onlineVersionStripped.CompareTo(localVersion) > 0;
        }
    }
}
